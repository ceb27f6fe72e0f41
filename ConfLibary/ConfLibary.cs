/*
 * Wraps an AudioDevice opened from AudioDevice.xml beside the executable and serves it through
 * IConfigLibrary: endpoint lists, string property reads and writes, device events and test sounds.
 * Property reads return a pointer into one unmanaged buffer that every GetValue call overwrites,
 * so a caller must copy the string before the next read. Device events and test sound ends both
 * reach the callback stored by RegisterCallbackFunction, and they are dropped until it is called.
 * Sounds move from m_PlayingSound to m_EndedSounds when they end and are released only by
 * CloseTestSound, with both fields guarded by m_SoundLock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using APO_CPL;

namespace ConfLibary
{
    /// <summary>
    /// The configuration library: the device list, property access, device events and test sounds
    /// of the USB audio device. The device and its driver are reached through AudioDevice.
    /// </summary>
    public class ConfLibary : IConfigLibrary
    {
        /// <summary>
        /// True only when the OS is of the Windows NT family at major version 6 or later and the
        /// device opened; the constructor sets it and nothing here clears it.
        /// </summary>
        public bool m_isInit = false;

        private AudioDevice m_Device = null;
        private pRegCallbackRoutine m_Callback = null;
        private IntPtr m_hWnd = IntPtr.Zero;
        /// <summary>
        /// One native buffer that every GetValue call reuses for the object's lifetime; the
        /// finalizer frees it.
        /// </summary>
        private IntPtr m_ValueBuffer = Marshal.AllocHGlobal(GlobalClass.GET_VALUE_BUFFER_SIZE);
        /// <summary>
        /// Guards m_PlayingSound, m_EndedSounds and m_EndedSoundDevice, which both the sound-end
        /// callback and the public sound methods touch.
        /// </summary>
        private Object m_SoundLock = new Object();
        private AudioDevice.TestSound m_PlayingSound = null;
        private List<AudioDevice.TestSound> m_EndedSounds = new List<AudioDevice.TestSound>();
        /// <summary>
        /// The device of the sound that ended last; m_osDirectShowNotifyProc reports this device,
        /// possibly later, from the window's message handling.
        /// </summary>
        private ACLDEVICEINFO m_EndedSoundDevice;

        public delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern uint RegisterWindowMessage(string lpString);

        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern bool EnumThreadWindows(uint dwThreadId, EnumWindowsProc lpfn, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern IntPtr RegisterDeviceNotificationW(IntPtr hRecipient, ref DEV_BROADCAST_DEVICEINTERFACE NotificationFilter, uint Flags);

        [DllImport("user32.dll")]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        public ConfLibary()
        {
            // Open may return null, and then every device method below returns an error code or
            // does nothing.
            m_Device = AudioDevice.Open(AppDomain.CurrentDomain.BaseDirectory + "AudioDevice.xml");
            if (m_Device != null)
            {
                // Subscribed whenever the device opened, before the version check, so events flow
                // even if m_isInit ends up false.
                m_Device.DeviceEvent += DeviceEvent;
            }
            m_isInit = Environment.OSVersion.Platform == PlatformID.Win32NT &&
                       Environment.OSVersion.Version.Major >= 6 && m_Device != null;
        }

        ~ConfLibary()
        {
            Marshal.FreeHGlobal(m_ValueBuffer);
        }

        public int GetDeviceList(ref ArrayList DevInfoList)
        {
            if (m_Device == null)
            {
                return GlobalClass.ACL_ERROR_INITIAL;
            }
            // The endpoints are appended, and entries already in the caller's list stay in front
            // of them.
            DevInfoList.AddRange(m_Device.GetEndpoints());
            return GlobalClass.ACL_ERROR_NO_ERROR;
        }

        /// <summary>
        /// Answers through Value[0]: a pointer to the value as a Unicode string, or IntPtr.Zero.
        /// </summary>
        public int GetValue(ref ConfLibProperty Property)
        {
            string value = null;
            // Value[0] is set to IntPtr.Zero before any check, so every failure path leaves a null
            // pointer for the caller.
            Property.Value = new Object[] { IntPtr.Zero };
            if (m_Device == null)
            {
                return GlobalClass.ACL_ERROR_DEVICE_NOT_FOUND;
            }
            int ret = m_Device.GetProperty(Property.DeviceInfo, Property.PropertyName, Property.ExtraData, out value);
            if (ret != GlobalClass.ACL_ERROR_NO_ERROR)
            {
                return ret;
            }
            // A terminating null lets the native side read the buffer as a C string; a null value
            // becomes just "\0".
            char[] text = (value + "\0").ToCharArray();
            // Each UTF-16 char takes two bytes: "48000" becomes six chars, or twelve bytes, which
            // must fit GET_VALUE_BUFFER_SIZE or the read fails with ACL_ERROR_GET_PROPERTY.
            if (text.Length * 2 > GlobalClass.GET_VALUE_BUFFER_SIZE)
            {
                return GlobalClass.ACL_ERROR_GET_PROPERTY;
            }
            // Overwrites the previous answer, so a pointer handed out by an earlier call now reads
            // this value.
            Marshal.Copy(text, 0, m_ValueBuffer, text.Length);
            Property.Value[0] = m_ValueBuffer;
            return ret;
        }

        /// <summary>
        /// Sends Value[0] to the device as en-US text.
        /// </summary>
        public int SetValue(ConfLibProperty Property)
        {
            if (m_Device == null)
            {
                return GlobalClass.ACL_ERROR_DEVICE_NOT_FOUND;
            }
            if (Property.Value == null || Property.Value.Length == 0)
            {
                return GlobalClass.ACL_ERROR_PROPERTY_INVALID_PARAMETER;
            }
            // Only Value[0] is sent, formatted with en-US rules, so 1.5 goes out as "1.5" whatever
            // the user's locale.
            return m_Device.SetProperty(Property.DeviceInfo, Property.PropertyName,
                Convert.ToString(Property.Value[0], GlobalClass.NumberFormatBy_enUS), Property.ExtraData);
        }

        public void RegisterCallbackFunction(pRegCallbackRoutine Callback, IntPtr hWnd)
        {
            m_Callback = Callback;
            m_hWnd = hWnd;
        }

        private void DeviceEvent(ACLDEVICEINFO DevInfo, int ComponentType, uint EventId)
        {
            // Read once into a local, so a change to m_Callback from another thread cannot turn it
            // null between the check and the call.
            pRegCallbackRoutine callback = m_Callback;
            if (callback != null)
            {
                // The arguments are the endpoint's data flow as an integer, its id, the component
                // type and the event id, in that order.
                callback((Int32)DevInfo.DataFlow, DevInfo.id, ComponentType, EventId);
            }
        }

        public void PlayTestSound(string WaveFileName, uint ChannelMask, DEVICEINFO DevInfo)
        {
            if (m_Device == null)
            {
                return;
            }
            lock (m_SoundLock)
            {
                // The new sound replaces the reference in m_PlayingSound; an earlier sound still
                // goes to m_EndedSounds when it ends.
                m_PlayingSound = m_Device.PlayTestSound(new ACLDEVICEINFO(DevInfo), WaveFileName, ChannelMask, TestSoundEnded);
            }
        }

        public void StopTestSound()
        {
            AudioDevice.TestSound sound;
            lock (m_SoundLock)
            {
                sound = m_PlayingSound;
            }
            if (sound != null)
            {
                // Stop is called after the lock is released, so the lock is not held while the
                // sound object works.
                sound.Stop();
            }
        }

        /// <summary>
        /// Releases the sounds that ended or were stopped; one still playing is kept.
        /// </summary>
        public void CloseTestSound()
        {
            lock (m_SoundLock)
            {
                // A sound still playing is not in this list yet, so it is not closed here.
                foreach (AudioDevice.TestSound sound in m_EndedSounds)
                {
                    sound.Close();
                }
                m_EndedSounds.Clear();
            }
        }

        /// <summary>
        /// A test sound ended or was stopped: the registered window gets message 0x403, which
        /// App.WndProc hands back to m_osDirectShowNotifyProc. With no window it is reported at once.
        /// </summary>
        private void TestSoundEnded(AudioDevice.TestSound Sound)
        {
            lock (m_SoundLock)
            {
                m_EndedSounds.Add(Sound);
                m_EndedSoundDevice = Sound.DeviceInfo;
                // Clears the slot only when this is the sound still recorded there, so an older
                // sound ending leaves a newer one in place.
                if (m_PlayingSound == Sound)
                {
                    m_PlayingSound = null;
                }
            }
            if (m_hWnd != IntPtr.Zero)
            {
                // SendMessage waits until the window has handled the message; with no window, the
                // report is made at once on this thread.
                SendMessage(m_hWnd, 0x403, IntPtr.Zero, IntPtr.Zero);
            }
            else
            {
                m_osDirectShowNotifyProc();
            }
        }

        public void m_osDirectShowNotifyProc()
        {
            // Reports the end as a PLAYWAVE_COMPLETE event for the ended sound's device, through
            // the same callback path as device events.
            DeviceEvent(m_EndedSoundDevice, GlobalClass.CB_COMPONENTTYPE_PLAYWAVE_COMPLETE, GlobalClass.CB_EVENT_DEFAULT);
        }
    }
}
