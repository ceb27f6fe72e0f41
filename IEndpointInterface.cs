/*
 * Builds the model of one endpoint. At construction it probes the driver for FeatureSupportDSP0,
 * creates the effect pages whose data flow matches and reads the stream format. UpdateDeviceFormat
 * refreshes that format later.
 */
using System;
using System.Collections;
using System.Windows;

namespace APO_CPL
{
    /// <summary>
    /// One endpoint of the current device, with its jack button and effect pages.
    /// </summary>
    public class IEndpointInterface
    {
        public DEVICEINFO DevInfo;
        public string m_FriendlyName;
        public uint m_FeatureSupportDSP0 = 0;
        public bool m_IsValidDriver;
        public FrameworkElement m_JackButton = null;
        public ArrayList m_APOEffects = new ArrayList();
        public RateAndBitDepth m_DeviceFormat;

        public IEndpointInterface(DEVICEINFO DevInfo)
        {
            Object value = null;
            this.DevInfo = DevInfo;
            m_FriendlyName = DevInfo.FriendlyName;
            // A driver of this product answers with its feature word.
            m_IsValidDriver = GlobalClass.GetPropertyValue(DevInfo, "FeatureSupportDSP0", null, ref value, typeof(uint)) == GlobalClass.ACL_ERROR_NO_ERROR && value != null;
            if (m_IsValidDriver)
            {
                // Set only when the probe succeeded; otherwise the feature word stays 0.
                m_FeatureSupportDSP0 = (uint)value;
            }
            // Both known pages are created for every endpoint, and only those with the endpoint's
            // data flow are kept; EndpointObject is set before MakeUp because the page's driver
            // reads go through it.
            IAPOInterface[] pages = { new apoSpeakerSetting(), new apoSpeakerFlexBass() };
            foreach (IAPOInterface page in pages)
            {
                if (page.m_DataFlow == DevInfo.DataFlow)
                {
                    page.EndpointObject = this;
                    page.MakeUp();
                    m_APOEffects.Add(page);
                }
            }
            UpdateDeviceFormat();
        }

        public void UpdateDeviceFormat()
        {
            Object value = null;
            // Zero is passed as the default for each read, and the same value variable serves both
            // reads.
            GlobalClass.GetPropertyValue(DevInfo, "SampleRate", null, ref value, typeof(UInt32), (UInt32)0, false);
            m_DeviceFormat.SampleRate = (UInt32)value;
            GlobalClass.GetPropertyValue(DevInfo, "BitDepth", null, ref value, typeof(UInt16), (UInt16)0, false);
            m_DeviceFormat.BitDepth = (UInt16)value;
        }
    }
}
