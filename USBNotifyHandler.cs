/*
 * Managed layouts of the Windows device-broadcast header and the device-interface record carried
 * by device-change notifications. The header is the first three fields of the longer struct, so it
 * can be read first to check the device type.
 */
using System;
using System.Runtime.InteropServices;

namespace APO_CPL 
{
    //
    // For Hotplug Audio USB Device
    //
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct DEV_BROADCAST_HDR
    {
        public UInt32 dbch_size;
        public UInt32 dbch_devicetype;
        public UInt32 dbch_reserved;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct DEV_BROADCAST_DEVICEINTERFACE
    {
        public UInt32 dbch_size;
        public UInt32 dbch_devicetype;
        public UInt32 dbch_reserved;
        public Guid dbch_classguid;

        /// <summary>
        /// The name is marshalled inline as 255 characters, which includes the terminating null.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
        public String dbch_name;
    }
}
