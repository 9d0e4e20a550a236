/*
 * Exercises the form's bridge to the movie: each test builds a form, plays the movie's side with
 * CallFromMovie, feeds manikin events through Manikin.Send and checks the calls the form made into
 * the movie. Most tests start from ReadyForm, past the SetSWFIsReady handshake, because before it
 * the form makes no calls into the movie. Results, the high score list and settings are checked
 * through the values passed to ShowResult and ShowHighScoreList or returned by LoadSettings. All
 * of them are decoded by ExternalInterfaceSerializer, so numbers come back as double.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Flash.External;
using ManikinCommunication;
using ResusciAnneWirelessSkillReporter;
using Xunit;
using static Fixture;

public class FlashCallTests
{
    /// <summary>
    /// Tests that export delete this file afterwards, so a file left over cannot satisfy a later
    /// read.
    /// </summary>
    private static readonly string ExportFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "HighScoreList.csv");

    private static Manikin Adult()
    {
        // The user-defined name is null here; the tests expect the form to answer it as an empty
        // string.
        return new Manikin("Adult", "QCPR", null);
    }

    private static Dictionary<string, object> LastResult(MainForm form)
    {
        // ShowResult's first argument is the manikin index and its second is the result object,
        // decoded as a dictionary.
        return (Dictionary<string, object>)MovieCalls(form, "ShowResult").Last().Arguments[1];
    }

    [Fact]
    public void HandshakeOpensTheWayIntoTheMovie()
    {
        MainForm form = NewForm(Adult());
        string errorStr;
        Assert.True(StartBehindLicence(form, out errorStr, Click("okButton")));
        // Before the handshake, an export request must make no call into the movie.
        CallFromMovie(form, "ExportHighScoreList");
        Assert.Empty(FlashControl(form).MovieCalls);

        // The handshake answers with the form's assembly directory.
        Assert.Equal(MainForm.AssemblyDirectory, CallFromMovie(form, "SetSWFIsReady"));
        CallFromMovie(form, "ExportHighScoreList");
        // Once the movie is ready, the same request writes the CSV to My Documents and reports its
        // path through ShowMessage.
        Assert.Equal("The high score list was exported to " + ExportFile, MovieCalls(form, "ShowMessage").Single().Arguments[0]);
        File.Delete(ExportFile);
    }

    [Fact]
    public void CallsAreDecodedAndAnsweredWithManikinInfoAndPlaceholdersForUnknownIdsAndFunctions()
    {
        MainForm form = ReadyForm(new Manikin("Adult", "QCPR", "Red"), new Manikin("Infant", "Baby", null));
        // Raw XML checks the wire form: index 1 selects the second manikin, answered as
        // <string>Baby</string>.
        Assert.Equal("<string>Baby</string>", FlashControl(form).CallFromMovie("<invoke name=\"GetManikinVariant\" returntype=\"xml\"><arguments><number>1</number></arguments></invoke>"));
        // An unknown function is answered with <null/> rather than an error.
        Assert.Equal("<null/>", FlashControl(form).CallFromMovie("<invoke name=\"NoSuchFunction\" returntype=\"xml\"><arguments/></invoke>"));
        // The count comes back as a number, which decodes to a double.
        Assert.Equal(2.0, CallFromMovie(form, "GetNumberOfConnectedManikins"));
        Assert.Equal(new object[] { "Infant", "Baby", "" }, new[] { "GetManikinType", "GetManikinVariant", "GetManikinUserDefinedName" }.Select(f => CallFromMovie(form, f, 1)));
        Assert.Equal("Red", CallFromMovie(form, "GetManikinUserDefinedName", 0));
        // Index 5 is past the two manikins, so type and variant answer "?" and the name an empty
        // string.
        Assert.Equal(new object[] { "?", "?", "" }, new[] { "GetManikinType", "GetManikinVariant", "GetManikinUserDefinedName" }.Select(f => CallFromMovie(form, f, 5)));
    }

    [Fact]
    public void LiveEventsReachTheMovieOnlyOnceItIsReadyAndWhilePolling()
    {
        Manikin manikin = Adult();
        MainForm form = NewForm(manikin);
        string errorStr;
        Assert.True(StartBehindLicence(form, out errorStr, Click("okButton")));
        // Sent before the handshake, this event must be dropped rather than queued.
        manikin.Send(ManikinEvents.COMPRESSION_EVENT, 10, 50);
        Assert.Empty(FlashControl(form).MovieCalls);

        CallFromMovie(form, "SetSWFIsReady");
        // Each event maps to one movie function whose first argument is manikin index 0; the list
        // below shows which values each keeps, e.g. HANDS_OFF_EVENT at 10 with 3 becomes
        // SetHandsOffTime 0 3, without the timestamp.
        manikin.Send(ManikinEvents.HANDS_OFF_EVENT, 10, 3);
        manikin.Send(ManikinEvents.BATTERY_STATUS_EVENT, 20, 1);
        manikin.Send(ManikinEvents.COMPRESSION_EVENT, 30, 50);
        manikin.Send(ManikinEvents.COMPRESSION_ATTEMPT_EVENT, 40);
        manikin.Send(ManikinEvents.COMPRESSION_PEAK_EVENT, 50, (short)55, true, false, false);
        manikin.Send(ManikinEvents.COMPRESSION_COMPLETE_EVENT, 60, true, (short)4);
        manikin.Send(ManikinEvents.HAND_POS_EVENT, 70, true);
        manikin.Send(ManikinEvents.COMPRESSION_RATE_EVENT, 80, 110);
        manikin.Send(ManikinEvents.VENTILATION_EVENT, 90, 400);
        manikin.Send(ManikinEvents.VENTILATION_ATTEMPT_EVENT, 100);
        manikin.Send(ManikinEvents.VENTILATION_PEAK_EVENT, 110, (short)520, false, true);
        manikin.Send(ManikinEvents.VENTILATION_COMPLETE_EVENT, 120);
        manikin.Send(ManikinEvents.VENTILATION_RATE_EVENT, 130, 10);
        Assert.Equal(new[]
        {
            "SetHandsOffTime 0 3", "SetBatteryStatus 0 1", "SetDepthRt 0 30 50", "CompressionAttempted 0 40",
            "CompressionPeaked 0 50 55 True False False", "CompressionCompleted 0 60 True 4", "SetHandPositionError 0 70 True",
            "SetCompressionRateRt 0 110", "SetVentRt 0 90 400", "VentilationAttempted 0 100", "VentilationPeaked 0 110 520 False True",
            "VentilationCompleted 0 120", "SetVentilationRateRt 0 10"
        }, MovieCalls(form).Select(c => c.FunctionName + " " + string.Join(" ", c.Arguments)));

        // After the sample is stopped, a further event adds nothing to the 13 recorded calls.
        Invoke(form, "StopTheManikinSample");
        manikin.Send(ManikinEvents.COMPRESSION_EVENT, 140, 50);
        Assert.Equal(13, FlashControl(form).MovieCalls.Count);
    }

    [Fact]
    public void TestIsCountedDownStoppedAndItsResultShown()
    {
        Manikin manikin = Adult();
        MainForm form = ReadyForm(manikin);
        // A one-second test keeps the countdown short enough for PumpUntil.
        CallFromMovie(form, "SaveSettings", new Dictionary<string, object> { { "TestTimeSeconds", 1 } });
        Assert.Equal(true, CallFromMovie(form, "StartTest", 0));
        // A second start on a manikin whose test is running is refused.
        Assert.Equal(false, CallFromMovie(form, "StartTest", 0));
        manikin.Send(ManikinEvents.COMPRESSION_PEAK_EVENT, 10, (short)50, true, false, false);
        manikin.Send(ManikinEvents.COMPRESSION_PEAK_EVENT, 20, (short)58, true, false, false);
        manikin.Send(ManikinEvents.COMPRESSION_PEAK_EVENT, 30, (short)42, true, true, false);
        manikin.Send(ManikinEvents.VENTILATION_PEAK_EVENT, 40, (short)500, false, false);

        // The countdown runs on the message loop, so messages are pumped until the result appears.
        PumpUntil(() => MovieCalls(form, "ShowResult").Any());
        // Countdown calls carry the index and the time left as m:ss, from 0:01 down to 0:00.
        Assert.Equal(new[] { "0 0:01", "0 0:00" }, MovieCalls(form, "UpdateCountDownTimer").Select(c => string.Join(" ", c.Arguments)));
        Assert.Equal(0.0, MovieCalls(form, "ShowResult").Single().Arguments[0]);
        // Worked numbers: depths (50 + 58 + 42) / 3 give MeanDepth 50, and the one ventilation of
        // 500 gives MeanVolume 500.
        Assert.Equal(new Dictionary<string, object> { { "Compressions", 3.0 }, { "MeanDepth", 50.0 }, { "Ventilations", 1.0 }, { "MeanVolume", 500.0 }, { "Score", 67.0 } }, LastResult(form));
    }

    [Fact]
    public void StoppedTestsShowResultsWhileCancelledAndPracticeEndedOnesShowNone()
    {
        Manikin first = Adult(), second = Adult();
        MainForm form = ReadyForm(first, second);
        // Both manikins are tested, but only the second gets a peak.
        CallFromMovie(form, "StartTestAll");
        second.Send(ManikinEvents.COMPRESSION_PEAK_EVENT, 10, (short)50, false, false, false);
        CallFromMovie(form, "StopTestAll");
        // Stopping all shows one result per manikin, index 0 first and then 1.
        Assert.Equal(new object[] { 0.0, 1.0 }, MovieCalls(form, "ShowResult").Select(c => c.Arguments[0]));
        // The last result is the second manikin's, and its single peak, with the first flag false,
        // scores 0.
        Assert.Equal(0.0, LastResult(form)["Score"]);

        // None of the following adds a ShowResult: cancelling one test or all of them, and the
        // stops after StartPractice, all leave the count at the two results from before.
        CallFromMovie(form, "StartTest", 0);
        CallFromMovie(form, "CancelTest", 0);
        CallFromMovie(form, "StartTestAll");
        CallFromMovie(form, "CancelTestAll");
        CallFromMovie(form, "StartTest", 1);
        CallFromMovie(form, "StartPractice");
        CallFromMovie(form, "StopTest", 0);
        CallFromMovie(form, "StopTestAll");
        Assert.Equal(2, MovieCalls(form, "ShowResult").Count);
        // Manikin 1, started before the practice, is free again, so a new start is accepted.
        Assert.Equal(true, CallFromMovie(form, "StartTest", 1));
    }

    [Fact]
    public void SavedResultsAreListedLoadedDeletedResetAndExported()
    {
        Manikin manikin = Adult();
        MainForm form = ReadyForm(manikin);
        CallFromMovie(form, "StartTest", 0);
        manikin.Send(ManikinEvents.COMPRESSION_PEAK_EVENT, 10, (short)50, true, false, false);
        CallFromMovie(form, "StopTest", 0);
        // The name carries quotes and a comma so the export's CSV quoting is checked.
        CallFromMovie(form, "SaveTest", 0, "Ann \"A\", B");
        // SaveTestAll takes a map from manikin index, written as a string key, to the name to
        // save.
        CallFromMovie(form, "SaveTestAll", new Dictionary<string, object> { { "0", "Bob" } });
        CallFromMovie(form, "LoadHighScore");
        ArrayList list = (ArrayList)MovieCalls(form, "ShowHighScoreList").Last().Arguments[0];
        Dictionary<string, object> entry = (Dictionary<string, object>)list[0];
        Assert.Equal(new object[] { "Ann \"A\", B", "Bob" }, list.Cast<Dictionary<string, object>>().Select(e => e["Name"]));
        Assert.Equal(100.0, entry["Score"]);

        CallFromMovie(form, "ExportHighScoreList");
        // Every field is quoted and inner quotes are doubled; the saved entry is row 1, with name,
        // date, time, score 100, then its counts and means.
        Assert.Equal("\"Ann \"\"A\"\", B\",\"" + entry["Date"] + "\",\"" + entry["Time"] + "\",\"100\",\"1\",\"50\",\"0\",\"0\"", File.ReadAllLines(ExportFile)[1]);
        File.Delete(ExportFile);

        // Entries are found by name, date and time; a loaded result is shown under index -1.
        CallFromMovie(form, "LoadResult", "Bob", entry["Date"], entry["Time"]);
        Assert.Equal(-1.0, MovieCalls(form, "ShowResult").Last().Arguments[0]);
        Assert.Equal("Bob", LastResult(form)["Name"]);
        Assert.Equal(true, CallFromMovie(form, "DeleteHighScoreEntry", "Bob", entry["Date"], entry["Time"]));
        // A second delete of the same entry finds nothing and answers false.
        Assert.Equal(false, CallFromMovie(form, "DeleteHighScoreEntry", "Bob", entry["Date"], entry["Time"]));
        CallFromMovie(form, "ResetHighScoreList", 0);
        // After the reset, the list sent to the movie is empty.
        Assert.Empty((ArrayList)MovieCalls(form, "ShowHighScoreList").Last().Arguments[0]);
    }

    [Fact]
    public void SettingsAreSavedLoadedAndDefaultedWhenOfTheOtherKind()
    {
        MainForm form = ReadyForm(Adult());
        CallFromMovie(form, "SaveSettings", new Dictionary<string, object> { { "TestTimeSeconds", 60 } });
        // Saved settings come back with the current manikin type added; resetting answers the
        // 120-second default without a type.
        Assert.Equal(new Dictionary<string, object> { { "TestTimeSeconds", 60.0 }, { "ManikinType", "Adult" } }, CallFromMovie(form, "LoadSettings"));
        Assert.Equal(new Dictionary<string, object> { { "TestTimeSeconds", 120.0 } }, CallFromMovie(form, "ResetSettingToDefault"));

        CallFromMovie(form, "SaveSettings", new Dictionary<string, object> { { "TestTimeSeconds", 60 } });
        // After an Infant is added and the form reconnects, the type changes, so the settings
        // saved earlier are not used and LoadSettings answers the default 120.
        Manikin.InRange.Add(new Manikin("Infant", "Baby", null));
        Invoke(form, "ConnectToManikins");
        Assert.Equal(new Dictionary<string, object> { { "TestTimeSeconds", 120.0 }, { "ManikinType", "Infant" } }, CallFromMovie(form, "LoadSettings"));
        CallFromMovie(form, "SaveSettings", new Dictionary<string, object> { { "TestTimeSeconds", 90 } });
        // Settings saved under the new type are kept.
        Assert.Equal(90.0, ((Dictionary<string, object>)CallFromMovie(form, "LoadSettings"))["TestTimeSeconds"]);
    }
}
