using CommonUIObject;

namespace APO_CPL
{
    /// <summary>
    /// The peak meter panel. Nothing says what it measures, so it shows its skin and no more.
    /// </summary>
    public class PanelPeakMeter : ISkinUIElement
    {
        public PanelPeakMeter()
        {
            Name = "PanelPeakMeter";
            m_UIFileName = "PanelPeakMeter.xaml";
        }
    }
}
