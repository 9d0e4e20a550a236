// Stand-in for the Flash.External library: Flash's ExternalInterface XML, encoded and decoded, and a
// proxy that calls the movie's functions through the Flash control.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Xml.Linq;
using f_in_box__lib;

namespace Flash.External
{
    public class ExternalInterfaceCall
    {
        public string FunctionName { get; set; }
        public object[] Arguments { get; set; }
    }

    public static class ExternalInterfaceSerializer
    {
        public static ExternalInterfaceCall DecodeInvoke(string xml)
        {
            XElement invoke = XElement.Parse(xml);
            XElement arguments = invoke.Element("arguments");
            return new ExternalInterfaceCall
            {
                FunctionName = (string)invoke.Attribute("name"),
                Arguments = arguments == null ? new object[0] : arguments.Elements().Select(Decode).ToArray()
            };
        }

        public static string EncodeInvoke(string functionName, params object[] arguments)
        {
            return "<invoke name=\"" + SecurityElement.Escape(functionName) + "\" returntype=\"xml\"><arguments>"
                + string.Concat(arguments.Select(Encode)) + "</arguments></invoke>";
        }

        public static string EncodeResult(object value)
        {
            return Encode(value);
        }

        public static object DecodeResult(string xml)
        {
            return string.IsNullOrEmpty(xml) ? null : Decode(XElement.Parse(xml));
        }

        private static string Encode(object value)
        {
            if (value == null)
                return "<null/>";
            if (value is bool)
                return (bool)value ? "<true/>" : "<false/>";
            if (value is string)
                return "<string>" + SecurityElement.Escape((string)value) + "</string>";

            IDictionary dictionary = value as IDictionary;
            if (dictionary != null)
                return "<object>" + string.Concat(dictionary.Keys.Cast<object>().Select(key => Property(key, dictionary[key]))) + "</object>";

            IList list = value as IList;
            if (list != null)
                return "<array>" + string.Concat(Enumerable.Range(0, list.Count).Select(i => Property(i, list[i]))) + "</array>";

            TypeCode code = Type.GetTypeCode(value.GetType());
            if (code >= TypeCode.SByte && code <= TypeCode.Decimal)
                return "<number>" + Convert.ToString(value, CultureInfo.InvariantCulture) + "</number>";
            return Encode(value.ToString());
        }

        private static string Property(object id, object value)
        {
            return "<property id=\"" + SecurityElement.Escape(Convert.ToString(id, CultureInfo.InvariantCulture)) + "\">" + Encode(value) + "</property>";
        }

        private static object Decode(XElement element)
        {
            switch (element.Name.LocalName)
            {
                case "string":
                    return element.Value;
                case "number":
                    return double.Parse(element.Value, CultureInfo.InvariantCulture);
                case "true":
                    return true;
                case "false":
                    return false;
                case "array":
                    return new ArrayList(element.Elements("property").Select(p => Decode(p.Elements().First())).ToList());
                case "object":
                    return element.Elements("property").ToDictionary(p => (string)p.Attribute("id"), p => Decode(p.Elements().First()));
                default:
                    // null and undefined
                    return null;
            }
        }
    }

    public class ExternalInterfaceProxy
    {
        private readonly f_in_box__control flashControl;

        public ExternalInterfaceProxy(f_in_box__control flashControl)
        {
            this.flashControl = flashControl;
        }

        public object Call(string functionName, params object[] arguments)
        {
            return ExternalInterfaceSerializer.DecodeResult(
                flashControl.FlashMethod_CallFunction(ExternalInterfaceSerializer.EncodeInvoke(functionName, arguments)));
        }
    }
}
