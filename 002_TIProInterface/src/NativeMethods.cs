/*
 * Declares the P/Invoke surface of the native HID driver library: detection and enumeration,
 * telephony key callback registration, serial numbers, module versions and audio settings for
 * handset, BF07 and BF22 hardware. Every entry point uses the cdecl calling convention and returns
 * an int status that callers compare with the API_ERR constants. The interface class calls device
 * detection, then module enumeration, then telephony detection, and only after that initializes
 * its key, device and audio wrappers.
 */
using System;
using System.Runtime.InteropServices;

namespace TIProInterface
{
	internal class NativeMethods
	{
		/// <summary>
		/// Status codes for the native calls; callers branch on API_ERR_None for success and on
		/// API_ERR_NoDevicesDetected.
		/// </summary>
		internal const int API_ERR_None = 0;
		internal const int API_ERR_WrongParameter = 1;
		internal const int API_ERR_Unknown = 6;
		internal const int API_ERR_NoStringDescriptor = 48;
		internal const int API_ERR_NoDevicesDetected = 241;
		internal const int SerialNumberLength = 18;
		internal const int HIDMAX_SERIALNUMBER_LENGTH = SerialNumberLength;

		/// <summary>
		/// The class holds only static extern declarations and constants, so a private constructor
		/// stops instances.
		/// </summary>
		private NativeMethods()
		{
		}

		/// <summary>
		/// A result of API_ERR_NoDevicesDetected is logged by the caller as info and not retried.
		/// </summary>
		[DllImport("TiproHidApi.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int HIDDetectDevices();

		/// <summary>
		/// Any result other than API_ERR_None makes the caller retry after one second.
		/// </summary>
		[DllImport("TiproHidApi.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int HIDEnumerateModules();

		/// <summary>
		/// The caller reaches this only after module enumeration succeeds, and a failure here also
		/// triggers a one-second retry.
		/// </summary>
		[DllImport("TiproHidApi.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int HIDDetectTelephonyDevices();

		[DllImport("TiproHidApi.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int HIDGetNumOfDetectedTelephonyDevices();

		/// <summary>
		/// The driver calls into managed code through this signature, which must match the native
		/// callback; a delegate instance handed to native code must stay referenced from managed
		/// code for as long as the driver may call it, or the garbage collector can free it.
		/// </summary>
		internal delegate int KeyCallback(ushort nID, ushort nUsagePage, ushort nLinkUsage, ushort nUsage, byte pressed);

		/// <summary>
		/// This status callback is registered alongside KeyCallback, and the same lifetime rule
		/// applies to it.
		/// </summary>
		internal delegate int KeyStatusCallback(ushort nID, int nStatus, int errorCode, int rfuParam);

		/// <summary>
		/// Both delegates are marshaled as native function pointers for the device at index hidIx.
		/// </summary>
		[DllImport("TiproHidApi.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int HIDRegisterTelephonyCallbacks(UInt16 hidIx, KeyCallback fnKeyCallback, KeyStatusCallback fnKeyStatusCallback);

		/// <summary>
		/// The byte array is passed as a pointer to its first element, and its length goes as a
		/// 64-bit value.
		/// </summary>
		[DllImport("TiproHidApi.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int HIDGetSerialNumberString(Byte[] pString, UInt64 ulBufferLen);

		[DllImport("TiproHidApi.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int HIDGetCustomSerialNumber(Byte[] pString, UInt64 ulBufferLength);

		/// <summary>
		/// Unlike the two getters, this length is a single byte, so it can describe at most 255
		/// bytes.
		/// </summary>
		[DllImport("TiproHidApi.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int HIDSetCustomSerialNumber(Byte[] pString, Byte ulBufferLength);

		/// <summary>
		/// The enum is byte-sized so HIDGetModuleVersionEx can fill it through a ref parameter; the
		/// named values run 0 to 15 in order, so inserting one shifts every later value.
		/// </summary>
		internal enum ModuleTypes : byte
		{
			Unknown,
			Matrix,
			Speakerbox,
			SpeakerboxVolume,
			Chameleon,
			Handset,
			BF15,
			BF10,
			BF10Audio,
			BF20,
			BF20Audio,
			BF22,
			BF22LineKeys,
			Speakerbox104,
			BF07,
			BF07Dialpad,

			/// <summary>
			/// Fixed at 255, outside the sequential range, so it keeps its value if entries are
			/// added above it.
			/// </summary>
			Unsupported = 255
		}

		/// <summary>
		/// Version major, minor and build, module type and module ID come back through ref
		/// parameters passed as pointers, and C# requires each variable to be assigned before it is
		/// passed.
		/// </summary>
		[DllImport("TiproHidApi.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int HIDGetModuleVersionEx(short nIndex, ref byte nVerMaj, ref byte nVerMin, ref byte nVerBuild, ref ModuleTypes nModuleType, ref byte nModuleID);

		/// <summary>
		/// Because the parameter is a pointer, callers need an unsafe context and a stack or fixed
		/// int to receive the level; the ref int parameters of other entry points marshal the same
		/// way without unsafe code.
		/// </summary>
		[DllImport("TiproHidApi.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern unsafe int HIDBF07GetHandsetSpeakerLevel(int* nLevel);

		[DllImport("TiproHidApi.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int HIDBF07SetHandsetSpeakerLevel(int nLevel);

		[DllImport("TiproHidApi.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int HIDBF07StoreHandsetSpeakerLevel(int nLevel);

		[DllImport("TiproHidApi.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern unsafe int HIDBF07GetMicrophoneLevel(int* nLevel, int nDevice);

		[DllImport("TiproHidApi.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int HIDBF07SetMicrophoneLevel(int nLevel, int nDevice);

		[DllImport("TiproHidApi.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int HIDBF07StoreMicrophoneLevel(int nLevel, int nDevice);

		[DllImport("TiproHidApi.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int HIDBF07GetMicrophoneThreshold(ref int nThreshold, int nDevice);

		[DllImport("TiproHidApi.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int HIDBF07SetMicrophoneThreshold(int nThreshold, int nDevice);

		[DllImport("TiproHidApi.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int HIDBF07StoreMicrophoneThreshold(int nThreshold, int nDevice);

		[DllImport("TiproHidApi.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int HIDBF07GetEchoState(ref int nState);

		[DllImport("TiproHidApi.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int HIDBF07GetMicrophoneOptimalDistance(ref int nDistance, int nDevice);

		[DllImport("TiproHidApi.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int HIDBF07SetMicrophoneOptimalDistance(int nDistance, int nDevice);

		[DllImport("TiproHidApi.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int HIDBF07StoreMicrophoneOptimalDistance(int nDistance, int nDevice);

		[DllImport("TiproHidApi.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int HIDBF07GetMicrophoneCompression(ref int nCompression, int nDevice);

		[DllImport("TiproHidApi.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int HIDBF07SetMicrophoneCompression(int nCompression, int nDevice);

		/// <summary>
		/// Echo is switched with two argument-free calls, and HIDBF07GetEchoState reads the state
		/// back through its ref int.
		/// </summary>
		[DllImport("TiproHidApi.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int HIDBF07EnableEcho();

		[DllImport("TiproHidApi.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int HIDBF07DisableEcho();

		/// <summary>
		/// Both nLevel and nInitLevel are written through pointers, so both targets must be on the
		/// stack or pinned during the call.
		/// </summary>
		[DllImport("TiproHidApi.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern unsafe int HIDBF22GetMicrophoneLevel(int* nLevel, int* nInitLevel);

		/// <summary>
		/// A bool without MarshalAs goes to native code as a 4-byte Win32 BOOL by default, which
		/// also holds for the other BF22 setters.
		/// </summary>
		[DllImport("TiproHidApi.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int HIDBF22SetMicrophoneLevel(int nLevel, bool bSetInit);

		[DllImport("TiproHidApi.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int HIDBF22GetMicrophoneThreshold(ref int nThreshold, ref int initThreshold);

		[DllImport("TiproHidApi.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int HIDBF22SetMicrophoneThreshold(int nThreshold, bool bSetInit);

		[DllImport("TiproHidApi.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int HIDBF22GetMicrophoneOptimalDistance(ref int nDistance, ref int nInitDistance);

		[DllImport("TiproHidApi.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int HIDBF22SetMicrophoneOptimalDistance(int nDistance, bool bSetInit);

		[DllImport("TiproHidApi.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int HIDBF22GetMicrophoneCompression(ref int nCompression, ref int nInitCompression);

		[DllImport("TiproHidApi.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int HIDBF22SetMicrophoneCompression(int nCompression, bool bSetInit);

		/// <summary>
		/// Handset calls take the handset number first and then the level, and the Set and Store
		/// variants keep the same order.
		/// </summary>
		[DllImport("TiproHidApi.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern unsafe int HIDHandsetGetSpeakerLevel(int nHandsetNum, int* nLevel);

		[DllImport("TiproHidApi.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int HIDHandsetSetSpeakerLevel(int nHandlsetNum, int nLevel);

		[DllImport("TiproHidApi.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int HIDHandsetStoreSpeakerLevel(int nHandlsetNum, int nLevel);

		[DllImport("TiproHidApi.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern unsafe int HIDHandsetGetMicrophoneLevel(int nHandlsetNum, int* nLevel);

		[DllImport("TiproHidApi.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int HIDHandsetSetMicrophoneLevel(int nHandlsetNum, int nLevel);

		[DllImport("TiproHidApi.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int HIDHandsetStoreMicrophoneLevel(int nHandlsetNum, int nLevel);

		[DllImport("TiproHidApi.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int HIDHandsetGetMicrophoneThreshold(int nHandlsetNum, ref int nLevel);

		[DllImport("TiproHidApi.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int HIDHandsetSetMicrophoneThreshold(int nHandlsetNum, int nLevel);

		[DllImport("TiproHidApi.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int HIDHandsetStoreMicrophoneThreshold(int nHandlsetNum, int nLevel);

		[DllImport("TiproHidApi.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int HIDHandsetHAAGetMicrophoneOptimalDistance(int nHandlsetNum, ref int nLevel);

		[DllImport("TiproHidApi.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int HIDHandsetHAASetMicrophoneOptimalDistance(int nHandlsetNum, int nLevel);

		[DllImport("TiproHidApi.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int HIDHandsetHAAStoreMicrophoneOptimalDistance(int nHandlsetNum, int nLevel);

		[DllImport("TiproHidApi.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int HIDHandsetGetMicrophoneCompression(int nHandlsetNum, ref int nLevel);

		[DllImport("TiproHidApi.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int HIDHandsetSetMicrophoneCompression(int nHandlsetNum, int nLevel);

		[DllImport("TiproHidApi.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int HIDHandsetStoreMicrophoneCompression(int nHandlsetNum, int nLevel);

		/// <summary>
		/// The getter reads both nMode and nInitMode, but the setter takes only the mode and no
		/// bSetInit flag, unlike the other BF22 setters.
		/// </summary>
		[DllImport("TiproHidApi.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int HIDBF22GetEchoMode(ref int nMode, ref int nInitMode);

		[DllImport("TiproHidApi.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int HIDBF22SetEchoMode(int nMode);

		[DllImport("TiproHidApi.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int HIDHandsetHAAEnableOnHookSettings(int nHandsetNum);
	}
}
