/*
 * Fills the information dialog and its detail window with the current device id and one line per
 * endpoint, refreshing each endpoint's sample rate and bit depth on every call.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using CommonUIObject;

namespace APO_CPL
{
    /// <summary>
    /// The information dialog: the current device and its endpoints; m_DetailWindow lists each
    /// endpoint's jack, state and format.
    /// </summary>
    public class DialogInfo : ISkinUIElement
    {
        public Window m_DetailWindow;

        public DialogInfo()
        {
            Name = "DialogInfo";
            m_UIFileName = "DialogInfo.xaml";
        }

        public override int EventHandlerMapping()
        {
            // Loaded from the skin folder in force when the mapping runs.
            m_DetailWindow = (Window)LoadUIFromXAML(GlobalClass.SkinPath + "DialogInfoDetail.xaml");
            m_DetailWindow.Closing += Window_Closing;
            ((Button)m_UI.FindName("BtnInfoDetail")).Click += delegate { m_DetailWindow.Show(); };
            return base.EventHandlerMapping();
        }

        public void GetInformationData()
        {
            ListBox endpoints = (ListBox)m_UI.FindName("InfoEndpoints");
            ListBox details = (ListBox)m_DetailWindow.FindName("InfoDetailEndpoints");
            ((TextBlock)m_UI.FindName("InfoDeviceId")).Text = GlobalClass.CurrentDeviceId;
            // Both lists are cleared first, so repeated calls do not duplicate lines.
            endpoints.Items.Clear();
            details.Items.Clear();
            foreach (IEndpointInterface endpoint in GlobalClass.EndpointList)
            {
                // Refreshed here, so the detail line shows the format at the moment the dialog
                // opens.
                endpoint.UpdateDeviceFormat();
                endpoints.Items.Add(endpoint.m_FriendlyName);
                // A line reads, for example, "Speakers: jack, eRender, state, 48000 Hz, 24 bit",
                // with each enum written by its name.
                details.Items.Add(endpoint.m_FriendlyName + ": " + endpoint.DevInfo.JackType + ", " + endpoint.DevInfo.DataFlow + ", " +
                    endpoint.DevInfo.DeviceState + ", " + endpoint.m_DeviceFormat.SampleRate + " Hz, " + endpoint.m_DeviceFormat.BitDepth + " bit");
            }
        }
    }
}
