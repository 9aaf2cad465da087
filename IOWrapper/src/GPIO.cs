/*
 * Drives the pins of the device named "GIO1:" by sending control codes through Driver.IoControl.
 * Open must run first, because it stores the handle that every other method uses, and Close
 * releases it. Pin numbers and modes are sent as 4-byte values in native byte order, and results
 * come back in 4-byte output buffers. None of the methods passes the control call's success flag
 * on to callers.
 */
using System;


namespace IOWrapper
{
	public class GPIO
	{
		/// <summary>
		/// Function numbers are combined through CTL_CODE with FILE_DEVICE_UNKNOWN, METHOD_BUFFERED
		/// and FILE_ANY_ACCESS. For example, 0x0300 becomes 0x220000 | (0x300 &lt;&lt; 2) =
		/// 0x220C00.
		/// </summary>
		const uint _IOCTL_GPIO_SETBIT         = 0x0300;
		const uint _IOCTL_GPIO_CLRBIT         = 0x0301;
		const uint _IOCTL_GPIO_GETBIT         = 0x0303;
		const uint _IOCTL_GPIO_SETMODE		  = 0x0304;
		const uint _IOCTL_GPIO_GETMODE		  = 0x0305;
		const uint _IOCTL_GPIO_GETIRQ         = 0x0306;
		const uint _IOCTL_GPIO_SET_DEBOUNCE_TIME	= 0x0309;
		const uint _IOCTL_GPIO_GET_DEBOUNCE_TIME	= 0x0310;

		// constants for interrupts
		const uint _IOCTL_GPIO_INIT_INTERRUPT 	= 0x0311;
		const uint _IOCTL_GPIO_ACK_INTERRUPT 	= 0x0312;
		const uint _IOCTL_GPIO_DISABLE_INTERRUPT	= 0x0313;

		public const uint GPIO_DIR_OUTPUT		= 0x00;
		public const uint GPIO_DIR_INPUT		= 0x01;
		public const uint GPIO_INT_LOW_HIGH		= 0x02;	/*INT_LOW_HIGH equivalent to Rising Edge detection.*/
		public const uint GPIO_INT_HIGH_LOW		= 0x04;	/*INT_HIGH_LOW equivalent to Falling Edge detection.*/
		public const uint GPIO_INT_LOW			= 0x08;	/*INT_LOW equivalent to Low Level detection.*/
		public const uint GPIO_INT_HIGH			= 0x10;	/*INT_HIGH equivalent to High Level detection.*/
		public const uint GPIO_DEBOUNCE_ENABLE 	= 0x20;
		public const uint GPIO_PULLUP_DISABLE 	= 0x00;
		public const uint GPIO_PULLUP_ENABLE 	= 0x01;
		public const uint GPIO_PULLDOWN_DISABLE 	= 0x00;
		public const uint GPIO_PULLDOWN_ENABLE 	= 0x01;

		struct pinMode
		{
			public uint id;
			public uint mode;
		}

		private IntPtr hDevice;

		/// <summary>
		/// A one-byte placeholder that is passed as the output buffer, with size 0, for commands
		/// that return nothing, because IoControl pins whatever array it is given.
		/// </summary>
		private byte[] NULL = new byte[1];



		public IntPtr Open()
		{
			hDevice = Driver.Open("GIO1:");
			return hDevice;
		}



		public void Close()
		{
			Driver.Close(hDevice);
		}



		public void SetMode(uint id, uint mode)
		{
			int ret = 0xAA;
		
			// The input buffer holds the pin id at offset 0 and the mode at offset 4. On a
			// little-endian machine, id 5 with GPIO_DIR_INPUT gives the bytes 05 00 00 00 01 00 00
			// 00.
			byte [] gpio = new byte [8];

			byte[] conv = BitConverter.GetBytes(id);
			conv.CopyTo(gpio, 0);

			conv = BitConverter.GetBytes(mode);
			conv.CopyTo(gpio, 4);
			
			Driver.IoControl(hDevice, 
				Driver.CTL_CODE(
					Driver.FILE_DEVICE_UNKNOWN,
					_IOCTL_GPIO_SETMODE,
					Driver.METHOD_BUFFERED,
					Driver.FILE_ANY_ACCESS), 
				gpio, 8, ref NULL, 0, ref ret);
		}



		public uint GetMode(uint id)
		{
			byte [] gpio = BitConverter.GetBytes(id);
			// If the call fails the buffer stays zeroed, so GetMode returns 0, the same value as
			// GPIO_DIR_OUTPUT.
			byte [] mode = new byte [4];
			int ret = 0xAA;
		
			Driver.IoControl(hDevice, 
				Driver.CTL_CODE(
					Driver.FILE_DEVICE_UNKNOWN,
					_IOCTL_GPIO_GETMODE,
					Driver.METHOD_BUFFERED,
					Driver.FILE_ANY_ACCESS), 
				gpio, 4, ref mode, 4, ref ret);
			
			return BitConverter.ToUInt32(mode, 0);
		}


		/// <summary>
		/// Sends only the 4-byte pin id. Whether the pin is set depends on the driver, and the
		/// result is not checked.
		/// </summary>
		public void SetBit(uint id)
		{
			byte[] gpio = BitConverter.GetBytes(id);
			int ret = 0xAA;
		
			Driver.IoControl(hDevice, 
				Driver.CTL_CODE(
				Driver.FILE_DEVICE_UNKNOWN,
					_IOCTL_GPIO_SETBIT,
					Driver.METHOD_BUFFERED,
					Driver.FILE_ANY_ACCESS), 
				gpio, 4, ref NULL, 0, ref ret);
		}


		
		public void ClrBit(uint id)
		{
			byte [] gpio = BitConverter.GetBytes(id);
			int ret = 0xAA;
		
			Driver.IoControl(hDevice, 
				Driver.CTL_CODE(
					Driver.FILE_DEVICE_UNKNOWN,
					_IOCTL_GPIO_CLRBIT,
					Driver.METHOD_BUFFERED,
					Driver.FILE_ANY_ACCESS), 
				gpio, 4, ref NULL, 0, ref ret);
		}



		public uint GetBit(uint id)
		{
			byte [] gpio = BitConverter.GetBytes(id);
			byte [] data = new byte [4];
			int ret = 0;
		
			Driver.IoControl(hDevice, 
				Driver.CTL_CODE(
					Driver.FILE_DEVICE_UNKNOWN,
					_IOCTL_GPIO_GETBIT,
					Driver.METHOD_BUFFERED,
					Driver.FILE_ANY_ACCESS), 
				gpio, 4, ref data, 4, ref ret);

			// Returns the raw 32-bit value that the driver wrote. A failed call leaves the buffer
			// zeroed, so it returns 0.
			return BitConverter.ToUInt32(data, 0);
		}
	}
}
