// STAND-IN: the USB audio device, its driver and Windows' audio endpoint list cannot be had off
// Windows and without the hardware. This class takes their place for ConfLibary: it reads the
// endpoints from AudioDevice.xml beside the exe, keeps property values in memory, raises the
// device events and times test sounds by their wave files. It plays no sound.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;

namespace APO_CPL
{
    public class AudioDevice
    {
        private class Endpoint
        {
            public DEVICEINFO Info;
            public int Channels;
            public Dictionary<string, string> Values = new Dictionary<string, string>();
        }

        /// <summary>A test sound; it ends once, at the end of its wave or on Stop.</summary>
        public class TestSound
        {
            public ACLDEVICEINFO DeviceInfo;
            private Timer m_Timer;
            private Action<TestSound> m_Ended;
            private int m_IsEnded = 0;

            public TestSound(ACLDEVICEINFO DevInfo, int Milliseconds, Action<TestSound> Ended)
            {
                DeviceInfo = DevInfo;
                m_Ended = Ended;
                m_Timer = new Timer(state => End());
                m_Timer.Change(Milliseconds, Timeout.Infinite);
            }

            private void End()
            {
                if (Interlocked.Exchange(ref m_IsEnded, 1) == 0)
                {
                    m_Timer.Dispose();
                    m_Ended(this);
                }
            }

            public void Stop()
            {
                End();
            }

            public void Close()
            {
                m_Timer.Dispose();
            }
        }

        public delegate void pDeviceEvent(ACLDEVICEINFO DevInfo, int ComponentType, uint EventId);
        public event pDeviceEvent DeviceEvent;

        private List<Endpoint> m_Endpoints = new List<Endpoint>();
        private Dictionary<EDataFlow, Endpoint> m_Default = new Dictionary<EDataFlow, Endpoint>();
        private Object m_Lock = new Object();

        /// <summary>Reads the endpoint list; null when the file can't be read.</summary>
        public static AudioDevice Open(string XmlPath)
        {
            AudioDevice device = new AudioDevice();
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            try
            {
                doc.Load(XmlPath);
                foreach (XmlElement dev in doc.DocumentElement.GetElementsByTagName("Device"))
                {
                    Dictionary<string, int> jackCount = new Dictionary<string, int>();
                    foreach (XmlElement ep in dev.GetElementsByTagName("Endpoint"))
                    {
                        string jack = ep.GetAttribute("JackType");
                        jackCount[jack] = jackCount.ContainsKey(jack) ? jackCount[jack] + 1 : 1;
                    }
                    foreach (XmlElement ep in dev.GetElementsByTagName("Endpoint"))
                    {
                        Endpoint endpoint = new Endpoint();
                        endpoint.Info.DeviceId = dev.GetAttribute("Id").ToLowerInvariant();
                        endpoint.Info.DataFlow = (EDataFlow)Enum.Parse(typeof(EDataFlow), ep.GetAttribute("DataFlow"));
                        endpoint.Info.JackType = (FormFactor)Enum.Parse(typeof(FormFactor), ep.GetAttribute("JackType"));
                        endpoint.Info.id = int.Parse(ep.GetAttribute("Id"));
                        endpoint.Info.DeviceState = (DEVICESTATE)Enum.Parse(typeof(DEVICESTATE), ep.GetAttribute("State"));
                        endpoint.Info.ExtraInfo = jackCount[ep.GetAttribute("JackType")] > 1 ? ep.GetAttribute("Id") : null;
                        endpoint.Info.FriendlyName = ep.GetAttribute("JackType") + " (" + dev.GetAttribute("Name") + ")";
                        endpoint.Channels = int.Parse(ep.GetAttribute("Channels"));
                        foreach (XmlElement property in dev.SelectNodes("Property|Endpoint[@Id='" + ep.GetAttribute("Id") +
                                 "' and @DataFlow='" + ep.GetAttribute("DataFlow") + "']/Property"))
                        {
                            endpoint.Values[property.GetAttribute("Name")] = property.HasAttribute("Value") ? property.GetAttribute("Value") : null;
                        }
                        if (ep.GetAttribute("Default") == "1")
                        {
                            device.m_Default[endpoint.Info.DataFlow] = endpoint;
                        }
                        device.m_Endpoints.Add(endpoint);
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
            return device;
        }

        public List<DEVICEINFO> GetEndpoints()
        {
            List<DEVICEINFO> list = new List<DEVICEINFO>();
            foreach (Endpoint endpoint in m_Endpoints)
            {
                list.Add(endpoint.Info);
            }
            return list;
        }

        private Endpoint Find(ACLDEVICEINFO DevInfo)
        {
            return m_Endpoints.Find(e => e.Info.DeviceId == DevInfo.DeviceId && e.Info.DataFlow == DevInfo.DataFlow && e.Info.id == DevInfo.id);
        }

        public int GetProperty(ACLDEVICEINFO DevInfo, string Name, Object[] ExtraData, out string Value)
        {
            Value = null;
            lock (m_Lock)
            {
                Endpoint endpoint = Find(DevInfo);
                if (endpoint == null)
                {
                    return GlobalClass.ACL_ERROR_DEVICE_NOT_FOUND;
                }
                switch (Name)
                {
                    case "IsSupportFormat":     // ExtraData: channels, bits, rate
                        if (ExtraData == null || ExtraData.Length < 3)
                        {
                            return GlobalClass.ACL_ERROR_PROPERTY_INVALID_PARAMETER;
                        }
                        Value = Convert.ToInt32(ExtraData[0]) <= endpoint.Channels ? "1" : "0";
                        return GlobalClass.ACL_ERROR_NO_ERROR;
                    case "DefaultDeviceControl": // ExtraData: role; one default per data flow serves every role
                        Value = (m_Default.ContainsKey(endpoint.Info.DataFlow) && m_Default[endpoint.Info.DataFlow] == endpoint) ? "1" : "0";
                        return GlobalClass.ACL_ERROR_NO_ERROR;
                }
                if (!endpoint.Values.ContainsKey(Name))
                {
                    return GlobalClass.ACL_ERROR_PROPERTY_INVALID_PARAMETER;
                }
                Value = endpoint.Values[Name];
                return Value == null ? GlobalClass.ACL_ERROR_GET_PROPERTY : GlobalClass.ACL_ERROR_NO_ERROR;
            }
        }

        public int SetProperty(ACLDEVICEINFO DevInfo, string Name, string Value, Object[] ExtraData)
        {
            uint eventId = GlobalClass.CB_EVENT_DEVICE_PROPERTY;
            Endpoint endpoint;
            lock (m_Lock)
            {
                endpoint = Find(DevInfo);
                if (endpoint == null)
                {
                    return GlobalClass.ACL_ERROR_DEVICE_NOT_FOUND;
                }
                if (Name == "DefaultDeviceControl")
                {
                    if (Value != "1")
                    {
                        return GlobalClass.ACL_ERROR_SET_PROPERTY;
                    }
                    m_Default[endpoint.Info.DataFlow] = endpoint;
                    eventId = GlobalClass.CB_EVENT_DEFAULT_DEVICE;
                }
                else if (!endpoint.Values.ContainsKey(Name))
                {
                    return GlobalClass.ACL_ERROR_PROPERTY_INVALID_PARAMETER;
                }
                else
                {
                    endpoint.Values[Name] = Value;
                }
            }
            pDeviceEvent handler = DeviceEvent;
            if (handler != null)
            {
                handler(new ACLDEVICEINFO(endpoint.Info), GlobalClass.CB_COMPONENTTYPE_VOLUMEANDMUTE, eventId);
            }
            return GlobalClass.ACL_ERROR_NO_ERROR;
        }

        /// <summary>Starts a test sound that lasts as long as the wave file's data; an unreadable file ends at once.</summary>
        public TestSound PlayTestSound(ACLDEVICEINFO DevInfo, string WaveFileName, uint ChannelMask, Action<TestSound> Ended)
        {
            int milliseconds = 0;
            try
            {
                byte[] wave = File.ReadAllBytes(WaveFileName);
                uint byteRate = 0;
                for (int pos = 12, size; pos + 8 <= wave.Length; pos += 8 + size + (size & 1))
                {
                    size = BitConverter.ToInt32(wave, pos + 4);
                    string chunk = Encoding.ASCII.GetString(wave, pos, 4);
                    if (chunk == "fmt ")
                    {
                        byteRate = BitConverter.ToUInt32(wave, pos + 16);
                    }
                    else if (chunk == "data" && byteRate != 0)
                    {
                        milliseconds = (int)(size * 1000L / byteRate);
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }
            return new TestSound(DevInfo, milliseconds, Ended);
        }
    }
}
