/*
 * Tests GlobalClass property reads and writes on single endpoints. Values come back as the
 * requested type. A missing or unparsable value gives the caller's default and an error code.
 * InitValue writes the default back only on an Active endpoint. Unknown names fail, and ExtraData
 * reaches the device. Decibel and volume-scalar conversions must invert each other, and
 * XamlEncoder must escape correctly.
 */
using System;
using APO_CPL;
using Xunit;

namespace APO_CPL.Tests
{
    public class PropertyTests
    {
        [Fact]
        public void ChannelCountAndFlexBassValuesComeBackTyped()
        {
            DEVICEINFO speakers = Device.Start(FormFactor.Speakers, EDataFlow.eRender);
            Object value = null;

            Assert.Equal(GlobalClass.ACL_ERROR_NO_ERROR, GlobalClass.SetPropertyValue(speakers, "DevChannelNumControl", (ushort)8));
            Assert.Equal(GlobalClass.ACL_ERROR_NO_ERROR,
                GlobalClass.GetPropertyValue(speakers, "DevChannelNumControl", null, ref value, typeof(ushort), (ushort)2, false));
            // The stored 8 wins over the default 2 and comes back boxed as ushort, not as int.
            Assert.Equal((Object)(ushort)8, value);

            Assert.Equal(GlobalClass.ACL_ERROR_NO_ERROR, GlobalClass.SetPropertyValue(speakers, "BM_Slider_Frequency", 80u, null));
            Assert.Equal(GlobalClass.ACL_ERROR_NO_ERROR,
                GlobalClass.GetPropertyValue(speakers, "BM_Slider_Frequency", null, ref value, typeof(UInt32), 120u, true));
            // A stored value ignores both the default 120 and InitValue.
            Assert.Equal((Object)80u, value);
        }

        [Theory]
        [InlineData(FormFactor.Speakers, true, true)]
        [InlineData(FormFactor.Speakers, false, false)]
        [InlineData(FormFactor.Headphone, true, false)]    // Unplugged
        public void MissingValueGivesDefaultWrittenOnlyWithInitValueOnActive(FormFactor JackType, bool InitValue, bool Written)
        {
            DEVICEINFO endpoint = Device.Start(JackType, EDataFlow.eRender);
            Object value = null;

            // Active Speakers with InitValue store the default and report success. Without
            // InitValue, or on the unplugged Headphone, nothing is stored and GET_PROPERTY comes
            // back, yet value still holds 12.
            int ret = GlobalClass.GetPropertyValue(endpoint, "BM_Slider_BassLevel", null, ref value, typeof(UInt32), 12u, InitValue);
            Assert.Equal(Written ? GlobalClass.ACL_ERROR_NO_ERROR : GlobalClass.ACL_ERROR_GET_PROPERTY, ret);
            Assert.Equal((Object)12u, value);

            value = null;
            ret = GlobalClass.GetPropertyValue(endpoint, "BM_Slider_BassLevel", null, ref value, typeof(UInt32));
            Assert.Equal(Written ? GlobalClass.ACL_ERROR_NO_ERROR : GlobalClass.ACL_ERROR_GET_PROPERTY, ret);
            // This overload passes no default, so value stays null when nothing was stored.
            Assert.Equal(Written ? (Object)12u : null, value);
        }

        [Fact]
        public void ValueThatDoesNotParseGivesErrorAndDefault()
        {
            DEVICEINFO speakers = Device.Start(FormFactor.Speakers, EDataFlow.eRender);
            Object value = null;

            // The set stores the text as given; only the typed read fails.
            Assert.Equal(GlobalClass.ACL_ERROR_NO_ERROR, GlobalClass.SetPropertyValue(speakers, "BM_Slider_Frequency", "abc"));
            Assert.Equal(GlobalClass.ACL_ERROR_GET_PROPERTY,
                GlobalClass.GetPropertyValue(speakers, "BM_Slider_Frequency", null, ref value, typeof(UInt32), 120u, true));
            // Even with InitValue true, the answer is GET_PROPERTY and the default 120, not the
            // parsed text.
            Assert.Equal((Object)120u, value);
        }

        [Fact]
        public void UnknownPropertyIsAnErrorOnGetAndSet()
        {
            DEVICEINFO speakers = Device.Start(FormFactor.Speakers, EDataFlow.eRender);
            Object value = null;

            // InitValue on an Active endpoint: the write-back fails too, and that is the answer.
            Assert.Equal(GlobalClass.ACL_ERROR_PROPERTY_INVALID_PARAMETER,
                GlobalClass.GetPropertyValue(speakers, "NoSuchProperty", null, ref value, typeof(UInt32), 5u, true));
            // The caller's default is still handed back despite the error.
            Assert.Equal((Object)5u, value);
            Assert.Equal(GlobalClass.ACL_ERROR_PROPERTY_INVALID_PARAMETER, GlobalClass.SetPropertyValue(speakers, "NoSuchProperty", 1u));
        }

        [Theory]
        [InlineData(2, 1)]
        [InlineData(10, 0)]
        public void ChannelFormatSupportReachesTheDeviceThroughExtraData(int Channels, int Supported)
        {
            DEVICEINFO speakers = Device.Start(FormFactor.Speakers, EDataFlow.eRender);
            Object value = null;

            // ExtraData is channels, bits and rate. The Speakers endpoint supports 2 channels but
            // not 10, and the answer comes back as int.
            GlobalClass.GetPropertyValue(speakers, "IsSupportFormat", new object[] { (ushort)Channels, (ushort)16, 44100u }, ref value, typeof(int), 0, false);
            Assert.Equal((Object)Supported, value);
        }

        [Fact]
        public void VolumeScalarAndDecibelAreInverse()
        {
            // 0 dB over the 0 to 1 range gives 100, a percent scale.
            Assert.Equal(100.0f, GlobalClass.GetVolumeScalarByDecibel(0.0f, 1.0f, 0.0f), 3);
            foreach (float decibel in new float[] { -40.0f, -6.0f, 0.0f })
            {
                float scalar = GlobalClass.GetVolumeScalarByDecibel(0.0f, 1.0f, decibel);
                // Each decibel value survives the round trip to three decimal places.
                Assert.Equal(decibel, GlobalClass.GetDecibelByVolumeScalar(0.0f, 1.0f, scalar), 3);
            }
            // With both range arguments equal, the result is exactly 0 rather than a division by
            // zero.
            Assert.Equal(0.0f, GlobalClass.GetVolumeScalarByDecibel(0.5f, 0.5f, -6.0f));
        }

        [Fact]
        public void XamlEncoderEscapesAmpersandFirst()
        {
            // The expected text has no &amp;lt;, so & must be replaced before the entities that
            // contain it are added.
            Assert.Equal("a&amp;&lt;b&gt;&quot;", GlobalClass.XamlEncoder("a&<b>\""));
        }
    }
}
