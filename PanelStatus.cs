/*
 * Fills the status panel: shows the first endpoint's friendly name, or empty text when there are
 * no endpoints. Then it has every effect page of every endpoint resync itself with the user-click
 * update event.
 */
using System;
using System.Windows.Controls;
using CommonUIObject;

namespace APO_CPL
{
    /// <summary>
    /// The status panel: the current device and, under their status names, the effects' states.
    /// </summary>
    public class PanelStatus : ISkinUIElement
    {
        public PanelStatus()
        {
            Name = "PanelStatus";
            m_UIFileName = "PanelStatus.xaml";
        }

        public override void GetUIValue(Object arg1, Object arg2)
        {
            ((TextBlock)m_UI.FindName("StatusDeviceName")).Text = (GlobalClass.EndpointList.Count != 0) ?
                ((IEndpointInterface)GlobalClass.EndpointList[0]).m_FriendlyName : "";
            // Covers all endpoints, not only the one whose name is shown.
            foreach (IEndpointInterface endpoint in GlobalClass.EndpointList)
            {
                foreach (IAPOInterface page in endpoint.m_APOEffects)
                {
                    page.EffectSync(0, GlobalClass.CB_EVENT_UPDATE_BY_USER_CLICK);
                }
            }
        }
    }
}
