/*
 * Helpers that build MainForm with a chosen set of manikins in range, drive its start through
 * reflection while a timer answers its modal dialogs, and talk to the Flash control in the movie's
 * place. A call from the movie is encoded with ExternalInterfaceSerializer, passed to the
 * control's CallFromMovie, and its answer decoded. The calls the form made into the movie are read
 * back from the control's MovieCalls record and decoded the same way. Manikin.InRange and the
 * Trace listeners are static and shared, so NewForm refills the manikin list for each form.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using f_in_box__lib;
using Flash.External;
using ManikinCommunication;
using ResusciAnneWirelessSkillReporter;
using Xunit;

// The tests share Manikin.InRange, Trace and the dialogs on screen.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Fixture
{
    public static readonly string MovieFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ActionScriptFiles");

    // MainForm as the program builds it, never shown: its Load would end the process at the
    // licence check. The test host's executable lies elsewhere, so the movie folder is absolute.
    public static MainForm NewForm(params Manikin[] manikinsInRange)
    {
        // FlashPathStr is static, so each new form resets it; a test may still change it after
        // NewForm and before the start.
        MainForm.FlashPathStr = MovieFolder;
        Manikin.InRange.Clear();
        Manikin.InRange.AddRange(manikinsInRange);
        return new MainForm();
    }

    // A form started as after the licence check (first dialog answered OK) with the movie ready.
    public static MainForm ReadyForm(params Manikin[] manikinsInRange)
    {
        MainForm form = NewForm(manikinsInRange);
        string errorStr;
        // The one answer clicks okButton on the first dialog; any later dialog is closed by
        // AnswerDialogs.
        Assert.True(StartBehindLicence(form, out errorStr, Click("okButton")));
        CallFromMovie(form, "SetSWFIsReady");
        return form;
    }

    public static bool StartBehindLicence(MainForm form, out string errorStr, params Action<Form>[] dialogAnswers)
    {
        // The array doubles as the out parameter: MethodInfo.Invoke writes the method's out value
        // back into it, which is why errorStr is read from args[0] after the call.
        object[] args = { "" };
        // The answering timer is disposed once the start returns, so dialogs that open later are
        // left alone.
        using (AnswerDialogs(dialogAnswers))
        {
            bool started = (bool)Invoke(form, "InitTheConnectionToManikins", args);
            errorStr = (string)args[0];
            return started;
        }
    }

    public static object Invoke(object target, string method, params object[] args)
    {
        // Non-public members are included so private methods and handlers can be called by name; a
        // name that is not found gives null here and the Invoke call then throws.
        return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
    }

    // Answers the modal dialogs that open next, in order; one beyond the answers is closed.
    public static IDisposable AnswerDialogs(params Action<Form>[] answers)
    {
        Queue<Action<Form>> queue = new Queue<Action<Form>>(answers);
        HashSet<Form> answered = new HashSet<Form>();
        // A Windows Forms timer ticks on the UI thread while a message loop runs, and a modal
        // ShowDialog runs one, so the tick finds the dialog while the call that opened it is still
        // blocked.
        System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
        timer.Tick += (s, e) =>
        {
            // The answered set keeps a dialog that is still closing from being answered twice;
            // each tick handles at most the first unanswered visible modal form.
            Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible && !answered.Contains(f));
            // With the queue empty the dialog is closed instead: for example, with two answers and
            // three dialogs, the third is closed.
            if (dialog != null && answered.Add(dialog))
                (queue.Count > 0 ? queue.Dequeue() : f => f.Close())(dialog);
        };
        timer.Start();
        // Returned as IDisposable so that a using block stops the timer.
        return timer;
    }

    public static T Find<T>(Form form, string name) where T : Control
    {
        // Single makes the lookup fail when the name is missing or is used by more than one nested
        // control.
        return (T)form.Controls.Find(name, true).Single();
    }

    public static Action<Form> Click(string button)
    {
        return f => Find<Button>(f, button).PerformClick();
    }

    public static f_in_box__control FlashControl(MainForm form)
    {
        // Only direct children of the form are searched, unlike Find.
        return form.Controls.OfType<f_in_box__control>().Single();
    }

    public static object CallFromMovie(MainForm form, string functionName, params object[] args)
    {
        // For example, CallFromMovie(form, "GetManikinType", 1) sends an invoke carrying
        // <number>1</number> and decodes the string that comes back.
        return ExternalInterfaceSerializer.DecodeResult(FlashControl(form).CallFromMovie(ExternalInterfaceSerializer.EncodeInvoke(functionName, args)));
    }

    public static List<ExternalInterfaceCall> MovieCalls(MainForm form, string functionName = null)
    {
        // A null functionName keeps every recorded call, in the order the form made them.
        return FlashControl(form).MovieCalls.Select(ExternalInterfaceSerializer.DecodeInvoke).Where(c => functionName == null || c.FunctionName == functionName).ToList();
    }

    public static void PumpUntil(Func<bool> done)
    {
        Stopwatch watch = Stopwatch.StartNew();
        // Gives up after ten seconds without failing; each caller asserts afterwards.
        while (!done() && watch.ElapsedMilliseconds < 10000)
        {
            // DoEvents lets timers and posted messages run on this thread while waiting.
            Application.DoEvents();
            Thread.Sleep(20);
        }
    }

    public static StringWriter CaptureTrace()
    {
        StringWriter trace = new StringWriter();
        // The listener is never removed, so it goes on collecting; a test that needs a fresh start
        // clears the writer's builder.
        Trace.Listeners.Add(new TextWriterTraceListener(trace));
        return trace;
    }
}
