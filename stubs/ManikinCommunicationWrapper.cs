// Stand-in for the ManikinCommunication library's ManikinCommunicationWrapper. The radio and the
// real CPR analysis are not rebuilt: it connects the stand-in manikins in range (Manikin.InRange),
// forwards their live events while polling, runs timed tests whose results it computes from the
// events received, and keeps the high-score lists and the settings in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using Timer = System.Windows.Forms.Timer;

namespace ManikinCommunication
{
    public class ManikinCommunicationWrapper : IManikinCommunicationWrapper
    {
        private const string THIS_CLASS_STR = "ManikinCommunicationWrapper";
        private const int COMPRESSION_DEPTH_LIMIT_MM = 20;
        private const int VENTILATION_VOLUME_LIMIT_ML = 100;
        private const string TEST_TIME_KEY = "TestTimeSeconds";
        private const int ADULT_LIST = 0;
        private const int INFANT_LIST = 1;
        private static readonly string[] EXPORT_COLUMNS = { "Name", "Date", "Time", "Score", "Compressions", "MeanDepth", "Ventilations", "MeanVolume" };

        private class Session
        {
            public Manikin Manikin;
            public bool Testing;
            public int SecondsLeft;
            public readonly List<Tuple<ManikinEvents, object[]>> TestEvents = new List<Tuple<ManikinEvents, object[]>>();
            public Dictionary<string, object> LastResult;
        }

        private readonly IMainForm mainForm;
        private readonly Action<ManikinEvents, object[]> updateManikinValues;
        private readonly Action<object, ManikinEvents, int> updateTestResult;
        private readonly Action<int, string> updateTimer;
        private readonly Action<string> showMessage;
        private readonly List<Session> sessions = new List<Session>();
        private readonly List<Dictionary<string, object>>[] highScoreLists = { new List<Dictionary<string, object>>(), new List<Dictionary<string, object>>() };
        private readonly Timer testTimer = new Timer { Interval = 1000 };
        private Dictionary<string, object> settings = DefaultSettings();
        private bool infantSettings;
        private bool polling;

        public ManikinCommunicationWrapper(IMainForm mainForm, Action<ManikinEvents, object[]> updateManikinValues,
            Action<object, ManikinEvents, int> updateTestResult, Action<int, string> updateTimer, Action<string> showMessage)
        {
            this.mainForm = mainForm;
            this.updateManikinValues = updateManikinValues;
            this.updateTestResult = updateTestResult;
            this.updateTimer = updateTimer;
            this.showMessage = showMessage;
            testTimer.Tick += TestTimer_Tick;
        }

        public static void ManikinWrapperTrace(string message)
        {
            Trace.WriteLine(message, THIS_CLASS_STR);
        }

        public static void ExceptionTrace(Exception e, int errorCode = 0)
        {
            Trace.WriteLine("Error " + errorCode + ": " + e, THIS_CLASS_STR);
        }

        #region Connection

        public bool ConnectManikins(ManikinDetectMode mode)
        {
            ManikinWrapperTrace("Connecting manikins: " + mode);
            foreach (Manikin manikin in Manikin.InRange)
            {
                if (manikin.Wrapper != this)
                {
                    manikin.Wrapper = this;
                    sessions.Add(new Session { Manikin = manikin });
                }
            }

            if (sessions.Count == 0)
                return false;

            mainForm.StartTheManikinsSample();
            return true;
        }

        public void DisconnectManikins()
        {
            mainForm.StopTheManikinSample();
            testTimer.Stop();
            foreach (Session session in sessions)
                session.Manikin.Wrapper = null;
            sessions.Clear();
        }

        public void StartPollingTheManikins()
        {
            polling = true;
        }

        public void StopPollingTheManikins()
        {
            polling = false;
        }

        internal void Receive(Manikin manikin, ManikinEvents manEvent, object[] args)
        {
            int id = sessions.FindIndex(s => s.Manikin == manikin);
            if (!polling || id < 0)
                return;

            object[] eventArgs = new object[] { id }.Concat(args).ToArray();
            if (sessions[id].Testing)
                sessions[id].TestEvents.Add(Tuple.Create(manEvent, eventArgs));
            updateManikinValues(manEvent, eventArgs);
        }

        #endregion

        #region Manikin info

        public int GetNumberOfManikinsConnected()
        {
            return sessions.Count;
        }

        public ManikinInfo GetManikinInfo(int id)
        {
            Session session = Find(id);
            return session != null ? session.Manikin.Info : new ManikinInfo();
        }

        public bool HasInfantManikin()
        {
            return sessions.Any(IsInfant);
        }

        public int GetCompressionDepthLimit()
        {
            return COMPRESSION_DEPTH_LIMIT_MM;
        }

        public int GetVentilationVolumeLimit()
        {
            return VENTILATION_VOLUME_LIMIT_ML;
        }

        private Session Find(int id)
        {
            return id >= 0 && id < sessions.Count ? sessions[id] : null;
        }

        private static bool IsInfant(Session session)
        {
            return session.Manikin.Info.manikinType == "Infant";
        }

        #endregion

        #region Practice and tests

        public void StartPractice()
        {
            CancelTestAll();
        }

        public bool StartTest(int id)
        {
            Session session = Find(id);
            if (session == null || session.Testing)
                return false;

            session.Testing = true;
            session.SecondsLeft = Convert.ToInt32(settings[TEST_TIME_KEY]);
            session.TestEvents.Clear();
            SendTimeLeft(id);
            testTimer.Start();
            return true;
        }

        public void StopTest(int id)
        {
            Session session = Find(id);
            if (session == null || !session.Testing)
                return;

            session.Testing = false;
            session.LastResult = ComputeResult(session);
            updateTestResult(session.LastResult, ManikinEvents.CPR_RESULT_UPDATED, id);
        }

        public void CancelTest(int id)
        {
            Session session = Find(id);
            if (session != null)
                session.Testing = false;
        }

        public void SaveTest(int id, string name)
        {
            Session session = Find(id);
            if (session == null || session.LastResult == null)
                return;

            DateTime now = DateTime.Now;
            Dictionary<string, object> entry = new Dictionary<string, object>(session.LastResult);
            entry["Name"] = name;
            entry["Date"] = now.ToString("yyyy-MM-dd");
            entry["Time"] = now.ToString("HH:mm:ss");
            int list = IsInfant(session) ? INFANT_LIST : ADULT_LIST;
            highScoreLists[list].Add(entry);
            highScoreLists[list].Sort((a, b) => ((int)b["Score"]).CompareTo((int)a["Score"]));
            SendHighScoreList(list);
        }

        public void StartTestAll()
        {
            for (int id = 0; id < sessions.Count; id++)
                StartTest(id);
        }

        public void StopTestAll()
        {
            for (int id = 0; id < sessions.Count; id++)
                StopTest(id);
        }

        public void CancelTestAll()
        {
            for (int id = 0; id < sessions.Count; id++)
                CancelTest(id);
        }

        // The movie maps each manikin id to the name to save its result under.
        public void SaveTestAll(object keyNameObj)
        {
            foreach (KeyValuePair<string, object> idAndName in (IDictionary<string, object>)keyNameObj)
                SaveTest(int.Parse(idAndName.Key, CultureInfo.InvariantCulture), (string)idAndName.Value);
        }

        private void TestTimer_Tick(object sender, EventArgs e)
        {
            for (int id = 0; id < sessions.Count; id++)
            {
                if (sessions[id].Testing)
                {
                    sessions[id].SecondsLeft--;
                    SendTimeLeft(id);
                    if (sessions[id].SecondsLeft <= 0)
                        StopTest(id);
                }
            }

            if (!sessions.Any(s => s.Testing))
                testTimer.Stop();
        }

        private void SendTimeLeft(int id)
        {
            int seconds = sessions[id].SecondsLeft;
            updateTimer(id, string.Format("{0}:{1:00}", seconds / 60, seconds % 60));
        }

        // Compression peaks carry (id, timeMs, short mm, correctHandPos, tooShallow, tooDeep) and
        // ventilation peaks (id, timeMs, short ml, tooLittle, tooMuch).
        private static Dictionary<string, object> ComputeResult(Session session)
        {
            List<object[]> compressions = session.TestEvents.Where(e => e.Item1 == ManikinEvents.COMPRESSION_PEAK_EVENT).Select(e => e.Item2).ToList();
            List<object[]> ventilations = session.TestEvents.Where(e => e.Item1 == ManikinEvents.VENTILATION_PEAK_EVENT).Select(e => e.Item2).ToList();
            int goodCompressions = compressions.Count(a => (bool)a[3] && !(bool)a[4] && !(bool)a[5]);

            return new Dictionary<string, object>
            {
                { "Compressions", compressions.Count },
                { "MeanDepth", compressions.Count == 0 ? 0 : compressions.Average(a => (int)(short)a[2]) },
                { "Ventilations", ventilations.Count },
                { "MeanVolume", ventilations.Count == 0 ? 0 : ventilations.Average(a => (int)(short)a[2]) },
                { "Score", compressions.Count == 0 ? 0 : (int)Math.Round(100.0 * goodCompressions / compressions.Count) }
            };
        }

        #endregion

        #region High scores

        public void LoadHighScoreList()
        {
            SendHighScoreList(HasInfantManikin() ? INFANT_LIST : ADULT_LIST);
        }

        public void LoadCprResult(string name, string date, string time)
        {
            Dictionary<string, object> entry = highScoreLists.SelectMany(l => l).FirstOrDefault(e => IsEntry(e, name, date, time));
            if (entry != null)
                updateTestResult(entry, ManikinEvents.CPR_RESULT_UPDATED, -1);
        }

        public bool DeleteHighScoreEntry(string name, string date, string time)
        {
            foreach (List<Dictionary<string, object>> list in highScoreLists)
            {
                int index = list.FindIndex(e => IsEntry(e, name, date, time));
                if (index >= 0)
                {
                    list.RemoveAt(index);
                    return true;
                }
            }
            return false;
        }

        public void ResetHighScoreList(int list)
        {
            highScoreLists[list].Clear();
            SendHighScoreList(list);
        }

        public void ExportHighScoreList()
        {
            try
            {
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "HighScoreList.csv");
                List<string> lines = new List<string> { string.Join(",", EXPORT_COLUMNS) };
                foreach (Dictionary<string, object> entry in highScoreLists[HasInfantManikin() ? INFANT_LIST : ADULT_LIST])
                    lines.Add(string.Join(",", EXPORT_COLUMNS.Select(c => "\"" + Convert.ToString(entry[c], CultureInfo.InvariantCulture).Replace("\"", "\"\"") + "\"")));
                File.WriteAllLines(path, lines);
                showMessage("The high score list was exported to " + path);
            }
            catch (Exception e)
            {
                ExceptionTrace(e);
                showMessage("The high score list could not be exported: " + e.Message);
            }
        }

        private static bool IsEntry(Dictionary<string, object> entry, string name, string date, string time)
        {
            return (string)entry["Name"] == name && (string)entry["Date"] == date && (string)entry["Time"] == time;
        }

        private void SendHighScoreList(int list)
        {
            updateTestResult(new ArrayList(highScoreLists[list]), ManikinEvents.HIGH_SCORE_UPDATED, -1);
        }

        #endregion

        #region Settings

        public object LoadSettings(bool infant)
        {
            return new Dictionary<string, object>(settings);
        }

        public bool isInfantSetting()
        {
            return infantSettings;
        }

        public void SaveSettings(object settingsObj, bool infant)
        {
            settings = new Dictionary<string, object>((IDictionary<string, object>)settingsObj);
            infantSettings = infant;
        }

        public object ResetSettingsToDefault(bool infant)
        {
            settings = DefaultSettings();
            infantSettings = infant;
            return LoadSettings(infant);
        }

        private static Dictionary<string, object> DefaultSettings()
        {
            return new Dictionary<string, object> { { TEST_TIME_KEY, 120 } };
        }

        #endregion
    }
}
