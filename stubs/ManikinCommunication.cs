// Stand-in for the ManikinCommunication library's types that MainForm and its dialogs use.
namespace ManikinCommunication
{
    public enum ManikinDetectMode
    {
        FAST_DETECT,
        NORMAL_DETECT
    }

    public enum ManikinEvents
    {
        HANDS_OFF_EVENT,
        BATTERY_STATUS_EVENT,
        COMPRESSION_EVENT,
        COMPRESSION_ATTEMPT_EVENT,
        COMPRESSION_PEAK_EVENT,
        COMPRESSION_COMPLETE_EVENT,
        HAND_POS_EVENT,
        COMPRESSION_RATE_EVENT,
        VENTILATION_EVENT,
        VENTILATION_ATTEMPT_EVENT,
        VENTILATION_PEAK_EVENT,
        VENTILATION_COMPLETE_EVENT,
        VENTILATION_RATE_EVENT,
        CPR_RESULT_UPDATED,
        HIGH_SCORE_UPDATED
    }

    public class ManikinInfo
    {
        public string manikinType;
        public string manikinVariant;
        public string manikinUserDefinedName;
    }

    // What the wrapper calls back on the main form.
    public interface IMainForm
    {
        void StartTheManikinsSample();
        void StopTheManikinSample();
    }

    public interface IManikinCommunicationWrapper
    {
        bool ConnectManikins(ManikinDetectMode mode);
        void DisconnectManikins();
        void StartPollingTheManikins();
        void StopPollingTheManikins();
        int GetNumberOfManikinsConnected();
        ManikinInfo GetManikinInfo(int id);
        bool HasInfantManikin();
        int GetCompressionDepthLimit();
        int GetVentilationVolumeLimit();
        void StartPractice();
        bool StartTest(int id);
        void StopTest(int id);
        void CancelTest(int id);
        void SaveTest(int id, string name);
        void StartTestAll();
        void StopTestAll();
        void CancelTestAll();
        void SaveTestAll(object keyNameObj);
        void LoadHighScoreList();
        void LoadCprResult(string name, string date, string time);
        bool DeleteHighScoreEntry(string name, string date, string time);
        void ResetHighScoreList(int list);
        void ExportHighScoreList();
        object LoadSettings(bool infant);
        bool isInfantSetting();
        void SaveSettings(object settingsObj, bool infant);
        object ResetSettingsToDefault(bool infant);
    }
}
