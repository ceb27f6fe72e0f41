/*
 * Drives a speaker-configuration panel: it reads the channel count and the channel-copy setting
 * from the endpoint driver, shows the matching radio buttons, speaker images and option rows,
 * writes the user's choices back as device properties, and plays per-channel test sounds.
 * EventHandlerMapping must run first. It looks up the named controls in the loaded UI, wires the
 * click handlers and shows only the channel-count rows the device reports as supported. UnloadUI
 * undoes that work. GetUIValue refreshes the display from the driver and also advances the
 * test-sound sequence in m_PlayTestSoundOrder, which the test button and the speaker image buttons
 * fill before calling it. Playback is queued on the dispatcher, and three flags coordinate start,
 * stop and the refresh that follows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace APO_CPL
{
    #region APO define
    /// <summary>
    /// SystemEffect -Speaker setting class. 
    /// </summary>
    public class apoSpeakerSetting : IAPOInterface
    {
        #region variable define
        private RadioButton m_HeadPhone;
        private RadioButton m_Channels2;
        private RadioButton m_Channels4;
        private RadioButton m_Channels6;
        private RadioButton m_Channels8;
        private CheckBox m_ChannelCopy;
        private Button m_BtnSpeakerTest;
        /// <summary>
        /// Current channel count, taken from the driver on each GetUIValue and from the clicked
        /// radio button's Tag; BtnSpeakerTest_Click uses it to pick the test sequence, treating 0
        /// like 2.
        /// </summary>
        private uint m_ChannelNumber;
        private RadioButton m_ImgLF;
        private RadioButton m_ImgRF;
        private RadioButton m_ImgLB;
        private RadioButton m_ImgRB;
        private RadioButton m_ImgLS;
        private RadioButton m_ImgRS;
        private RadioButton m_ImgCenter;
        private RadioButton m_ImgWoofer;
        /// <summary>
        /// Not read or written anywhere in this class.
        /// </summary>
        private RadioButton m_LastPlayChannel;
        private Border m_SpeakerTestView;
        private Border m_HeadphoneTestView;
        /// <summary>
        /// Set only after ConfLib.PlayTestSound returns on the dispatcher, and cleared on a Channel
        /// refresh or a reset; PlayTestSound uses it to decide whether a running sound must be
        /// stopped first.
        /// </summary>
        private bool m_IsPlaying = false;
        private bool m_IsStopping = false;
        /// <summary>
        /// One-shot request, set by the test and single-channel handlers, that makes the next
        /// GetUIValue play the last queued channel whatever its arguments are.
        /// </summary>
        private bool m_IsStartPlaying = false;
        /// <summary>
        /// Channel value of the sound about to be played; PlayTestSoundThread reads it when the
        /// queued call runs, not when it is queued.
        /// </summary>
        private uint m_ChannelMask;
        private string m_WaveFileName;
        private Canvas[] m_Canvas_All;
        private Dictionary<int, string> m_Canvas_AllName;
        /// <summary>
        /// Used as a stack of boxed uint channel values: the element at the end is played next and
        /// then removed, so lists are filled in reverse play order.
        /// </summary>
        private System.Collections.ArrayList m_PlayTestSoundOrder;
        #endregion variable define

        #region Object Constructor and Destructor 
        public apoSpeakerSetting()
        {
            Name = "SpeakerSetting";
            m_UIFileName = "apoSpeakerSetting.xaml";
            m_DataFlow = EDataFlow.eRender;
            m_JackType = FormFactor.Speakers;
            m_PlayTestSoundOrder = new ArrayList();
            m_PropertySet = new Dictionary<int, ProfilePropertySet>();
            // Registers the defaults for each property this panel handles, keyed by
            // EPropertySetIndex; Dictionary.Add throws if the same key is added twice.
            m_PropertySet.Add((int)EPropertySetIndex.DevChannelNumControl, new ProfilePropertySet("DevChannelNumControl", "", typeof(ushort), (ushort)2));
            m_PropertySet.Add((int)EPropertySetIndex.Enable_Channel_COPY_LFX, new ProfilePropertySet("Enable_Channel_COPY_LFX", "", typeof(uint), (uint)1));
            m_PropertySet.Add((int)EPropertySetIndex.Enable_SMART_VOLUME_GFX, new ProfilePropertySet("Enable_SMART_VOLUME_GFX", "", typeof(uint), (uint)0));
            m_PropertySet.Add((int)EPropertySetIndex.EXControl, new ProfilePropertySet("EXControl", "", typeof(uint), (uint)0));
            EnablePropertyName = new string[3, 2];
            EnablePropertyName[0, 0] = "Enable_Channel_COPY_LFX";
            EnablePropertyName[1, 0] = "Enable_SMART_VOLUME_GFX";
            EnablePropertyName[2, 0] = "EXControl";
            // The keys 0..6 are the indexes into m_Canvas_All, so code elsewhere relies on this
            // order: 0..3 are the 2/4/6/8 channel rows and 4 is the channel-copy row.
            m_Canvas_AllName = new Dictionary<int,string>();
            m_Canvas_AllName.Add(0, "Canvas_Channels2");
            m_Canvas_AllName.Add(1, "Canvas_Channels4");
            m_Canvas_AllName.Add(2, "Canvas_Channels6");
            m_Canvas_AllName.Add(3, "Canvas_Channels8");
            m_Canvas_AllName.Add(4, "Canvas_ChannelCopy");
            m_Canvas_AllName.Add(5, "Canvas_WooferCenterSwap");
            m_Canvas_AllName.Add(6, "Canvas_SideBackSwap");
            // The array is sized from the name map so that EventHandlerMapping can fill every slot
            // by the same index.
            m_Canvas_All = new Canvas[m_Canvas_AllName.Count];
        }
        #endregion Object Constructor and Destructor 

        /// <summary>
        /// Used to update the display of a property.
        /// </summary>
        /// <param name="arg1">
        /// The control type that triggered the update.
        /// </param>
        /// <param name="arg2">
        /// The control type of the changed setting.
        /// </param>
        public override void GetUIValue(object arg1, object arg2)
        {
            // A single holder is reused for both driver reads below; each GetPropertyValue call
            // overwrites it before it is converted.
            object objProperty = null;
            // --- Get the properties mapping the APO version ------
            if ((EndpointObject.m_FeatureSupportDSP0 & (uint)EAPOEnable_DSP0.Enable_Channel_COPY_LFX) > 0)
            {
                // Get the setting from driver that controls the enabling of Channel-Copy or LineOut-Copy feature.
                GlobalClass.GetPropertyValue(EndpointObject.DevInfo, "Enable_Channel_COPY_LFX", null, ref objProperty, typeof(uint), (uint)1, true);
                m_ChannelCopy.IsChecked = Convert.ToBoolean(objProperty, GlobalClass.NumberFormatBy_enUS.NumberFormat); // Update the display of the control.
                m_Canvas_All[4].Width = 280;
                m_Canvas_All[4].Height = 27;
                m_Canvas_All[4].Visibility = Visibility.Visible;
            }
            else
            {
                m_Canvas_All[4].Width = 0;
                m_Canvas_All[4].Height = 0;
                m_Canvas_All[4].Visibility = Visibility.Hidden;
            }

            uint devChannelNumControl = 2;
            // Check the channel number of the device.
            GlobalClass.GetPropertyValue(EndpointObject.DevInfo, "DevChannelNumControl", null, ref objProperty, typeof(ushort), (ushort)2, false);// Get the channel number from driver.
            // Overwrites the default of 2 with the driver value; the conversion is to ushort, so a
            // driver value above 65535 throws OverflowException here.
            devChannelNumControl = Convert.ToUInt16(objProperty, GlobalClass.NumberFormatBy_enUS.NumberFormat);
            // Enable channel copy and show every speaker image first, so that each case below only
            // has to hide what its layout lacks; a count not listed in the switch (for example 3
            // or 10) keeps this full state with no radio button checked.
            m_ChannelCopy.IsEnabled = true;
            // Any earlier UI choice is replaced by the driver's value on each refresh.
            m_ChannelNumber = devChannelNumControl;
            m_SpeakerTestView.Visibility = Visibility.Visible;
            m_HeadphoneTestView.Visibility = Visibility.Hidden;
            m_ImgLB.Visibility = Visibility.Visible;
            m_ImgRB.Visibility = Visibility.Visible;
            m_ImgLS.Visibility = Visibility.Visible;
            m_ImgRS.Visibility = Visibility.Visible;
            m_ImgCenter.Visibility = Visibility.Visible;
            m_ImgWoofer.Visibility = Visibility.Visible;
            switch (devChannelNumControl)
            {
                // A count of 0 swaps the speaker view for the headphone view and removes the
                // channel-copy option.
                case 0:
                    m_SpeakerTestView.Visibility = Visibility.Hidden;
                    m_HeadphoneTestView.Visibility = Visibility.Visible;
                    m_Canvas_All[4].Width = 0;
                    m_Canvas_All[4].Height = 0;
                    m_Canvas_All[4].Visibility = Visibility.Hidden;
                    m_ChannelCopy.IsEnabled = false;
                    break;
                // Stereo shows only the front pair, so channel copy has nothing to copy into and
                // is disabled as well as hidden.
                case 2:// 2 channel
                    m_Channels2.IsChecked = true;
                    m_ImgLB.Visibility = Visibility.Hidden;
                    m_ImgRB.Visibility = Visibility.Hidden;
                    m_ImgLS.Visibility = Visibility.Hidden;
                    m_ImgRS.Visibility = Visibility.Hidden;
                    m_ImgCenter.Visibility = Visibility.Hidden;
                    m_ImgWoofer.Visibility = Visibility.Hidden;
                    m_Canvas_All[4].Width = 0;
                    m_Canvas_All[4].Height = 0;
                    m_Canvas_All[4].Visibility = Visibility.Hidden;
                    m_ChannelCopy.IsEnabled = false;
                    break;
                // Four channels keep front and back, eight keep all images; six keeps everything
                // except the side pair.
                case 4:
                    m_Channels4.IsChecked = true;
                    m_ImgLS.Visibility = Visibility.Hidden;
                    m_ImgRS.Visibility = Visibility.Hidden;
                    m_ImgCenter.Visibility = Visibility.Hidden;
                    m_ImgWoofer.Visibility = Visibility.Hidden;
                    break;
                case 6:
                    m_Channels6.IsChecked = true;
                    m_ImgLS.Visibility = Visibility.Hidden;
                    m_ImgRS.Visibility = Visibility.Hidden;
                    break;
                case 8:
                    m_Channels8.IsChecked = true;
                    break;
            }

            // A Channel refresh marks the current sound as finished and closes it, which lets the
            // branch below start the next queued channel.
            if (Convert.ToInt32(arg1, GlobalClass.NumberFormatBy_enUS.NumberFormat) == (int)EControlType.Channel)
            {
                m_IsPlaying = false;
                GlobalClass.ConfLib.CloseTestSound();
            }

            // PlayTestSound sets m_IsStopping when it stops a running sound. The next GetUIValue
            // call only clears the flag and returns, so stopping a sound does not also advance the
            // sequence or reset the speaker buttons.
            if (m_IsStopping == true)
            {
                m_IsStopping = false;
                return;
            }
            else if ((m_PlayTestSoundOrder.Count != 0 && Convert.ToInt32(arg1, GlobalClass.NumberFormatBy_enUS.NumberFormat) == (int)EControlType.Channel) || m_IsStartPlaying)
            {
                m_IsStartPlaying = false;
                // Plays the channel at the end of the list. For example, after an 8-channel test
                // click the list ends with FrontLeft, so FrontLeft is checked and played first and
                // FrontRight is played on the next Channel refresh. A value that matches no case
                // plays nothing but is still removed.
                switch ((uint)m_PlayTestSoundOrder[m_PlayTestSoundOrder.Count - 1])
                {
                    case (int)EChannel.FrontLeft:
                        m_ImgLF.IsChecked = true;
                        PlayTestSound(@"sound\L-Front.wav", (uint)EChannel.FrontLeft);
                        break;
                    case (int)EChannel.FrontRight:
                        m_ImgRF.IsChecked = true;
                        PlayTestSound(@"sound\R-Front.wav", (uint)EChannel.FrontRight);
                        break;
                    case (int)EChannel.Center:
                        m_ImgCenter.IsChecked = true;
                        PlayTestSound(@"sound\Center.wav", (uint)EChannel.Center);
                        break;
                    case (int)EChannel.LFE:
                        m_ImgWoofer.IsChecked = true;
                        PlayTestSound(@"sound\Subwoofer.wav", (uint)EChannel.LFE);
                        break;
                    case (int)EChannel.BackLeft:
                        m_ImgLB.IsChecked = true;
                        PlayTestSound(@"sound\L-BackSurround.wav", (uint)EChannel.BackLeft);                       
                        break;
                    case (int)EChannel.BackRight:
                        m_ImgRB.IsChecked = true;
                        PlayTestSound(@"sound\R-BackSurround.wav", (uint)EChannel.BackRight);
                        break;
                    case (int)EChannel.SideLeft:
                        m_ImgLS.IsChecked = true;
                        PlayTestSound(@"sound\L-Surround.wav", (uint)EChannel.SideLeft);
                        break;
                    case (int)EChannel.SideRight:
                        m_ImgRS.IsChecked = true;
                        PlayTestSound(@"sound\R-Surround.wav", (uint)EChannel.SideRight);
                        break;
                }
                // ArrayList.Remove deletes the first element equal to the value; the lists built
                // in this class hold each channel once, so that element is the one just played.
                m_PlayTestSoundOrder.Remove(m_PlayTestSoundOrder[m_PlayTestSoundOrder.Count - 1]);
            }
            else if (m_PlayTestSoundOrder.Count == 0 && Convert.ToInt32(arg1, GlobalClass.NumberFormatBy_enUS.NumberFormat) == (int)EControlType.Channel
                || Convert.ToInt32(arg2, GlobalClass.NumberFormatBy_enUS.NumberFormat) == (int)EControlType.EXControl)
            {
                m_PlayTestSoundOrder.Clear();
                m_IsPlaying = false;
                m_ImgLF.IsChecked = false;
                m_ImgRF.IsChecked = false;
                m_ImgCenter.IsChecked = false;
                m_ImgWoofer.IsChecked = false;
                m_ImgLB.IsChecked = false;
                m_ImgRB.IsChecked = false;
                m_ImgLS.IsChecked = false;
                m_ImgRS.IsChecked = false;
            }
            
        }

        /// <summary>
        /// Deallocate controls, ex. button, checkbox for config control 
        /// </summary>
        public override void UnloadUI(object sender, RoutedEventArgs e)
        {
            // Each -= builds a new delegate, but delegate equality compares target and method, so
            // it removes the handler EventHandlerMapping attached.
            m_Channels2.Click -= new RoutedEventHandler(ChannelNumber_Click);
            m_Channels4.Click -= new RoutedEventHandler(ChannelNumber_Click);
            m_Channels6.Click -= new RoutedEventHandler(ChannelNumber_Click);
            m_Channels8.Click -= new RoutedEventHandler(ChannelNumber_Click);
            m_BtnSpeakerTest.Click -= new RoutedEventHandler(BtnSpeakerTest_Click);
            m_ChannelCopy.Click -= new RoutedEventHandler(ChannelCopy_Click);
            m_ImgLF.Click -= new RoutedEventHandler(SingleChannelTest_Click);
            m_ImgRF.Click -= new RoutedEventHandler(SingleChannelTest_Click);
            m_ImgLB.Click -= new RoutedEventHandler(SingleChannelTest_Click);
            m_ImgRB.Click -= new RoutedEventHandler(SingleChannelTest_Click);
            m_ImgLS.Click -= new RoutedEventHandler(SingleChannelTest_Click);
            m_ImgRS.Click -= new RoutedEventHandler(SingleChannelTest_Click);
            m_ImgCenter.Click -= new RoutedEventHandler(SingleChannelTest_Click);
            m_ImgWoofer.Click -= new RoutedEventHandler(SingleChannelTest_Click);
            // Dropping the control references lets the unloaded UI tree be collected; any later
            // GetUIValue or click handler on this instance would dereference null until
            // EventHandlerMapping runs again.
            m_HeadPhone = null;
            m_Channels2 = null;
            m_Channels4 = null;
            m_Channels6 = null;
            m_Channels8 = null;
            m_ChannelCopy = null;
            m_BtnSpeakerTest = null;
            m_ImgLF = null;
            m_ImgRF = null;
            m_ImgLB = null;
            m_ImgRB = null;
            m_ImgLS = null;
            m_ImgRS = null;
            m_ImgCenter = null;
            m_ImgWoofer = null;
            m_SpeakerTestView = null;
            m_HeadphoneTestView = null;
            for (int i = 0; i < m_Canvas_AllName.Count; i++)
            {
                m_Canvas_All[i] = null;
            }

            // The base cleanup runs last, after this class has detached from the controls it
            // obtained through m_UI.
            base.UnloadUI(sender, e);
        }
        #region Register Events Callback Functions 

        /// <summary>
        /// This function is callback function for the channel number radio buttons.
        /// </summary>
        /// <param name="sender">The clicked radio button.</param>
        /// <param name="e">No use.</param> 
        private void ChannelNumber_Click(object sender, RoutedEventArgs e)
        {
            // Each channel-count radio button carries its channel count in Tag; a Tag that is not
            // numeric makes Convert throw FormatException.
            RadioButton rBtn = (RadioButton)sender;
            object objVal = null;

            ushort hwChannelNumber = 2;
            ushort uiChannelNumber = 2;
            GlobalClass.GetPropertyValue(EndpointObject.DevInfo, "DevChannelNumControl", null, ref objVal, typeof(ushort), (ushort)2, false);// Get the channel number from driver.
            hwChannelNumber = Convert.ToUInt16(objVal, GlobalClass.NumberFormatBy_enUS.NumberFormat);
            uiChannelNumber = Convert.ToUInt16(rBtn.Tag, GlobalClass.NumberFormatBy_enUS.NumberFormat);
            // The driver is written only when the value changes. For example, if the driver
            // reports 2 and the clicked button's Tag is 6, DevChannelNumControl is set to 6 and
            // m_ChannelNumber becomes 6; clicking 6 again writes nothing.
            if (hwChannelNumber != uiChannelNumber)
            {
                GlobalClass.SetPropertyValue(EndpointObject.DevInfo, "DevChannelNumControl", uiChannelNumber);
            }
            m_ChannelNumber = Convert.ToUInt32(rBtn.Tag, GlobalClass.NumberFormatBy_enUS.NumberFormat);

                 
        }
        /// <summary>
        /// Writes a delay property for center, back or side speakers from a slider value.
        /// Convert.ToUInt32(double) rounds to the nearest integer with ties to even, so 2.5 stores
        /// 2 and 3.5 stores 4, and a negative value throws OverflowException.
        /// </summary>
        private void DelayCenter_ValueChanged(object sender, RoutedPropertyChangedEventArgs<Double> e)
        {
            GlobalClass.SetPropertyValue(EndpointObject.DevInfo, "SpeakerDelay_C", Convert.ToUInt32(e.NewValue, GlobalClass.NumberFormatBy_enUS.NumberFormat));           
        }
        private void DelayBack_ValueChanged(object sender, RoutedPropertyChangedEventArgs<Double> e)
        {
            GlobalClass.SetPropertyValue(EndpointObject.DevInfo, "SpeakerDelay_B", Convert.ToUInt32(e.NewValue, GlobalClass.NumberFormatBy_enUS.NumberFormat));
        }
        private void DelaySide_ValueChanged(object sender, RoutedPropertyChangedEventArgs<Double> e)
        {
            GlobalClass.SetPropertyValue(EndpointObject.DevInfo, "SpeakerDelay_S", Convert.ToUInt32(e.NewValue, GlobalClass.NumberFormatBy_enUS.NumberFormat));
        }
        private void BtnSpeakerTest_Click(object sender, RoutedEventArgs e)
        {

            // A new test always replaces any sequence that is still pending.
            m_PlayTestSoundOrder.Clear();

            // Channels are pushed in reverse play order because GetUIValue takes them from the
            // end. For 4 channels the play order is FrontLeft, FrontRight, BackLeft, BackRight;
            // for 8 it adds Center, LFE, SideLeft and SideRight in that order.
            if (m_ChannelNumber == 2 || m_ChannelNumber == 0)
            {
                m_PlayTestSoundOrder.Add((uint)EChannel.FrontRight);
                m_PlayTestSoundOrder.Add((uint)EChannel.FrontLeft);
            }
            if (m_ChannelNumber == 4)
            {
                m_PlayTestSoundOrder.Add((uint)EChannel.BackRight);
                m_PlayTestSoundOrder.Add((uint)EChannel.BackLeft);
                m_PlayTestSoundOrder.Add((uint)EChannel.FrontRight);
                m_PlayTestSoundOrder.Add((uint)EChannel.FrontLeft);
            }
            if (m_ChannelNumber == 6)
            {
                 m_PlayTestSoundOrder.Add((uint)EChannel.LFE);
                 m_PlayTestSoundOrder.Add((uint)EChannel.Center);
                m_PlayTestSoundOrder.Add((uint)EChannel.BackRight);
                m_PlayTestSoundOrder.Add((uint)EChannel.BackLeft);
                m_PlayTestSoundOrder.Add((uint)EChannel.FrontRight);
                m_PlayTestSoundOrder.Add((uint)EChannel.FrontLeft);
            }
            if (m_ChannelNumber == 8)
            {
                m_PlayTestSoundOrder.Add((uint)EChannel.SideRight);
                m_PlayTestSoundOrder.Add((uint)EChannel.SideLeft);
                m_PlayTestSoundOrder.Add((uint)EChannel.LFE);
                m_PlayTestSoundOrder.Add((uint)EChannel.Center);
                m_PlayTestSoundOrder.Add((uint)EChannel.BackRight);
                m_PlayTestSoundOrder.Add((uint)EChannel.BackLeft);
                m_PlayTestSoundOrder.Add((uint)EChannel.FrontRight);
                m_PlayTestSoundOrder.Add((uint)EChannel.FrontLeft);
            }
            // m_IsStartPlaying makes GetUIValue start the first channel even though both arguments
            // are null. Without it, or with no channel to play for an unknown channel count, the
            // call only refreshes the display.
            m_IsStartPlaying = (m_PlayTestSoundOrder.Count != 0);
            GetUIValue(null, null);
        }
        private void SideBackSwap_Click(object sender, RoutedEventArgs e)
        {
        }
        private void WooferCenterSwap_Click(object sender, RoutedEventArgs e)
        {
        }
        private void ChannelCopy_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a bool? that is boxed before conversion: true gives 1 and false gives
            // 0, and null boxes to a null reference, which Convert.ToUInt32 also turns into 0.
            GlobalClass.SetPropertyValue(EndpointObject.DevInfo, "Enable_Channel_COPY_LFX", Convert.ToUInt32(m_ChannelCopy.IsChecked, GlobalClass.NumberFormatBy_enUS.NumberFormat));
        }
       
        private void SingleChannelTest_Click(object sender, RoutedEventArgs e)
        {
            // The speaker image buttons store their channel value in Tag, and that value must
            // equal one of the EChannel values matched in GetUIValue for a sound to be played.
            FrameworkElement rBtn = (FrameworkElement)sender;

            m_ChannelMask = Convert.ToUInt32(rBtn.Tag, GlobalClass.NumberFormatBy_enUS.NumberFormat);
            // A single-channel test discards any running sequence and queues only the clicked
            // channel, so no further channels follow it on the next Channel refresh.
            m_PlayTestSoundOrder.Clear();
            m_PlayTestSoundOrder.Add(m_ChannelMask);
            m_IsStartPlaying = true;
            GetUIValue(null, null);
        }
        private void PlayTestSound(string WaveFileName, uint ChannelMask)
        {
            // The file name and channel are kept in fields because the queued PlayTestSoundThread
            // takes no arguments; if this method runs twice before the dispatcher gets to the
            // first call, both calls play the latest values.
            m_ChannelMask = ChannelMask;
            m_WaveFileName = WaveFileName;
            // A running sound is stopped synchronously before the new one is queued, and
            // m_IsStopping makes the next GetUIValue return early instead of advancing the
            // sequence.
            if (m_IsPlaying)
            {
                GlobalClass.ConfLib.StopTestSound();                
                m_IsStopping = true;
            }
            // BeginInvoke returns at once; the play call runs later on the application's UI thread
            // at Normal priority, after the current click handler and GetUIValue have finished.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(PlayTestSoundThread));
        }       
        private void PlayTestSoundThread()
        {
                                                                               
            GlobalClass.ConfLib.PlayTestSound(m_WaveFileName, m_ChannelMask, EndpointObject.DevInfo);
            // The flag is set only after the play call returns, so a PlayTestSound issued before
            // this queued call runs will not issue a stop.
            m_IsPlaying = true;
        }

        #endregion Register Events Callback Functions 

        #region UI Event Handler Function 
        /// <summary>
        /// Register function for user control.
        /// </summary>
        public override int EventHandlerMapping()
        {
            // The casts assume each named element exists with this type; FindName returns null for
            // a missing name, and a wrong type throws InvalidCastException.
            m_HeadPhone = (RadioButton)m_UI.FindName("HeadPhone");
            m_Channels2 = (RadioButton)m_UI.FindName("Channels2");
            m_Channels4 = (RadioButton)m_UI.FindName("Channels4");
            m_Channels6 = (RadioButton)m_UI.FindName("Channels6");
            m_Channels8 = (RadioButton)m_UI.FindName("Channels8");
            m_ChannelCopy = (CheckBox)m_UI.FindName("ChannelCopy");
            m_BtnSpeakerTest = (Button)m_UI.FindName("BtnSpeakerTest");
            m_ImgLF = (RadioButton)m_UI.FindName("ImgLF");
            m_ImgRF = (RadioButton)m_UI.FindName("ImgRF");
            m_ImgLB = (RadioButton)m_UI.FindName("ImgLB");
            m_ImgRB = (RadioButton)m_UI.FindName("ImgRB");
            m_ImgLS = (RadioButton)m_UI.FindName("ImgLS");
            m_ImgRS = (RadioButton)m_UI.FindName("ImgRS");
            m_ImgCenter = (RadioButton)m_UI.FindName("ImgCenter");
            m_ImgWoofer = (RadioButton)m_UI.FindName("ImgWoofer");
            m_SpeakerTestView = (Border)m_UI.FindName("SpeakerTestView");
            m_HeadphoneTestView = (Border)m_UI.FindName("HeadphoneTestView");

            // Canvases are looked up by the index-to-name map built in the constructor, so slot i
            // always holds the canvas named under key i.
            for (int i = 0; i < m_Canvas_AllName.Count; i++)
            {
                m_Canvas_All[i] = (Canvas)m_UI.FindName(m_Canvas_AllName[i]);
            }
            // Every option row starts collapsed to 0x0 and hidden; the support checks below and
            // GetUIValue reopen only the rows that apply.
            for (int i = 0; i < m_Canvas_All.Length; i++)
            {
                m_Canvas_All[i].Width = 0;
                m_Canvas_All[i].Height = 0;
                m_Canvas_All[i].Visibility = Visibility.Hidden;
            }
            
            m_Channels2.Click += new RoutedEventHandler(ChannelNumber_Click);
            m_Channels4.Click += new RoutedEventHandler(ChannelNumber_Click);
            m_Channels6.Click += new RoutedEventHandler(ChannelNumber_Click);
            m_Channels8.Click += new RoutedEventHandler(ChannelNumber_Click);
            m_BtnSpeakerTest.Click += new RoutedEventHandler(BtnSpeakerTest_Click);
            // Removing before adding keeps exactly one subscription for channel copy and the
            // speaker image buttons even if this method runs again without an UnloadUI in between.
            m_ChannelCopy.Click -= new RoutedEventHandler(ChannelCopy_Click);
            m_ChannelCopy.Click += new RoutedEventHandler(ChannelCopy_Click);
            m_ImgLF.Click -= new RoutedEventHandler(SingleChannelTest_Click);
            m_ImgRF.Click -= new RoutedEventHandler(SingleChannelTest_Click);
            m_ImgLB.Click -= new RoutedEventHandler(SingleChannelTest_Click);
            m_ImgRB.Click -= new RoutedEventHandler(SingleChannelTest_Click);
            m_ImgLS.Click -= new RoutedEventHandler(SingleChannelTest_Click);
            m_ImgRS.Click -= new RoutedEventHandler(SingleChannelTest_Click);
            m_ImgCenter.Click -= new RoutedEventHandler(SingleChannelTest_Click);
            m_ImgWoofer.Click -= new RoutedEventHandler(SingleChannelTest_Click);
            m_ImgLF.Click += new RoutedEventHandler(SingleChannelTest_Click);
            m_ImgRF.Click += new RoutedEventHandler(SingleChannelTest_Click);
            m_ImgLB.Click += new RoutedEventHandler(SingleChannelTest_Click);
            m_ImgRB.Click += new RoutedEventHandler(SingleChannelTest_Click);
            m_ImgLS.Click += new RoutedEventHandler(SingleChannelTest_Click);
            m_ImgRS.Click += new RoutedEventHandler(SingleChannelTest_Click);
            m_ImgCenter.Click += new RoutedEventHandler(SingleChannelTest_Click);
            m_ImgWoofer.Click += new RoutedEventHandler(SingleChannelTest_Click);
            // The same format query is asked once for each of 2, 4, 6 and 8 channels with the
            // other arguments unchanged. A result of exactly 1 enables that radio button and shows
            // its row at 280x27 (canvas 0 to 3 in the same order), and any other value disables
            // the button and leaves the row hidden.
            object objProperty = null;
            // Reused for each of the four checks; it is reassigned from objProperty after every
            // query.
            int hwParam = 0;
            GlobalClass.GetPropertyValue(EndpointObject.DevInfo, "IsSupportFormat", new object[] { (ushort)2, (ushort)16, 44100u }, ref objProperty, typeof(int), 0, false);
            hwParam = Convert.ToInt32(objProperty, GlobalClass.NumberFormatBy_enUS.NumberFormat);
            if (hwParam == 1)
            {
                m_Channels2.IsEnabled = true;
                m_Canvas_All[0].Width = 280;
                m_Canvas_All[0].Height = 27;
                m_Canvas_All[0].Visibility = Visibility.Visible;
            }
            else
            {
                m_Channels2.IsEnabled = false;
            }
            GlobalClass.GetPropertyValue(EndpointObject.DevInfo, "IsSupportFormat", new object[] { (ushort)4, (ushort)16, 44100u }, ref objProperty, typeof(int), 0, false);
            hwParam = Convert.ToInt32(objProperty, GlobalClass.NumberFormatBy_enUS.NumberFormat);
            if (hwParam == 1)
            {
                m_Channels4.IsEnabled = true;
                m_Canvas_All[1].Width = 280;
                m_Canvas_All[1].Height = 27;
                m_Canvas_All[1].Visibility = Visibility.Visible;
            }
            else
            {
                m_Channels4.IsEnabled = false;
            }
            GlobalClass.GetPropertyValue(EndpointObject.DevInfo, "IsSupportFormat", new object[] { (ushort)6, (ushort)16, 44100u }, ref objProperty, typeof(int), 0, false);
            hwParam = Convert.ToInt32(objProperty, GlobalClass.NumberFormatBy_enUS.NumberFormat);
            if (hwParam == 1)
            {
                m_Channels6.IsEnabled = true;
                m_Canvas_All[2].Width = 280;
                m_Canvas_All[2].Height = 27;
                m_Canvas_All[2].Visibility = Visibility.Visible;
            }
            else
            {
                m_Channels6.IsEnabled = false;
            }
            GlobalClass.GetPropertyValue(EndpointObject.DevInfo, "IsSupportFormat", new object[] { (ushort)8, (ushort)16, 44100u }, ref objProperty, typeof(int), 0, false);
            hwParam = Convert.ToInt32(objProperty, GlobalClass.NumberFormatBy_enUS.NumberFormat);
            if (hwParam == 1)
            {
                m_Channels8.IsEnabled = true;
                m_Canvas_All[3].Width = 280;
                m_Canvas_All[3].Height = 27;
                m_Canvas_All[3].Visibility = Visibility.Visible;
            }
            else
            {
                m_Channels8.IsEnabled = false;
            }
            // The base mapping runs after the controls and handlers of this class are set up, and
            // 0 is returned whatever the support checks found.
            base.EventHandlerMapping();
            return 0;
        }

        #endregion UI Event Handler Function 
    }

    #endregion APO define
}
