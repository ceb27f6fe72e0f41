/*
 * Backs a settings page for a render-side bass management effect. The constructor registers four
 * UInt32 properties with defaults. EventHandlerMapping finds the XAML controls by name and hooks
 * the checkbox and slider handlers. GetUIValue copies stored values into the controls, and each
 * handler writes one changed value back through GlobalClass.SetPropertyValue. The four speaker
 * combo boxes share one bitmask, m_LargeChannelMask, which GetUIValue loads and the selection
 * handler edits and saves as a whole. EventHandlerMapping must run before GetUIValue, because the
 * control fields stay null until it assigns them.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace APO_CPL
{
    public class apoSpeakerFlexBass : IAPOInterface
    {
        private Slider m_CutFrequency;
        private Slider m_BassLevel;
        private ComboBox m_FrontLR;
        private ComboBox m_BackLR;
        private ComboBox m_SideLR;
        private ComboBox m_Center;
        private CheckBox m_BtnEnableFlexBass;
        /// <summary>
        /// Channel bitmask built from EChannel flags, with one bit group per combo box; it is read
        /// once in GetUIValue and then kept in memory so that each combo change can rewrite the
        /// whole mask.
        /// </summary>
        private UInt32 m_LargeChannelMask;

        public apoSpeakerFlexBass()
        {
            Name = "SpeakerFlexBass";
            m_UIFileName = "apoSpeakerFlexBass.xaml";
            m_DataFlow = EDataFlow.eRender;
            m_JackType = FormFactor.Line;
            m_PropertySet = new Dictionary<int, ProfilePropertySet>();
            m_PropertySet.Add(0, new ProfilePropertySet("Enable_BM_GFX", "", typeof(UInt32), (UInt32)1, "", null));
            m_PropertySet.Add(1, new ProfilePropertySet("BM_Slider_Frequency", "", typeof(UInt32), (UInt32)120, "", null));
            // The bass level is stored offset by 12, so the default of 12 shows as 0 on the slider
            // (see GetUIValue and BassLevel_ValueChanged).
            m_PropertySet.Add(2, new ProfilePropertySet("BM_Slider_BassLevel", "", typeof(UInt32), (UInt32)12, "", null));
            m_PropertySet.Add(3, new ProfilePropertySet("BM_LargeSpeaker", "", typeof(UInt32), (UInt32)0, "", null));

            EnablePropertyName = new string[1, 2]
            {
                {"Enable_BM_GFX", "EffectStatus_FL"},
            };
        }

        public override bool IsSupported(DEVICEINFO DevInfo)
        {
            // The page is offered only when the FLEXBASS bit is set in the DSP0 support flags.
            if ((EndpointObject.m_FeatureSupportDSP0 & (uint)FeatureSupportDSP0.FLEXBASS) == (uint)FeatureSupportDSP0.FLEXBASS)
            {
                return true;
            }
            return false;
        }

        public override void GetUIValue(Object arg1, Object arg2)
        {
            Object OutValue = null;

            UInt16 wChannelConfigCount = 2;
            // The channel count is read with a default of 2 and only decides which combo boxes are
            // shown; the initial value on the line above is always overwritten here.
            GlobalClass.GetPropertyValue(EndpointObject.DevInfo, "DevChannelNumControl", null, ref OutValue, typeof(UInt16), (UInt16)2, false);
            wChannelConfigCount = (UInt16)OutValue;

            GlobalClass.GetPropertyValue(EndpointObject.DevInfo, "BM_Slider_Frequency", null, ref OutValue, typeof(UInt32), (UInt32)120, true);
            // Each handler is detached while its control is set, so loading a stored value does
            // not immediately write it back as a change.
            m_CutFrequency.ValueChanged -= CutFrequency_ValueChanged;
            m_CutFrequency.Value = (UInt32)OutValue;
            m_CutFrequency.ValueChanged += CutFrequency_ValueChanged;

            GlobalClass.GetPropertyValue(EndpointObject.DevInfo, "BM_LargeSpeaker", null, ref OutValue, typeof(UInt32), (UInt32)0, true);
            m_LargeChannelMask = (UInt32)OutValue;

            GlobalClass.GetPropertyValue(EndpointObject.DevInfo, "Enable_BM_GFX", null, ref OutValue, typeof(UInt32), (UInt32)1, true);
            // Any nonzero stored value checks the box.
            m_BtnEnableFlexBass.IsChecked = Convert.ToBoolean(OutValue, GlobalClass.NumberFormatBy_enUS.NumberFormat);

            GlobalClass.GetPropertyValue(EndpointObject.DevInfo, "BM_Slider_BassLevel", null, ref OutValue, typeof(UInt32), (UInt32)12, true);
            m_BassLevel.ValueChanged -= BassLevel_ValueChanged;
            // The offset of 12 is removed for display, for example stored 9 shows as -3, and
            // stored values below 12 give negative slider positions.
            m_BassLevel.Value = Convert.ToInt32(OutValue, GlobalClass.NumberFormatBy_enUS.NumberFormat) - 12;
            m_BassLevel.ValueChanged += BassLevel_ValueChanged;

            // In this class the combo-box selection handlers are attached only here, not in
            // EventHandlerMapping, so speaker changes are saved only after GetUIValue has run.
            m_FrontLR.SelectionChanged -= LargeSpeaker_SelectionChangedEventHandler;
            // Index 1 means large when either front bit is set.
            m_FrontLR.SelectedIndex = ((m_LargeChannelMask & (uint)(EChannel.FrontLeft | EChannel.FrontRight)) == 0) ? 0 : 1;
            m_FrontLR.SelectionChanged += LargeSpeaker_SelectionChangedEventHandler;

            // The thresholds are 4 channels for back, 6 for center and 8 for side, so a 6-channel
            // device shows back and center but not side. Hidden keeps the layout space, unlike
            // Collapsed.
            m_BackLR.Visibility = (wChannelConfigCount >= 4) ? Visibility.Visible : Visibility.Hidden;
            m_BackLR.SelectionChanged -= LargeSpeaker_SelectionChangedEventHandler;
            m_BackLR.SelectedIndex = ((m_LargeChannelMask & (uint)(EChannel.BackLeft | EChannel.BackRight)) == 0) ? 0 : 1;
            m_BackLR.SelectionChanged += LargeSpeaker_SelectionChangedEventHandler;

            m_SideLR.Visibility = (wChannelConfigCount >= 8) ? Visibility.Visible : Visibility.Hidden;
            m_SideLR.SelectionChanged -= LargeSpeaker_SelectionChangedEventHandler;
            // Selection index 1 means large when either side-pair bit is set; index 0 only when
            // both are clear.
            m_SideLR.SelectedIndex = ((m_LargeChannelMask & (uint)(EChannel.SideLeft | EChannel.SideRight)) == 0) ? 0 : 1;
            m_SideLR.SelectionChanged += LargeSpeaker_SelectionChangedEventHandler;

            m_Center.Visibility = (wChannelConfigCount >= 6) ? Visibility.Visible : Visibility.Hidden;
            m_Center.SelectionChanged -= LargeSpeaker_SelectionChangedEventHandler;
            // The center uses a single bit, not a pair.
            m_Center.SelectedIndex = ((m_LargeChannelMask & (uint)EChannel.Center) == 0) ? 0 : 1;
            m_Center.SelectionChanged += LargeSpeaker_SelectionChangedEventHandler;
        }

        public override void UnloadUI(Object sender, RoutedEventArgs e)
        {
            // Handlers are detached before the fields are nulled, since detaching needs the
            // control references.
            m_BtnEnableFlexBass.Click -= BtnEnableFlexBass_Click;
            m_CutFrequency.ValueChanged -= CutFrequency_ValueChanged;
            m_BassLevel.ValueChanged -= BassLevel_ValueChanged;
            m_FrontLR.SelectionChanged -= LargeSpeaker_SelectionChangedEventHandler;
            m_BackLR.SelectionChanged -= LargeSpeaker_SelectionChangedEventHandler;
            m_SideLR.SelectionChanged -= LargeSpeaker_SelectionChangedEventHandler;
            m_Center.SelectionChanged -= LargeSpeaker_SelectionChangedEventHandler;

            m_CutFrequency = null;
            m_BassLevel = null;
            m_FrontLR = null;
            m_BackLR = null;
            m_SideLR = null;
            m_Center = null;
            m_BtnEnableFlexBass = null;

            base.UnloadUI(sender, e);
        }


        private void CutFrequency_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Convert.ToUInt32 rounds the double slider value to the nearest integer and throws if
            // it is negative.
            GlobalClass.SetPropertyValue(EndpointObject.DevInfo, "BM_Slider_Frequency", Convert.ToUInt32(e.NewValue, GlobalClass.NumberFormatBy_enUS.NumberFormat), null);
        }

        private void BassLevel_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The offset of 12 is added back before conversion, so slider -3 is stored as 9; a
            // slider value below -12 would make the conversion throw.
            GlobalClass.SetPropertyValue(EndpointObject.DevInfo, "BM_Slider_BassLevel", Convert.ToUInt32(e.NewValue + 12, GlobalClass.NumberFormatBy_enUS.NumberFormat), null);
        }


        private void BtnEnableFlexBass_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool: true becomes 1, while false or null becomes 0.
            GlobalClass.SetPropertyValue(EndpointObject.DevInfo, "Enable_BM_GFX", Convert.ToUInt32(m_BtnEnableFlexBass.IsChecked, GlobalClass.NumberFormatBy_enUS.NumberFormat), null);
        }


        private void LargeSpeaker_SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e)
        {
            // The casts assume every combo box holds ComboBoxItem entries.
            ComboBox sendBox = (ComboBox)sender;
            ComboBoxItem selectedItem = (ComboBoxItem)sendBox.SelectedItem;
            // SelectedItem is null when a selection is cleared, and in that case nothing is
            // written.
            if (selectedItem != null)
            {
                // The box's Tag acts as an AND mask that clears this box's own channel bits, and
                // the selected item's Tag then ORs in the bits for its choice. Other boxes' bits
                // survive, and the full mask is saved each time.
                m_LargeChannelMask &= Convert.ToUInt32(sendBox.Tag, GlobalClass.NumberFormatBy_enUS.NumberFormat);
                m_LargeChannelMask |= Convert.ToUInt32(selectedItem.Tag, GlobalClass.NumberFormatBy_enUS.NumberFormat);
                GlobalClass.SetPropertyValue(EndpointObject.DevInfo, "BM_LargeSpeaker", m_LargeChannelMask, null);
            }
        }

        public override Int32 EventHandlerMapping()
        {
            // FindName returns null for a name missing from the XAML, and the handler hookups
            // below would then throw.
            m_CutFrequency = m_UI.FindName("CutFrequency") as Slider;
            m_BassLevel = m_UI.FindName("BassLevel") as Slider;
            m_FrontLR = m_UI.FindName("FrontLR") as ComboBox;
            m_BackLR = m_UI.FindName("BackLR") as ComboBox;
            m_SideLR = m_UI.FindName("SideLR") as ComboBox;
            m_Center = m_UI.FindName("Center") as ComboBox;
            m_BtnEnableFlexBass = m_UI.FindName("BtnEnableFlexBass") as CheckBox;

            m_BtnEnableFlexBass.Click += BtnEnableFlexBass_Click;
            m_CutFrequency.ValueChanged += CutFrequency_ValueChanged;
            m_BassLevel.ValueChanged += BassLevel_ValueChanged;

            // The base mapping runs after this class's own handlers are attached, and 0 is always
            // returned.
            base.EventHandlerMapping();
            return 0;
        }
    }
}
