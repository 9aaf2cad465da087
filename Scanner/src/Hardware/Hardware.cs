/*
 * Fixed byte layouts for hardware traffic: PanelID packs an int into three bytes, Command is a
 * four-byte frame of opcode plus three parameters, and FenratiaCommand is a ten-byte frame. Each
 * ToByteArray call builds a new array in field order.
 */
using System;
using System.Text;



namespace Scanner.Hardware
{
    public struct PanelID
    {
        public byte byte1, byte2, byte3;
        public PanelID(int i)
        {
            byte1 = 0;
            byte2 = 0;
            byte3 = 0;
            set(i);
        }
        public void set(int i)
        {
            // On a little-endian machine this keeps the low three bytes, lowest first: 0x012345
            // gives byte1 0x45, byte2 0x23 and byte3 0x01, and the top byte is dropped.
            Byte[] b = BitConverter.GetBytes(i);
            byte1 = b[0];
            byte2 = b[1];
            byte3 = b[2];
        }
        public int toInt()
        {
            // Rebuilds the 24-bit value, so -1 stored through set comes back as 16777215.
            int i = byte1 + (byte2 << 8) + (byte3 << 16);
            return i;
        }
    }
    public struct Command
    {
        public byte opCode;
        public byte param1;
        public byte param2;
        public byte param3;
        public byte[] ToByteArray()
        {
            Byte[] command = { opCode, param1, param2, param3 };
            return command;
        }
    }

    // this struct will help me to send data to panel
    public struct FenratiaCommand
    {
        public byte byte1;
        public byte byte2;
        public byte byte3;
        public byte byte4;
        public byte byte5;
        public byte byte6;
        public byte byte7;
        public byte byte8;
        public byte byte9;
        public byte byte10;

        public byte[] ToByteArray()
        {
            Byte[] command = { byte1, byte2, byte3, byte4, byte5, byte6, byte7, byte8, byte9, byte10 };
            return command;
        }
    }
}
