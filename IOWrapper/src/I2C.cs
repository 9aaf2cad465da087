/*
 * Talks to an I2C driver through a handle opened by Open(portName). Settings are sent as control
 * codes, and data moves through plain reads and writes. Every other method uses the stored handle,
 * so Open must succeed before they work. Read and Write report success only when exactly len bytes
 * were transferred. SetSubAddress moves the file pointer that the next transfer starts from.
 */
using System;


namespace IOWrapper
{
	public class I2C
	{
		const uint _I2C_SET_SLAVE_ADDRESS     = 0x0200;
		const uint _I2C_SET_SUBADDRESS_MODE   = 0x201;
		const uint _I2C_SET_BAUD_INDEX        = 0x202;

		public const uint SLOWSPEED_MODE		= 0;
		public const uint FULLSPEED_MODE		= 1;
		public const uint HIGHSPEED_MODE_1P6  = 2;
		public const uint HIGHSPEED_MODE_2P4  = 3;
		public const uint HIGHSPEED_MODE_3P2  = 4;

		public const uint I2C_SUBADDRESS_MODE_0  = 0X0000;
		public const uint I2C_SUBADDRESS_MODE_8  = 0X0001;
		public const uint I2C_SUBADDRESS_MODE_16 = 0X0002;
		public const uint I2C_SUBADDRESS_MODE_24 = 0X0003;
		public const uint I2C_SUBADDRESS_MODE_32 = 0X0004;

		private IntPtr hDevice;

		/// <summary>
		/// A one-byte placeholder passed as the output buffer, with size 0, because IoControl pins
		/// whatever array it receives.
		/// </summary>
		private byte[] NULL = new byte[1];

		public I2C()
		{
		}

		public IntPtr Open(string portName)
		{
			hDevice = Driver.Open(portName);
			return hDevice;
		}

		public void Close()
		{
			Driver.Close(hDevice);
		}

		public bool Write(Byte[] buffer,  int len)
		{
			int numWritten = 0;
			Driver.Write(hDevice, buffer, len, ref numWritten);

			// The result depends only on the byte count. For example, with len 4 and 3 bytes
			// written it returns false. A failed write leaves numWritten at 0, so it returns true
			// only when len is 0.
			return (numWritten == len);
		}

		public bool Read(Byte[] buffer, int len)
		{
			int numRead = 0;
			Driver.Read(hDevice, buffer, len, ref numRead);
			return (numRead == len);
		}

		public bool SetSlaveAddr(uint addr)
		{
			int ret = 0;

			// The address is sent as 4 bytes in native byte order; 0x50 becomes 50 00 00 00 on
			// little-endian hardware.
			byte [] addrBytes = BitConverter.GetBytes(addr);
			return Driver.IoControl(hDevice, Driver.CTL_CODE(
				Driver.FILE_DEVICE_UNKNOWN,
				_I2C_SET_SLAVE_ADDRESS,
				Driver.METHOD_BUFFERED,
				Driver.FILE_ANY_ACCESS), 
				addrBytes, 4, ref NULL, 0, ref ret);
		}

		public bool SetSubAddressMode(uint mode)
		{
			int ret = 0;
			byte [] modeBytes = BitConverter.GetBytes(mode);
			return Driver.IoControl(hDevice, Driver.CTL_CODE(
					Driver.FILE_DEVICE_UNKNOWN,
					_I2C_SET_SUBADDRESS_MODE,
					Driver.METHOD_BUFFERED,
					Driver.FILE_ANY_ACCESS), 
				modeBytes, 4, ref NULL, 0, ref ret);
		}

		/// <summary>
		/// Expects one of the SLOWSPEED_MODE through HIGHSPEED_MODE_3P2 values, sent as 4 bytes.
		/// </summary>
		public bool SetBaudIndex(uint mode)
		{
			int ret = 0;
			byte [] modeBytes = BitConverter.GetBytes(mode);
			return Driver.IoControl(hDevice, Driver.CTL_CODE(
					Driver.FILE_DEVICE_UNKNOWN,
					_I2C_SET_BAUD_INDEX,
					Driver.METHOD_BUFFERED,
					Driver.FILE_ANY_ACCESS), 
				modeBytes, 4, ref NULL, 0, ref ret);
		}

		// subaddress is really just the number of bytes to seek in (system specific)
		public void SetSubAddress(uint addr)
		{
			// The cast to int turns values above int.MaxValue into negative offsets; for example,
			// 0x80000000 becomes -2147483648.
			Driver.Seek(hDevice, (int)addr, Driver.FILE_BEGIN);
		}
	}
}
