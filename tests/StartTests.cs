/*
 * Checks how the form starts and ends: the licence check, the configuration written by a launched
 * copy and a second launch beside it, manikin detection, the two start dialogs, loading the movie,
 * the BLE helper named in the registry, and closing. Most tests call private members through
 * Invoke and answer dialogs with AnswerDialogs. A failed start is read through the error text that
 * StartBehindLicence returns.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ManikinCommunication;
using Microsoft.Win32;
using ResusciAnneWirelessSkillReporter;
using Xunit;
using static Fixture;

public class StartTests
{
    [Fact]
    public void LicenceCheckRefusesAfterSayingSo()
    {
        MainForm form = NewForm();
        string shownTitle = null;
        // The refusal dialog is closed once its title is noted, and CheckLicense answers false.
        using (AnswerDialogs(f => { shownTitle = f.Text; f.Close(); }))
            Assert.False((bool)Invoke(form, "CheckLicense"));
        Assert.Equal("SkillReporter", shownTitle);
    }

    [Fact]
    public void StartWritesEmptyAppSettingsAndASecondLaunchLeavesTheFirstRunning()
    {
        // The program runs as a separate process from a fresh copy of the built files, so the
        // configuration it writes lands in the temporary folder.
        string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll").Concat(new[] { Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Program.exe") }))
            File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
        string config = Path.Combine(folder, "Program.exe.config"), written = "<add key=\"enableZalrevelDomain\" value=\"false\" />";
        // Started through mono, with the copy as the working directory.
        ProcessStartInfo start = new ProcessStartInfo("mono", "Program.exe") { WorkingDirectory = folder, UseShellExecute = false };
        Process first = Process.Start(start);
        try
        {
            // Waits until the first process has written the setting into its .config file.
            PumpUntil(() => File.Exists(config) && File.ReadAllText(config).Contains(written));
            Assert.Contains(written, File.ReadAllText(config));
            // The second launch must end within ten seconds while the first keeps running.
            Assert.True(Process.Start(start).WaitForExit(10000));
            Assert.False(first.HasExited);
        }
        finally
        {
            // Runs even when an assertion fails, so no process or folder is left behind.
            first.Kill();
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void ConnectingTriesFastThenNormalDetection()
    {
        StringWriter trace = CaptureTrace();
        string errorStr;
        // With no manikins in range the start fails with this message, after trying fast and then
        // normal detection, as the trace shows.
        Assert.False(StartBehindLicence(NewForm(), out errorStr));
        Assert.Equal("No manikins connected.", errorStr);
        Assert.Matches("FAST_DETECT(.|\n)*NORMAL_DETECT", trace.ToString());

        // Clearing the captured text keeps the first case's trace out of the second case's checks.
        trace.GetStringBuilder().Clear();
        // One manikin in range is found by fast detection, so normal detection is not tried.
        Assert.True((bool)Invoke(NewForm(new Manikin("Adult", "QCPR", null)), "ConnectToManikins"));
        Assert.Contains("FAST_DETECT", trace.ToString());
        Assert.DoesNotContain("NORMAL_DETECT", trace.ToString());
    }

    [Fact]
    public void OkWithoutNamingHandsTheMovieToTheFlashControl()
    {
        MainForm form = NewForm(new Manikin("Adult", "QCPR", null));
        // Before the start, the movie is reported as not ready.
        Assert.Equal(false, CallFromMovie(form, "IsFlashReady"));
        string errorStr;
        Form shown = null;
        Assert.True(StartBehindLicence(form, out errorStr, f => { shown = f; Click("okButton")(f); }));
        // The first dialog is SelectManikinTypes; OK with useManikinsCheckBox left unticked brings
        // up no naming dialog.
        Assert.IsType<SelectManikinTypes>(shown);
        // The movie path is the movie folder joined with VirtualAnne.swf.
        Assert.Equal(Path.Combine(MovieFolder, "VirtualAnne.swf"), FlashControl(form).FlashProperty_Movie);
        Assert.Equal(true, CallFromMovie(form, "IsFlashReady"));
    }

    [Fact]
    public void NamingDialogTicksTheCompressedManikinAndStoresTheNames()
    {
        Manikin[] manikins = { new Manikin("Adult", "QCPR", null), new Manikin("Infant", "Baby", null) };
        MainForm form = NewForm(manikins);
        bool[] ticked = null;
        string errorStr;
        Assert.True(StartBehindLicence(form, out errorStr,
            f => { Find<CheckBox>(f, "useManikinsCheckBox").Checked = true; Click("okButton")(f); },
            f =>
            {
                // Only manikin 1 is compressed while the naming dialog is open, and its box is the
                // one expected to be ticked.
                manikins[1].Send(ManikinEvents.COMPRESSION_EVENT, 100, 10);
                manikins[1].Send(ManikinEvents.COMPRESSION_EVENT, 200, 30);
                ticked = new[] { Find<CheckBox>(f, "activeCheckBox0").Checked, Find<CheckBox>(f, "activeCheckBox1").Checked };
                Find<TextBox>(f, "nameTextBox0").Text = "Red";
                Find<TextBox>(f, "nameTextBox1").Text = "Blue";
                Click("okButton")(f);
            }));
        Assert.Equal(new[] { false, true }, ticked);
        // The name typed for manikin 1 is what the movie gets back.
        Assert.Equal("Blue", CallFromMovie(form, "GetManikinUserDefinedName", 1));
    }

    [Fact]
    public void CancelInEitherDialogEndsTheStart()
    {
        string errorStr;
        // Cancel in the first dialog fails the start with the same message as finding no manikins.
        Assert.False(StartBehindLicence(NewForm(new Manikin("Adult", "QCPR", "Red")), out errorStr, Click("cancelButton")));
        Assert.Equal("No manikins connected.", errorStr);

        MainForm form = NewForm(new Manikin("Adult", "QCPR", "Red"));
        Assert.False(StartBehindLicence(form, out errorStr,
            f => { Find<CheckBox>(f, "useManikinsCheckBox").Checked = true; Click("okButton")(f); },
            f => { Find<TextBox>(f, "nameTextBox0").Text = "Blue"; Click("cancelButton")(f); }));
        Assert.Equal("No manikins connected.", errorStr);
        // Cancel in the naming dialog keeps the name the manikin already had, Red, not the typed
        // Blue.
        Assert.Equal("Red", CallFromMovie(form, "GetManikinUserDefinedName", 0));
    }

    [Fact]
    public void MissingMovieIsTracedAndEndsTheStart()
    {
        MainForm form = NewForm(new Manikin("Adult", "QCPR", null));
        // Set after NewForm, so the form is built as usual but the start looks for the movie in a
        // folder that does not exist.
        MainForm.FlashPathStr = Path.Combine(MovieFolder, "missing");
        StringWriter trace = CaptureTrace();
        string errorStr;
        Assert.False(StartBehindLicence(form, out errorStr, Click("okButton")));
        Assert.Equal("Could not load the Flash file!", errorStr);
        Assert.Contains(errorStr, trace.ToString());
        // A failed load leaves the movie not ready.
        Assert.Equal(false, CallFromMovie(form, "IsFlashReady"));
    }

    [Fact]
    public void BleHelperNamedInTheRegistryIsStartedAndKilledOnClosing()
    {
        // The helper stand-in, started from the registry's folder, leaves a mark; a copy of sleep
        // runs under the helper's process name.
        string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        // The two names differ only in case, so on a case-sensitive file system they are two
        // files: the script is what the registry entry leads to, and the sleep copy gives a
        // process under the name the closing check looks for.
        string helper = Path.Combine(folder, "SkillreporterBLE.exe"), running = Path.Combine(folder, "SkillReporterBLE.exe");
        // The script leaves a .started file beside itself when it runs.
        File.WriteAllText(helper, "#!/bin/sh\ntouch \"$0.started\"\n");
        File.Copy("/bin/sleep", running);
        Process.Start("chmod", "+x " + helper + " " + running).WaitForExit();
        const string subKey = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\Skillreporter BLE Enabler";
        // The InstallPath value points the form at the temporary folder.
        Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + subKey, "InstallPath", folder);
        try
        {
            MainForm form = NewForm();
            Invoke(form, "StartBLE");
            PumpUntil(() => File.Exists(helper + ".started"));
            Assert.True(File.Exists(helper + ".started"));

            // Sleeps 60 seconds, long enough to still be running when the form closes.
            Process.Start(running, "60");
            // The handler is called directly with a null sender, since the form is never shown.
            Invoke(form, "MainForm_FormClosing", null, new FormClosingEventArgs(CloseReason.UserClosing, false));
            PumpUntil(() => !Process.GetProcessesByName("SkillReporterBLE").Any());
            Assert.Empty(Process.GetProcessesByName("SkillReporterBLE"));
        }
        finally
        {
            // Removes the key and the folder even when an assertion fails.
            Registry.LocalMachine.DeleteSubKeyTree(subKey);
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void ClosingDisconnectsTheManikinsUnloadsTheMovieAndTracesTheEnd()
    {
        Manikin manikin = new Manikin("Adult", "QCPR", null);
        MainForm form = ReadyForm(manikin);
        f_in_box__lib.f_in_box__control flash = FlashControl(form);
        StringWriter trace = CaptureTrace();

        Invoke(form, "MainForm_FormClosing", null, new FormClosingEventArgs(CloseReason.UserClosing, false));

        // Closing disposes the Flash control.
        Assert.True(flash.IsDisposed);
        Assert.Contains("END SESSION", trace.ToString());
        // Events sent after closing no longer reach the movie.
        manikin.Send(ManikinEvents.COMPRESSION_EVENT, 100, 50);
        Assert.Empty(flash.MovieCalls);
        // After closing, the manikin count answered to the movie is zero.
        Assert.Equal("<number>0</number>", flash.CallFromMovie("<invoke name=\"GetNumberOfConnectedManikins\" returntype=\"xml\"><arguments/></invoke>"));
    }
}
