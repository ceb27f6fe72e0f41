/*
 * Runs a WPF audio control panel with a system tray option. Startup reads command-line switches,
 * exits when another copy is running, picks skin and language folders, wires App methods into
 * GlobalClass delegates and builds the windows. ConfLib supplies the device list, which is
 * filtered by two vendor/product pairs into ValidDeviceList. UpdateEndpointInterface turns the
 * selected device's entries into ordered IEndpointInterface objects, reusing old ones that still
 * match, and LoadEndpointButton and LoadUI place their jack buttons and effect pages. Device,
 * session and default-device messages and ConfLib callbacks go through NotifyRoutine to UIUpdate
 * on the dispatcher, which either syncs the pages in place or queues one UIReload through
 * GlobalClass.
 */
using CommonUIObject;
using ConfLibary;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Xml;

namespace APO_CPL
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        /************************************************************/
        /*                      Private member                      */
        /************************************************************/
        private MainWindow m_MainWindow = null;
        /// <summary>
        /// Each panel or dialog is created on the first LoadMainPanel call and published through
        /// the matching GlobalClass field. Later calls rebuild the same object in place with
        /// MakeUp, so these references stay the same for the life of the app.
        /// </summary>
        private ISkinUIElement m_DlgWnd = null;
        private ISkinUIElement m_DlgAppSetting = null;
        private ISkinUIElement m_PanelPeakMeter = null;
        private ISkinUIElement m_PanelStatus = null;
        private ISkinUIElement m_PanelProfile = null;
        private ISkinUIElement m_DlgWelcomeMsg = null;
        /// <summary>
        /// Held in a field for the whole run so that the delegate given to ConfLib's
        /// RegisterCallbackFunction in RegisterWinProc stays reachable while ConfLib can still call
        /// it.
        /// </summary>
        private pRegCallbackRoutine pRegCallback = null;

        /// <summary>
        /// The /h switch clears this. Even when it is true, the window is shown at startup only if
        /// a valid device with a valid driver was found.
        /// </summary>
        private bool m_FlagShowWindow = true;
        /// <summary>
        /// Set by /i. When a valid device is present at startup, FactoryDefault.xml from the
        /// program folder is then loaded into the effect pages.
        /// </summary>
        private bool m_FlagRestoreFactoryDefault = false;
        private Mutex m_Mutex_ReloadUI = null;
        private object m_CriticalSection_Reload = new object();
        /// <summary>
        /// Maps the key built in LoadEndpointButton (data flow number followed by jack type number)
        /// to the name of the main window resource that is cloned as that endpoint's jack button.
        /// An endpoint whose key is absent gets no button from that method.
        /// </summary>
        private Dictionary<String, String> m_JackItemName = new Dictionary<string, string>();
        private Dictionary<String, String> m_AppSettingProperty = new Dictionary<string, string>();
        /// <summary>
        /// Decides both which render jack types reach GlobalClass.EndpointList and their order in
        /// it. UpdateEndpointInterface keeps only render endpoints whose type is listed here, and
        /// capture endpoints whose type is in m_CaptureDeviceOrder, so a new jack type must be
        /// added here to appear.
        /// </summary>
        private FormFactor[] m_RenderDeviceOrder = {
            FormFactor.Speakers,
            FormFactor.Headphone,
            FormFactor.SPDIF,
            FormFactor.HDMI
        };
        /// <summary>
        /// Capture counterpart of m_RenderDeviceOrder. SPDIF is in both arrays, and the data-flow
        /// check in UpdateEndpointInterface keeps SPDIF input and output apart.
        /// </summary>
        private FormFactor[] m_CaptureDeviceOrder = {
            FormFactor.Mic,
            FormFactor.Line,
            FormFactor.SPDIF,
            FormFactor.StereoMix
        };

        /// <summary>
        /// Makes sure only the first ShowDefaultFrameContent call restores the saved profile. Later
        /// calls, including those after a UIReload, keep the values already in the pages.
        /// </summary>
        private bool m_FirstLoadProfile = true;
        /// <summary>
        /// The id of a registered message is only known at run time, so WndProc compares it after
        /// the switch instead of using it as a case label.
        /// </summary>
        private uint m_WINMM_DEVICECHANGE = ConfLibary.ConfLibary.RegisterWindowMessage("winmm_devicechange");
        /// <summary>
        /// Set by /q and /u. A quitting run still scans for other instances, so that they can be
        /// told to shut down, and then exits itself.
        /// </summary>
        private bool m_IsQuit = false;
        /// <summary>
        /// Set only by /u. It travels as wParam of message 0x401 to other instances, which then
        /// shut down without writing their profile backup.
        /// </summary>
        private bool m_IsClearProfile = false;
        /// <summary>
        /// Cleared by /d, which suppresses the device-missing message box at the end of startup.
        /// </summary>
        private bool m_IsStartupDetectDeviceExist = true;
        /// <summary>
        /// Starts at 1 for this process and goes up by one for each other running instance found in
        /// Application_Startup. Any value above 1 shuts this instance down, and EnumWindowsProc
        /// reads it to choose which message to send.
        /// </summary>
        private int m_AppInstanceCount = 1;
        /// <summary>
        /// Forces a full garbage collection every 5 seconds for the life of the app.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer m_CycleGC;
        /// <summary>
        /// Used both as the device-interface class filter given to RegisterDeviceNotificationW and
        /// to check arrival and removal notices in WndProc.
        /// </summary>
        private Guid KSAudioGUID = new Guid("{6994ad04-93ef-11d0-a3cc-00a0c9223196}");
        /// <summary>
        /// One-shot delayed refresh. WndProc enables it and RefreshUI disables it again when it
        /// fires.
        /// </summary>
        DispatcherTimer m_RefreshUI;
        /// <summary>
        /// A window created only to receive messages. Its handle gets the WndProc hook, the device
        /// notifications and ConfLib's callbacks.
        /// </summary>
        HwndSource m_HandleForWinProc;

        /************************************************************/
        /*                         function                         */
        /************************************************************/
        public App()
        {
            // With explicit shutdown, closing or hiding every window does not end the app. It
            // keeps running, for example in the tray, until Shutdown is called, as in the 0x401
            // branch of WndProc.
            this.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            GlobalClass.IsShutdown = false;
            // Example key: a data flow that converts to 0 with a jack type that converts to 1
            // gives "01" in LoadEndpointButton, which selects the ItemSpeakers resource. Every key
            // is two characters long.
            m_JackItemName.Add("01", "ItemSpeakers");
            m_JackItemName.Add("04", "ItemSPDIFOut");
            m_JackItemName.Add("07", "ItemHP");
            m_JackItemName.Add("09", "ItemHDMI");
            m_JackItemName.Add("12", "ItemMicIn");
            m_JackItemName.Add("13", "ItemLineIn");
            m_JackItemName.Add("14", "ItemSPDIFIn");
            m_JackItemName.Add("18", "ItemStereoMix");

            /* Collect garbage on timer */
            m_CycleGC = new System.Windows.Threading.DispatcherTimer();
            m_CycleGC.Tick += new EventHandler(CycleGCCollect);
            m_CycleGC.IsEnabled = true;
            // The timer is enabled on the line above, before the interval is set. The 5-second
            // interval is already in place when the first tick comes.
            m_CycleGC.Interval = new System.TimeSpan(0, 0, 0, 5, 0);

            /* Refreash UI on timer */
            m_RefreshUI = new System.Windows.Threading.DispatcherTimer();
            m_RefreshUI.Tick += new EventHandler(RefreshUI);
            // Stays off until WndProc enables it for a display change or a power broadcast.
            // RefreshUI turns it off on its first tick, so each enable gives one refresh about 3
            // seconds later.
            m_RefreshUI.IsEnabled = false;
            m_RefreshUI.Interval = new System.TimeSpan(0, 0, 0, 3, 0);

            // Built with default parameters in the constructor, so RegisterWinProc has a handle
            // ready before any UI exists.
            m_HandleForWinProc = new HwndSource(new HwndSourceParameters());
        }

        /// <summary>
        /// Runs when the refresh timer fires. It reloads the device and endpoint lists and queues
        /// at most one skin reload through DialogAppSetting.SkinReloading. While that skin reload
        /// is still waiting, it drops any queued UIReload so that only the skin reload runs.
        /// </summary>
        private void RefreshUI(object sender, EventArgs e)
        {
            // LoadDevice has to come first because UpdateEndpointInterface reads the DevInfoList
            // and ValidDeviceList it fills.
            GlobalClass.LoadDevice();
            GlobalClass.UpdateEndpointInterface();
            if (GlobalClass.ReloadSkinOperation != null)
            {
                if (GlobalClass.ReloadSkinOperation.Status.Equals(DispatcherOperationStatus.Pending))
                {/* If it is pending then up to number of threadpool will make some trouble.          */
                 /* Assume the condition that some threadpool does not create and is not start, then */
                 /* The problem will be occured.                                                      */
                 /* If it is pending then no need to create a new thread to loading skins.            */
                 /* Because the thread is not start, the number of threadpool won't be exhaust        */
                 /* after muliple running this function many times.                                   */
                }
                else
                {
                    // An operation that has already run, is running or was aborted gets replaced.
                    // The new operation is stored so that the next tick and UIUpdate can see it as
                    // pending.
                    GlobalClass.ReloadSkinOperation = this.Dispatcher.BeginInvoke(
                        DispatcherPriority.Normal,
                        new ThreadStart(((DialogAppSetting)m_DlgAppSetting).SkinReloading)
                    );
                }
            }
            else
            {/* First time to reload skin  */
                GlobalClass.ReloadSkinOperation = this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                    new ThreadStart(((DialogAppSetting)m_DlgAppSetting).SkinReloading));
            }

            // ReloadSkinOperation is not null here, because every branch above either assigned it
            // or found it non-null. Abort only removes an operation that is still waiting in the
            // dispatcher queue.
            if (GlobalClass.ReloadSkinOperation.Status.Equals(DispatcherOperationStatus.Pending) &&
                GlobalClass.ReloadUIOperation != null)
            {/* If ui reload function has to waits on threadpool to process it, we don't need it*/
                GlobalClass.ReloadUIOperation.Abort();
            }
            // Turning the timer off makes it one-shot. The next display or power message has to
            // enable it again.
            m_RefreshUI.IsEnabled = false;
        }

        /// <summary>
        /// Runs a forced full collection, waits for finalizers, and then collects again so that
        /// objects released by those finalizers are also reclaimed.
        /// </summary>
        private void CycleGCCollect(object sender, EventArgs e)
        {
            GC.Collect(2, GCCollectionMode.Forced);
            GC.WaitForPendingFinalizers();
            GC.Collect(2, GCCollectionMode.Forced);
        }

        /// <summary>
        /// Called for each window of another instance's first thread. m_AppInstanceCount has
        /// already been raised for that instance, so the first other instance found (count 2) gets
        /// 0x402 to bring its window forward. A /q or /u run, or the third instance onward (count 3
        /// or more), sends 0x401 to shut it down, with wParam 1 when /u asked for the profile to be
        /// cleared. Returning true keeps the enumeration going.
        /// </summary>
        public bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam)
        {
            if (m_IsQuit || m_AppInstanceCount > 2)
            {
                ConfLibary.ConfLibary.SendMessage(hWnd, 0x401, (IntPtr)Convert.ToInt32(m_IsClearProfile), (IntPtr)(0));
            }
            else
            {
                ConfLibary.ConfLibary.SendMessage(hWnd, 0x402, (IntPtr)0, (IntPtr)0);
            }
            return true;
        }
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            Process CurrentProcess = Process.GetCurrentProcess();
            // Switches are matched exactly, in either letter case. Unknown arguments are ignored,
            // and each switch only adds to the others, so "/h /q" sets both flags.
            if (e.Args.Length > 0)
            {
                for (int i = 0; i < e.Args.Length; i++)
                {
                    switch (e.Args[i])
                    {
                        case "/h":          //non-show window after program starts.
                        case "/H":
                            m_FlagShowWindow = false;
                            break;
                        case "/q":          //quit.
                        case "/Q":
                            m_IsQuit = true;
                            break;
                        case "/u":			//Clear profile data and all feature settings.
                        case "/U":
                            m_IsQuit = true;
                            m_IsClearProfile = true;
                            // /u deletes the whole data folder under ALLUSERSPROFILE, including
                            // AppSetting.xml and saved profiles, before other instances are told
                            // to quit. The wParam of 1 then stops them from writing a backup back
                            // into it.
                            String strProfilePath = Environment.GetEnvironmentVariable("ALLUSERSPROFILE") + "\\FaceLift";
                            DirectoryInfo di = new DirectoryInfo(strProfilePath);
                            if (di.Exists == true)
                            {
                                di.Delete(true);
                            }
                            break;
                        case "/d":          //non-detect driver
                        case "/D":
                            m_IsStartupDetectDeviceExist = false;
                            break;
                        case "/i":          //restore all features to install property value
                        case "/I":
                            m_FlagRestoreFactoryDefault = true;
                            break;
                        default:
                            break;
                    }
                }
            }

            // Scans every process to count other running copies of this program and signal their
            // windows.
            Process[] ArrProcess = Process.GetProcesses();
            for (int i = 0; i < ArrProcess.Length; i++)
            {
                ProcessModule MainModule;
                try
                {
                    // Reading another process's MainModule can throw, for example when access is
                    // denied. The catch below skips such processes, as well as modules with no
                    // original file name.
                    MainModule = ArrProcess[i].MainModule;
                    // Matches on the original file name in the version resource, not the process
                    // name, so a renamed executable is still found. The current process is
                    // excluded by its id.
                    if (MainModule.FileVersionInfo.OriginalFilename.Equals("Storm Sirus.exe") && ArrProcess[i].Id != CurrentProcess.Id)
                    {
                        m_AppInstanceCount++;
                        // Only the windows of the other process's first thread are enumerated.
                        // That thread gets a 0x401 or 0x402 message from EnumWindowsProc.
                        ConfLibary.ConfLibary.EnumThreadWindows(
                            (uint)ArrProcess[i].Threads[0].Id,
                            new ConfLibary.ConfLibary.EnumWindowsProc(this.EnumWindowsProc), (IntPtr)(0));
                    }
                }
                catch (Exception)
                {

                }
            }


            // Any other running instance, or /q or /u, ends this one here, before anything is
            // loaded or registered.
            if (m_IsQuit || m_AppInstanceCount > 1)
            {
                System.Windows.Application.Current.Shutdown();
                // Shutdown does not leave this method, so the return is needed to skip the rest of
                // startup.
                return;
            }
            // Sets the working directory to the executable's folder, for example "...\bin\app.exe"
            // becomes "...\bin". The relative skin, lang and profile paths below all resolve
            // against it.
            string CurrentWorkDir = Assembly.GetExecutingAssembly().Location;
            CurrentWorkDir = CurrentWorkDir.Remove(CurrentWorkDir.LastIndexOf('\\'));
            Directory.SetCurrentDirectory(CurrentWorkDir);

            // Two vendor and product id pairs. LoadDevice keeps devices that match either pair,
            // and an empty string in either part of a pair would match any id.
            GlobalClass.VendorId = "0d8c";
            GlobalClass.ProductId = "0102";
            GlobalClass.VendorIdSecond = "2516";
            GlobalClass.ProductIdSecond = "9494";

            // A fixed en-US culture is used to parse numbers stored in settings and XAML tags,
            // such as "0.8" for opacity, whatever the user's regional format.
            GlobalClass.NumberFormatBy_enUS = CultureInfo.GetCultureInfo("en-US");

            /*
             * Linking the shared class with the App class (This class)
             * GlobalClass will given the external object is reachable.
             * */
            GlobalClass.ConfLib = new ConfLibary.ConfLibary();
            // A ConfLib that failed to initialize ends the app with a message, before any window
            // or hook exists.
            if (!((ConfLibary.ConfLibary)GlobalClass.ConfLib).m_isInit)
            {
                System.Windows.MessageBox.Show("This OS version isn't supported.");
                Shutdown();
                return;

            }

            // The GlobalClass lists and delegates are set before any window is built, so the panel
            // and dialog classes reach App methods and shared device lists only through
            // GlobalClass.
            GlobalClass.EndpointList = new ArrayList();
            GlobalClass.DevInfoList = new ArrayList();
            GlobalClass.ValidDeviceList = new ArrayList();
            GlobalClass.UIReload = new pUIReload(this.UIReload);
            GlobalClass.ProfileBackup = new pProfileBackup(this.ProfileBackup);
            GlobalClass.SaveCurrentSettingToProfile = new pSaveCurrentSettingToProfile(this.SaveCurrentSettingToProfile);
            GlobalClass.LoadProfileValue = new pLoadProfileValue(LoadProfileValue);
            GlobalClass.UIUpdate = new pUIUpdate(UIUpdate);
            GlobalClass.ShowDefaultFrameContent = new pShowDefaultFrameContent(this.ShowDefaultFrameContent);
            GlobalClass.UpdateEndpointInterface = new pUpdateEndpointInterface(this.UpdateEndpointInterface);
            GlobalClass.ModifyProfileImagePath = new pModifyProfileImagePath(this.ModifyProfileImagePath);
            // Relative to the working directory set above. ReLoadProfileImagePath and
            // ModifyProfileImagePath rewrite files under this folder.
            GlobalClass.ProfileBasePath = "profile";
            GlobalClass.GlobalMutex = new Mutex();
            // Stored once so that RegisterWinProc removes and adds the same delegate instance.
            GlobalClass.WinProc = new HwndSourceHook(WndProc);
            GlobalClass.PropertyCriticalSection = new object();
            GlobalClass.UILoadCriticalSection = new object();

            GlobalClass.LoadUIStyle = new pLoadUIStyle(LoadUIStyle);
            GlobalClass.LoadDevice = new pLoadDevice(LoadDevice);
            GlobalClass.LoadMainPanel = new pLoadMainPanel(LoadMainPanel);
            GlobalClass.RemoveAllUIComponentFromVisualTree = new pRemoveAllUIComponentFromVisualTree(RemoveAllUIComponentFromVisualTree);
            GlobalClass.LoadUI = new pLoadUI(LoadUI);
            GlobalClass.LoadEndpointButton = new pLoadEndpointButton(LoadEndpointButton);
            GlobalClass.ChangeSelectDevice = new pChangeSelectDevice(ChangeSelectDevice);
            // Must run before the skin, language, device and window choices below, which all read
            // m_AppSettingProperty.
            LoadAppSetting();
            GlobalClass.SkinBasePath = "skin";
            // A saved, non-blank skin name is used when a folder of exactly that name exists under
            // skin. Otherwise the default skin is used and the saved name goes into
            // PreviousSkinName, the old path that ModifyProfileImagePath replaces. A blank or
            // missing setting leaves PreviousSkinName as it was.
            if (m_AppSettingProperty.ContainsKey("Skin"))
            {
                if (!m_AppSettingProperty["Skin"].Trim().Equals(""))
                {
                    GlobalClass.SkinName = m_AppSettingProperty["Skin"];
                    if (SkinFolderExistYesOrNot(GlobalClass.SkinName) == false)
                    {
                        GlobalClass.PreviousSkinName = GlobalClass.SkinName;
                        GlobalClass.SkinName = "FaceLift";
                    }
                }
                else
                {
                    GlobalClass.SkinName = "FaceLift";
                }
            }
            else
            {
                GlobalClass.SkinName = "FaceLift";
            }
            GlobalClass.SkinPath = GlobalClass.SkinBasePath + "\\" + GlobalClass.SkinName + "\\";
            DirectoryInfo DirIsExist = null;
            DirIsExist = new DirectoryInfo(Directory.GetCurrentDirectory() + "\\" + GlobalClass.SkinPath);
            // Checks the full path once more. When the folder is missing, this falls back to the
            // default skin, whose own folder is not checked again.
            if (!DirIsExist.Exists)
            {
                GlobalClass.SkinName = "FaceLift";
                GlobalClass.SkinPath = GlobalClass.SkinBasePath + "\\" + GlobalClass.SkinName + "\\";
            }
            GlobalClass.LanguageBasePath = "lang";
            // A blank MultiLanguage setting means en-US, while a missing key means the OS culture.
            // Any language without a folder directly under lang falls back to en-US.
            if (m_AppSettingProperty.ContainsKey("MultiLanguage"))
            {
                if (!m_AppSettingProperty["MultiLanguage"].Trim().Equals(""))
                {
                    GlobalClass.Language = m_AppSettingProperty["MultiLanguage"];
                }
                else
                {
                    GlobalClass.Language = "en-US";
                }
            }
            else
            {
                GlobalClass.Language = CultureInfo.CurrentCulture.Name;
            }
            GlobalClass.LanguagePath = GlobalClass.LanguageBasePath + "\\" + GlobalClass.Language + "\\";
            DirIsExist = new DirectoryInfo(Directory.GetCurrentDirectory() + "\\" + GlobalClass.LanguagePath);
            // The parent check rejects values that point outside lang or deeper into it. For
            // example "fr-FR\extra" resolves to a folder whose parent is lang\fr-FR rather than
            // lang, so it falls back to en-US even if that folder exists.
            if (!DirIsExist.Exists ||
                !DirIsExist.Parent.FullName.Equals(new DirectoryInfo(Directory.GetCurrentDirectory() + "\\" + GlobalClass.LanguageBasePath).FullName))
            {
                GlobalClass.Language = "en-US";
                GlobalClass.LanguagePath = GlobalClass.LanguageBasePath + "\\" + GlobalClass.Language + "\\";
            }

            // A saved device id is only a preference. UpdateEndpointInterface replaces it with the
            // first valid device when it is not in ValidDeviceList.
            if (m_AppSettingProperty.ContainsKey("AudioDevice"))
            {
                GlobalClass.CurrentDeviceId = m_AppSettingProperty["AudioDevice"];
            }
            m_Mutex_ReloadUI = new Mutex();
            pRegCallback = new pRegCallbackRoutine(NotifyRoutine);
            // The hook and notifications are registered before the first load. Styles, devices and
            // endpoints are then loaded in this order so that LoadMainPanel can build jack buttons
            // from a filled EndpointList.
            RegisterWinProc();
            LoadUIStyle();
            LoadDevice();
            UpdateEndpointInterface();
            LoadMainPanel();
            (Application.Current.Dispatcher).BeginInvoke(DispatcherPriority.Normal, new ThreadStart(((DialogInfo)m_DlgWnd).GetInformationData));
            bool ShowWindowLater = false;
            if (m_AppSettingProperty.ContainsKey("SystemTray"))
            {
                // Only the exact string "1" turns the tray icon on. Any other value turns it off.
                m_MainWindow.m_IsSystemTrayShow = m_AppSettingProperty["SystemTray"].Equals("1");
            }

            // A usable setup needs at least one valid device, at least one endpoint and a valid
            // driver on the first endpoint. The same test gates the default page below, UIReload
            // and message 0x402.
            if (GlobalClass.ValidDeviceList.Count != 0 && GlobalClass.EndpointList.Count != 0 &&
                ((IEndpointInterface)GlobalClass.EndpointList[0]).m_IsValidDriver)
            {
                ShowWindowLater = m_FlagShowWindow;
                if (m_FlagRestoreFactoryDefault)
                {
                    // Uses the program folder path, not the data folder. A missing or unreadable
                    // file makes LoadProfileValue return 1 and is otherwise ignored.
                    LoadProfileValue(CurrentWorkDir + "\\FactoryDefault.xml", null);
                }
                m_MainWindow.ShowSystemTray(m_MainWindow.m_IsSystemTrayShow);
            }

            // The window is shown only when the setup is usable and /h was not given. Otherwise
            // the branch below shows it minimized and hides it right away, so the window is
            // created once without appearing or staying in the taskbar.
            if (ShowWindowLater)
            {
                ((Window)m_MainWindow.m_UI).WindowState = System.Windows.WindowState.Normal;
                ((Window)m_MainWindow.m_UI).Show();
                ((Window)m_MainWindow.m_UI).Activate();
                // The welcome message is queued unless the saved setting is exactly "1". The same
                // state is copied into both the welcome dialog's and the settings dialog's disable
                // check boxes so that they agree.
                if (m_AppSettingProperty.ContainsKey("BtnDisableWelcomeMsg"))
                {
                    if (m_AppSettingProperty["BtnDisableWelcomeMsg"].Equals("1"))
                    {
                        ((CheckBox)GlobalClass.DialogWelcomeMsg.m_UI.FindName("BtnDisableWelcomeMsg")).IsChecked = true;
                        ((CheckBox)GlobalClass.DialogAppSetting.m_UI.FindName("BtnDisableWelcomeMsg")).IsChecked = true;
                    }
                    else
                    {
                        ((CheckBox)GlobalClass.DialogWelcomeMsg.m_UI.FindName("BtnDisableWelcomeMsg")).IsChecked = false;
                        ((CheckBox)GlobalClass.DialogAppSetting.m_UI.FindName("BtnDisableWelcomeMsg")).IsChecked = false;
                        (Application.Current.Dispatcher).BeginInvoke(DispatcherPriority.Normal,
                             new pShowWelcomeDialog(((DialogWelcomeMsg)GlobalClass.DialogWelcomeMsg).ShowWelcomeWindow)
                        );
                    }
                }
                else
                {
                    ((CheckBox)GlobalClass.DialogWelcomeMsg.m_UI.FindName("BtnDisableWelcomeMsg")).IsChecked = false;
                    ((CheckBox)GlobalClass.DialogAppSetting.m_UI.FindName("BtnDisableWelcomeMsg")).IsChecked = false;
                    (Application.Current.Dispatcher).BeginInvoke(DispatcherPriority.Normal,
                        new pShowWelcomeDialog(((DialogWelcomeMsg)GlobalClass.DialogWelcomeMsg).ShowWelcomeWindow)
                    );
                }
            }
            else
            {
                ((Window)(m_MainWindow.m_UI)).ShowInTaskbar = false;
                ((Window)(m_MainWindow.m_UI)).WindowState = System.Windows.WindowState.Minimized;
                ((Window)(m_MainWindow.m_UI)).Show();
                ((Window)(m_MainWindow.m_UI)).Hide();
                ((Window)(m_MainWindow.m_UI)).ShowInTaskbar = true;
            }

            // Runs whether or not a device was found, and builds the menus from whatever
            // EndpointList holds, which may be an empty list.
            LoadUI();
            if (GlobalClass.ValidDeviceList.Count != 0 && GlobalClass.EndpointList.Count != 0)
            {
                if (((IEndpointInterface)GlobalClass.EndpointList[0]).m_IsValidDriver)
                {
                    ShowDefaultFrameContent();
                    if (m_AppSettingProperty.ContainsKey("UITransparent"))
                    {
                        // The stored opacity is parsed with the en-US format, so "0.8" works under
                        // cultures that use a comma as the decimal separator.
                        GlobalClass.MainWindow.m_UI.Opacity = Convert.ToDouble(m_AppSettingProperty["UITransparent"],
                            GlobalClass.NumberFormatBy_enUS.NumberFormat);
                    }
                }
            }
            else
            {
                // With /d, no message is shown when no usable device exists. The app keeps running
                // with its window hidden.
                if (m_IsStartupDetectDeviceExist)
                {
                    DialogMessageBox DlgMsgBox = (DialogMessageBox)GlobalClass.DialogMessageBox;
                    DlgMsgBox.ShowMessageBox(
                        MessageType.DoNotContinue,
                        (String)(System.Windows.Application.Current.Resources["ml_Main_DeviceNotExist"]),
                        m_MainWindow.m_UI);
                }
            }
        }

        /// <summary>
        /// Picks the effect page to show and makes it visible, refreshes it from the driver and
        /// marks its endpoint's jack button. With no current page, the first page of the first
        /// active endpoint that has pages is taken. Otherwise the old selection is found again
        /// among the rebuilt endpoints.
        /// </summary>
        public void ShowDefaultFrameContent()
        {
            IAPOInterface PageInterface = null;
            Button b;
            bool isFound = false;
            // Endpoints are searched in EndpointList order, which UpdateEndpointInterface sorts by
            // jack type, so speakers are tried before headphones and render before capture.
            if (GlobalClass.CurrentSelectedPage == null)
            {
                for (int i = 0; i < GlobalClass.EndpointList.Count; i++)
                {
                    IEndpointInterface tmpEndpointInterface = (IEndpointInterface)GlobalClass.EndpointList[i];
                    if ((tmpEndpointInterface.DevInfo.DeviceState == DEVICESTATE.Active) &&
                        tmpEndpointInterface.m_APOEffects.Count > 0)
                    {
                        PageInterface = (IAPOInterface)(tmpEndpointInterface.m_APOEffects[0]);
                        GlobalClass.CurrentSelectedPage = PageInterface;
                        break;
                    }
                }
            }
            else
            {
                /* reload devices can use this function to update current selected APO page,   */
                /* becuase is can't use the original address as key to update current selected */
                /* APO page,that the original address no longer point to a valid object after */
                /* reload devices.                                                             */
                for (int i = 0; i < GlobalClass.EndpointList.Count; i++)
                {
                    IEndpointInterface tmpEndpointInterface = (IEndpointInterface)GlobalClass.EndpointList[i];
                    /* Holds the spaces where no device exists  */
                    b = (Button)((Panel)tmpEndpointInterface.m_JackButton).Children[0];
                    // Every jack button is reset to MinWidth 0 here, and only the button of the
                    // endpoint that owns the selected page gets MinWidth 1 further down.
                    b.MinWidth = 0;
                    if (isFound == false)
                    {
                        for (int j = 0; j < tmpEndpointInterface.m_APOEffects.Count; j++)
                        {
                            // If no page matches, PageInterface is left as the last page checked,
                            // and that page becomes the selected one made visible below.
                            PageInterface = (IAPOInterface)(tmpEndpointInterface.m_APOEffects[j]);

                            // A page counts as the same one when device id, data flow, endpoint id
                            // and page name all match.
                            if (PageInterface.EndpointObject.DevInfo.DeviceId.Equals(((IAPOInterface)GlobalClass.CurrentSelectedPage).EndpointObject.DevInfo.DeviceId) &&
                                PageInterface.EndpointObject.DevInfo.DataFlow.Equals(((IAPOInterface)GlobalClass.CurrentSelectedPage).EndpointObject.DevInfo.DataFlow) &&
                                PageInterface.EndpointObject.DevInfo.id == ((IAPOInterface)GlobalClass.CurrentSelectedPage).EndpointObject.DevInfo.id &&
                                PageInterface.Name.Equals(((IAPOInterface)GlobalClass.CurrentSelectedPage).Name))
                            {
                                GlobalClass.CurrentSelectedPage = PageInterface;
                                isFound = true;
                                break;
                            }
                        }
                    }
                }
                // Also runs after a match, where it assigns the same page again.
                GlobalClass.CurrentSelectedPage = PageInterface;
            }
            if (PageInterface != null)
            {
                // LoadUI hides every page, so this is the only page that becomes visible. The
                // calls below then pull its current values.
                PageInterface.m_UI.Visibility = Visibility.Visible;
                // CB_EVENT_UPDATE_BY_USER_CLICK asks for a full refresh of the page's values rather
                // than a response to one event.
                PageInterface.GetUIValue(null, GlobalClass.CB_EVENT_UPDATE_BY_USER_CLICK);
                PageInterface.EffectSync(0, GlobalClass.CB_EVENT_UPDATE_BY_USER_CLICK);
                b = (Button)((Panel)PageInterface.EndpointObject.m_JackButton).Children[0];
                b.MinWidth = 1;
            }

            // Only the first call restores Profile.xml from the data folder, which is the file
            // that ProfileBackup writes on exit, power and device events.
            if (m_FirstLoadProfile == true)
            {
                LoadProfileValue(
                    System.Environment.GetEnvironmentVariable("ALLUSERSPROFILE") + "\\FaceLift\\Profile.xml",
                    null);
                m_FirstLoadProfile = false;
            }
        }

        /// <summary>
        /// Attaches WndProc to the hidden window, asks Windows for device-interface notices of the
        /// KSAudioGUID class, and hands the same handle to ConfLib together with NotifyRoutine.
        /// </summary>
        private void RegisterWinProc()
        {
            GlobalClass.MHWND = m_HandleForWinProc;
            // Removing the hook before adding it means a repeated call never leaves WndProc
            // attached twice.
            GlobalClass.MHWND.RemoveHook(GlobalClass.WinProc);
            GlobalClass.MHWND.AddHook(GlobalClass.WinProc);

            DEV_BROADCAST_DEVICEINTERFACE broadcastDeviceInterface;
            broadcastDeviceInterface = new DEV_BROADCAST_DEVICEINTERFACE();
            // The filter limits notifications to the KSAudioGUID interface class. The notification
            // handle returned is not kept.
            broadcastDeviceInterface.dbch_size = 32;
            broadcastDeviceInterface.dbch_devicetype = 5;
            broadcastDeviceInterface.dbch_classguid = KSAudioGUID;
            ConfLibary.ConfLibary.RegisterDeviceNotificationW(GlobalClass.MHWND.Handle, ref broadcastDeviceInterface, 0);

            // ConfLib reports driver events through pRegCallback, which is NotifyRoutine, using
            // this window's handle.
            GlobalClass.ConfLib.RegisterCallbackFunction(pRegCallback, GlobalClass.MHWND.Handle);
        }

        /// <summary>
        /// Shows the window once at zero size, with no taskbar entry and no activation, and then
        /// hides it. The size and taskbar settings stay changed afterwards.
        /// RemoveAllUIComponentFromVisualTree calls this on each window before detaching and
        /// closing it.
        /// </summary>
        private void SilentLoadWindow(Window Wnd)
        {
            Wnd.ShowInTaskbar = false;
            Wnd.ShowActivated = false;
            Wnd.Width = 0;
            Wnd.Height = 0;
            Wnd.Show();
            Wnd.Hide();
        }
        /// <summary>
        /// Closes every dialog and the main window, detaching each one from the visual tree first.
        /// Each object's m_CanClose is true only while its own windows are being closed and is
        /// false again afterwards. The objects stay alive so that LoadMainPanel can rebuild them
        /// with MakeUp.
        /// </summary>
        private void RemoveAllUIComponentFromVisualTree()
        {
            //Close DlgInfo
            m_DlgWnd.m_CanClose = true;
            if (m_DlgWnd.m_UI != null)
            {
                SilentLoadWindow((Window)GlobalClass.DialogWindow.m_UI);
                SilentLoadWindow(((DialogInfo)m_DlgWnd).m_DetailWindow);
                ISkinUIElement.RemoveFromVisualTree(m_DlgWnd.m_UI);
                ISkinUIElement.RemoveFromVisualTree(((DialogInfo)m_DlgWnd).m_DetailWindow);
                ((Window)m_DlgWnd.m_UI).Close();
                ((DialogInfo)m_DlgWnd).m_DetailWindow.Close();
            }
            m_DlgWnd.m_CanClose = false;

            //Close DlgMsg
            DialogMessageBox DlgMsgBox = (DialogMessageBox)GlobalClass.DialogMessageBox;
            DlgMsgBox.m_CanClose = true;
            if (DlgMsgBox.m_UI != null)
            {
                SilentLoadWindow((Window)DlgMsgBox.m_UI);
                ISkinUIElement.RemoveFromVisualTree(DlgMsgBox.m_UI);
                ((Window)DlgMsgBox.m_UI).Close();
            }
            DlgMsgBox.m_CanClose = false;

            //Close PanelProfile
            m_PanelProfile.m_CanClose = true;
            if (m_PanelProfile.m_UI != null)
            {
                SilentLoadWindow(((PanelProfile)m_PanelProfile).m_NewProfileWindow);
                SilentLoadWindow(((PanelProfile)m_PanelProfile).m_DeleteProfileWindow);
                ISkinUIElement.RemoveFromVisualTree(((PanelProfile)m_PanelProfile).m_NewProfileWindow);
                ISkinUIElement.RemoveFromVisualTree(((PanelProfile)m_PanelProfile).m_DeleteProfileWindow);
                ((PanelProfile)m_PanelProfile).m_NewProfileWindow.Close();
                ((PanelProfile)m_PanelProfile).m_DeleteProfileWindow.Close();
            }
            m_PanelProfile.m_CanClose = false;

            //Close DlgAppeSetting
            m_DlgAppSetting.m_CanClose = true;
            if (m_DlgAppSetting.m_UI != null)
            {
                SilentLoadWindow((Window)m_DlgAppSetting.m_UI);
                ISkinUIElement.RemoveFromVisualTree(m_DlgAppSetting.m_UI);
                ((Window)m_DlgAppSetting.m_UI).Close();
            }
            m_DlgAppSetting.m_CanClose = false;

            //Close DlgWelcomeMsg
            m_DlgWelcomeMsg.m_CanClose = true;
            if (m_DlgWelcomeMsg.m_UI != null)
            {
                SilentLoadWindow((Window)m_DlgWelcomeMsg.m_UI);
                ISkinUIElement.RemoveFromVisualTree(m_DlgWelcomeMsg.m_UI);
                ((Window)m_DlgWelcomeMsg.m_UI).Close();
            }
            m_DlgWelcomeMsg.m_CanClose = false;

            //Close MainWindow
            m_MainWindow.m_CanClose = true;
            if (m_MainWindow.m_UI != null)
            {
                if (m_MainWindow.m_SystemTray != null)
                {
                    m_MainWindow.m_SystemTray.Visible = false;
                }
                // Records whether the main window was visible before it is closed, so that state
                // is available once the window is rebuilt.
                m_MainWindow.m_IsWindowShow = (m_MainWindow.m_UI.Visibility == Visibility.Visible);
                SilentLoadWindow((Window)m_MainWindow.m_UI);
                ISkinUIElement.RemoveFromVisualTree(m_MainWindow.m_UI);
                ((Window)m_MainWindow.m_UI).Close();
            }
            m_MainWindow.m_CanClose = false;
        }

        /*******************************************************************/
        /* Function: LoadEndpointButton
         *                                                                 */
        /* Description:                                                    */
        /*     Initializing all device's jack button.                      */
        /*                                                                 */
        /* Arguement:                                                      */
        /*     void                                                        */
        /* Return Value:                                                   */
        /*     void                                                        */
        /*******************************************************************/
        public void LoadEndpointButton()
        {
            // Assigns a freshly cloned jack button to each endpoint whose key is in
            // m_JackItemName. It has to run after MainWindow.MakeUp, because the templates come
            // from the main window's resources.
            for (int i = 0; i < GlobalClass.EndpointList.Count; i++)
            {
                IEndpointInterface EndpointInterface = (IEndpointInterface)GlobalClass.EndpointList[i];
                // Example: data flow 1 and jack type 2 give "12", which maps to ItemMicIn. Jack
                // type 0 puts '0' in the second character and is skipped. A jack type of two
                // digits gives a three-character key, which no entry matches.
                string tableKey = Convert.ToInt32(EndpointInterface.DevInfo.DataFlow, GlobalClass.NumberFormatBy_enUS.NumberFormat).ToString()+
                                  Convert.ToInt32(EndpointInterface.DevInfo.JackType, GlobalClass.NumberFormatBy_enUS.NumberFormat).ToString();
                if (!tableKey[1].Equals('0') && m_JackItemName.ContainsKey(tableKey))  
                {
                    string jackName = m_JackItemName[tableKey];
                    // A clone is used so that each endpoint gets its own button tree, even when
                    // two endpoints share a template.
                    EndpointInterface.m_JackButton = (FrameworkElement)ISkinUIElement.CloneUIObject(m_MainWindow.m_UI.Resources[jackName]);
                    // The tag is device id, data-flow number and endpoint id joined together.
                    // LoadUI copies it to the popup grid so that the popup and the jack button can
                    // be paired.
                    EndpointInterface.m_JackButton.Tag = EndpointInterface.DevInfo.DeviceId +
                                                Convert.ToInt32(EndpointInterface.DevInfo.DataFlow, GlobalClass.NumberFormatBy_enUS.NumberFormat).ToString() +
                                                EndpointInterface.DevInfo.id;
                    Button b = (Button)((Panel)EndpointInterface.m_JackButton).Children[0];
                    // The tooltip combines the label kept in the template button's Tag with the
                    // endpoint's friendly name.
                    EndpointInterface.m_JackButton.ToolTip = (String)b.Tag + " ( " + EndpointInterface.m_FriendlyName + " )";
                }
            }
        }

        /// <summary>
        /// Creates each panel and dialog on the first call and registers it in GlobalClass, then
        /// rebuilds all of them with MakeUp on every call. The message box is built before the
        /// others, and the main window after the settings dialog. The jack buttons follow last
        /// because they clone the main window's resources.
        /// </summary>
        private void LoadMainPanel()
        {
            if (m_DlgWnd == null)
            {
                m_DlgWnd = new DialogInfo();
                GlobalClass.DialogWindow = m_DlgWnd;
            }

            m_DlgWnd.MakeUp();

            if (m_MainWindow == null)
            {
                m_MainWindow = new MainWindow();
                GlobalClass.MainWindow = m_MainWindow;
            }

            if (GlobalClass.DialogMessageBox == null)
            {
                GlobalClass.DialogMessageBox = new DialogMessageBox();
            }

            DialogMessageBox DlgMsgBox = (DialogMessageBox)GlobalClass.DialogMessageBox;
            DlgMsgBox.MakeUp();

            if (m_PanelPeakMeter == null)
            {
                m_PanelPeakMeter = new PanelPeakMeter();
                GlobalClass.PeakMeterPanel = m_PanelPeakMeter;
            }

            m_PanelPeakMeter.MakeUp();

            if (m_PanelStatus == null)
            {
                m_PanelStatus = new PanelStatus();
                GlobalClass.StatusPanel = m_PanelStatus;
            }
            m_PanelStatus.MakeUp();
            // The status panel is filled with CB_EVENT_FIRST_LOAD as soon as it is built, before
            // the other panels exist.
            m_PanelStatus.GetUIValue(null, GlobalClass.CB_EVENT_FIRST_LOAD);

            if (m_PanelProfile == null)
            {
                m_PanelProfile = new PanelProfile();
                GlobalClass.ProfilePanel = m_PanelProfile;
            }
            m_PanelProfile.MakeUp();

            if (m_DlgWelcomeMsg == null)
            {
                m_DlgWelcomeMsg = new DialogWelcomeMsg();
                GlobalClass.DialogWelcomeMsg = m_DlgWelcomeMsg;
            }
            m_DlgWelcomeMsg.MakeUp();

            if (m_DlgAppSetting == null)
            {
                m_DlgAppSetting = new DialogAppSetting();
                GlobalClass.DialogAppSetting = m_DlgAppSetting;
            }

            m_DlgAppSetting.MakeUp();
            m_MainWindow.MakeUp();
            LoadEndpointButton();
            // Refreshing with CB_EVENT_FIRST_LOAD reads every value into the main window after it
            // is rebuilt.
            m_MainWindow.GetUIValue(null, GlobalClass.CB_EVENT_FIRST_LOAD);
        }

        /// <summary>
        /// Reads AppSetting.xml from the data folder into m_AppSettingProperty as raw strings.
        /// Callers compare them directly, for example "1" for SystemTray.
        /// </summary>
        private void LoadAppSetting()
        {
            XmlDocument AppSettings = new XmlDocument();
            // With a null resolver, no external DTDs or entities are fetched while loading.
            AppSettings.XmlResolver = null;
            XmlNodeList AppSettingRoot = null;


            try
            {
                // A missing or malformed file returns here with the dictionary empty, so every
                // caller falls back to its default.
                AppSettings.Load(Environment.GetEnvironmentVariable("ALLUSERSPROFILE") + "\\FaceLift\\AppSetting.xml");
                AppSettingRoot = AppSettings.GetElementsByTagName("AppSetting");
            }
            catch (Exception)
            {
                return;
            }

            // Every element under the first AppSetting element must carry UIName and Value. A
            // repeated UIName keeps the last value; a file without AppSetting gives the defaults.
            if (AppSettingRoot.Count == 0)
            {
                return;
            }
            for (int i = 0; i < AppSettingRoot[0].ChildNodes.Count; i++)
            {
                if (AppSettingRoot[0].ChildNodes[i].NodeType != XmlNodeType.Element)
                {
                    continue;
                }
                // Non-element children such as comments are skipped above. Each element needs both
                // attributes, or GetNamedItem returns null and reading Value throws, which nothing
                // in this method catches.
                String ValueFromXml = AppSettingRoot[0].ChildNodes[i].Attributes.GetNamedItem("Value").Value;
                String XmlName = AppSettingRoot[0].ChildNodes[i].Attributes.GetNamedItem("UIName").Value;
                m_AppSettingProperty[XmlName] = ValueFromXml;
            }
        }

        /* Function: LoadDevice
         *      - Load device add fill into DevInfoList
         * 	 Return Value
         * 	   0 = Successful.
         * 	   1 = No such vendor or product id device
         *     3 = Exception occurred.
         * 
         */
        private int LoadDevice()
        {
            int ret = 0;
            try
            {
                // DevInfoList holds one entry per endpoint from ConfLib, and ValidDeviceList holds
                // the device id strings that pass the vendor and product filters. Both are cleared
                // first, so a failure leaves them empty or partly filled.
                GlobalClass.DevInfoList.Clear();
                ret = GlobalClass.ConfLib.GetDeviceList(ref GlobalClass.DevInfoList);
                GlobalClass.ValidDeviceList.Clear();


                /* Filtering out anything that does not match the first vendor and product id */
                for (int i = 0; i < GlobalClass.DevInfoList.Count; i++)
                {
                    DEVICEINFO tmpDeviceInfo = (DEVICEINFO)GlobalClass.DevInfoList[i];
                    // Example with vendor "abcd" and product "1234": an id containing
                    // "\vid_abcd&pid_1234&" or "ven_abcd&dev_1234&" passes. The trailing "&" keeps
                    // "1234" from matching inside a longer product id such as "12345".
                    if (
                        (GlobalClass.VendorId.Equals("") || (tmpDeviceInfo.DeviceId.IndexOf("\\vid_" + GlobalClass.VendorId + "&") != -1 ||
                        tmpDeviceInfo.DeviceId.IndexOf("ven_" + GlobalClass.VendorId + "&") != -1)) &&
                        (GlobalClass.ProductId.Equals("") || (tmpDeviceInfo.DeviceId.IndexOf("&pid_" + GlobalClass.ProductId + "&") != -1 ||
                        tmpDeviceInfo.DeviceId.IndexOf("&dev_" + GlobalClass.ProductId + "&") != -1))
                   )
                    {
                        // A device with several endpoints appears many times in DevInfoList but
                        // only once here, and in first-seen order, so ValidDeviceList[0] is the
                        // first matching device.
                        if (GlobalClass.ValidDeviceList.Contains(tmpDeviceInfo.DeviceId) == false)
                        {
                            GlobalClass.ValidDeviceList.Add(tmpDeviceInfo.DeviceId);
                        }
                    }
                }

                    /* Filtering out anything that does not match the second vendor and product id */
                for (int i = 0; i < GlobalClass.DevInfoList.Count; i++)
                {
                    DEVICEINFO tmpDeviceInfo = (DEVICEINFO)GlobalClass.DevInfoList[i];
                    if (
                        (GlobalClass.VendorIdSecond.Equals("") || (tmpDeviceInfo.DeviceId.IndexOf("\\vid_" + GlobalClass.VendorIdSecond + "&") != -1 ||
                        tmpDeviceInfo.DeviceId.IndexOf("ven_" + GlobalClass.VendorIdSecond + "&") != -1)) &&
                        (GlobalClass.ProductIdSecond.Equals("") || (tmpDeviceInfo.DeviceId.IndexOf("&pid_" + GlobalClass.ProductIdSecond + "&") != -1 ||
                        tmpDeviceInfo.DeviceId.IndexOf("&dev_" + GlobalClass.ProductIdSecond + "&") != -1))
                   )
                    {
                        if (GlobalClass.ValidDeviceList.Contains(tmpDeviceInfo.DeviceId) == false)
                        {
                            GlobalClass.ValidDeviceList.Add(tmpDeviceInfo.DeviceId);
                        }
                    }
                }
                // A nonzero result from GetDeviceList still leaves both lists filled and filtered.
                // Only the return value reports the problem.
                if (ret != 0)
                {
                    return 1;
                }
            }
            catch (Exception)
            {/* Another Exception Occurred */
                // Any exception returns 3. Because the lists were cleared first, they may be left
                // partly filled.
                return 3;
            }
            return 0;
        } /* --- LoadDevice (End) --- */

        /// <summary>
        /// Rebuilds GlobalClass.EndpointList for the current device. The old list becomes a pool,
        /// and an endpoint that still matches a device entry by device id, jack type and ExtraInfo
        /// is kept with its buttons and pages. Entries with no match get a new IEndpointInterface.
        /// Endpoints left in the pool are detached from the UI, and the result is sorted by the
        /// order arrays.
        /// </summary>
        public void UpdateEndpointInterface()
        {
            IEndpointInterface EPintf;
            IAPOInterface APOintf;
            DEVICEINFO tmpdi;
            object tmpValue = null;

            // The per-jack info, the jack count and both default indexes are reset first. A jack
            // that is no longer present then ends up as an empty DEVICEINFO and an index of -1.
            GlobalClass.CurrentJackItemCount = 0;
            GlobalClass.CurrentSpeakerDevInfo = new DEVICEINFO();
            GlobalClass.CurrentSpdifOutDevInfo = new DEVICEINFO();
            GlobalClass.CurrentHeadPhoneDevInfo = new DEVICEINFO();
            GlobalClass.CurrentMicInDevInfo = new DEVICEINFO();
            GlobalClass.CurrentLineInDevInfo = new DEVICEINFO();
            GlobalClass.CurrentSpdifInDevInfo = new DEVICEINFO();
            GlobalClass.DefaultRenderDevIndex = -1;
            GlobalClass.DefaultCaptureDevIndex = -1;

            if (GlobalClass.ValidDeviceList.Count == 0)
            { // Do something when no valid device is detected.
                GlobalClass.CurrentDeviceId = "";
            }
            else // Do something when one or more valid devices are detected.
            {
                // Default to first valid device if no saved device ID, or the saved ID is invalid
                if (GlobalClass.CurrentDeviceId.Equals("") == false)
                {
                    if (GlobalClass.ValidDeviceList.Contains(GlobalClass.CurrentDeviceId) == false)
                        GlobalClass.CurrentDeviceId = (String)(GlobalClass.ValidDeviceList[0]);
                }
                else
                {                                    // default to the first valid driver
                    GlobalClass.CurrentDeviceId = (String)(GlobalClass.ValidDeviceList[0]);
                }
            }

            // The previous list is kept under another name. Matches are taken out of it, so only
            // endpoints with no counterpart remain in it at the end.
            ArrayList unusedEndpoints = GlobalClass.EndpointList;
            GlobalClass.EndpointList = new ArrayList();

            bool newInterface = false;
            int endpointIndex = 0;
            for (int j = 0; j < GlobalClass.DevInfoList.Count; j++)
            {
                tmpdi = (DEVICEINFO)GlobalClass.DevInfoList[j];
                newInterface = false;
                // Only entries of the current device with a nonzero jack type become endpoints.
                // Other valid devices are kept in ValidDeviceList but get no endpoints.
                if ((GlobalClass.ValidDeviceList.Contains(tmpdi.DeviceId) == true && GlobalClass.CurrentDeviceId.Equals(tmpdi.DeviceId))
                    && (int)tmpdi.JackType != 0)
                {
                    if (tmpdi.JackType == FormFactor.Speakers)
                    {
                        GlobalClass.CurrentSpeakerDevInfo = tmpdi;
                    }
                    if (tmpdi.JackType == FormFactor.SPDIF && tmpdi.DataFlow == EDataFlow.eRender)
                    {
                        GlobalClass.CurrentSpdifOutDevInfo = tmpdi;
                    }
                    if (tmpdi.JackType == FormFactor.Headphone)
                    {
                        GlobalClass.CurrentHeadPhoneDevInfo = tmpdi;
                    }
                    if (tmpdi.JackType == FormFactor.Mic)
                    {
                        GlobalClass.CurrentMicInDevInfo = tmpdi;
                    }
                    if (tmpdi.JackType == FormFactor.Line && tmpdi.DataFlow == EDataFlow.eCapture)
                    {
                        GlobalClass.CurrentLineInDevInfo = tmpdi;
                    }
                    if (tmpdi.JackType == FormFactor.SPDIF && tmpdi.DataFlow == EDataFlow.eCapture)
                    {
                        GlobalClass.CurrentSpdifInDevInfo = tmpdi;
                    }

                    GlobalClass.GetPropertyValue(tmpdi, "DefaultDeviceControl", new object[] { (int)ERole.eMultimedia },
                                                 ref tmpValue, typeof(int), 0, false);

                    // A value of 1 marks the default device for the multimedia role. The indexes
                    // stored are positions in DevInfoList, not in EndpointList.
                    if ((int)tmpValue == 1)
                    {
                        if (tmpdi.DataFlow == EDataFlow.eRender)
                        {
                            GlobalClass.DefaultRenderDevIndex = j;
                        }
                        else
                        {
                            GlobalClass.DefaultCaptureDevIndex = j;
                        }
                    }
                    GlobalClass.CurrentJackItemCount++;
                    // Searched from the end, so the last matching pooled endpoint is reused. A
                    // non-null ExtraInfo must be equal on both sides, while a null one only
                    // matches another null.
                    for (endpointIndex = unusedEndpoints.Count - 1; endpointIndex > -1; endpointIndex--)
                    {
                        EPintf = (IEndpointInterface)unusedEndpoints[endpointIndex];
                        if (tmpdi.DeviceId.Equals(EPintf.DevInfo.DeviceId) &&
                            tmpdi.JackType.Equals(EPintf.DevInfo.JackType))
                        {
                            if (tmpdi.ExtraInfo != null)
                            {
                                if (tmpdi.ExtraInfo.Equals(EPintf.DevInfo.ExtraInfo))
                                {
                                    EPintf.DevInfo = tmpdi;
                                    newInterface = true;
                                    break;
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                if (EPintf.DevInfo.ExtraInfo == null)
                                {
                                    EPintf.DevInfo = tmpdi;
                                    newInterface = true;
                                    break;
                                }
                            }
                        }
                    }

                    // When nothing matched, the loop ends with endpointIndex at -1 and
                    // newInterface false, so the index is used only after a match.
                    if (newInterface)
                    {
                        GlobalClass.EndpointList.Add(unusedEndpoints[endpointIndex]);
                        unusedEndpoints.RemoveAt(endpointIndex);
                    }
                    else
                    {
                        EPintf = new IEndpointInterface(tmpdi);
                        GlobalClass.EndpointList.Add(EPintf);
                    }
                }
            }

            //If still some remaining endpoints is here, Mark them as unused and free it's memory space.
            for (int j = unusedEndpoints.Count - 1; j > -1; j--)
            {
                EPintf = (IEndpointInterface)unusedEndpoints[j];
                // For pooled endpoints that were not reused, the click handlers added in LoadUI
                // are removed before the button is detached. This code expects Children[0] to be a
                // Button and Children[1] a RadioButton.
                if (EPintf.m_JackButton != null)
                {
                    if (((Panel)EPintf.m_JackButton).Children.Count != 0)
                    {
                        Button b = (Button)((Panel)EPintf.m_JackButton).Children[0];
                        RadioButton r = (RadioButton)((Panel)EPintf.m_JackButton).Children[1];

                        b.Click -= m_MainWindow.JackButton_Click;
                        b.MouseRightButtonUp -= m_MainWindow.JackButton_RightClick;
                        r.Click -= m_MainWindow.JackDefaultDeviceButtons_Click;
                    }
                    ISkinUIElement.RemoveFromVisualTree(EPintf.m_JackButton);
                }
                // Each page of a dropped endpoint is removed from the visual tree, together with
                // its TitleBtn resource, and then dropped from the endpoint.
                for (int k = (EPintf.m_APOEffects.Count - 1); k > -1; k--)
                {
                    APOintf = (IAPOInterface)EPintf.m_APOEffects[k];
                    ISkinUIElement.RemoveFromVisualTree(APOintf.m_UI);
                    ISkinUIElement.RemoveFromVisualTree((FrameworkElement)APOintf.m_UI.Resources["TitleBtn"]);
                    EPintf.m_APOEffects.RemoveAt(k);
                    APOintf = null;
                }
                unusedEndpoints.RemoveAt(j);
            }

            //Order EndpointList with specific jacktype
            ArrayList arrayEndpoints = new ArrayList();
            // Example: endpoints found in the order Mic in, Speakers out, Headphone out end up as
            // Speakers, Headphone, Mic. Endpoints of the same type keep their relative order.
            for (int i = 0; i < m_RenderDeviceOrder.Length; i++)
            {
                for (int j = 0; j < GlobalClass.EndpointList.Count; j++)
                {
                    EPintf = (IEndpointInterface)GlobalClass.EndpointList[j];
                    if (EPintf.DevInfo.DataFlow.Equals(EDataFlow.eRender) &&
                        EPintf.DevInfo.JackType.Equals(m_RenderDeviceOrder[i]))
                    {
                        arrayEndpoints.Add(EPintf);
                    }
                }
            }
            for (int i = 0; i < m_CaptureDeviceOrder.Length; i++)
            {
                for (int j = 0; j < GlobalClass.EndpointList.Count; j++)
                {
                    EPintf = (IEndpointInterface)GlobalClass.EndpointList[j];
                    if (EPintf.DevInfo.DataFlow.Equals(EDataFlow.eCapture) &&
                        EPintf.DevInfo.JackType.Equals(m_CaptureDeviceOrder[i]))
                    {
                        arrayEndpoints.Add(EPintf);
                    }
                }
            }
            GlobalClass.EndpointList = arrayEndpoints;
        } /* --- UpdateEndpointInterface (End) --- */

        /// <summary>
        /// Replaces the application's resources with the chosen skin's XAML dictionaries and then
        /// the language strings. Returns 2 when the skin has no Res_Shared.xaml and 0 otherwise.
        /// Callers must have set SkinName and LanguagePath first.
        /// </summary>
        private int LoadUIStyle()
        {
            DirectoryInfo DirSkin = null;
            FileInfo[] FileSkin = null;
            // Everything merged before is dropped, so a new skin or language does not mix with the
            // old one.
            this.Resources.MergedDictionaries.Clear();
            this.Resources.Clear();

            DirSkin = new DirectoryInfo(Directory.GetCurrentDirectory() + "\\" + GlobalClass.SkinBasePath + "\\" + GlobalClass.SkinName); //  path: <APP_ROOT>\\skin\\<SkinName>
            if (DirSkin == null)
            {
                return 1;
            }


            // Res_Shared.xaml is merged first. In WPF, a dictionary merged later wins on a
            // duplicate key, so the other Res_ files can override shared entries.
            FileSkin = DirSkin.GetFiles("Res_Shared.xaml");
            if (FileSkin == null || FileSkin.Length == 0)
            {
                return 2;
            }

            ResourceDictionary ResDic;
            ResDic = (ResourceDictionary)ISkinUIElement.LoadUIFromXAML(FileSkin[0].FullName);
            if (ResDic != null)
            {
                this.Resources.MergedDictionaries.Add(ResDic);
                ResDic = null;
            }

            FileSkin = null;
            FileSkin = DirSkin.GetFiles("Res_*.xaml");
            for (int i = 0; i < FileSkin.Length; i++)
            {
                // Res_Shared.xaml also matches the Res_*.xaml pattern, so it is skipped here to
                // avoid merging it twice.
                if (FileSkin[i].Name == "Res_Shared.xaml")
                    continue;
                ResDic = (ResourceDictionary)ISkinUIElement.LoadUIFromXAML(FileSkin[i].FullName);
                if (ResDic != null)
                {
                    this.Resources.MergedDictionaries.Add(ResDic);
                    ResDic = null;
                }
            } //end for


            // The language file comes last, so its strings win over any skin key with the same
            // name. When it fails to load, the file in lang\en is tried, and with neither file the
            // strings are simply missing.
            ResDic = (ResourceDictionary)ISkinUIElement.LoadUIFromXAML(GlobalClass.LanguagePath + "common.xaml");
            if (ResDic == null)
            {//No localized file
                ResDic = (ResourceDictionary)ISkinUIElement.LoadUIFromXAML(GlobalClass.LanguageBasePath + "\\en\\common.xaml");
            }
            if (ResDic != null)
            {
                System.Windows.Application.Current.Resources.MergedDictionaries.Add(ResDic);
            }
            ResDic = null;
            return 0;
        }

        /// <summary>
        /// Rebuilds the jack menu, the per-jack popup grids and the page area from EndpointList.
        /// Each endpoint gets one menu row, and each supported page gets a title button in a grid
        /// that fills columns of up to JackPopupMenuMaximumRows rows. Every page is placed hidden
        /// in FrameContent, so ShowDefaultFrameContent must run afterwards to show one.
        /// </summary>
        private void LoadUI()
        {
            Grid JackMenu = (Grid)GlobalClass.MainWindow.m_UI.FindName("JackMenu");
            Grid FrameContent = (Grid)GlobalClass.MainWindow.m_UI.FindName("FrameContent");
            Grid PJackPopupMenuContent = (Grid)GlobalClass.MainWindow.m_UI.FindName("PJackPopupMenuContent");
            // The row limit and the button heights are read from the main window's resources and
            // Tag values, so each skin controls the layout.
            double JackPopupMenuMaximumRows = (double)GlobalClass.MainWindow.m_UI.Resources["JackPopupMenuMaximumRows"];
            Grid tmpGrid = null;
            RowDefinition tmpRow = null;
            ColumnDefinition tmpColumn = null;
            double BtnHeight = Convert.ToDouble(JackMenu.Tag, GlobalClass.NumberFormatBy_enUS.NumberFormat);
            int count = 0;


            // All three containers are emptied first, so calling this again does not duplicate
            // rows or children.
            JackMenu.Children.Clear();
            JackMenu.RowDefinitions.Clear();
            FrameContent.Children.Clear();
            PJackPopupMenuContent.Children.Clear();
            int RootButtonCounter = 0;
            for (int i = 0; i < GlobalClass.EndpointList.Count; i++)
            {
                IEndpointInterface EndpointInterface = (IEndpointInterface)GlobalClass.EndpointList[i];
                Button btn = (Button)((Panel)EndpointInterface.m_JackButton).Children[0];
                RadioButton rbtn = (RadioButton)((Panel)EndpointInterface.m_JackButton).Children[1];


                // These handlers are added on every call. UpdateEndpointInterface removes them
                // only for endpoints it drops.
                btn.Click += m_MainWindow.JackButton_Click;
                btn.MouseRightButtonUp += m_MainWindow.JackButton_RightClick;
                rbtn.Click += m_MainWindow.JackDefaultDeviceButtons_Click;


                tmpRow = new RowDefinition();
                tmpRow.Height = new GridLength(BtnHeight);
                JackMenu.RowDefinitions.Add(tmpRow);

                JackMenu.Children.Add(EndpointInterface.m_JackButton);
                Grid.SetRow(EndpointInterface.m_JackButton, RootButtonCounter++);

                Grid PopupMenuContentExpander = new Grid();
                count = 0;
                for (int j = 0; j < EndpointInterface.m_APOEffects.Count; j++)
                {
                    IAPOInterface APOInterface = (IAPOInterface)EndpointInterface.m_APOEffects[j];
                    if (APOInterface.IsSupported(EndpointInterface.DevInfo))
                    {
                        // A reused page keeps its title button, so the handler is removed before
                        // it is added and stays attached once.
                        APOInterface.m_TitleBtn.Click -= m_MainWindow.JackPopupMenu_Click;
                        APOInterface.m_TitleBtn.Click += m_MainWindow.JackPopupMenu_Click;
                        // Example with a maximum of 3 rows and 5 supported pages: columns are
                        // added at count 0 and 3, rows at counts 0, 1 and 2. The fifth page (count
                        // 4) goes to row 1, column 1.
                        if (count % JackPopupMenuMaximumRows == 0) // 0%x=0 1st,2,3, x+1 4th, x+2 5th, x+3 6th
                        {
                            tmpColumn = new ColumnDefinition();
                            PopupMenuContentExpander.ColumnDefinitions.Add(tmpColumn);
                        }

                        if (count % JackPopupMenuMaximumRows >= PopupMenuContentExpander.RowDefinitions.Count)
                        {
                            tmpRow = new RowDefinition();
                            // Each popup row is as tall as the popup content's Tag value plus its
                            // MinHeight.
                            tmpRow.Height = new GridLength(Convert.ToDouble(PJackPopupMenuContent.Tag, GlobalClass.NumberFormatBy_enUS.NumberFormat) + PJackPopupMenuContent.MinHeight);
                            PopupMenuContentExpander.RowDefinitions.Add(tmpRow);
                        }

                        // A WPF element can have only one parent, so a reused title button or page
                        // is taken out of its old grid before it is added to the new one.
                        tmpGrid = (Grid)APOInterface.m_TitleBtn.Parent;

                        if (tmpGrid != null)
                        {
                            if (tmpGrid.Children.Contains(APOInterface.m_TitleBtn))
                            {
                                tmpGrid.Children.Remove(APOInterface.m_TitleBtn);
                            }
                            tmpGrid = null;
                        }
                        PopupMenuContentExpander.Children.Add(APOInterface.m_TitleBtn);
                        Grid.SetRow(APOInterface.m_TitleBtn, count % (int)JackPopupMenuMaximumRows);
                        Grid.SetColumn(APOInterface.m_TitleBtn, (int)Math.Floor((double)count / JackPopupMenuMaximumRows));

                        APOInterface.m_UI.SetValue(Grid.VisibilityProperty, System.Windows.Visibility.Hidden);
                        tmpGrid = (Grid)APOInterface.m_UI.Parent;
                        if (tmpGrid != null && tmpGrid.Children.Contains(APOInterface.m_UI))
                        {
                            tmpGrid.Children.Remove(APOInterface.m_UI);
                        }
                        FrameContent.Children.Add(APOInterface.m_UI);
                        count++;
                    }
                }
                PopupMenuContentExpander.Tag = EndpointInterface.m_JackButton.Tag;
                // The popup height is rows times the first row's height, which works because every
                // row gets the same height above.
                if (PopupMenuContentExpander.RowDefinitions.Count != 0)
                    PopupMenuContentExpander.Height = PopupMenuContentExpander.RowDefinitions.Count * PopupMenuContentExpander.RowDefinitions[0].Height.Value;

                PJackPopupMenuContent.Children.Add(PopupMenuContentExpander);
                // A jack whose device is not active stays in the menu but disabled, so its pages
                // cannot be opened.
                if (EndpointInterface.DevInfo.DeviceState != DEVICESTATE.Active)
                { //Modify for not display apo when adaptor disable
                    EndpointInterface.m_JackButton.IsEnabled = false;
                }
                else
                {
                    EndpointInterface.m_JackButton.IsEnabled = true;
                }

            } //end for
            // The height comes from CurrentJackItemCount set in UpdateEndpointInterface, not from
            // the number of rows added here.
            JackMenu.Height = GlobalClass.CurrentJackItemCount * BtnHeight;

            return;
        } /* --- LoadUI (Ending) --- */

        /*
             * NotifyRoutine
             * Type = 0 Render
             * Type = 1 Capture
             * Id = device id
             */
        public void NotifyRoutine(int Type, int Id, int ComponentType, uint EventId)
        {/* 
             * There are many instance that will call this function, that's
             * why we have to use dispatcher to invoking a delegate that is running on main thead.
             */
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                GlobalClass.UIUpdate, ComponentType, EventId);

        }
        /*
        * Dispatcher merely provides the interface for communicating with a thread.The state of the Dispatcher
        * remains constant, and the Dispatcher methods that can be called from multiple threads are thread-safe.
        * All other operations are not thread-safe.
        *
        */
        /*
        * Function: UIUpdate
        * ComponentType
        *  0 	APO
        *	1	PEM
        *
        */

        public void UIUpdate(int ComponentType, uint EventId)
        {
            // Sync value from driver to effect dialog or panel.
            if ((EventId & 335u) != 0)
            {
                // Every page of every endpoint is synced when EventId shares a bit with 335. Each
                // bit of 15 is also in 335, so an event that leads to a reload has already synced
                // the pages. Example: EventId 1 gives 1 & 335 = 1, a sync, and 1 & 15 = 1, a
                // queued reload.
                for (int i = 0; i < GlobalClass.EndpointList.Count; i++)
                {
                    IEndpointInterface EndpointInterface = (IEndpointInterface)GlobalClass.EndpointList[i];
                    for (int j = 0; j < EndpointInterface.m_APOEffects.Count; j++)
                    {
                        IAPOInterface APOInterface = (IAPOInterface)EndpointInterface.m_APOEffects[j];
                        APOInterface.EffectSync(ComponentType, (int)EventId);
                    }
                }
            }

            if ((EventId & 15u) != 0)
            {
                /* If the routine was call multiple times simutaneously, the system will halt. */
                /* To prevent the case from occurrinng, we use the unique key that provided by DispatcherOperationStatus enum */
                /* If the reload ui function will only enter one time during they are retrieving the unique key,this strategy will solve this problem.*/
                /* If something threads entered NotifyRoutine, we will let them finish their event, we just need one event to reload whole UI.*/
                bool PassPreCondition = true;
                // While a UI reload or a skin reload is still waiting in the queue, a new reload
                // is not queued. A burst of events therefore leads to a single UIReload.
                if (GlobalClass.ReloadUIOperation != null
                    && GlobalClass.ReloadUIOperation.Status.Equals(DispatcherOperationStatus.Pending))
                {
                    PassPreCondition = false;
                }

                if (GlobalClass.ReloadSkinOperation != null
                    && GlobalClass.ReloadSkinOperation.Status.Equals(DispatcherOperationStatus.Pending))
                {
                    PassPreCondition = false;
                }
                if (PassPreCondition)
                {
                    GlobalClass.ReloadUIOperation = this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, GlobalClass.UIReload);
                }
                // Reload events stop here, so the format update, page refresh, default-device
                // search and panel refreshes below do not run for them.
                return;
            }

            if ((EventId & GlobalClass.CB_EVENT_DEVICE_FORMAT) != 0)
            {
                for (int i = 0; i < GlobalClass.EndpointList.Count; i++)
                {
                    IEndpointInterface EndpointInterface = (IEndpointInterface)GlobalClass.EndpointList[i];
                    EndpointInterface.UpdateDeviceFormat();
                }
            }

            // Only the currently selected page is refreshed, because the other pages are hidden.
            if (GlobalClass.CurrentSelectedPage != null)
            {
                IAPOInterface IApoIntf = ((IAPOInterface)GlobalClass.CurrentSelectedPage);
                if (IApoIntf.m_UI != null)
                {
                    IApoIntf.GetUIValue(ComponentType, EventId);
                }
            }

            // This step runs only when EventId is exactly CB_EVENT_DEFAULT_DEVICE, which WndProc
            // sends for the winmm device-change message. Both default indexes are reset to -1 and
            // then searched again among the current device's entries, so -1 afterwards means no
            // default was found for that data flow.
            if (EventId == GlobalClass.CB_EVENT_DEFAULT_DEVICE)
            {
                GlobalClass.DefaultRenderDevIndex = -1;
                GlobalClass.DefaultCaptureDevIndex = -1;
                object value = null;
                for (int i = 0; i < GlobalClass.DevInfoList.Count; i++)
                {
                    DEVICEINFO tmpDevInfo = (DEVICEINFO)GlobalClass.DevInfoList[i];
                    if ((tmpDevInfo.DataFlow != EDataFlow.eCapture) &&
                        tmpDevInfo.DeviceId.Equals(GlobalClass.CurrentDeviceId))
                    {
                        GlobalClass.GetPropertyValue(tmpDevInfo, "DefaultDeviceControl", new
                            object[] { (int)ERole.eMultimedia }, ref value, typeof(int), 0, false);
                        if ((int)value == 1)
                        {
                            GlobalClass.DefaultRenderDevIndex = i;
                        }
                    }
                }

                for (int i = 0; i < GlobalClass.DevInfoList.Count; i++)
                {
                    DEVICEINFO tmpDevInfo = (DEVICEINFO)GlobalClass.DevInfoList[i];
                    if ((tmpDevInfo.DataFlow != EDataFlow.eRender) &&
                        tmpDevInfo.DeviceId.Equals(GlobalClass.CurrentDeviceId))
                    {
                        GlobalClass.GetPropertyValue(tmpDevInfo, "DefaultDeviceControl", new
                            object[] { (int)ERole.eMultimedia }, ref value, typeof(int), 0, false);
                        if ((int)value == 1)
                        {
                            GlobalClass.DefaultCaptureDevIndex = i;
                        }
                    }
                }
            }

            // The profile panel is refreshed only while the main window's panel switch is checked.
            if (m_MainWindow.m_UI != null)
            {
                m_MainWindow.GetUIValue(ComponentType, EventId);
                if (m_MainWindow.m_PanelSwitchButton.IsChecked == true)
                {
                    if (m_PanelProfile.m_UI != null)
                    {
                        m_PanelProfile.GetUIValue(ComponentType, EventId);
                    }
                }
            }

            if (m_PanelStatus.m_UI != null)
            {
                m_PanelStatus.GetUIValue(ComponentType, EventId);
            }
        } /* --- UIUpdate (End) --- */

        /// <summary>
        /// Rebuilds devices, endpoints and jack buttons, then refreshes every panel and the page
        /// layout when the setup is usable. Without a valid device, every window and popup is
        /// hidden and the tray icon is removed. When devices exist but the first endpoint's driver
        /// is not valid, neither branch does anything after the rebuild.
        /// </summary>
        public void UIReload()
        {
            LoadDevice();
            UpdateEndpointInterface();
            LoadEndpointButton();
            if (GlobalClass.ValidDeviceList.Count != 0 && GlobalClass.EndpointList.Count != 0)
            {
                if (((IEndpointInterface)GlobalClass.EndpointList[0]).m_IsValidDriver)
                {
                    // Passing nulls asks each panel for a full refresh, not for a response to one
                    // event.
                    m_MainWindow.GetUIValue(null,null);
                    m_MainWindow.ShowSystemTray(m_MainWindow.m_IsSystemTrayShow);

                    m_PanelStatus.GetUIValue(null, null);
                    m_PanelPeakMeter.GetUIValue(null, null);

                    // LoadUI hides and re-parents every page, and ShowDefaultFrameContent then
                    // shows the selected one. In the reverse order the chosen page would be hidden
                    // again.
                    LoadUI();
                    ShowDefaultFrameContent();

                    if (m_AppSettingProperty.ContainsKey("UITransparent"))
                    {
                        GlobalClass.MainWindow.m_UI.Opacity = Convert.ToDouble(m_AppSettingProperty["UITransparent"],
                            GlobalClass.NumberFormatBy_enUS.NumberFormat);
                    }
                    m_DlgWnd.m_UI.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                        new ThreadStart(((DialogInfo)m_DlgWnd).GetInformationData));
                    return;
                }
            }
            else
            {
                // With no usable device, the windows are hidden rather than closed, so a later
                // reload can show them again.
                if (m_MainWindow.m_SystemTray != null)
                {
                    m_MainWindow.m_SystemTray.Visible = false;
                }
                ((Window)m_MainWindow.m_UI).Hide();
                ((Window)m_DlgAppSetting.m_UI).Hide();
                ((Window)m_DlgWnd.m_UI).Hide();
                ((DialogInfo)m_DlgWnd).m_DetailWindow.Hide();
                ((Window)m_DlgWelcomeMsg.m_UI).Hide();
                m_MainWindow.m_LaunchMenu.IsOpen = false;
                m_MainWindow.m_PWindowMasterVol.IsOpen = false;
            }
        } /* --- UIReload (End) --- */

        /// <summary>
        /// Rebuilds the endpoints for a new GlobalClass.CurrentDeviceId without reloading the
        /// device list. Clearing the selected page makes the next ShowDefaultFrameContent choose
        /// the first active page of the new device. This does not call LoadUI itself.
        /// </summary>
        public void ChangeSelectDevice()
        {
            UpdateEndpointInterface();
            m_MainWindow.GetUIValue(null, null);
            m_PanelStatus.GetUIValue(null, null);
            GlobalClass.CurrentSelectedPage = null;
            m_DlgWnd.m_UI.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                new ThreadStart(((DialogInfo)m_DlgWnd).GetInformationData));
        } /* --- ChangeSelectDevice (End) --- */

        /// <summary>
        /// Writes a profile named "Backup" with each page's UI-function XML to Profile.xml in the
        /// data folder. This is the file that ShowDefaultFrameContent loads on its first call.
        /// </summary>
        public void SaveUIFunctionToProfile()
        {
            IEndpointInterface EndpointInterface;
            IAPOInterface APOInterface;
            String tmpString;
            String ProfileString = "<Profile Name=\"Backup\">\r\n";


            for (int i = 0; i < GlobalClass.EndpointList.Count; i++)
            {
                EndpointInterface = (IEndpointInterface)GlobalClass.EndpointList[i];
                tmpString = ((EndpointInterface.DevInfo.DataFlow == EDataFlow.eRender) ? "Out" : "In");
                // Example element: <Endpoint Name="Speakers" DataFlow="Out">. LoadProfileValue
                // matches endpoints back by exactly this jack type name and the In/Out flag.
                ProfileString += "\t<Endpoint Name=\"" + EndpointInterface.DevInfo.JackType.ToString() + "\"" + " DataFlow=\"" + tmpString + "\">\r\n";
                for (int j = 0; j < EndpointInterface.m_APOEffects.Count; j++)
                {
                    APOInterface = (IAPOInterface)EndpointInterface.m_APOEffects[j];
                    ProfileString += APOInterface.GenerateXMLUIFunctionString();
                }
                ProfileString += "\t</Endpoint>\r\n\r\n";
            }
            ProfileString += "</Profile>\r\n";
            
            try
            {
                string buddyPath = System.Environment.GetEnvironmentVariable("ALLUSERSPROFILE") + "\\FaceLift";
                DirectoryInfo destDir = new DirectoryInfo(buddyPath);
                if (!destDir.Exists)
                {
                    destDir.Create();
                }
                
                // The file is fully replaced. Any failure, such as a missing folder right or a
                // locked file, is swallowed and leaves the old file as it was.
                StreamWriter SW = new StreamWriter(buddyPath + "\\Profile.xml");
                SW.Write(ProfileString);
                SW.Flush();
                SW.Close();
            } catch (Exception)
            {
            }
        }

        /// <summary>
        /// Writes the pages' property XML under the given profile name to the Profile subfolder of
        /// the data folder. Unlike the backup, any I/O exception is passed on to the caller.
        /// </summary>
        public void SaveCurrentSettingToProfile(String FileName, String ProfileName)
        {
            IEndpointInterface EndpointInterface;
            IAPOInterface APOInterface;
            String tmpString;
            String ProfileString = "<Profile Name=\"" + ProfileName + "\">\r\n";


            for (int i = 0; i < GlobalClass.EndpointList.Count; i++)
            {
                EndpointInterface = (IEndpointInterface)GlobalClass.EndpointList[i];
                tmpString = ((EndpointInterface.DevInfo.DataFlow == EDataFlow.eRender) ? "Out" : "In");
                ProfileString += "\t<Endpoint Name=\"" + EndpointInterface.DevInfo.JackType.ToString() + "\"" + " DataFlow=\"" + tmpString + "\">\r\n";
                for (int j = 0; j < EndpointInterface.m_APOEffects.Count; j++)
                {
                    APOInterface = (IAPOInterface)EndpointInterface.m_APOEffects[j];
                    ProfileString += APOInterface.GenerateXMLPropertyString();
                }
                ProfileString += "\t</Endpoint>\r\n\r\n";
            }
            ProfileString += "</Profile>\r\n";
            
            string buddyPath = System.Environment.GetEnvironmentVariable("ALLUSERSPROFILE") + "\\FaceLift\\Profile";
            DirectoryInfo destDir = new DirectoryInfo(buddyPath);
            if (!destDir.Exists)
            {
                destDir.Create();
            }

            StreamWriter SW = new StreamWriter(buddyPath + "\\" + FileName);
            SW.Write(ProfileString);
            SW.Flush();
            SW.Close();
        }

        /// <summary>
        /// Returns 1 when no path is given or the file cannot be loaded, and 0 otherwise. A caller
        /// may pass already-parsed Profile nodes, and then the path is ignored. Only the first
        /// Profile element is read, and at least one must exist.
        /// </summary>
        public int LoadProfileValue(String ProfilePath, XmlNodeList ProfileRoot)
        {
            XmlDocument ProfileObj;
            if (ProfileRoot == null)
            {
                if (ProfilePath == null)
                {
                    return 1;
                }

                ProfileObj = new XmlDocument();
                ProfileObj.XmlResolver = null;
                try
                {
                    ProfileObj.Load(ProfilePath);
                }
                catch (Exception)
                {
                    return 1;
                }
                ProfileRoot = ProfileObj.GetElementsByTagName("Profile");
            }

            XmlNode        root = null;
            IEndpointInterface tmpEpIntf = null;
            IAPOInterface tmpApoIntf = null;
            XmlAttribute tmpEpName = null;
            XmlAttribute tmpEpDataFlow = null;
            String tmpFlow = "";

            // Each Endpoint element goes to the first endpoint with the same jack type name and
            // In/Out flag. Elements for jacks that the device does not have are skipped.
            for (int i = 0; i < ProfileRoot[0].ChildNodes.Count; i++)
            { /* <Profile></Profile> */
                root = ProfileRoot[0].ChildNodes[i]; /* <Endpoint></Endpoint> */
                tmpEpName = (XmlAttribute)(root.Attributes.GetNamedItem("Name"));
                tmpEpDataFlow = (XmlAttribute)(root.Attributes.GetNamedItem("DataFlow"));
                for (int j = 0; j < GlobalClass.EndpointList.Count; j++)
                {
                    tmpEpIntf = (IEndpointInterface)GlobalClass.EndpointList[j];
                    tmpFlow = (tmpEpIntf.DevInfo.DataFlow == EDataFlow.eRender) ? "Out" : "In";
                    if (tmpEpName.Value.Equals((tmpEpIntf.DevInfo.JackType).ToString()) &&
                        tmpEpDataFlow.Value.Equals(tmpFlow))
                    {
                        for (int k = 0; k < root.ChildNodes.Count; k++) // APO FunctionUI
                        {
                            for (int l = 0; l < tmpEpIntf.m_APOEffects.Count; l++) // APO Leaf
                            {
                                tmpApoIntf = (IAPOInterface)tmpEpIntf.m_APOEffects[l];
                                // Within that endpoint, each child element goes to the first page
                                // with the same Name, which receives the whole element as XML.
                                // Children that match no page are ignored.
                                if (root.ChildNodes[k].Attributes.GetNamedItem("Name").Value.Equals(tmpApoIntf.Name))
                                {
                                    tmpApoIntf.SetPropertyValue(root.ChildNodes[k].OuterXml);
                                    break;
                                }
                            }
                        }
                        break;
                    }
                }
            }
            // After loading, every page is synced with CB_EVENT_FIRST_LOAD so that the driver and
            // the UI show the new values.
            for (int i = 0; i < GlobalClass.EndpointList.Count; i++)
            { /* Endpoint */
                tmpEpIntf = (IEndpointInterface)GlobalClass.EndpointList[i];
                for (int j = 0; j < tmpEpIntf.m_APOEffects.Count; j++)
                { /* APO */
                    tmpApoIntf = (IAPOInterface)tmpEpIntf.m_APOEffects[j];
                    tmpApoIntf.EffectSync(0, GlobalClass.CB_EVENT_FIRST_LOAD);
                }
            }
            return 0;
        }

        public void ProfileBackup()
        {
            SaveUIFunctionToProfile();
        }

        /// <summary>
        /// Hook for the hidden message window. Session end, display change, power and device
        /// messages are turned into profile backups, a delayed refresh, or UIUpdate events through
        /// NotifyRoutine. The private 0x401 and 0x402 messages carry commands from other instances.
        /// handled is never set, so every message also goes on to default processing.
        /// </summary>
        public IntPtr WndProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            DEV_BROADCAST_DEVICEINTERFACE devInterface;
            int value;
            switch (msg)
            {
                // The profile is saved as the session ends, before the process can be stopped.
                case 0x11:          /* WM_QUERYENDSESSION */
                    ProfileBackup();
                    break;
                case 0x7E:          /* WM_DISPLAYCHANGE */
                    ProfileBackup();
                    // After a display change, the profile is saved and a refresh is scheduled
                    // about 3 seconds later through m_RefreshUI.
                    m_RefreshUI.IsEnabled = true;
                    break;
                // Sent by a newer instance's EnumWindowsProc. wParam 0 means save the profile
                // first, while 1, from /u, skips the save because the data folder was just
                // deleted.
                case 0x401:
                    value = wParam.ToInt32();
                    if (value == 0)
                    {
                        ProfileBackup();
                    }
                    if (m_MainWindow.m_SystemTray != null)
                    {
                        m_MainWindow.m_SystemTray.Dispose();
                    }
                    // Both calls are queued at Normal priority, so App.Shutdown runs before the
                    // dispatcher itself shuts down.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(App.Current.Shutdown));
                    this.Dispatcher.BeginInvokeShutdown(System.Windows.Threading.DispatcherPriority.Normal);
                    break;


                // Sent when a second copy starts. A usable setup brings the main window forward,
                // otherwise the device-missing message is shown.
                case 0x402:
                    if (GlobalClass.ValidDeviceList.Count != 0 && GlobalClass.EndpointList.Count != 0)
                    {
                        if (((IEndpointInterface)GlobalClass.EndpointList[0]).m_IsValidDriver)
                        {
                            ((Window)m_MainWindow.m_UI).Activate();
                            ((Window)m_MainWindow.m_UI).Show();
                            ((Window)m_MainWindow.m_UI).WindowState = System.Windows.WindowState.Normal;
                            // The window is set to one z-order state and then straight to another,
                            // with size and position kept by the flags, to bring it above other
                            // windows.
                            ConfLibary.ConfLibary.SetWindowPos(HwndSource.FromHwnd(new WindowInteropHelper(((Window)m_MainWindow.m_UI)).Handle).Handle,
                            new IntPtr(-1), 0, 0, 0, 0,
                            3 /* SWP_NOSIZE | SWP_NOMOVE */);
                            ConfLibary.ConfLibary.SetWindowPos(HwndSource.FromHwnd(new WindowInteropHelper(((Window)m_MainWindow.m_UI)).Handle).Handle,
                            new IntPtr(-2), 0, 0, 0, 0,
                            3 /* SWP_NOSIZE | SWP_NOMOVE */);
                        }
                    }
                    else
                    {
                        DialogMessageBox DlgMsgBox = (DialogMessageBox)GlobalClass.DialogMessageBox;
                        DlgMsgBox.ShowMessageBox(
                            MessageType.DoNotContinue,
                            (string)(System.Windows.Application.Current.Resources["ml_Main_DeviceNotExist"]),
                            m_MainWindow.m_UI);
                    }
                    break;
                case 0x219:         /* WM_DEVICECHANGE */
                    {
                        value = wParam.ToInt32();
                        switch (value)
                        {
                            case 0x8000: //DBT_DEVICEARRIVAL
                                {
                                    devInterface = (DEV_BROADCAST_DEVICEINTERFACE)Marshal.PtrToStructure(
                                        lParam,
                                        typeof(DEV_BROADCAST_DEVICEINTERFACE));
                                    // Only arrivals of the KSAudioGUID interface class trigger a
                                    // reload, with CB_EVENT_DEVICE_ACTIVE.
                                    if (devInterface.dbch_classguid.Equals(KSAudioGUID) == false)
                                        break;
                                    NotifyRoutine(0, 0, 0, GlobalClass.CB_EVENT_DEVICE_ACTIVE);
                                    break;
                                }

                            case 0x8004: //DBT_DEVICEREMOVECOMPLETE 
                                devInterface = (DEV_BROADCAST_DEVICEINTERFACE)Marshal.PtrToStructure(
                                    lParam,
                                    typeof(DEV_BROADCAST_DEVICEINTERFACE));
                                if (devInterface.dbch_classguid.Equals(KSAudioGUID) == false)
                                    break;
                                // The interface name is lowercased and '#' is replaced by '\', so
                                // a removal can be matched as a substring against CurrentDeviceId.
                                // Removals of other devices are ignored.
                                devInterface.dbch_name = devInterface.dbch_name.ToLowerInvariant().Replace('#', '\\'); /* Not Generic */
                                if (devInterface.dbch_name.Contains(GlobalClass.CurrentDeviceId) == false)
                                {
                                    break;
                                }
                                NotifyRoutine(0, 0, 0, GlobalClass.CB_EVENT_DEVICE_DISABLED);
                                try
                                {
                                    // The backup is attempted after the disable event is queued.
                                    // Any exception from it is ignored so that the message
                                    // handling can finish.
                                    GlobalClass.ProfileBackup();
                                }
                                catch
                                {
                                }
                                break;
                        }
                        break;
                    }
                case 0x218:           /* WM_POWERBROADCAST */
                    // Example: wParam 4 gives 4 & 4 = 4, so the profile is saved, and 4 & 7 = 4,
                    // so no refresh is scheduled. Only a value with all three low bits set, such
                    // as 7, turns on the delayed refresh.
                    if ((Convert.ToUInt32(wParam.ToInt32()) & 4) == 4)
                    {
                        ProfileBackup();
                    }
                     
                    if ((Convert.ToUInt32(wParam.ToInt32()) & 7) != 7)
                    {
                        break;
                    }
                    /* We are not going to reload UI right away, we will delay 3 seconds. */
                    m_RefreshUI.IsEnabled = true;
                    break;

                // Adding or removing an audio session only sends CB_EVENT_DEFAULT through the
                // normal UIUpdate path.
                case 0x3D0:   /* onAudioSessionAdd */
                    NotifyRoutine(0, 0, 0, GlobalClass.CB_EVENT_DEFAULT);

                    break;
                case 0x3D1:  /* onAudioSessionRemove */
                    NotifyRoutine(0, 0, 0, GlobalClass.CB_EVENT_DEFAULT);
                    break;
                case 0x403:          /* osDirectShowNotifyProc */
                    ((ConfLibary.ConfLibary)GlobalClass.ConfLib).m_osDirectShowNotifyProc();
                    break;
            }
            // Checked after the switch for every message, so a match here runs the default-device
            // search in UIUpdate.
            if (m_WINMM_DEVICECHANGE == msg)
            {
                NotifyRoutine(0, 0, 0, GlobalClass.CB_EVENT_DEFAULT_DEVICE);
            }

            return (IntPtr.Zero);

        } /* --- WndProc (End) --- */

        /// <summary>
        /// Rewrites every file directly in the profile folder, and in each of its subfolders,
        /// replacing the previous skin's pack path with the current one. The work is the same as
        /// the first part of ModifyProfileImagePath.
        /// </summary>
        private void ReLoadProfileImagePath()
        {
            DirectoryInfo ProfileDir = null;
            DirectoryInfo[] Subfolder = null;
            DirectoryInfo TmpDir = null;
            FileInfo[] ProfileFile = null;
            FileInfo[] TmpFile = null;
            String newPath = "Pack://siteoforigin:,,,/skin/" + GlobalClass.SkinName + "/";
            String oldPath = "Pack://siteoforigin:,,,/skin/" + GlobalClass.PreviousSkinName + "/";
            String filepath = null;

            ProfileDir = new DirectoryInfo(Directory.GetCurrentDirectory() + "\\" + GlobalClass.ProfileBasePath);
            Subfolder = ProfileDir.GetDirectories();
            ProfileFile = ProfileDir.GetFiles();
            for (int i = 0; i < Subfolder.Length; i++)
            {
                TmpDir = new DirectoryInfo(Directory.GetCurrentDirectory() + "\\" + GlobalClass.ProfileBasePath + "\\" + Subfolder[i].Name);
                try
                {
                    TmpFile = TmpDir.GetFiles();
                    if (TmpFile.Length != 0)
                    {
                        for (int j = 0; j < TmpFile.Length; j++)
                        {
                            filepath = Directory.GetCurrentDirectory() + "\\" + GlobalClass.ProfileBasePath + "\\" + Subfolder[i].Name + "\\" + TmpFile[j].Name;
                            // Each file is read whole, closed, and then recreated with the
                            // replaced text. An error in one subfolder skips the rest of that
                            // subfolder only.
                            StreamReader sr = File.OpenText(filepath);
                            string str = sr.ReadToEnd();
                            sr.Close();
                            StreamWriter sw = File.CreateText(filepath);
                            sw.Write(str.Replace(oldPath, newPath));
                            sw.Close();
                        }
                    }
                }
                catch (Exception)
                {

                }
            }
            // Files directly in the profile folder have no catch, so an error here is passed on to
            // the caller.
            for (int i = 0; i < ProfileFile.Length; i++)
            {
                filepath = Directory.GetCurrentDirectory() + "\\" + GlobalClass.ProfileBasePath + "\\" + ProfileFile[i].Name;
                StreamReader sr = File.OpenText(filepath);
                String str = sr.ReadToEnd();
                sr.Close();
                StreamWriter sw = File.CreateText(filepath);
                sw.Write(str.Replace(oldPath, newPath));
                sw.Close();
            }
        }
        /// <summary>
        /// Returns true only when a subfolder of skin has exactly this name, in the same case. A
        /// missing skin folder makes GetDirectories throw to the caller.
        /// </summary>
        public bool SkinFolderExistYesOrNot(string SkinName)
        {
            DirectoryInfo SkinDir = null;
            DirectoryInfo[] Subfolder = null;
            SkinDir = new DirectoryInfo(Directory.GetCurrentDirectory() + "\\" + GlobalClass.SkinBasePath );
            Subfolder = SkinDir.GetDirectories();
            bool existYesOrNo = false;
            for (int i = 0; i < Subfolder.Length; i++)
            {
                if (SkinName.Equals(Subfolder[i].Name))
                {
                    existYesOrNo = true;
                    break;
                }
            }
            return existYesOrNo;
        }
        /// <summary>
        /// Rewrites the previous skin's image paths to the current skin in every profile, both
        /// under the program's profile folder and in the Profile subfolder of the data folder,
        /// which is where SaveCurrentSettingToProfile writes. It needs PreviousSkinName and
        /// SkinName set before it is called.
        /// </summary>
        private void ModifyProfileImagePath()
        {
            DirectoryInfo ProfileDir = null;
            DirectoryInfo[] Subfolder = null;
            DirectoryInfo TmpDir = null;
            FileInfo[] ProfileFile = null;
            FileInfo[] TmpFile = null;
            String newPath = "Pack://siteoforigin:,,,/skin/" + GlobalClass.SkinName + "/";
            String oldPath = "Pack://siteoforigin:,,,/skin/" + GlobalClass.PreviousSkinName + "/";
            String filepath = null;

            ProfileDir = new DirectoryInfo(Directory.GetCurrentDirectory() + "\\" + GlobalClass.ProfileBasePath);
            Subfolder = ProfileDir.GetDirectories();
            ProfileFile = ProfileDir.GetFiles();
            for (int i = 0; i < Subfolder.Length; i++)
            {
                TmpDir = new DirectoryInfo(Directory.GetCurrentDirectory() + "\\" + GlobalClass.ProfileBasePath + "\\" + Subfolder[i].Name);
                try
                {
                    TmpFile = TmpDir.GetFiles();
                    if (TmpFile.Length != 0)
                    {
                        for (int j = 0; j < TmpFile.Length; j++)
                        {
                            filepath = Directory.GetCurrentDirectory() + "\\" + GlobalClass.ProfileBasePath + "\\" + Subfolder[i].Name + "\\" + TmpFile[j].Name;
                            StreamReader sr = File.OpenText(filepath);
                            String str = sr.ReadToEnd();
                            sr.Close();
                            StreamWriter sw = File.CreateText(filepath);
                            sw.Write(str.Replace(oldPath, newPath));
                            sw.Close();
                        }
                    }
                }
                catch (Exception)
                {

                }
            }
            for (int i = 0; i < ProfileFile.Length; i++)
            {
                filepath = Directory.GetCurrentDirectory() + "\\" + GlobalClass.ProfileBasePath + "\\" + ProfileFile[i].Name;
                StreamReader sr = File.OpenText(filepath);
                String str = sr.ReadToEnd();
                sr.Close();
                StreamWriter sw = File.CreateText(filepath);
                sw.Write(str.Replace(oldPath, newPath));
                sw.Close();
            }
            DirectoryInfo BuddyProfile = null;
            FileInfo[] ActiveProfile   = null;
            String activeprofilepath   = null;

            // The data folder's Profile subfolder must exist. GetFiles throws otherwise, and
            // nothing here catches it.
            activeprofilepath = Environment.GetEnvironmentVariable("ALLUSERSPROFILE") + "\\FaceLift\\Profile";
            BuddyProfile = new DirectoryInfo(activeprofilepath);
            ActiveProfile = BuddyProfile.GetFiles();
            for (int i = 0; i < ActiveProfile.Length; i++)
            {
                activeprofilepath = Environment.GetEnvironmentVariable("ALLUSERSPROFILE") + "\\FaceLift\\Profile\\" + ActiveProfile[i].Name;
                StreamReader srr = File.OpenText(activeprofilepath);
                String strr = srr.ReadToEnd();
                srr.Close();
                StreamWriter sww = File.CreateText(activeprofilepath);
                sww.Write(strr.Replace(oldPath, newPath));
                sww.Close();
            }
        }
    }
}
