/*
 * Checks ExternalInterfaceSerializer on its own. Nested arrays and objects holding escaped text
 * must survive an encode and decode, and numbers must be written in invariant form whatever the
 * thread culture. An invoke from the movie must yield its function name and arguments.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Flash.External;
using Xunit;

public class SerializerTests
{
    [Fact]
    public void NestedArraysAndObjectsWithEscapedTextRoundTrip()
    {
        // Covers several value kinds in one tree: text that needs escaping, a boolean, null, a
        // nested object and an empty array.
        object value = new Dictionary<string, object>
        {
            { "list", new ArrayList { "a<b & \"c\"", true, null, new Dictionary<string, object> { { "inner", new ArrayList { false } } } } },
            { "empty", new ArrayList() }
        };
        string xml = ExternalInterfaceSerializer.EncodeResult(value);
        Assert.Contains("<string>a&lt;b &amp; &quot;c&quot;</string>", xml);
        // The equality check relies on xUnit comparing dictionaries and collections by content.
        Assert.Equal(value, ExternalInterfaceSerializer.DecodeResult(xml));
    }

    [Fact]
    public void NumbersOfEachTypeEncodeAsInvariantNumbersAndDecodeAsDouble()
    {
        CultureInfo culture = Thread.CurrentThread.CurrentCulture;
        // de-DE writes 2.5 as 2,5, so this culture shows whether the encoder formats numbers
        // invariantly.
        Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            string xml = ExternalInterfaceSerializer.EncodeInvoke("F", 3, (short)-4, 2.5);
            Assert.Equal("<invoke name=\"F\" returntype=\"xml\"><arguments><number>3</number><number>-4</number><number>2.5</number></arguments></invoke>", xml);
            // The int, the short and the double all decode as double.
            Assert.Equal(new object[] { 3.0, -4.0, 2.5 }, ExternalInterfaceSerializer.DecodeInvoke(xml).Arguments);
        }
        finally
        {
            // Restored so that later code on this thread keeps its culture.
            Thread.CurrentThread.CurrentCulture = culture;
        }
    }

    [Fact]
    public void InvokeFromTheMovieDecodesItsNameAndArguments()
    {
        ExternalInterfaceCall call = ExternalInterfaceSerializer.DecodeInvoke(
            "<invoke name=\"SaveTestAll\" returntype=\"xml\"><arguments><object><property id=\"0\"><string>Ann</string></property></object><undefined/></arguments></invoke>");
        Assert.Equal("SaveTestAll", call.FunctionName);
        // <undefined/> decodes as null.
        Assert.Equal(new object[] { new Dictionary<string, object> { { "0", "Ann" } }, null }, call.Arguments);
        // A self-closing invoke with no arguments element gives an empty list, not null.
        Assert.Empty(ExternalInterfaceSerializer.DecodeInvoke("<invoke name=\"IsFlashReady\" returntype=\"xml\"/>").Arguments);
    }
}
