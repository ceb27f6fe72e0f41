/*
 * Shows one reusable message window whose title comes from the resource named ml_Msg_ plus the
 * message type; OK only hides it, so the next call can show it again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using CommonUIObject;

namespace APO_CPL
{
    public class DialogMessageBox : ISkinUIElement
    {
        public DialogMessageBox()
        {
            Name = "DialogMessageBox";
            m_UIFileName = "DialogMessageBox.xaml";
        }

        public override int EventHandlerMapping()
        {
            ((Button)m_UI.FindName("BtnMsgOK")).Click += delegate { ((Window)m_UI).Hide(); };
            return base.EventHandlerMapping();
        }

        /// <summary>
        /// Shows the text, titled by its type, over its owner when the owner is shown.
        /// </summary>
        public void ShowMessageBox(MessageType Type, String Message, FrameworkElement Owner)
        {
            Window window = (Window)m_UI;
            // The enum name is used as it stands, so each type needs a matching resource; a
            // missing key gives a null title.
            window.Title = (String)Application.Current.Resources["ml_Msg_" + Type.ToString()];
            ((TextBlock)m_UI.FindName("MsgText")).Text = Message;
            // WPF refuses an owner that has not been shown, so a hidden owner, or one that is not
            // a Window, leaves the box unowned.
            window.Owner = (Owner != null && Owner.IsVisible) ? Owner as Window : null;
            window.Show();
            window.Activate();
        }
    }
}
