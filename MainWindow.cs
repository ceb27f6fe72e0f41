/*
 * Drives the main window. EventHandlerMapping binds the popups and buttons and moves the status,
 * peak meter and profile panels into the window's host borders, and GetUIValue marks the default
 * render and capture jacks. The jack handlers open a popup of effect titles, switch the shown page
 * or ask the driver to make a jack's endpoint the default. A tray icon is created on first use and
 * is only shown or hidden after that. The handlers find the endpoint by reference to the clicked
 * element, so each m_JackButton must be the panel holding its jack button and radio button.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using CommonUIObject;

namespace APO_CPL
{
    /// <summary>
    /// The main window: the jacks of the current device with their effect popups, the page frame,
    /// the panels and the tray icon.
    /// </summary>
    public class MainWindow : ISkinUIElement
    {
        public System.Windows.Forms.NotifyIcon m_SystemTray = null;
        /// <summary>
        /// The requested tray state, kept while the icon is hidden so that saving and reloading the
        /// settings can restore it.
        /// </summary>
        public bool m_IsSystemTrayShow = true;
        /// <summary>
        /// Read by SkinReloading to decide whether to show the rebuilt window.
        /// </summary>
        public bool m_IsWindowShow = false;
        public ToggleButton m_PanelSwitchButton;
        public Popup m_LaunchMenu;
        public Popup m_PWindowMasterVol;
        private Popup m_JackPopupMenu;
        private Grid m_JackPopupMenuContent;
        private Border m_ProfilePanelHost;

        public MainWindow()
        {
            Name = "MainWindow";
            m_UIFileName = "MainWindow.xaml";
        }

        public void ShowSystemTray(bool IsShow)
        {
            m_IsSystemTrayShow = IsShow;
            // Created on the first call only; later calls change Visible, and the tooltip keeps
            // the title text it got then.
            if (m_SystemTray == null)
            {
                m_SystemTray = new System.Windows.Forms.NotifyIcon();
                m_SystemTray.Icon = System.Drawing.SystemIcons.Application;
                m_SystemTray.Text = (String)Application.Current.Resources["ml_Main_Title"];
                m_SystemTray.Click += SystemTray_Click;
            }
            m_SystemTray.Visible = IsShow;
        }

        private void SystemTray_Click(object sender, EventArgs e)
        {
            Window window = (Window)m_UI;
            window.Show();
            window.WindowState = WindowState.Normal;
            window.Activate();
        }

        /// <summary>
        /// Marks the radio buttons of the default render and capture jacks.
        /// </summary>
        public override void GetUIValue(object arg1, object arg2)
        {
            foreach (IEndpointInterface endpoint in GlobalClass.EndpointList)
            {
                if (endpoint.m_JackButton == null)
                {
                    continue;
                }
                // The default of the jack's own flow is compared; a negative index means no
                // default, and then no jack is marked.
                int index = (endpoint.DevInfo.DataFlow == EDataFlow.eRender) ? GlobalClass.DefaultRenderDevIndex : GlobalClass.DefaultCaptureDevIndex;
                // Child 1 of the jack panel is its radio button, which is checked when the device
                // id, flow and id all match.
                DEVICEINFO defaultDevice = (index >= 0) ? (DEVICEINFO)GlobalClass.DevInfoList[index] : new DEVICEINFO();
                ((RadioButton)((Panel)endpoint.m_JackButton).Children[1]).IsChecked = index >= 0 &&
                    defaultDevice.DeviceId == endpoint.DevInfo.DeviceId && defaultDevice.DataFlow == endpoint.DevInfo.DataFlow && defaultDevice.id == endpoint.DevInfo.id;
            }
        }

        public override int EventHandlerMapping()
        {
            m_PanelSwitchButton = (ToggleButton)m_UI.FindName("PanelSwitchButton");
            m_LaunchMenu = (Popup)m_UI.FindName("LaunchMenu");
            m_PWindowMasterVol = (Popup)m_UI.FindName("PWindowMasterVol");
            m_JackPopupMenu = (Popup)m_UI.FindName("PJackPopupMenu");
            m_JackPopupMenuContent = (Grid)m_UI.FindName("PJackPopupMenuContent");
            m_ProfilePanelHost = (Border)m_UI.FindName("ProfilePanelHost");

            // The skin's window has no frame: it moves by its background and BtnClose hides it.
            m_UI.MouseLeftButtonDown += delegate { ((Window)m_UI).DragMove(); };
            ((Button)m_UI.FindName("BtnClose")).Click += delegate { ((Window)m_UI).Hide(); };
            // The profile panel's visibility follows this toggle.
            m_PanelSwitchButton.Click += PanelSwitchButton_Click;
            ((Button)m_UI.FindName("BtnLaunch")).Click += delegate { m_LaunchMenu.IsOpen = true; };
            ((Button)m_UI.FindName("MenuAppSetting")).Click += MenuAppSetting_Click;
            ((Button)m_UI.FindName("MenuInformation")).Click += MenuInformation_Click;

            // The panels are made up before the main window and live in its hosts.
            HostPanel("StatusPanelHost", GlobalClass.StatusPanel);
            // A WPF element has one parent, so HostPanel detaches each panel before it becomes the
            // host's Child.
            HostPanel("PeakMeterPanelHost", GlobalClass.PeakMeterPanel);
            HostPanel("ProfilePanelHost", GlobalClass.ProfilePanel);
            // The profile panel starts hidden until PanelSwitchButton is checked.
            m_ProfilePanelHost.Visibility = Visibility.Collapsed;
            return base.EventHandlerMapping();
        }

        private void HostPanel(string HostName, ISkinUIElement Panel)
        {
            // Removes the panel from whatever holds it, which lets mapping run again after a skin
            // reload.
            RemoveFromVisualTree(Panel.m_UI);
            ((Border)m_UI.FindName(HostName)).Child = Panel.m_UI;
        }

        private void PanelSwitchButton_Click(object sender, RoutedEventArgs e)
        {
            if (m_PanelSwitchButton.IsChecked == true)
            {
                // The panel's values are refreshed each time it opens, not while it stays open.
                GlobalClass.ProfilePanel.GetUIValue(null, null);
                m_ProfilePanelHost.Visibility = Visibility.Visible;
            }
            else
            {
                m_ProfilePanelHost.Visibility = Visibility.Collapsed;
            }
        }

        private void MenuAppSetting_Click(object sender, RoutedEventArgs e)
        {
            m_LaunchMenu.IsOpen = false;
            // Filled before showing, so the dialog opens with the settings in force.
            GlobalClass.DialogAppSetting.GetUIValue(null, null);
            ((Window)GlobalClass.DialogAppSetting.m_UI).Show();
        }

        private void MenuInformation_Click(object sender, RoutedEventArgs e)
        {
            m_LaunchMenu.IsOpen = false;
            ((DialogInfo)GlobalClass.DialogWindow).GetInformationData();
            ((Window)GlobalClass.DialogWindow.m_UI).Show();
        }

        public void JackButton_Click(object sender, RoutedEventArgs e)
        {
            OpenJackPopupMenu((Button)sender);
        }

        /// <summary>
        /// A right click opens the same popup as a left click.
        /// </summary>
        public void JackButton_RightClick(object sender, MouseButtonEventArgs e)
        {
            OpenJackPopupMenu((Button)sender);
        }

        /// <summary>
        /// Opens the popup with the effect titles of the clicked jack: the expander whose Tag is the jack's Tag.
        /// </summary>
        private void OpenJackPopupMenu(Button JackButton)
        {
            // The jack's panel carries the Tag, not the button; each expander whose Tag equals it
            // is shown and the others are collapsed.
            Object jackTag = ((FrameworkElement)JackButton.Parent).Tag;
            foreach (FrameworkElement expander in m_JackPopupMenuContent.Children)
            {
                expander.Visibility = jackTag.Equals(expander.Tag) ? Visibility.Visible : Visibility.Collapsed;
            }
            // The popup is placed against the clicked button.
            m_JackPopupMenu.PlacementTarget = JackButton;
            m_JackPopupMenu.IsOpen = true;
        }

        /// <summary>
        /// The chosen effect title's page becomes the shown page.
        /// </summary>
        public void JackPopupMenu_Click(object sender, RoutedEventArgs e)
        {
            m_JackPopupMenu.IsOpen = false;
            foreach (IEndpointInterface endpoint in GlobalClass.EndpointList)
            {
                foreach (IAPOInterface page in endpoint.m_APOEffects)
                {
                    // Compared by reference with the page's TitleBtn resource.
                    if (page.m_TitleBtn == sender)
                    {
                        IAPOInterface current = GlobalClass.CurrentSelectedPage as IAPOInterface;
                        if (current != null && current.m_UI != null)
                        {
                            // The old page is hidden, not removed, before the new one becomes
                            // current.
                            current.m_UI.Visibility = Visibility.Hidden;
                        }
                        GlobalClass.CurrentSelectedPage = page;
                        GlobalClass.ShowDefaultFrameContent();
                        // Stops at the first matching page.
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Makes the jack's endpoint the default device (role eMultimedia); the mark moves when the device reports it.
        /// </summary>
        public void JackDefaultDeviceButtons_Click(object sender, RoutedEventArgs e)
        {
            // The radio button's parent is the jack panel stored in m_JackButton.
            FrameworkElement jack = (FrameworkElement)((RadioButton)sender).Parent;
            foreach (IEndpointInterface endpoint in GlobalClass.EndpointList)
            {
                if (endpoint.m_JackButton == jack)
                {
                    // Sends the value 1 with the role eMultimedia as extra data; the radio mark is
                    // left for GetUIValue to set once the device reports the change.
                    GlobalClass.SetPropertyValue(endpoint.DevInfo, "DefaultDeviceControl", 1, new Object[] { (int)ERole.eMultimedia });
                }
            }
        }
    }
}
