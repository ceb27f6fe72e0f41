/*
 * Tests the device layer through the Device helpers and GlobalClass. One test checks which
 * endpoints the filter keeps. Another moves the eRender default and watches the callbacks
 * registered on GlobalClass.ConfLib. A third plays test sounds from generated wave files and waits
 * for their end notices. In every callback the tests compare Type with the endpoint's data flow
 * and Id with its id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using APO_CPL;
using Xunit;

namespace APO_CPL.Tests
{
    public class DeviceTests
    {
        [Fact]
        public void DeviceListHoldsBothDevicesAndTheFilterKeepsOurs()
        {
            List<string> ours = new List<string>();
            List<string> ids = new List<string>();
            // Each entry is recorded as flow, jack, id and state, in list order, for the filter's
            // survivors.
            foreach (DEVICEINFO info in Device.Start())
            {
                ids.Add(info.DeviceId);
                if (Device.IsOurs(info))
                {
                    ours.Add(info.DataFlow + " " + info.JackType + " " + info.id + " " + info.DeviceState);
                }
            }
            // The unplugged headphone is expected, so the filter keeps endpoints that are not
            // active.
            Assert.Equal(new string[] { "eRender Speakers 0 Active", "eRender SPDIF 1 Active", "eRender Headphone 2 Unplugged",
                "eCapture Mic 0 Active", "eCapture Line 1 Active" }, ours);
            Assert.Equal(6, ids.Count);
            // Six endpoints over exactly two device ids, of which five pass, so the filter drops
            // one.
            Assert.Equal(2, new HashSet<string>(ids).Count);
        }

        [Fact]
        public void DefaultDeviceMovesAndIsReported()
        {
            ArrayList list = Device.Start();
            DEVICEINFO spdif = Device.Find(list, FormFactor.SPDIF, EDataFlow.eRender);
            List<Tuple<int, int, uint>> events = new List<Tuple<int, int, uint>>();
            // ComponentType is dropped here; only Type, Id and EventId are compared.
            GlobalClass.ConfLib.RegisterCallbackFunction((Type, Id, ComponentType, EventId) => events.Add(Tuple.Create(Type, Id, EventId)), IntPtr.Zero);

            Assert.Equal(new string[] { "eRender Speakers", "eCapture Mic" }, Defaults(list));
            Assert.Equal(GlobalClass.ACL_ERROR_NO_ERROR, GlobalClass.SetPropertyValue(spdif, "DefaultDeviceControl", 1, new Object[] { 1 }));
            // Moving the render default to SPDIF takes it from Speakers, while the capture default
            // stays on Mic.
            Assert.Equal(new string[] { "eRender SPDIF", "eCapture Mic" }, Defaults(list));
            Assert.Equal(Tuple.Create((int)EDataFlow.eRender, spdif.id, (uint)GlobalClass.CB_EVENT_DEFAULT_DEVICE), Assert.Single(events));

            events.Clear();
            DEVICEINFO line = Device.Find(list, FormFactor.Line, EDataFlow.eCapture);
            Assert.Equal(GlobalClass.ACL_ERROR_NO_ERROR, GlobalClass.SetPropertyValue(line, "EXControl", 1u));
            // An ordinary property such as EXControl reports a device-property event, with Type
            // giving the capture flow.
            Assert.Equal(Tuple.Create((int)EDataFlow.eCapture, line.id, (uint)GlobalClass.CB_EVENT_DEVICE_PROPERTY), Assert.Single(events));
        }

        /// <summary>
        /// Reads DefaultDeviceControl as int with role 1 in ExtraData. It collects flow and jack of
        /// each endpoint that reads 1. Default 0 with InitValue false means a failed read counts as
        /// not default and writes nothing back.
        /// </summary>
        private static List<string> Defaults(ArrayList List)
        {
            List<string> defaults = new List<string>();
            foreach (DEVICEINFO info in List)
            {
                Object value = null;
                GlobalClass.GetPropertyValue(info, "DefaultDeviceControl", new object[] { 1 }, ref value, typeof(int), 0, false);
                if ((int)value == 1)
                {
                    defaults.Add(info.DataFlow + " " + info.JackType);
                }
            }
            return defaults;
        }

        [Fact]
        public void SpeakerTestSoundsReportTheirEndAndCloseKeepsThePlayingOne()
        {
            DEVICEINFO speakers = Device.Start(FormFactor.Speakers, EDataFlow.eRender);
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            SemaphoreSlim ended = new SemaphoreSlim(0);
            // Written on the callback's thread and read only after Wait returns. The semaphore
            // counts notices, so each Wait consumes one end.
            int endedId = -1;
            GlobalClass.ConfLib.RegisterCallbackFunction((Type, Id, ComponentType, EventId) =>
            {
                if (Type == (int)EDataFlow.eRender && ComponentType == GlobalClass.CB_COMPONENTTYPE_PLAYWAVE_COMPLETE)
                {
                    endedId = Id;
                    ended.Release();
                }
            }, IntPtr.Zero);
            try
            {
                GlobalClass.ConfLib.PlayTestSound(WriteWave(folder, "long.wav", 10000), (uint)EChannel.FrontLeft, speakers);
                // The 10 s sound must not end within 200 ms, so the notice that follows comes from
                // StopTestSound.
                Assert.False(ended.Wait(200));
                GlobalClass.ConfLib.StopTestSound();
                Assert.True(ended.Wait(1000));
                Assert.Equal(speakers.id, endedId);

                // The page closes the stopped sound on its notice, after the next one started.
                GlobalClass.ConfLib.PlayTestSound(WriteWave(folder, "short.wav", 200), (uint)EChannel.FrontRight, speakers);
                // Closing right after starting the 200 ms sound must not swallow that sound's own
                // end notice, which the next Wait expects.
                GlobalClass.ConfLib.CloseTestSound();
                Assert.True(ended.Wait(5000));
            }
            finally
            {
                // The temporary folder goes even when an assertion fails.
                Directory.Delete(folder, true);
            }
        }

        /// <summary>A silent 8 kHz mono 16-bit PCM wave file of the given length.</summary>
        private static string WriteWave(string Folder, string Name, int Milliseconds)
        {
            string path = Path.Combine(Folder, Name);
            // 8000 samples a second times 2 bytes is 16 bytes a millisecond, so 10000 ms gives
            // 160000 data bytes. 160000 × 1000 / 16000 returns 10000 ms.
            int dataSize = 16 * Milliseconds;
            using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write("RIFF".ToCharArray());
                // RIFF size counts everything after this field: "WAVE" (4), the fmt chunk (8 + 16)
                // and the data header (8), so 36 plus the data.
                writer.Write(36 + dataSize);
                writer.Write("WAVEfmt ".ToCharArray());
                writer.Write(16);
                writer.Write((short)1);     // PCM
                writer.Write((short)1);     // mono
                writer.Write(8000);         // samples a second
                // Must equal 8000 × 1 channel × 2 bytes, because the length is derived from the
                // data size over this rate.
                writer.Write(16000);        // bytes a second
                writer.Write((short)2);     // block align
                writer.Write((short)16);    // bits a sample
                writer.Write("data".ToCharArray());
                writer.Write(dataSize);
                writer.Write(new byte[dataSize]);
            }
            return path;
        }
    }
}
