/*
 * Shows the profile XML files of the all-users FaceLift\Profile folder in a list box, and lets the
 * user apply, save or delete one through three buttons and two pop-up windows. EventHandlerMapping
 * must run before GetUIValue, because it looks up the list, loads both windows from the skin
 * folder and hooks every click. GetUIValue refills the list from the folder and runs again after
 * each save and delete, so the list follows the files. ProfileFile turns a bare name into a path
 * for apply, delete and listing.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using CommonUIObject;

namespace APO_CPL
{
    /// <summary>
    /// The profile panel: the profiles saved under %ALLUSERSPROFILE%\FaceLift\Profile, to apply,
    /// save anew (m_NewProfileWindow) or delete (m_DeleteProfileWindow).
    /// </summary>
    public class PanelProfile : ISkinUIElement
    {
        public Window m_NewProfileWindow;
        public Window m_DeleteProfileWindow;
        private ListBox m_ProfileList;

        public PanelProfile()
        {
            Name = "PanelProfile";
            m_UIFileName = "PanelProfile.xaml";
        }

        private static string ProfileFile(string ProfileName)
        {
            // For "Home" this gives %ALLUSERSPROFILE%\FaceLift\Profile\Home.xml. An unset variable
            // joins as an empty string.
            return Environment.GetEnvironmentVariable("ALLUSERSPROFILE") + "\\FaceLift\\Profile\\" + ProfileName + ".xml";
        }

        public override int EventHandlerMapping()
        {
            m_ProfileList = (ListBox)m_UI.FindName("ProfileList");
            m_NewProfileWindow = (Window)LoadUIFromXAML(GlobalClass.SkinPath + "PanelProfileNew.xaml");
            m_DeleteProfileWindow = (Window)LoadUIFromXAML(GlobalClass.SkinPath + "PanelProfileDelete.xaml");
            m_NewProfileWindow.Closing += Window_Closing;
            m_DeleteProfileWindow.Closing += Window_Closing;

            ((Button)m_UI.FindName("BtnProfileApply")).Click += delegate
            {
                if (m_ProfileList.SelectedItem != null)
                {
                    // List items are bare names without extension, so the full path is rebuilt
                    // here. With nothing selected the click does nothing.
                    GlobalClass.LoadProfileValue(ProfileFile((string)m_ProfileList.SelectedItem), null);
                }
            };
            ((Button)m_UI.FindName("BtnProfileNew")).Click += delegate
            {
                ((TextBox)m_NewProfileWindow.FindName("NewProfileName")).Text = "";
                // The name box was emptied just before this, so an earlier entry never carries
                // over into a new save.
                m_NewProfileWindow.Show();
            };
            ((Button)m_UI.FindName("BtnProfileDelete")).Click += delegate
            {
                if (m_ProfileList.SelectedItem != null)
                {
                    ((TextBlock)m_DeleteProfileWindow.FindName("DeleteProfileName")).Text = (string)m_ProfileList.SelectedItem;
                    m_DeleteProfileWindow.Show();
                }
            };
            ((Button)m_NewProfileWindow.FindName("BtnNewProfileOK")).Click += BtnNewProfileOK_Click;
            ((Button)m_DeleteProfileWindow.FindName("BtnDeleteProfileOK")).Click += delegate
            {
                // Deletes by the name copied into the window when it opened, not by the current
                // selection, so changing the selection meanwhile does not change the file. The
                // list is then rebuilt.
                File.Delete(ProfileFile(((TextBlock)m_DeleteProfileWindow.FindName("DeleteProfileName")).Text));
                m_DeleteProfileWindow.Hide();
                GetUIValue(null, null);
            };
            return base.EventHandlerMapping();
        }

        // The name becomes the file name; App puts it into the XML as given, so it is escaped.
        private void BtnNewProfileOK_Click(object sender, RoutedEventArgs e)
        {
            string name = ((TextBox)m_NewProfileWindow.FindName("NewProfileName")).Text.Trim();
            // A blank name, or one holding a character such as \ or : that file names forbid,
            // leaves the window open and saves nothing, without a message.
            if (name.Length == 0 || name.IndexOfAny(Path.GetInvalidFileNameChars()) != -1)
            {
                return;
            }
            // The first argument is only the file name, not a full path. For "A&B" it is A&B.xml,
            // and the second argument is A&amp;B.
            GlobalClass.SaveCurrentSettingToProfile(name + ".xml", GlobalClass.XamlEncoder(name));
            m_NewProfileWindow.Hide();
            GetUIValue(null, null);
        }

        /// <summary>
        /// Lists the saved profiles.
        /// </summary>
        public override void GetUIValue(Object arg1, Object arg2)
        {
            DirectoryInfo folder = new DirectoryInfo(Path.GetDirectoryName(ProfileFile("")));
            // Cleared first so a relist after save or delete shows no duplicates. A folder not
            // created yet gives an empty list instead of an error.
            m_ProfileList.Items.Clear();
            if (folder.Exists)
            {
                foreach (FileInfo file in folder.GetFiles("*.xml"))
                {
                    m_ProfileList.Items.Add(Path.GetFileNameWithoutExtension(file.Name));
                }
            }
        }
    }
}
