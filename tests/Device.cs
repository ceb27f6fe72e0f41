using System;
using System.Collections;
using System.Globalization;
using APO_CPL;
using Xunit;

// Every test goes through GlobalClass's static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace APO_CPL.Tests
{
    /// <summary>
    /// Joins the parts as App.Application_Startup does, with a fresh library (and so a fresh
    /// stand-in device) for each test.
    /// </summary>
    internal static class Device
    {
        public static ArrayList Start()
        {
            GlobalClass.NumberFormatBy_enUS = CultureInfo.GetCultureInfo("en-US");
            GlobalClass.PropertyValue = new ConfLibProperty();
            GlobalClass.ConfLib = new ConfLibary.ConfLibary();
            ArrayList list = new ArrayList();
            Assert.Equal(GlobalClass.ACL_ERROR_NO_ERROR, GlobalClass.ConfLib.GetDeviceList(ref list));
            return list;
        }

        /// <summary>App.LoadDevice's filter for vendor 0d8c, product 0102.</summary>
        public static bool IsOurs(DEVICEINFO DevInfo)
        {
            return DevInfo.DeviceId.IndexOf("\\vid_0d8c&") != -1 && DevInfo.DeviceId.IndexOf("&pid_0102&") != -1;
        }

        public static DEVICEINFO Find(ArrayList List, FormFactor JackType, EDataFlow DataFlow)
        {
            foreach (DEVICEINFO info in List)
            {
                if (IsOurs(info) && info.JackType == JackType && info.DataFlow == DataFlow)
                {
                    return info;
                }
            }
            throw new InvalidOperationException("no " + JackType + " endpoint");
        }

        public static DEVICEINFO Start(FormFactor JackType, EDataFlow DataFlow)
        {
            return Find(Start(), JackType, DataFlow);
        }
    }
}
