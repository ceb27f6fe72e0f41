/*
 * Keeps the control panel's process-wide state in static fields of GlobalClass: the selected
 * endpoint for each jack, device lists, skin and language paths, UI elements and delegate hooks
 * that other code assigns before they are called. GetPropertyValue and SetPropertyValue are the
 * route to the configuration library. Each copies the device and property name into the one shared
 * PropertyValue struct and then calls ConfLib.GetValue or ConfLib.SetValue, so ConfLib must be
 * assigned first. Calls made at the same time would overwrite each other's fields in that struct.
 * Values come back as text behind an unmanaged Unicode pointer and are parsed with en-US number
 * rules. Helpers convert between decibels and a 0–100 volume scalar and escape text for XAML.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Xml;
using CommonUIObject;

namespace APO_CPL
{
    public class GlobalClass
    {
        public static IConfigLibrary ConfLib = null;
        public static Mutex GlobalMutex = null;
        public static Object PropertyCriticalSection = new Object();
        public static Object UILoadCriticalSection = new Object();
        public static HwndSource MHWND = null;
        public static HwndSourceHook WinProc;
        public static bool IsShutdown = false;
        /// <summary>
        /// Parsing goes through this fixed culture so a value such as "0.5" reads as one half
        /// whatever the user's regional setting, including ones that use a comma as the decimal
        /// separator.
        /// </summary>
        public static CultureInfo NumberFormatBy_enUS = new CultureInfo("en-us");

        //
        // Current select device
        //
        public static DEVICEINFO CurrentSpeakerDevInfo = new DEVICEINFO();
        public static DEVICEINFO CurrentSpdifOutDevInfo = new DEVICEINFO();
        public static DEVICEINFO CurrentHeadPhoneDevInfo = new DEVICEINFO();
        public static DEVICEINFO CurrentMicInDevInfo = new DEVICEINFO();
        public static DEVICEINFO CurrentLineInDevInfo = new DEVICEINFO();
        public static DEVICEINFO CurrentSpdifInDevInfo = new DEVICEINFO();

        //
        // Default System Index
        //
        public static int DefaultRenderDevIndex = 0;
        public static int DefaultCaptureDevIndex = 0;
        public static int CurrentJackItemCount = 0;

        //
        // Common Driver Information
        // 1. ErrorCode
        // 2. end point initial functions
        //
        public static ArrayList EndpointList = new ArrayList();

        // Accepting data from Device Driver
        public static ArrayList DevInfoList = new ArrayList();

        // Valid Device List by Feature Id whit value FeatureExist
        public static ArrayList ValidDeviceList = new ArrayList();

        public static string ProductId = "";
        public static string VendorId = "";
        public static string ProductIdSecond = "";
        public static string VendorIdSecond = "";
        public static string CurrentDeviceId = "";

        public const Int32 ACL_ERROR_NOT_SUPPORT = -1;
        public const Int32 ACL_ERROR_NO_ERROR = 0;
        public const Int32 ACL_ERROR_GENERAL = 1;
        public const Int32 ACL_ERROR_DEVICE_NOT_FOUND = 1;

        /// <summary>
        /// 0x1000 &lt;&lt; 4 is 0x10000, so the property errors run from 0x10001 to 0x10004. The
        /// device-list group starts at 0x20001 and the DirectShow group at 0x30001. The offsets
        /// stay far below 0x10000, so the groups cannot overlap.
        /// </summary>
        public const Int32 ACL_ERROR_PROPERTY_ACCESS_PREPARE = (0x1000 << 4) + 1;
        public const Int32 ACL_ERROR_PROPERTY_INVALID_PARAMETER = (0x1000 << 4) + 2;
        public const Int32 ACL_ERROR_SET_PROPERTY = (0x1000 << 4) + 3;
        public const Int32 ACL_ERROR_GET_PROPERTY = (0x1000 << 4) + 4;

        public const Int32 ACL_ERROR_INITIAL = (0x2000 << 4) + 1;
        public const Int32 ACL_ERROR_FREE_DEVICE_LIST = (0x2000 << 4) + 2;
        public const Int32 ACL_ERROR_GET_RENDER_DEVICE_LIST = (0x2000 << 4) + 3;
        public const Int32 ACL_ERROR_GET_CAPTURE_DEVICE_LIST = (0x2000 << 4) + 4;
        public const Int32 ACL_ERROR_GET_JACK_TYPE = (0x2000 << 4) + 5;
        public const Int32 ACL_ERROR_TOPOLOGY_TRAVERSAL = (0x2000 << 4) + 6;
        public const Int32 ACL_ERROR_GET_DEVICE_LIST_POSITION_BY_ID = (0x2000 << 4) + 7;

        public const Int32 ACL_ERROR_GET_DIRECTSHOW_CAPTURE_FILTER = (0x3000 << 4) + 1;
        public const Int32 ACL_ERROR_GET_DIRECTSHOW_DEFAULT_RENDER_FILTER = (0x3000 << 4) + 2;
        public const Int32 ACL_ERROR_BUILD_DIRECTSHOW_GRAPH = (0x3000 << 4) + 3;
        public const Int32 ACL_ERROR_START_LISTEN_DEVICE = (0x3000 << 4) + 4;
        public const Int32 ACL_ERROR_STOP_LISTEN_DEVICE = (0x3000 << 4) + 5;

        public const Int32 CB_COMPONENTTYPE_VOLUMEANDMUTE = 0x0;
        public const Int32 CB_COMPONENTTYPE_AAVOLUME = 0x1;
        public const Int32 CB_COMPONENTTYPE_AAMUTE = 0x2;
        public const Int32 CB_COMPONENTTYPE_AAAGC = 0x3;
        public const Int32 CB_COMPONENTTYPE_AALOUDNESS = 0x4;
        public const Int32 CB_COMPONENTTYPE_AGC = 0x5;
        public const Int32 CB_COMPONENTTYPE_LOUDNESS = 0x6;
        public const Int32 CB_COMPONENTTYPE_SYSTEM_MONITOR = 0x7;
        public const Int32 CB_COMPONENTTYPE_PLAYWAVE_COMPLETE = 0x8;
        public const Int32 CB_COMPONENTTYPE_AMPLIFIER = 0x9;

        /// <summary>
        /// The negative codes and zero are plain values. From 0x1 up to 0x100 each code is a single
        /// bit, so device events can be combined, e.g. CB_EVENT_DEVICE_ADD | CB_EVENT_DEVICE_ACTIVE
        /// = 0x11.
        /// </summary>
        public const Int32 CB_EVENT_DEVICE_UI_RELOAD = -3;
        public const Int32 CB_EVENT_FIRST_LOAD = -2;
        public const Int32 CB_EVENT_UPDATE_BY_USER_CLICK = -1;
        public const Int32 CB_EVENT_DEFAULT = 0x0;
        public const Int32 CB_EVENT_DEVICE_ACTIVE = 0x1;
        public const Int32 CB_EVENT_DEVICE_DISABLED = 0x2;
        public const Int32 CB_EVENT_DEVICE_NOTPRESENT = 0x4;
        public const Int32 CB_EVENT_DEVICE_UNPLUGGED = 0x8;
        public const Int32 CB_EVENT_DEVICE_ADD = 0x10;
        public const Int32 CB_EVENT_DEVICE_REMOVE = 0x20;
        public const Int32 CB_EVENT_DEFAULT_DEVICE = 0x40;
        public const Int32 CB_EVENT_DEVICE_PROPERTY = 0x80;
        public const Int32 CB_EVENT_DEVICE_FORMAT = 0x100;

        // GetValuePropery Buffer Size
        public const Int32 GET_VALUE_BUFFER_SIZE = 0x400;
        // SetValuePropery Buffer Size
        public const Int32 SET_VALUE_BUFFER_SIZE = 0x400;

        /// <summary>
        /// Shared buffer for every Get/SetPropertyValue call. Each call overwrites DeviceInfo and
        /// PropertyName. ExtraData is replaced only when the caller passes a non-null array; with
        /// null, the array from the previous call stays in place and is sent again.
        /// </summary>
        public static ConfLibProperty PropertyValue;

        #region [Function : updata ui and get control value]

        public static string SkinName;
        public static string PreviousSkinName;
        public static string SkinBasePath;
        public static string SkinPath;
        public static string Language;
        public static string LanguageBasePath;
        public static string LanguagePath;
        public static string ProfileBasePath;
        /// <summary>
        /// These hooks stay null until other code assigns them, and invoking one before that throws
        /// NullReferenceException.
        /// </summary>
        public static pUIReload UIReload = null;
        public static pProfileBackup ProfileBackup = null;
        public static pSaveCurrentSettingToProfile SaveCurrentSettingToProfile = null;
        public static pLoadProfileValue LoadProfileValue = null;

        public static pUIUpdate UIUpdate = null;
        public static pLoadUI LoadUI = null;
        public static pShowDefaultFrameContent ShowDefaultFrameContent = null;
        public static pUpdateEndpointInterface UpdateEndpointInterface = null;
        public static pModifyProfileImagePath ModifyProfileImagePath = null;

        #endregion

        //
        // Common Function in ConfLib.cs
        //
        #region Initialial Function

        public static pLoadUIStyle LoadUIStyle = null;
        public static pLoadDevice LoadDevice = null;
        public static pLoadMainPanel LoadMainPanel = null;
        public static pRemoveAllUIComponentFromVisualTree RemoveAllUIComponentFromVisualTree = null;
        public static pLoadEndpointButton LoadEndpointButton = null;
        public static pChangeSelectDevice ChangeSelectDevice = null;

        // Global Common Variable
        public static ISkinUIElement DialogWelcomeMsg = null;
        public static ISkinUIElement DialogAppSetting = null;
        public static ISkinUIElement DialogWindow = null;
        public static ISkinUIElement StatusPanel = null;
        public static ISkinUIElement PeakMeterPanel = null;
        public static ISkinUIElement ProfilePanel = null;
        public static ISkinUIElement DialogMessageBox = null;
        public static ISkinUIElement MainWindow = null;
        public static Object CurrentSelectedPage = null;
        public static DispatcherOperation ReloadSkinOperation;
        public static DispatcherOperation ReloadUIOperation;

        #endregion
        //
        // End
        //

        //
        // CommonGet/SetPropertyValue
        //
        // 1. Parser Data From Service Driver
        //
        public static int GetPropertyValue(DEVICEINFO DevInfo, String PropertyName, Object[] ExtraData, ref Object Value, Type type)
        {
            Int32 rvalue = 0;

            // The device is copied into the library's own struct, which has a sequential Unicode
            // layout and leaves out FriendlyName.
            PropertyValue.DeviceInfo = new ACLDEVICEINFO(DevInfo);

            IntPtr ptr = IntPtr.Zero;

            if (null != ExtraData)
            {
                PropertyValue.ExtraData = ExtraData;
            }

            PropertyValue.PropertyName = PropertyName;

            // GetValue takes the struct by ref, so the library fills PropertyValue.Value; on
            // success element 0 holds a pointer to a Unicode string.
            rvalue = GlobalClass.ConfLib.GetValue(ref PropertyValue);

            // Value is only written when the call succeeded and the pointer is non-zero. Otherwise
            // the caller's Value keeps what it held, and the library's code is returned unchanged.
            if (ACL_ERROR_NO_ERROR == rvalue && IntPtr.Zero != (IntPtr)PropertyValue.Value[0])
            {
                try
                {
                    ptr = (IntPtr)PropertyValue.Value[0];
                    String ObjectValue = Marshal.PtrToStringUni(ptr);
                    // The text is parsed into the requested type, e.g. "75" with typeof(Int32)
                    // gives a boxed 75. Text that does not fit, such as "abc" as Int32, throws;
                    // the method then returns ACL_ERROR_GET_PROPERTY and leaves Value as it was.
                    Value = Convert.ChangeType(ObjectValue, type, GlobalClass.NumberFormatBy_enUS.NumberFormat);
                }
                catch (Exception )
                {
                    rvalue = ACL_ERROR_GET_PROPERTY;
                }
            }

            return rvalue;
        }

        // With Default Value
        public static int GetPropertyValue(DEVICEINFO DevInfo, String PropertyName, Object[] ExtraData, ref Object Value, Type type, Object DefaultValue, Boolean InitValue)
        {
            Int32 rvalue = 0;

            PropertyValue.DeviceInfo = new ACLDEVICEINFO(DevInfo);

            IntPtr ptr = IntPtr.Zero;

            if (null != ExtraData)
            {
                PropertyValue.ExtraData = ExtraData;
            }

            PropertyValue.PropertyName = PropertyName;

            // Same read path as the overload above; the difference lies only in how failures are
            // handled.
            rvalue = GlobalClass.ConfLib.GetValue(ref PropertyValue);

            if (ACL_ERROR_NO_ERROR == rvalue && IntPtr.Zero != (IntPtr)PropertyValue.Value[0])
            {
                try
                {
                    ptr = (IntPtr)PropertyValue.Value[0];
                    String ObjectValue = Marshal.PtrToStringUni(ptr);
                    Value = Convert.ChangeType(ObjectValue, type, GlobalClass.NumberFormatBy_enUS.NumberFormat);
                }
                catch (Exception)
                {
                    // A parse failure hands back the default, but unlike the branch below it never
                    // writes that default to the device.
                    Value = DefaultValue; // Initial to Default Value
                    rvalue = ACL_ERROR_GET_PROPERTY;
                }
            }
            else
            {
                // This branch covers both a library error and a successful call that returned a
                // zero pointer. With InitValue set and an active device, the default is written to
                // the device, and the result of that write becomes the return value. So a failed
                // read followed by a successful write returns 0 with Value equal to DefaultValue.
                if ( InitValue && DevInfo.DeviceState == DEVICESTATE.Active)
                    rvalue = GlobalClass.SetPropertyValue(DevInfo, PropertyName, DefaultValue, ExtraData);
                Value = DefaultValue;   // Initial to Default Value
            }

            return rvalue;
        }

        //
        // 2. In SetProperty Function : Control will Transfer to Service Driver
        //
        public static int SetPropertyValue(DEVICEINFO DevInfo, String PropertyName, Object Value, Object[] ExtraData = null)
        {
            Int32 rvalue = 0;

            // Convert Device Information
            PropertyValue.DeviceInfo = new ACLDEVICEINFO(DevInfo);

            if (null != ExtraData )
            {
                PropertyValue.ExtraData = ExtraData;
            }

            if (null != Value)
            {
                // A new one-element array replaces the one GetValue filled, so the pointer from
                // the last read is no longer held in PropertyValue.
                PropertyValue.Value = new Object[1];
                PropertyValue.Value[0] = Value;
            }
            else
            {
                // No value is sent: the service answers that the parameter is invalid, instead of
                // taking what the last call left in Value.
                PropertyValue.Value = null;
            }
            
            // Remember Gobal Parameter for Local Set
            PropertyValue.PropertyName = PropertyName;            

            // SetValue gets the struct by value, a copy of its fields; the Value and ExtraData
            // arrays are still the same objects.
            rvalue = GlobalClass.ConfLib.SetValue(PropertyValue);

            return rvalue;
        }

        //
        // Volume scalar to db
        // Reference from Codec COP
        //
        public static float GetVolumeScalarByDecibel(float MinGain, float MaxGain, float Decibel)
        {
            float fLinearValue; // Store the linear value (10 to the power of dB/20) of the input dB value
            float fGainUnit;    // Store the distance between a two uvSteps point

            // calculate the linear value of the fDecibel value
            fLinearValue = (float)Math.Pow(10.0, Decibel / 20.0);

            // MinGain and MaxGain are compared against a linear value, so they are linear gains,
            // not decibels. Their range is split into 100 steps.
            fGainUnit = (MaxGain - MinGain) / 100;

            // Equal gains would make the division below divide by zero, so the scalar is reported
            // as 0 instead.
            if (fGainUnit == 0) 
                return 0;
            else
                return (fLinearValue - MinGain) / fGainUnit;
        }

        //
        // Db to Volume scalar
        // Reference from Codec COP
        //
        public static float GetDecibelByVolumeScalar(float MinGain, float MaxGain, float Scalar)
        {
            // Inverse of GetVolumeScalarByDecibel: the scalar is mapped back onto the linear gain
            // range and then turned into decibels.
            float fGainUnit;// Store the distance between a two uvSteps point

            // Calculate the width between a two step point
            fGainUnit = (MaxGain - MinGain) / 100;

            // Get the db value and store it in the current volume param
            return 20.0f * (float)Math.Log10(MinGain + fGainUnit * Scalar);
        }

        public static String XamlEncoder(String SourceString)
        {
            // The ampersand is replaced first so that the ampersands in the entities added below
            // are not escaped a second time. For example, "a<b&c" becomes "a&lt;b&amp;c".
            String DestString = SourceString.Replace("&", "&amp;");

            DestString = DestString.Replace("<", "&lt;");

            DestString = DestString.Replace(">", "&gt;");

            DestString = DestString.Replace("\"", "&quot;");

            return DestString;
        }
    }

    /// <summary>
    /// One request to the configuration library. GetValue fills it through a ref parameter, while
    /// SetValue only reads it.
    /// </summary>
    public struct ConfLibProperty
    {
        public ACLDEVICEINFO DeviceInfo;
        public String PropertyName;
        /// <summary>
        /// After GetValue, element 0 holds an IntPtr to Unicode text; before SetValue, it holds the
        /// caller's boxed value, or the whole array is null.
        /// </summary>
        public Object[] Value;
        public Object[] ExtraData;
    }

    /// <summary>
    /// These values count up 1 to 4, while the CB_EVENT_DEVICE_* flags use the bits 0x1, 0x2, 0x4
    /// and 0x8 in a different order. For example, Nopresent is 2 but CB_EVENT_DEVICE_DISABLED is
    /// 0x2, so the two sets cannot be cast into each other.
    /// </summary>
    public enum DEVICESTATE : uint
    {
        UnknowState = 0,
        Active = 1,
        Nopresent,
        Disabled,
        Unplugged,
    }

    #region [Function : updata ui and get control value]

    /// <summary>
    /// Signatures for the hook fields in GlobalClass; the code that assigns a hook supplies its
    /// body.
    /// </summary>
    public delegate int pBuildUI();
    public delegate void pGetUIValue(object ComponentType, object EventId);

    public delegate void pUIReload();
    public delegate void pProfileBackup();
    public delegate void pSaveCurrentSettingToProfile(String FileName, String ProfileName);
    public delegate int pLoadProfileValue(String ProfilePath,XmlNodeList ProfileRoot);
    public delegate void pUIUpdate(Int32 ComponentType, UInt32 EventId);
    public delegate void pLoadUI();
    public delegate void pShowDefaultFrameContent();
    public delegate void pUpdateEndpointInterface();
    public delegate void pModifyProfileImagePath();
    /// <summary>
    /// This delegate matches SetPropertyValue's signature, so that method can be bound to it, but
    /// callers through the delegate must pass ExtraData explicitly because the optional default
    /// does not carry over.
    /// </summary>
    public delegate int pSetPropertyValue(DEVICEINFO DevInfo, String PropertyName, Object Value, Object[] ExtraData);

    #endregion

    #region Initialial Function

    public delegate int pLoadUIStyle();
    public delegate int pLoadDevice();
    public delegate void pLoadMainPanel();
    public delegate void pRemoveAllUIComponentFromVisualTree();
    public delegate void pLoadEndpointButton();
    public delegate void pChangeSelectDevice();
    public delegate void pShowWelcomeDialog();

    public delegate void pDispatchThread();

    #endregion
}
