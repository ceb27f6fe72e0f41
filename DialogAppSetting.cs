/*
 * Runs the settings dialog: GetUIValue fills its controls from GlobalClass and MainWindow, the OK
 * handler applies the choices, and SaveAppSetting writes them as a flat list of Item elements with
 * UIName and Value attributes. A skin or language change is not applied in place. The OK handler
 * queues SkinReloading on the dispatcher, and that method tears down and rebuilds all UI under
 * GlobalClass.UILoadCriticalSection. The welcome dialog holds a twin of the disable-welcome
 * checkbox, and each side copies its state to the other before saving. EventHandlerMapping must
 * run first, because it binds the control fields every other method uses.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml;
using CommonUIObject;

namespace APO_CPL
{
    /// <summary>
    /// The settings dialog: skin, language, device, tray icon, welcome message and transparency,
    /// saved to %ALLUSERSPROFILE%\FaceLift\AppSetting.xml in the shape App.LoadAppSetting reads.
    /// </summary>
    public class DialogAppSetting : ISkinUIElement
    {
        /// <summary>
        /// Bound by EventHandlerMapping from the XAML element names; null until then.
        /// </summary>
        private ComboBox m_Skin;
        private ComboBox m_MultiLanguage;
        private ComboBox m_AudioDevice;
        private CheckBox m_SystemTray;
        private CheckBox m_BtnDisableWelcomeMsg;
        private Slider m_UITransparent;

        public DialogAppSetting()
        {
            Name = "DialogAppSetting";
            m_UIFileName = "DialogAppSetting.xaml";
        }

        public override int EventHandlerMapping()
        {
            m_Skin = (ComboBox)m_UI.FindName("Skin");
            m_MultiLanguage = (ComboBox)m_UI.FindName("MultiLanguage");
            m_AudioDevice = (ComboBox)m_UI.FindName("AudioDevice");
            m_SystemTray = (CheckBox)m_UI.FindName("SystemTray");
            m_BtnDisableWelcomeMsg = (CheckBox)m_UI.FindName("BtnDisableWelcomeMsg");
            m_UITransparent = (Slider)m_UI.FindName("UITransparent");
            // Copies the state to the welcome dialog's own checkbox so both show the same choice,
            // then saves at once without waiting for OK.
            m_BtnDisableWelcomeMsg.Click += delegate
            {
                ((CheckBox)GlobalClass.DialogWelcomeMsg.m_UI.FindName("BtnDisableWelcomeMsg")).IsChecked = m_BtnDisableWelcomeMsg.IsChecked;
                SaveAppSetting();
            };
            ((Button)m_UI.FindName("BtnAppSettingOK")).Click += BtnAppSettingOK_Click;
            return base.EventHandlerMapping();
        }

        private static string[] FolderNames(string BasePath)
        {
            // Each subfolder is one choice; a folder named Blue under the base path is listed as
            // "Blue".
            string[] folders = Directory.GetDirectories(BasePath);
            for (int i = 0; i < folders.Length; i++)
            {
                folders[i] = Path.GetFileName(folders[i]);
            }
            return folders;
        }

        /// <summary>
        /// Fills the dialog with the settings in force.
        /// </summary>
        public override void GetUIValue(Object arg1, Object arg2)
        {
            MainWindow main = (MainWindow)GlobalClass.MainWindow;
            m_Skin.ItemsSource = FolderNames(GlobalClass.SkinBasePath);
            // The selection matches by string; a name with no folder in the list leaves nothing
            // selected.
            m_Skin.SelectedItem = GlobalClass.SkinName;
            m_MultiLanguage.ItemsSource = FolderNames(GlobalClass.LanguageBasePath);
            m_MultiLanguage.SelectedItem = GlobalClass.Language;
            // ToArray takes a snapshot, so a device added later appears only on the next
            // GetUIValue.
            m_AudioDevice.ItemsSource = GlobalClass.ValidDeviceList.ToArray();
            m_AudioDevice.SelectedItem = GlobalClass.CurrentDeviceId;
            m_SystemTray.IsChecked = main.m_IsSystemTrayShow;
            m_UITransparent.Value = main.m_UI.Opacity;
        }

        private void BtnAppSettingOK_Click(object sender, RoutedEventArgs e)
        {
            MainWindow main = (MainWindow)GlobalClass.MainWindow;
            string device = m_AudioDevice.SelectedItem as string;
            // An empty selection keeps the current skin or language, so the comparisons below
            // never see null.
            string skin = (m_Skin.SelectedItem as string) ?? GlobalClass.SkinName;
            string language = (m_MultiLanguage.SelectedItem as string) ?? GlobalClass.Language;
            // Worked out before SkinName and Language are overwritten below; after that, both
            // comparisons would always match.
            bool reload = !skin.Equals(GlobalClass.SkinName) || !language.Equals(GlobalClass.Language);

            ((Window)m_UI).Hide();
            main.ShowSystemTray(m_SystemTray.IsChecked == true);
            // A null selection or the same id leaves the device as it is; otherwise the device
            // switches and the UI reloads before the skin is handled.
            if (device != null && !device.Equals(GlobalClass.CurrentDeviceId))
            {
                GlobalClass.CurrentDeviceId = device;
                GlobalClass.ChangeSelectDevice();
                GlobalClass.UIReload();
            }
            main.m_UI.Opacity = m_UITransparent.Value;
            if (!skin.Equals(GlobalClass.SkinName))
            {
                // The old skin name is kept in PreviousSkinName before the new name and its path
                // are set.
                GlobalClass.PreviousSkinName = GlobalClass.SkinName;
                GlobalClass.SkinName = skin;
                GlobalClass.SkinPath = GlobalClass.SkinBasePath + "\\" + skin + "\\";
                try
                {
                    GlobalClass.ModifyProfileImagePath();
                }
                catch (Exception)
                {
                    // No profile folder yet: there is no image path to rewrite.
                }
            }
            // Language and its path are written even when unchanged, which stores the same values
            // again.
            GlobalClass.Language = language;
            GlobalClass.LanguagePath = GlobalClass.LanguageBasePath + "\\" + language + "\\";
            // Saved before the reload runs, so the file already names the new skin and language.
            SaveAppSetting();
            if (reload)
            {
                // BeginInvoke queues the rebuild on the UI thread and returns at once, so this
                // click handler ends before any UI is torn down.
                GlobalClass.ReloadSkinOperation = m_UI.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(SkinReloading));
            }
        }

        /// <summary>
        /// Saves the settings in force; write errors are ignored, as for the profile backup.
        /// </summary>
        public void SaveAppSetting()
        {
            MainWindow main = (MainWindow)GlobalClass.MainWindow;
            // Each row is { XAML name, value }: flags are written as "1" or "0", and opacity in
            // en-US form, so 0.85 becomes "0.85".
            string[,] settings = {
                { "Skin", GlobalClass.SkinName },
                { "MultiLanguage", GlobalClass.Language },
                { "AudioDevice", GlobalClass.CurrentDeviceId },
                { "SystemTray", main.m_IsSystemTrayShow ? "1" : "0" },
                { "BtnDisableWelcomeMsg", (m_BtnDisableWelcomeMsg.IsChecked == true) ? "1" : "0" },
                { "UITransparent", Convert.ToString(main.m_UI.Opacity, GlobalClass.NumberFormatBy_enUS) }
            };
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("AppSetting");
            doc.AppendChild(root);
            // One Item per row, in row order, under the single AppSetting root.
            for (int i = 0; i < settings.GetLength(0); i++)
            {
                XmlElement item = doc.CreateElement("Item");
                item.SetAttribute("UIName", settings[i, 0]);
                item.SetAttribute("Value", settings[i, 1]);
                root.AppendChild(item);
            }
            try
            {
                string path = Environment.GetEnvironmentVariable("ALLUSERSPROFILE") + "\\FaceLift";
                // CreateDirectory does nothing when the folder exists, so the first save creates
                // it.
                Directory.CreateDirectory(path);
                doc.Save(path + "\\AppSetting.xml");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Rebuilds every window, panel and page with the current skin and language, and shows
        /// again what was shown.
        /// </summary>
        public void SkinReloading()
        {
            lock (GlobalClass.UILoadCriticalSection)
            {
                MainWindow main = (MainWindow)GlobalClass.MainWindow;
                // The checkbox state and the opacity are captured before the teardown and put back
                // after the rebuild.
                bool? disableWelcomeMsg = m_BtnDisableWelcomeMsg.IsChecked;
                double opacity = main.m_UI.Opacity;

                GlobalClass.RemoveAllUIComponentFromVisualTree();
                GlobalClass.LoadUIStyle();
                GlobalClass.LoadMainPanel();
                // Every effect page of every endpoint is made up again through MakeUp, after the
                // style and main panel are loaded.
                foreach (IEndpointInterface endpoint in GlobalClass.EndpointList)
                {
                    foreach (IAPOInterface page in endpoint.m_APOEffects)
                    {
                        page.MakeUp();
                    }
                }
                m_BtnDisableWelcomeMsg.IsChecked = disableWelcomeMsg;
                ((CheckBox)GlobalClass.DialogWelcomeMsg.m_UI.FindName("BtnDisableWelcomeMsg")).IsChecked = disableWelcomeMsg;
                main.m_UI.Opacity = opacity;
                // The main window is shown again only if it was shown before.
                if (main.m_IsWindowShow)
                {
                    ((Window)main.m_UI).Show();
                }
                GlobalClass.LoadUI();
                // The tray icon and the default page return only when a device is present and the
                // first endpoint's driver answered FeatureSupportDSP0.
                if (GlobalClass.ValidDeviceList.Count != 0 && GlobalClass.EndpointList.Count != 0 &&
                    ((IEndpointInterface)GlobalClass.EndpointList[0]).m_IsValidDriver)
                {
                    main.ShowSystemTray(main.m_IsSystemTrayShow);
                    GlobalClass.ShowDefaultFrameContent();
                }
            }
        }
    }
}
