/*
 * Hosts a Flash movie in an f_in_box control and connects it to the manikin communication wrapper,
 * passing readings one way and user commands the other. The constructor builds the Flash control,
 * reads the enableZalrevelDomain app setting, creates the LicenseManager and hands four callbacks
 * to a ManikinCommunicationWrapper. On Load it checks the license, starts the BLE helper, connects
 * manikins (fast detection first, then normal), runs the selection and naming dialogs and only
 * then loads the SWF; any failure ends the process with exit code 1. Two flags gate the traffic:
 * appReady after the movie path is set, swfReady only after the movie calls SetSWFIsReady. Calls
 * from the movie arrive in OnFlashCall, are decoded, dispatched to the wrapper, and their result
 * is encoded back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Microsoft.Win32;
using Flash.External;
using f_in_box__lib;
using Utilities;
using ZalrevelLicense;
using ManikinCommunication;
using Utilities.Logging;

namespace ResusciAnneWirelessSkillReporter
{
    public partial class MainForm : Form, IMainForm
    {
        #region Defines

        /// <summary>
        /// Used both as the form's Name in InitializeComponent and as the category for trace
        /// output.
        /// </summary>
        private const string THIS_CLASS_STR = "MainForm";
        private const string NO_MANIKIN_CONNECTION_STR = "Please check manikin connection!";

        /// <summary>
        /// Key of the appSettings entry that decides the enableZalrevelDomain flag, and the key
        /// CreateAppSettings writes when the section is empty.
        /// </summary>
        private const string ENABLE_ZALREVEL_DOMAIN_STR = "enableZalrevelDomain";

        /// <summary>
        /// File name of the movie, resolved as AssemblyDirectory, then FlashPathStr, then this
        /// name.
        /// </summary>
        private const string RESUSCI_ANNE_FLASHFILE_STR = "VirtualAnne.swf";
        
        /// <summary>
        /// Relative folder under the executable directory. It is public and static, so it must be
        /// set before LoadAndShowFlashContainer runs to have any effect.
        /// </summary>
        public static string FlashPathStr = @"ActionScriptFiles";

        #endregion

        #region Variables

        /// <summary>
        /// Set true only once the movie path has been assigned without an exception. IsFlashReady
        /// reports it to the movie, and UnloadFlashContainter disposes the Flash control only when
        /// it is true.
        /// </summary>
        private bool appReady;
        /// <summary>
        /// Set only by the movie calling SetSWFIsReady. Every push into Flash checks it, so wrapper
        /// events that arrive earlier are dropped, except depth and volume readings, which go to
        /// the naming dialog.
        /// </summary>
        private bool swfReady;
        private IManikinCommunicationWrapper manikinManager;
        private ExternalInterfaceProxy flashProxy;
        /// <summary>
        /// Non-null only while the naming dialog is open. SetCompression and SetVentilation use it
        /// to report which manikins are being worked on.
        /// </summary>
        private InitNumberOfManikins initManikinForm;
        private SelectManikinTypes selectManikinTypesForm;
        private f_in_box__control f_in_box__control1;
        private NameValueCollection appSettings;
        private bool enableZalrevelDomain;
        /// <summary>
        /// Built after the app settings are read, because it takes enableZalrevelDomain in its
        /// constructor.
        /// </summary>
        private LicenseManager licenseManager;

        #endregion

        /// <summary>
        /// Writes a session-start trace line, builds the designer layout, then creates the Flash
        /// control and the managers. The window is still at Opacity 0 at this point.
        /// </summary>
        public MainForm()
        {
            // The placeholders are out of order on purpose: {1} is the product version and {0} the
            // timestamp, so the version comes first in the text.
            string strStartTrace = string.Format("****************** START SESSION - Ver.{1} - {0} *****************************", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), Application.ProductVersion);
            Trace.WriteLine(strStartTrace);

            InitializeComponent();

            InitVariables();
        }

        /// <summary>
        /// The order of steps is required. ReadAppSettingsAndSetZalrevelDomain must set
        /// enableZalrevelDomain before the LicenseManager is constructed with it.
        /// </summary>
        private void InitVariables()
        {
            f_in_box__control1 = new f_in_box__control();
            f_in_box__control1.Dock = DockStyle.Fill;
            // Subscribed before any movie is loaded, so the movie's first ExternalInterface call
            // already has a handler.
            f_in_box__control1.OnFlashCall += f_in_box__control1_OnFlashCall;
            this.Controls.Add(f_in_box__control1);
            flashProxy = new ExternalInterfaceProxy(f_in_box__control1);

            ReadAppSettingsAndSetZalrevelDomain();
            licenseManager = new LicenseManager(enableZalrevelDomain);

            // The wrapper receives this form and four callbacks: readings, test results, timer
            // text and messages. It calls them back as events happen, and each callback forwards
            // to Flash only when swfReady is true.
            manikinManager = new ManikinCommunicationWrapper(this, UpdateManikinValues, UpdateTestResult, UpdateTimer, ShowMessage);
        }

        #region Properties

        /// <summary>
        /// Directory of the running executable. It is used for the SWF path and is also returned to
        /// the movie by SetSWFIsReady.
        /// </summary>
        public static string AssemblyDirectory
        {
            get
            {
                return Path.GetDirectoryName(Application.ExecutablePath);
            }
        }

        #endregion

        #region Events Methods

        #region MainForm Events

        /// <summary>
        /// Only read by ShowMessageBox. Setting it to false silences the debug pop-ups.
        /// </summary>
        bool doShowDebugMsgBox = true;

        /// <summary>
        /// Startup sequence. The designer sets Opacity to 0, so the window stays invisible during
        /// the license check and the modal dialogs, and becomes visible only if every step
        /// succeeds.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            bool bLoadError = false;
            if (TraceLogging.generalTraceSwitch.TraceInfo)
                TraceLogging.WriteTraceLogging("MainForm_Load", THIS_CLASS_STR);

            string errorStr = "";

            // A failed license check skips both the BLE helper and the manikin connection.
            if (CheckLicense())
            { 
                StartBLE();

                // Init connection to manikin
                bLoadError = !InitTheConnectionToManikins(ref errorStr);
            }
            else 
            {
                errorStr = "Does not have license.";
                ManikinCommunicationWrapper.ManikinWrapperTrace(errorStr);
                bLoadError = true;
            }
            
            if (!bLoadError)
            {
                // Makes the window visible now that the license, connection, dialogs and Flash
                // load have all succeeded.
                this.Opacity = 100;
            }
            else
            {
                // Close raises FormClosing, which disconnects the manikins and kills the BLE
                // helper. Environment.Exit(1) then ends the process with a non-zero code instead
                // of returning to the message loop.
                this.Close();
                Environment.Exit(1);
           }
        }

        /// <summary>
        /// Shutdown steps: disconnect the manikins, dispose the Flash control, write the
        /// end-of-session trace. Exceptions are traced so that the close always completes.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                if (manikinManager != null)
                {
                    manikinManager.DisconnectManikins();
                }

                // Disposes the Flash control only if appReady is true, so a start that failed
                // before loading the movie leaves the control alone.
                UnloadFlashContainter();

                if (TraceLogging.generalTraceSwitch.TraceInfo)
                    TraceLogging.WriteTraceLogging("MainForm_FormClosing", THIS_CLASS_STR);

                if (TraceLogging.generalTraceSwitch.TraceInfo)
                    Trace.WriteLine("****************** END SESSION *************************");
            }
            catch (Exception ee)
            {
                Trace.WriteLine(ee.ToString());
            }

            // Runs outside the try, so the BLE helper is stopped even when disconnecting or
            // unloading throws.
            KillBLE(); 
        }

        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
        }

        #endregion

       #endregion

        #region Private Methods
        //-----------------------------------------------------------------

        private void ReadAppSettingsAndSetZalrevelDomain()
        {
            // Reads enableZalrevelDomain from the executable's appSettings. If the section has no
            // entries at all, it writes a default and reads the section again. Only the exact
            // lowercase text "true" turns the flag on; "True" or "1" leaves it false.
            try
            { 
                appSettings = ConfigurationManager.AppSettings;
        
                if (appSettings.Count == 0)
                {
                    // Adds the key with the value "false" and refreshes the section, so the second
                    // read sees one entry and the flag stays false.
                    CreateAppSettings();
                    appSettings = ConfigurationManager.AppSettings;
                }
                
                for (int i = 0; i < appSettings.Count; i++)
                {
                    string key = appSettings.GetKey(i);
                    if (key.Equals(ENABLE_ZALREVEL_DOMAIN_STR))
                    {
                        string val = appSettings.Get(i);
                        enableZalrevelDomain = (val == "true");
                    }
                }
            }
            catch (ConfigurationErrorsException e)
            {
                // A malformed configuration is traced and otherwise ignored, and
                // enableZalrevelDomain keeps its default of false.
                ManikinCommunicationWrapper.ExceptionTrace(e);
            }

        }

        /// <summary>
        /// Opens the executable's configuration file, adds the enableZalrevelDomain key set to
        /// "false", and saves only the modified parts. RefreshSection is needed so that the next
        /// ConfigurationManager.AppSettings read picks up the new entry instead of the cached,
        /// empty one.
        /// </summary>
        public void CreateAppSettings()
        {
            Configuration cfg = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            String sectionName = "appSettings";
            String key = ENABLE_ZALREVEL_DOMAIN_STR;
            String val = "false";
            cfg.AppSettings.Settings.Add(key, val);
            cfg.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection(sectionName);
        }

        #region Check License

        // Check license and MAYBE open licensemanager
        private bool CheckLicenseMaybeOpenLicenseManager()
        {
            // Starts the license manager application with different flags when there is no
            // SKILL_REPORTER license, or when one exists but a package merge is needed. It then
            // reads SimManLicense again, so a license obtained in that application passes the
            // check.
            bool passedLicenseCheck = true;
            
            if (licenseManager.SimManLicense != SimManLicense.SKILL_REPORTER)
            {
                licenseManager.OpenLicenseManagerApplication(true, false);
            }
            else if (licenseManager.NeedNewPackagesMerge())
            {
                licenseManager.OpenLicenseManagerApplication(true, true);
            }

            // This is the decisive check. If the license is still not SKILL_REPORTER after the
            // license manager has run, the user sees a message and the start fails.
            if (licenseManager.SimManLicense != SimManLicense.SKILL_REPORTER)
            {
                MessageBox.Show(this, "License check failed. There is no valid license for any type of Resusci Anne manikins!", Text);
                passedLicenseCheck = false;  
            }

            return passedLicenseCheck;
        }

        // Check license
        private bool CheckLicense()
        {
            // Any exception from the license check is traced with code -10 and treated as a failed
            // check, so MainForm_Load closes the application.
            bool passedLicenseCheck = true;
            try
            {
                if (!CheckLicenseMaybeOpenLicenseManager())
                {
                    passedLicenseCheck = false;
                }
            }
            catch (Exception e)
            {
                ManikinCommunicationWrapper.ExceptionTrace(e, -10);
                passedLicenseCheck = false;
            }

            return passedLicenseCheck;
        }

        #endregion

        #region Start/Kill BLE

        /// <summary>
        /// Looks up the InstallPath of the BLE enabler in the 32-bit uninstall registry view and
        /// starts SkillreporterBLE.exe from it if the file exists. Registry.GetValue gives null for
        /// a missing key and "" for a missing value, and both skip the launch. All exceptions are
        /// swallowed, so a missing helper never stops startup.
        /// </summary>
        private void StartBLE()
        {
            try
            {
                String BLEPath = "HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\Skillreporter BLE Enabler";
                String Value = "InstallPath";
                String name = Registry.GetValue(BLEPath, Value, "") as String;
                if (!String.IsNullOrEmpty(name))
                {
                    var bleExePath = Path.Combine(name, "SkillreporterBLE.exe");
                    if (File.Exists(bleExePath))
                    {
                        System.Diagnostics.Process.Start(bleExePath);
                    }
                }
            } 
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Kills every running process named SkillReporterBLE. Each Kill has its own try, so one
        /// process that cannot be killed does not stop the others.
        /// </summary>
        private void KillBLE()
        {
            try
            {
                foreach (var bleProcess in Process.GetProcessesByName("SkillReporterBLE"))
                {
                    try
                    {
                        bleProcess.Kill();
                    }
                    catch (Exception e)
                    {
                    }
                }
            }
            catch (Exception e)
            {
            }
        }

        #endregion

        #region Init and terminate manikin and flash
         
        // Connect to manikin
        private bool ConnectToManikins()
        {
            // Tries FAST_DETECT first and falls back to NORMAL_DETECT only when the fast attempt
            // finds nothing.
            bool bManikinConnected = false;

            bManikinConnected = ConnectToManikinsFast();
            
            if (!bManikinConnected)
                bManikinConnected = ConnectToManikinsSlow();

            return bManikinConnected;
        }

        /// <summary>
        /// Builds the absolute SWF path and assigns it to the control. For an executable in C:\App
        /// the path is C:\App\ActionScriptFiles\VirtualAnne.swf. The result is stored in appReady
        /// as well as returned.
        /// </summary>
        private bool LoadAndShowFlashContainer()
        {
            string absoluteFlashPathStr;
            
            absoluteFlashPathStr = Path.Combine(AssemblyDirectory, Path.Combine(FlashPathStr, RESUSCI_ANNE_FLASHFILE_STR));

            if (CheckIfTheSWFfileExists(absoluteFlashPathStr))
            {
                try
                {    
                    // Load the Flash SWF file
                    this.f_in_box__control1.FlashProperty_Movie = absoluteFlashPathStr;
                    // Reached only if assigning FlashProperty_Movie did not throw. An exception
                    // from the control leaves appReady false through the catch.
                    appReady = true;
                }
                catch
                {
                    appReady = false;
                }
            }
            else
            {
                appReady = false;
            }

            return appReady;
        }

        // Unload flash container
        private bool UnloadFlashContainter()
        {
            // Returns true only when the Flash control was actually disposed, that is when
            // appReady was set and Dispose did not throw.
            bool bFlashContainerUnloaded = false;
            
            try
            {
                if (appReady)
                {
                    f_in_box__control1.Dispose();
                    bFlashContainerUnloaded = true;
                }
            }
            catch(Exception e)
            {
                ManikinCommunicationWrapper.ExceptionTrace(e);
            }

            return bFlashContainerUnloaded;
        }

        private bool CheckIfTheSWFfileExists(string absoluteFlashPathStr)
        {    
            return File.Exists(absoluteFlashPathStr);
        }

        // Initializes the manikin and flash
        private bool InitTheConnectionToManikins(ref string errorStr)
        {
            // A missing or rejected Flash file sets errorStr, is traced and fails the start, like
            // a failed manikin connection or selection.
            bool bLoadError = false;

            // The && short-circuits: the dialogs run only after a successful connection, and Flash
            // loads only after the dialogs succeed. A cancelled dialog is reported as "No manikins
            // connected." just like a failed connection.
            if (ConnectToManikins() && LetTheUserChooseManikins())
            {
                if (!LoadAndShowFlashContainer())
                {
                    errorStr = "Could not load the Flash file!";
                    Trace.WriteLine(errorStr, THIS_CLASS_STR);
                    bLoadError = true;
                }
            }
            else
            {
                errorStr = "No manikins connected.";
                Trace.WriteLine(errorStr, THIS_CLASS_STR);
                bLoadError = true;
            }

            return !bLoadError;
        }

        // If there are more than one manikin connected, let the user choose which ones to use
        private bool LetTheUserChooseManikins()
        {
            // Shows the manikin-type dialog, which must end with OK. If the user chose to use
            // manikins there, the naming dialog must also end with OK. If UseManikins is false,
            // the OK from the first dialog is enough. Exceptions are traced and return false.
            bool bContinue = false;
            try
            {
                // The form is kept in a field while open. The instance is still referenced after
                // the using block ends, so UseManikins can be read from it.
                using (selectManikinTypesForm = new SelectManikinTypes(manikinManager))
                {
                    if (selectManikinTypesForm.ShowDialog() == DialogResult.OK)
                    {
                        bContinue = true;
                    }

                    selectManikinTypesForm.Hide();
                    selectManikinTypesForm.Close();
                }

                // The user's choice is read after the dialog has closed. The field is then
                // cleared, because nothing else uses the type dialog.
                bool useManikins = selectManikinTypesForm.UseManikins;
                selectManikinTypesForm = null;
                
                if (bContinue)
                {
                    if (useManikins)
                    {  
                        // Let the user name the manikins
                        bContinue = false;
                        // Assigned to the field for the duration of ShowDialog, so that the
                        // reading callbacks (SetCompression and SetVentilation) can mark active
                        // manikins while this modal dialog is open.
                        using (initManikinForm = new InitNumberOfManikins(manikinManager))
                        {
                            if (initManikinForm.ShowDialog() == DialogResult.OK)
                            {
                                bContinue = true;
                            }

                            initManikinForm.Hide();
                            initManikinForm.Close();
                        }
                        // Clearing the field stops SetCompression and SetVentilation from
                        // forwarding readings to a closed dialog.
                        initManikinForm = null;
                    }
                }
            }
            catch (Exception e)
            {
                ManikinCommunicationWrapper.ExceptionTrace(e);
            }

            return bContinue;
        }

        /* Called from the wrapper dll */

        // connect to manikin
        public bool ConnectToManikinsFast()
        {
            // Returns false without trying if the wrapper is missing. Otherwise it returns
            // whatever ConnectManikins reports for FAST_DETECT.
            bool bConnected = false;

            if (TraceLogging.generalTraceSwitch.TraceInfo)
                TraceLogging.WriteTraceLogging("Connect to manikin fast.", THIS_CLASS_STR);

            if (manikinManager != null)
            {
                bConnected = manikinManager.ConnectManikins(ManikinDetectMode.FAST_DETECT);
            }

            return bConnected;
        }

        // connect to manikin
        public bool ConnectToManikinsSlow()
        {
            // Same as the fast version but with NORMAL_DETECT. ConnectToManikins calls it only
            // after the fast attempt fails.
            bool bConnected = false;

            if (TraceLogging.generalTraceSwitch.TraceInfo)
                TraceLogging.WriteTraceLogging("Connect to manikin slow.", THIS_CLASS_STR);

            if (manikinManager != null)
            {
                bConnected = manikinManager.ConnectManikins(ManikinDetectMode.NORMAL_DETECT);
            }

            return bConnected;
        }

        // start sampling manikin
        public void StartTheManikinsSample()
        {
            // Starts polling in the wrapper, whose events then reach UpdateManikinValues.
            if (manikinManager != null)
            {
                manikinManager.StartPollingTheManikins();
            }
        }
        public void StopTheManikinSample()
        {
            if (manikinManager != null)
            {
                manikinManager.StopPollingTheManikins();
            }
        }

        /// <summary>
        /// Message callback given to the wrapper. Messages sent before the movie has reported ready
        /// are discarded.
        /// </summary>
        private void ShowMessage(string msg)
        {
            if (swfReady)
                flashProxy.Call("ShowMessage", msg);
        }

        // Update the flash on the result for a test done
        private void UpdateTestResult(object obj, ManikinEvents manEvent, int id = -1)
        {
            // Result callback from the wrapper. CPR_RESULT_UPDATED expects a Dictionary<string,
            // object> and HIGH_SCORE_UPDATED an ArrayList. A payload of any other type, any other
            // event, or a call before swfReady is silently ignored. id defaults to -1 when the
            // wrapper omits it.
            Dictionary<string, object> dictObj = null;
            ArrayList arrayListObj = null;

            if (swfReady)
            { 
                switch (manEvent)
                {
                    case ManikinEvents.CPR_RESULT_UPDATED:
                        dictObj = obj as Dictionary<string, object>;
                        if (dictObj != null)
                        {
                            flashProxy.Call("ShowResult", id, dictObj);
                        }

                        break;

                    case ManikinEvents.HIGH_SCORE_UPDATED:
                        arrayListObj = obj as ArrayList;
                        if (arrayListObj != null)
                        {
                            flashProxy.Call("ShowHighScoreList", arrayListObj);
                        }
                        break;
                }
            }
        }

        // Update the flash on the time
        private void UpdateTimer(int id, string strTime)
        {
            if (swfReady)
                flashProxy.Call("UpdateCountDownTimer", id, strTime);
        }

        /// <summary>
        /// Reading callback from the wrapper. It unboxes args by position. An unboxing cast must
        /// match the boxed type exactly, so the wrapper has to box depths and volumes in the peak
        /// events as short (widened here to int), flags as bool and everything else as int, or an
        /// InvalidCastException is thrown. Events not listed are ignored.
        /// </summary>
        private void UpdateManikinValues(ManikinEvents manEvent, params object[] args)
        {
            switch (manEvent)
            {
                case ManikinEvents.HANDS_OFF_EVENT:
                    SetHandsOff((int)args[0], (int)args[1], (int)args[2]);
                    break;

                case ManikinEvents.BATTERY_STATUS_EVENT:
                    SetBatteryStatus((int)args[0], (int)args[1], (int)args[2]);
                    break;

                case ManikinEvents.COMPRESSION_EVENT:
                    SetCompression((int)args[0], (int)args[1], (int)args[2]);
                    break;

                case ManikinEvents.COMPRESSION_ATTEMPT_EVENT:
                    SetCompressionAttempt((int)args[0], (int)args[1]);
                    break;

                case ManikinEvents.COMPRESSION_PEAK_EVENT:
                    SetCompressionPeaked((int)args[0], (int)args[1], (short)args[2], (bool)args[3], (bool)args[4], (bool)args[5]);
                    break;

                case ManikinEvents.COMPRESSION_COMPLETE_EVENT:
                    SetCompressionComplete((int)args[0], (int)args[1], (bool)args[2], (short)args[3]);
                    break;

                case ManikinEvents.HAND_POS_EVENT:
                    SetHandPosEvent((int)args[0], (int)args[1], (bool)args[2]);
                    break;

                case ManikinEvents.COMPRESSION_RATE_EVENT:
                    SetCompressonRate((int)args[0], (int)args[1], (int)args[2]);
                    break;

                case ManikinEvents.VENTILATION_EVENT:
                    SetVentilation((int)args[0], (int)args[1], (int)args[2]);
                    break;

                case ManikinEvents.VENTILATION_ATTEMPT_EVENT:
                    SetVentilationAttempt((int)args[0], (int)args[1]);
                    break;

                case ManikinEvents.VENTILATION_PEAK_EVENT:
                    SetVentilationPeaked((int)args[0], (int)args[1], (short)args[2], (bool)args[3], (bool)args[4]);
                    break;

                case ManikinEvents.VENTILATION_COMPLETE_EVENT:
                    SetVentilationComplete((int)args[0], (int)args[1]);
                    break;

                case ManikinEvents.VENTILATION_RATE_EVENT:
                    SetVentilationRate((int)args[0], (int)args[1], (int)args[2]);
                    break;
            }
        }

        /////////////////////////////////////////// EVENTS //////////////////////////////////////

        private void SetHandsOff(int id, int timeMs, int seconds)
        {   
            // Only the manikin id and whole seconds are sent. timeMs is not passed to Flash.
            if (swfReady)
                flashProxy.Call("SetHandsOffTime", id, seconds);
        }

        private void SetBatteryStatus(int id, int timeMs, int lowBattery)
        {
            if (swfReady)
                flashProxy.Call("SetBatteryStatus", id, lowBattery);
        }

        /// <summary>
        /// Once the movie is ready, every depth reading goes to SetDepthRt. Before that, a reading
        /// strictly above the wrapper's depth limit marks the manikin active in the open naming
        /// dialog. With a limit of 20, a reading of 25 marks it and 20 does not.
        /// </summary>
        private void SetCompression(int id, int timeMs, int millimeters)
        {
            if (swfReady)
            {
                flashProxy.Call("SetDepthRt", id, timeMs, millimeters);
            }
            else // Check if it's time to inform user
            {
                if (manikinManager != null)
                {
                    if (initManikinForm != null)
                    {
                        if (millimeters > manikinManager.GetCompressionDepthLimit())
                            initManikinForm.AddActiveManikinId(id);
                    }
                }
            }
        }

        private void SetCompressionAttempt(int id, int timeMs)
        {
            if (swfReady)
                flashProxy.Call("CompressionAttempted", id, timeMs);
        }

        private void SetCompressionPeaked(int id, int timeMs, int millimeters, bool correctHandPos, bool tooShallow, bool tooDeep)
        {
            if (swfReady)
                flashProxy.Call("CompressionPeaked", id, timeMs, millimeters, correctHandPos, tooShallow, tooDeep);
        }

        private void SetCompressionComplete(int id, int timeMs, bool incompleteRelease, short releaseMillimeters)
        {
            if (swfReady)
                flashProxy.Call("CompressionCompleted", id, timeMs, incompleteRelease, releaseMillimeters);
        }

        private void SetHandPosEvent(int id, int timeMs, bool wrongHandpos)
        {
            if (swfReady)
                flashProxy.Call("SetHandPositionError", id, timeMs, wrongHandpos);
        }

        /// <summary>
        /// Only the id and the rate per minute reach Flash. The timestamp is not passed.
        /// </summary>
        private void SetCompressonRate(int id, int timeMs, int comprRatePerMinute)
        {
            if (swfReady)
                flashProxy.Call("SetCompressionRateRt", id, comprRatePerMinute);
        }

        /// <summary>
        /// Same pattern as SetCompression, using the ventilation volume limit. A reading is
        /// forwarded to the naming dialog only while it is open and the movie is not yet ready.
        /// </summary>
        private void SetVentilation(int id, int timeMs, int milliliters)
        {
            if (swfReady)
            {
                flashProxy.Call("SetVentRt", id, timeMs, milliliters);
            }
            else // Check if it's time to inform user
            {
                if (manikinManager != null)
                {
                    if (initManikinForm != null)
                    {
                        if (milliliters > manikinManager.GetVentilationVolumeLimit())
                            initManikinForm.AddActiveManikinId(id);
                    }
                }
            }
        }
        private void SetVentilationAttempt(int id, int timeMs)
        {
            if (swfReady)
                flashProxy.Call("VentilationAttempted", id, timeMs);
        }

        private void SetVentilationPeaked(int id, int timeMs, int milliliters, bool tooLittleVent, bool tooMuchVent)
        {
            if (swfReady)
                flashProxy.Call("VentilationPeaked", id, timeMs, milliliters, tooLittleVent, tooMuchVent);
        }

        private void SetVentilationComplete(int id, int timeMs)
        {
            if (swfReady)
                flashProxy.Call("VentilationCompleted", id, timeMs);
        }

        private void SetVentilationRate(int id, int timeMs, int ventRatePerMinute)
        {
            if (swfReady)
                flashProxy.Call("SetVentilationRateRt", id, ventRatePerMinute);
        }

        #endregion
        #endregion

        #region Handle Flash Calls
        //-----------------------------------------------------------------
        // This is where we handle the calls from flash

        /*
         *  This is where ExternalInterface calles end up
         */
        void f_in_box__control1_OnFlashCall(object sender, string request)
        {
            // Every call from the movie gets a reply. Void actions and unknown function names both
            // return null. Numeric arguments arrive as double, so ids are cast to double here and
            // truncated to int further down.
            object returnValue = null;

            // Decode the request from the represented JavaScript
            ExternalInterfaceCall call = ExternalInterfaceSerializer.DecodeInvoke(request);

            // Handle the call
            switch (call.FunctionName)
            {
                // Call handling code
                #region Call Handling

                case "IsFlashReady":
                    returnValue = IsFlashReady();
                    break;

                case "SetSWFIsReady":
                    returnValue = SetSWFIsReady();
                    break;

                case "StartPractice":
                    StartPractice();
                    break;

                case "StartTest":
                    returnValue = StartTest((double)call.Arguments[0]);
                    break;

                case "StopTest":
                    StopTest((double)call.Arguments[0]);
                    break;

                case "CancelTest":
                    CancelTest((double)call.Arguments[0]);
                    break;

                case "SaveTest":
                    SaveTest((double)call.Arguments[0], (string)call.Arguments[1]);
                    break;

                case "StartTestAll":
                    StartTestAll();
                    break;

                case "StopTestAll":
                    StopTestAll();
                    break;

                case "CancelTestAll":
                    CancelTestAll();
                    break;

                case "SaveTestAll":
                    SaveTestAll(call.Arguments[0]);
                    break;

                case "ExportHighScoreList":
                    ExportHighScoreList();
                    break;

                case "LoadHighScore":
                    LoadHighScore();
                    break;

                case "LoadResult":
                    LoadResult((string)call.Arguments[0], (string)call.Arguments[1], (string)call.Arguments[2]);
                    break;

                case "DeleteHighScoreEntry":
                    returnValue = DeleteHighScoreEntry((string)call.Arguments[0], (string)call.Arguments[1], (string)call.Arguments[2]);
                    break;

                case "ResetHighScoreList":
                    ResetHighScoreList((double)call.Arguments[0]);
                    break;

                case "LoadSettings":
                    // The settings set, infant or adult, is chosen by whether any connected
                    // manikin is an infant. This applies to loading, saving and resetting alike.
                    returnValue = LoadSettings(manikinManager.HasInfantManikin());
                    break;

                case "SaveSettings":
                    SaveSettings(call.Arguments[0], manikinManager.HasInfantManikin());
                    break;

                case "ResetSettingToDefault":
                    returnValue = ResetSettingsToDefault(manikinManager.HasInfantManikin());
                    break;

                case "GetNumberOfConnectedManikins":
                    returnValue = GetNumberOfConnectedManikins();
                    break;

                case "GetManikinType":
                    returnValue = GetManikinType((double)call.Arguments[0]);
                    break;

                case "GetManikinVariant":
                    returnValue = GetManikinVariant((double)call.Arguments[0]);
                    break;
                case "GetManikinUserDefinedName":
                    returnValue = GetManikinUserDefinedName((double)call.Arguments[0]);
                    break;

            }//switch
                #endregion

            // Send the return value to the calling movie
            f_in_box__control1.FlashMethod_SetReturnValue(
                ExternalInterfaceSerializer.EncodeResult(returnValue));

        }

        //-----------------------------------------------------------------
        // The actions that can be called from flash

        // Is flash ready
        private object IsFlashReady()
        {
            // Lets the movie ask whether its file was loaded. This is appReady, not swfReady.
            return appReady;
        }

        // Flash is ready
        private string SetSWFIsReady()
        {
            // The movie's ready signal. From now on the wrapper callbacks push data into Flash,
            // and the movie receives the executable directory in reply.
            swfReady = true;
            return AssemblyDirectory;
        }

        private void StartPractice()
        {
            if (manikinManager != null)
            {
                manikinManager.StartPractice();
            }
        }

        /// <summary>
        /// The id from Flash is truncated to int, so 2.0 becomes 2. Returns null when there is no
        /// wrapper, otherwise whatever StartTest returns.
        /// </summary>
        private object StartTest(double id)
        {
            object returnValue = null;
            if (manikinManager != null)
            {
                returnValue = manikinManager.StartTest((int)id);
            }
            return returnValue;
        }

        private void StopTest(double id)
        {
            if (manikinManager != null)
            {
                manikinManager.StopTest((int)id);
            }
         }

        private void CancelTest(double id)
        {
            if (manikinManager != null)
            {
                manikinManager.CancelTest((int)id);
            }
        }

        private void SaveTest(double id, string name)
        {
            if (manikinManager != null)
            {
                manikinManager.SaveTest((int)id, name);
            }
        }

        private void StartTestAll()
        {
            if (manikinManager != null)
            {
                manikinManager.StartTestAll();
            }
        }

        private void StopTestAll()
        {
            if (manikinManager != null)
            {
                manikinManager.StopTestAll();
            }
        }

        private void CancelTestAll()
        {
            if (manikinManager != null)
            {
                manikinManager.CancelTestAll();
            }
        }

        private void SaveTestAll(object keyNameObj)
        {
            if (manikinManager != null)
            {
                manikinManager.SaveTestAll(keyNameObj);
            }
        }

        private void ExportHighScoreList()
        {
            if (manikinManager != null)
            {
                manikinManager.ExportHighScoreList();
            }
        }

        private void LoadHighScore()
        {
            if (manikinManager != null)
            {
                manikinManager.LoadHighScoreList();
            }
        }

        private void LoadResult(string name, string date, string time)
        {
            if (manikinManager != null)
            {
                manikinManager.LoadCprResult(name, date, time);
            }
        }

        /// <summary>
        /// Returns the wrapper's result to the movie unchanged, or null when there is no wrapper.
        /// </summary>
        private object DeleteHighScoreEntry(string name, string dateStr, string timeStr)
        {
            object returnValue = null;

            if (manikinManager != null)
            {
                returnValue = manikinManager.DeleteHighScoreEntry(name, dateStr, timeStr);
            }

            return returnValue;
        }

        /// <summary>
        /// The list selector arrives from Flash as a double and is truncated to int before it is
        /// passed on.
        /// </summary>
        private void ResetHighScoreList(double listEnum)
        {
            if (manikinManager != null)
            {
                manikinManager.ResetHighScoreList((int)listEnum);
            }
        }

        /// <summary>
        /// Loads the stored settings and checks that they are of the requested kind. If infant
        /// settings were requested but adult ones are stored, or the other way round, the defaults
        /// for the requested kind are returned instead. For example, with infant true and adult
        /// settings stored, ResetSettingsToDefault(true) is returned and tagged "Infant".
        /// </summary>
        private object LoadSettings(bool infant)
        {
            object returnValue = null;

            if (manikinManager != null)
            {
                returnValue = manikinManager.LoadSettings(infant);
                if (!infant)
                {
                    // Check if we want to load infant but got adult
                    if (manikinManager.isInfantSetting())
                    {
                        returnValue = ResetSettingsToDefault(false);
                    }
                }
                else
                {
                    // Check if we want to load adult but got infant
                    if (!manikinManager.isInfantSetting())
                    {
                        returnValue = ResetSettingsToDefault(true);
                    }
                }
            }

            // The wrapper result is handled as a string-keyed dictionary so that a ManikinType
            // entry can be added for the movie. This entry overwrites any value that was already
            // stored.
            Dictionary<String, object> dict = (Dictionary<String, object>) returnValue;

            if (infant)
            {
                dict["ManikinType"] = "Infant";
            }
            else
            {
                dict["ManikinType"] = "Adult";
            }
            
            return returnValue;
        }

        private void SaveSettings(object settingsObj, bool infant)
        {
            if (manikinManager != null)
            {
                manikinManager.SaveSettings(settingsObj, infant);
            }
        }

        private object ResetSettingsToDefault(bool infant)
        {
            object returnValue = null;

            if (manikinManager != null)
            {
                returnValue = manikinManager.ResetSettingsToDefault(infant);
            }

            return returnValue;
        }

        // Info about the manikin(s), for AppStatusWindow
        private int GetNumberOfConnectedManikins()
        {
            // Unlike the action methods, these info getters call the wrapper without a null check.
            return manikinManager.GetNumberOfManikinsConnected();
        }

        private string GetManikinType(double id)
        {
            // A missing type is shown as "?", while a missing user-defined name below becomes an
            // empty string.
            string manikinType = manikinManager.GetManikinInfo((int)id).manikinType;
            if (manikinType == null)
            {
                manikinType = "?";
            }
            return manikinType;
        }

        private string GetManikinVariant(double id)
        {
            string manikinVariant = manikinManager.GetManikinInfo((int)id).manikinVariant;
            if (manikinVariant == null)
            {
                manikinVariant = "?";
            }
            return manikinVariant;
        }

        private string GetManikinUserDefinedName(double id)
        {
            string manikinUserDefinedName = manikinManager.GetManikinInfo((int)id).manikinUserDefinedName;
            if (manikinUserDefinedName == null)
            {
                manikinUserDefinedName = "";
            }
            return manikinUserDefinedName;
        }

        #endregion
       
        /// <summary>
        /// Because of the Conditional attribute, calls to this method are dropped unless the DEBUG
        /// symbol is defined. Even then, the box only appears while doShowDebugMsgBox is true.
        /// </summary>
        [Conditional("DEBUG")]
        public void ShowMessageBox(string str)
        {
            MessageBoxButtons messageButton = MessageBoxButtons.OK;
            MessageBoxIcon icon = MessageBoxIcon.Exclamation;
            if (doShowDebugMsgBox)
            {
                MessageBox.Show(this, str, Text, messageButton, icon);
            }
        }

   }
}
