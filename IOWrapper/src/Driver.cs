/*
 * Thin static wrappers over coredll.dll file and device-control calls, which the GPIO and I2C
 * classes use to reach their drivers. Open returns a raw handle that callers keep and pass back to
 * Read, Write, IoControl and Seek, and finally to Close; no handle state is kept here. Managed
 * byte arrays are pinned with GCHandle only while each native call runs, so the driver sees a
 * fixed address and the arrays can move again afterwards. CTL_CODE builds the control codes that
 * IoControl sends.
 */
using System;
using System.Runtime.InteropServices;

namespace IOWrapper
{
	public class Driver
	{
		/// <summary>
		/// Open ORs these two access rights together, so each handle is opened for both reading and
		/// writing.
		/// </summary>
		private const uint GENERIC_READ		= 0x80000000;
		private const uint GENERIC_WRITE	= 0x40000000;
		private const uint OPEN_ALWAYS		= 2;
		private const uint OPEN_EXISTING	= 3;
	
		private const int INVALID_HANDLE_VALUE	= -1;

		/// <summary>
		/// Transfer methods fill the low two bits of a control code built by CTL_CODE. The GPIO and
		/// I2C classes pass only METHOD_BUFFERED.
		/// </summary>
		public const uint METHOD_BUFFERED   = 0;
		public const uint METHOD_IN_DIRECT  = 1;
		public const uint METHOD_OUT_DIRECT = 2;
		public const uint METHOD_NEITHER    = 3;

		/// <summary>
		/// Access values are shifted into bits 14 and 15 of a control code.
		/// </summary>
		public const uint FILE_ANY_ACCESS    = 0;
		public const uint FILE_READ_ACCESS   = 1;
		public const uint FILE_WRITE_ACCESS  = 2;

		//what device do you want to open?
		public const uint FILE_DEVICE_BEEP                = 0x00000001;
		public const uint FILE_DEVICE_CD_ROM              = 0x00000002;
		public const uint FILE_DEVICE_CD_ROM_FILE_SYSTEM  = 0x00000003;
		public const uint FILE_DEVICE_CONTROLLER          = 0x00000004;
		public const uint FILE_DEVICE_DATALINK            = 0x00000005;
		public const uint FILE_DEVICE_DFS                 = 0x00000006;
		public const uint FILE_DEVICE_DISK                = 0x00000007;
		public const uint FILE_DEVICE_DISK_FILE_SYSTEM    = 0x00000008;
		public const uint FILE_DEVICE_FILE_SYSTEM         = 0x00000009;
		public const uint FILE_DEVICE_INPORT_PORT         = 0x0000000a;
		public const uint FILE_DEVICE_KEYBOARD            = 0x0000000b;
		public const uint FILE_DEVICE_MAILSLOT            = 0x0000000c;
		public const uint FILE_DEVICE_MIDI_IN             = 0x0000000d;
		public const uint FILE_DEVICE_MIDI_OUT            = 0x0000000e;
		public const uint FILE_DEVICE_MOUSE               = 0x0000000f;
		public const uint FILE_DEVICE_MULTI_UNC_PROVIDER  = 0x00000010;
		public const uint FILE_DEVICE_NAMED_PIPE          = 0x00000011;
		public const uint FILE_DEVICE_NETWORK             = 0x00000012;
		public const uint FILE_DEVICE_NETWORK_BROWSER     = 0x00000013;
		public const uint FILE_DEVICE_NETWORK_FILE_SYSTEM = 0x00000014;
		public const uint FILE_DEVICE_NULL                = 0x00000015;
		public const uint FILE_DEVICE_PARALLEL_PORT       = 0x00000016;
		public const uint FILE_DEVICE_PHYSICAL_NETCARD    = 0x00000017;
		public const uint FILE_DEVICE_PRINTER             = 0x00000018;
		public const uint FILE_DEVICE_SCANNER             = 0x00000019;
		public const uint FILE_DEVICE_SERIAL_MOUSE_PORT   = 0x0000001a;
		public const uint FILE_DEVICE_SERIAL_PORT         = 0x0000001b;
		public const uint FILE_DEVICE_SCREEN              = 0x0000001C;
		public const uint FILE_DEVICE_SOUND               = 0x0000001D;
		public const uint FILE_DEVICE_STREAMS             = 0x0000001E;
		public const uint FILE_DEVICE_TAPE                = 0x0000001F;
		public const uint FILE_DEVICE_TAPE_FILE_SYSTEM    = 0x00000020;
		public const uint FILE_DEVICE_TRANSPORT           = 0x00000021;
		/// <summary>
		/// Every control code built by the GPIO and I2C classes uses this device type; shifted left
		/// by 16 it becomes 0x220000.
		/// </summary>
		public const uint FILE_DEVICE_UNKNOWN             = 0x00000022;
		public const uint FILE_DEVICE_VIDEO               = 0x00000023;
		public const uint FILE_DEVICE_VIRTUAL_DISK        = 0x00000024;
		public const uint FILE_DEVICE_WAVE_IN             = 0x00000025;
		public const uint FILE_DEVICE_WAVE_OUT            = 0x00000026;
		public const uint FILE_DEVICE_8042_PORT           = 0x00000027;
		public const uint FILE_DEVICE_NETWORK_REDIRECTOR  = 0x00000028;
		public const uint FILE_DEVICE_PARTITION           = 0x00000029;
		public const uint FILE_DEVICE_STORE               = 0x00000030;

		/// <summary>
		/// FILE_BEGIN is public because I2C.SetSubAddress passes it to Seek, which positions from
		/// the start of the device.
		/// </summary>
		public const uint FILE_BEGIN   = 0;
		private const uint FILE_CURRENT = 1;
		private const uint FILE_END     = 2;

		//======================================================
		//Coredll.lib functions
		[DllImport("coredll.dll")]
		static extern IntPtr CreateFile(
			string lpFileName,uint dwDesiredAccess,uint dwShareMode,
			uint lpSecurityAttributes,uint dwCreationDisposition,
			uint dwFlagsAndAttributes,uint hTemplateFile);

		[DllImport("coredll.dll")]
		static extern int CloseHandle(IntPtr hObject);

		
		/// <summary>
		/// SetLastError=true lets Marshal.GetLastWin32Error read the native error code after the
		/// read, write, control and seek calls.
		/// </summary>
		[DllImport("coredll.dll", SetLastError=true)]
		static extern bool ReadFile( 
			IntPtr hFile,IntPtr lpBuffer,int nNumberOfBytesToRead,
			ref int lpNumberOfBytesRead, IntPtr lpOverlapped );

		[DllImport("coredll.dll", SetLastError=true)]
		static extern bool WriteFile(
			IntPtr hFile, IntPtr lpBuffer, int nNumberOfBytesToWrite,
			ref int lpNumberOfBytesWritten, IntPtr lpOverlapped);

		[DllImport("coredll.dll", SetLastError=true)]
		static extern bool DeviceIoControl(
			IntPtr hFile,uint dwIoControlCode,IntPtr lpInBuffer,
			uint nInBufferSize,IntPtr lpOutBuffer,uint nOutBufferSize,
			ref int lpBytesReturned, IntPtr lpOverlapped);


		/// <summary>
		/// Seek passes IntPtr.Zero for the high half of the distance, so only a signed 32-bit
		/// offset is used.
		/// </summary>
		[DllImport("coredll.dll", SetLastError=true)]
		static extern uint SetFilePointer(
			IntPtr hFile, 
			int lDistanceToMove, 
			IntPtr lpDistanceToMoveHigh, 
			uint dwMoveMethod); 


		//======================================================
		class _OVERLAPPED 
		{
			/// <summary>
			/// Fields follow the native OVERLAPPED order. The read, write and control wrappers pass
			/// IntPtr.Zero instead of an instance, so each call blocks until it completes.
			/// </summary>
			public int    Internal;
			public int    InternalHigh;
			public int    Offset;
			public int    OffsetHigh;
			public int    hEvent;
		};



		/// <summary>
		/// Packs a control code. For example, FILE_DEVICE_UNKNOWN (0x22), function 0x304,
		/// METHOD_BUFFERED and FILE_ANY_ACCESS give (0x22 &lt;&lt; 16) | (0 &lt;&lt; 14) | (0x304
		/// &lt;&lt; 2) | 0 = 0x220000 | 0xC10 = 0x220C10.
		/// </summary>
		public static uint CTL_CODE( uint DeviceType, uint Function, uint Method, uint Access)
		{
			return (DeviceType << 16) | (Access << 14) | (Function << 2) | Method;
		}


		public static IntPtr Open(string name)
		{
			// A share mode of 0 requests exclusive access, so a second open of the same device
			// fails while this handle is held. OPEN_EXISTING fails instead of creating anything.
			// On failure, the handle that CreateFile returns is passed back unchanged, and callers
			// must test it.
			IntPtr h = CreateFile(name,GENERIC_READ | GENERIC_WRITE,
				0,0,OPEN_EXISTING,0, 0);
		
			return h;
		}



		public static void Close(IntPtr handle)
		{
			// CloseHandle's result is discarded, so callers get no sign of a failed close.
			CloseHandle(handle);
		}



		/// <summary>
		/// The sizes are passed to the driver independently of the array lengths, so nInBufferSize
		/// and nOutBufferSize must not exceed the arrays. lpOutBuffer is never reassigned, so the
		/// driver fills the caller's array in place.
		/// </summary>
		public static bool IoControl(IntPtr hDevice, uint dwIoControlCode,
			byte [] lpInBuffer, uint nInBufferSize,
			ref byte [] lpOutBuffer, uint nOutBufferSize, ref int lpBytesReturned)
		{
			try
			{
				GCHandle inputHandle = GCHandle.Alloc(lpInBuffer, GCHandleType.Pinned);
				GCHandle outputHandle = GCHandle.Alloc(lpOutBuffer, GCHandleType.Pinned);

				IntPtr inPtr = inputHandle.AddrOfPinnedObject();
				IntPtr outPtr =  outputHandle.AddrOfPinnedObject();

				bool bResult = DeviceIoControl(hDevice, dwIoControlCode,
					inPtr, nInBufferSize,
					outPtr, nOutBufferSize, ref lpBytesReturned,
					IntPtr.Zero);

				// The pins are released only after DeviceIoControl returns, because the driver
				// reads and writes through the raw addresses during the call.
				inputHandle.Free();
				outputHandle.Free();
				return bResult;
			}
			catch(Exception e)
			{
				// Any exception from pinning or from the call is printed to the console, and the
				// method then returns false, the same result as a driver failure.
				Console.WriteLine("{0} Exception caught.", e, e.StackTrace);
			}
			return false;
		}


		/// <summary>
		/// nNumberOfBytesToRead must not exceed the buffer length. lpNumberOfBytesRead receives the
		/// actual count, which can be smaller than the count requested.
		/// </summary>
		public static bool Read(IntPtr hFile, byte[]lpBuffer, int nNumberOfBytesToRead,
			ref int lpNumberOfBytesRead)
		{
			GCHandle handle = GCHandle.Alloc(lpBuffer, GCHandleType.Pinned);
			IntPtr pBuffer = handle.AddrOfPinnedObject();
			bool bResult = ReadFile(hFile, pBuffer, nNumberOfBytesToRead, ref lpNumberOfBytesRead, IntPtr.Zero);

			handle.Free();
			return bResult;
		}



		public static bool Write(IntPtr hFile, byte[] lpBuffer, int nNumberOfBytesToWrite,
			ref int lpNumberOfBytesWritten)
		{
			GCHandle handle = GCHandle.Alloc(lpBuffer, GCHandleType.Pinned);
			IntPtr pBuffer = handle.AddrOfPinnedObject();
			bool bResult =  WriteFile(hFile, pBuffer, nNumberOfBytesToWrite, 
				ref lpNumberOfBytesWritten, IntPtr.Zero);

			// The last error has to be taken immediately after WriteFile, before any other interop
			// call can overwrite it.
			int err = Marshal.GetLastWin32Error();
			
			handle.Free();

			return bResult;
		}

		/// <summary>
		/// Returns the new position as a uint from SetFilePointer. A negative lDistanceToMove moves
		/// backwards from the point chosen by dwMoveMethod.
		/// </summary>
		public static uint Seek(IntPtr hFile, int lDistanceToMove, uint dwMoveMethod)
		{
			return SetFilePointer(hFile, lDistanceToMove, IntPtr.Zero, dwMoveMethod);
		}

	}
}
