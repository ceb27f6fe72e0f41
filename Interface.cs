using System;
using System.Runtime.InteropServices;

namespace APO_CPL
{
	//
	// Dataflow of audio Device
	//
	public enum EDataFlow
	{      
	  eRender, 
	  eCapture,
	  eAll, 
	  EDataFlow_enum_count
	};           

	//
	// Role of Audio Device
	//
	public enum ERole
	{
	  eConsole,
	  eMultimedia,     
	  eCommunications, 
	  ERole_enum_count
	};

	public enum MessageType
	{
	  MsgWarning,
	  MsgError,
	  MsgConfirmed,
	  DoNotContinue
	};
                            
    //
	// 1. Feature Jack Definition
	//    Re-Check microphone of UAA definition
	//    0x7 Microship change to CommonMicrophone
	//
	public enum FeatureJack : uint
	{		
	  Terminal_Stream = 0,
	  Terminal_Speaker,
	  Terminal_Headphone,
	  Terminal_SPDIF,
	  Terminal_HDMI,        // Added for 1.0.0.6
	  Terminal_DisplayPort,  // Added for 1.0.0.6
	  Terminal_Line,
	  Terminal_Microphone,
	  Terminal_Aux,
	  Terminal_CD,
	  Terminal_Video,
	  Terminal_FrontMicrophone,
	  Terminal_Telephone,
	  Terminal_HandSet,
	  Terminal_Speakerphone,
		
	  Terminal_StereoMix,
	  Terminal_FrontHeadphone,
	  
	  /// <summary>
	  /// This is a count sentinel, not a jack. New terminals go above it.
	  /// </summary>
	  TOPOFTERMINALTYPEENUM
	};


	public enum FormFactor
	{
	  UnknowJack = 0,
	  Speakers,
	  Mic,
	  Line, 
	  SPDIF, 
	  Aux, 
	  CDPlayer,
	  Headphone, 
	  /// <summary>
	  /// StereoMix is the last common jack id, and common ids must stay at or below 0xF. HDMI takes
	  /// the next value, 9.
	  /// </summary>
	  StereoMix, //End, Must be less or equal 0xF,  Common Jack ID 
	  HDMI	  
	};

	

	
	//
	// Data-flow independence for Audio Device
	//
	public enum FeatureDataFlow : uint
	{
	  OutputStream,
	  InputStream		
	};


	
	//
	// Feature Terminal and Nodel Type Number
	//
	public enum FeatureTerminalUnit : uint
	{
	  InputTerminalUnit,
	  OutputTerminalUnit,
	  MuteControlUnit,
	  VolumeUnit,
	  SelectorUnit,
	  MixerUnit,
	  AgcUnit,
	  LoundnessUnit,
	  GainPadControlUnit,
	  BassControlUnit,
	  MidControlUnit,
	  TrebleControlUnit,
	  OnOffUnit,
	  LongValueUnit,
	  /// <summary>
	  /// This is a count sentinel, not a unit. New units go above it.
	  /// </summary>
	  TOPOFTOPOUNITENUM
	};


	//
	// Third Party DSP
	//
	public enum FeatureThirdPartyDSP0 : uint
	#region 
	{
		DOLBY_DIGITAL_LIVE		= 0x1,
		DOLBY_VIRTUAL_SPEAKER	= 0x00000002,
		DOLBY_HEADPHONE			= 0x00000004,
		DOLBY_PROLOGIC_IIX		= 0x00000008,
		DOLBY_DMS				= 0x00000010,
		DOLBY_PCEEV4			= 0x00000020,
		DTS_CONNECT				= 0x00000040,
		DTS_ULTRAPC				= 0x00000080
	}
        #endregion
	//
	// APx DSP APO Feature for 32bit
	// As we seperate the audio Device to Sub-Mix and endpoint Audio Device
    //
	
	public enum FeatureSupportDSP0 : uint
	#region
	{
		VIRTUAL_SPEAKER_SHIFER		= 0x00000001,
		ENVIRONMENT_EFFECT			= 0x00000002,
		PLAYBACK_EQUALIZER			= 0x00000004,
		FLEXBASS					= 0x00000008,
		SMART_VOLUME				= 0x00000010,
		SURROUND_HEADPHONE			= 0x00000020,
		SURROUND_SPEAKER			= 0x00000040,
		SURROUND_MAX				= 0x00000080,
		SOUND_EXPANDER				= 0x00000100,
		NOISE_REDUCTION_MONO		= 0x00000200,  // Added for 1.0.0.6

		//For Support AEC Function Use
		BEAM_FORMING				= 0x00000400,		// From 0x00000200 (replaced by SNR_NOISE) to 0x00000400 for 1.0.0.6
		AEC							= 0x00000800,		// From 0x00000400 (replaced by AEC Only Mode) to 0x00000800 for 1.0.0.6,  if bit3 not support, always mean 2+3+4 are exclusive
		ENC							= 0x00001000,		// From 0x00000800 (replaced by Virtual Mic)   to 0x00001000 for 1.0.0.6,  if bit3 not support, always mean 2+3+4 are exclusive


		PITCH_SHIFTER				= 0x00002000,
		VOCAL_FADING				= 0x00004000,
		SINGING_ECHO				= 0x00008000,
		STEREO_MIX					= 0x00010000,
		MAGIC_VOICE					= 0x00020000,
		VOICE_CLARITY				= 0x00040000,

		VIRTUAL_BASS				= 0x00080000,		// Added for 1.0.0.9
        ADAPTIVE_VOLUME             = 0x00100000,
        AUDIO_BRILLIANT             = 0x00200000
	}
	#endregion

	//
	// APx DSP APO Feature for 64bit Extra Stream support function
	// This function is use for the device to designated stream to support the 3D XEAR Effect
	//
	
	public enum FeatureExtraStreamFunc : uint
	{
		XEAR_3D_EX = 1,
		ASIO_2_2 = 2
	}

	public struct ProfileProperty
	{
		public DEVICEINFO	DeviceInfo;
		public  System.Collections.Specialized.NameValueCollection TagNest;	
		public  string apoEffectName;
		public	string attributeName;
		public	string value;
		public	object[] extraData;	
	}

	
	//
	// Event Type Send to Configuration Libiary
	//
	public delegate void pRegCallbackRoutine(Int32 Type,
                                     Int32 Id,
                                     Int32 ComponentType,
                                     UInt32 EventId);

	/// <summary>
	/// The layout is sequential, so field order and types must stay as they are to match the native
	/// side.
	/// </summary>
	[ StructLayout( LayoutKind.Sequential, CharSet = CharSet.Unicode ) ]
	public struct RateAndBitDepth  
	{
		public UInt16	BitDepth;
		public UInt32	SampleRate;
	}

	//
	// One audio endpoint as the device list reports it
	//
	public struct DEVICEINFO
	{
		public string		DeviceId;		// lower-case instance path, e.g. usb\vid_0d8c&pid_0102&mi_00\...
		public EDataFlow	DataFlow;
		public FormFactor	JackType;
		public int			id;
		public DEVICESTATE	DeviceState;
		public string		ExtraInfo;		// null when the device has one endpoint of this jack type
		public string		FriendlyName;
	}

	//
	// The configuration library's own copy of a device
	//
	[ StructLayout( LayoutKind.Sequential, CharSet = CharSet.Unicode ) ]
	public struct ACLDEVICEINFO
	{
		public string		DeviceId;
		public EDataFlow	DataFlow;
		public FormFactor	JackType;
		public int			id;
		public DEVICESTATE	DeviceState;
		public string		ExtraInfo;

		public ACLDEVICEINFO(DEVICEINFO DevInfo)
		{
			DeviceId = DevInfo.DeviceId;
			DataFlow = DevInfo.DataFlow;
			JackType = DevInfo.JackType;
			id = DevInfo.id;
			DeviceState = DevInfo.DeviceState;
			ExtraInfo = DevInfo.ExtraInfo;
		}
	}

	public interface IConfigLibrary
	{
		int GetDeviceList(ref System.Collections.ArrayList DevInfoList);
		int GetValue(ref ConfLibProperty Property);
		int SetValue(ConfLibProperty Property);
		void RegisterCallbackFunction(pRegCallbackRoutine Callback, IntPtr hWnd);
		void PlayTestSound(string WaveFileName, uint ChannelMask, DEVICEINFO DevInfo);
		void StopTestSound();
		void CloseTestSound();
	}

	//
	// Feature bits of m_FeatureSupportDSP0 used by the effect pages, beside FeatureSupportDSP0
	//
	public enum EAPOEnable_DSP0 : uint
	{
		Enable_Channel_COPY_LFX = 0x00400000
	}

	public enum EPropertySetIndex
	{
		DevChannelNumControl,
		Enable_Channel_COPY_LFX,
		Enable_SMART_VOLUME_GFX,
		EXControl
	}

	//
	// Component type that GetUIValue's first argument carries
	//
	public enum EControlType
	{
		Channel = 0x8,		// CB_COMPONENTTYPE_PLAYWAVE_COMPLETE: a test sound has ended
		EXControl = 0xA
	}

	//
	// Speaker positions, as bits of a channel mask
	//
	public enum EChannel : uint
	{
		FrontLeft = 0x1,
		FrontRight = 0x2,
		Center = 0x4,
		LFE = 0x8,
		BackLeft = 0x10,
		BackRight = 0x20,
		SideLeft = 0x200,
		SideRight = 0x400
	}
}
