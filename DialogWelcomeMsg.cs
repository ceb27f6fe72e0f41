/*
 * Shows the reusable welcome window; its disable checkbox mirrors the one in the settings dialog,
 * and SaveAppSetting reads that dialog's box, so the copy has to come before the save.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using CommonUIObject;

namespace APO_CPL
{
    public class DialogWelcomeMsg : ISkinUIElement
    {
        public DialogWelcomeMsg()
        {
            Name = "DialogWelcomeMsg";
            m_UIFileName = "DialogWelcomeMsg.xaml";
        }

        public override int EventHandlerMapping()
        {
            ((CheckBox)m_UI.FindName("BtnDisableWelcomeMsg")).Click += BtnDisableWelcomeMsg_Click;
            ((Button)m_UI.FindName("BtnWelcomeOK")).Click += delegate { ((Window)m_UI).Hide(); };
            return base.EventHandlerMapping();
        }

        /// <summary>
        /// Activate after Show brings an already open window to the front.
        /// </summary>
        public void ShowWelcomeWindow()
        {
            ((Window)m_UI).Show();
            ((Window)m_UI).Activate();
        }

        // The settings dialog's box follows this one, and the choice is saved at once.
        private void BtnDisableWelcomeMsg_Click(object sender, RoutedEventArgs e)
        {
            ((CheckBox)GlobalClass.DialogAppSetting.m_UI.FindName("BtnDisableWelcomeMsg")).IsChecked = ((CheckBox)sender).IsChecked;
            ((DialogAppSetting)GlobalClass.DialogAppSetting).SaveAppSetting();
        }
    }
}
