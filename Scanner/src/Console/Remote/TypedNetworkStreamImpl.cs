/*
 * Declares the entry points of the native TypedNetworkStream.dll through P/Invoke, giving managed
 * code a typed network stream. A stream is an opaque IntPtr handle returned by connectTo or
 * waitForConnection. Every read, write, timeout and isConnected call takes that handle, and close
 * takes it by ref. Each function reports success as a bool rather than by throwing. Host names and
 * strings go out as byte arrays, so callers encode text into bytes themselves. Reads fill
 * caller-allocated buffers up to maxLen and report the count in nBytesRead.
 */
using System;
using System.Runtime.InteropServices;



namespace Scanner.Console.Remote
{
    class TypedNetworkStreamImpl
    {

        //static
        [DllImport("TypedNetworkStream.dll", EntryPoint = "popLogMessage")]
        public static extern bool popLogMessage([MarshalAs(UnmanagedType.LPArray)] byte[] buf);

        //constructors
        [DllImport("TypedNetworkStream.dll", EntryPoint = "connectTo")]
        public static extern bool connectTo(out IntPtr/*void[] DLL*/ hStream, byte[]/*char* c#*/ hotst, int port);

        /// <summary>
        /// The timeout is given as two separate values, seconds and microseconds.
        /// </summary>
        [DllImport("TypedNetworkStream.dll", EntryPoint = "setTimeout")]
        public static extern bool setTimeout(IntPtr/*void[] DLL*/ hStream, int sec, int uSec);

        /// <summary>
        /// initServerSocket takes a host and port but returns no handle; stream handles come from
        /// waitForConnection, which takes only a port.
        /// </summary>
        [DllImport("TypedNetworkStream.dll", EntryPoint = "initServerSocket")]
        public static extern bool initServerSocket(byte[]/*char* c#*/ host, int port);

        // writing methods
        [DllImport("TypedNetworkStream.dll", EntryPoint = "waitForConnection")]
        public static extern bool waitForConnection(out IntPtr/*void[] DLL*/ hStream, int port);

        /// <summary>
        /// The handle is passed by ref, so the native side can update the caller's variable when it
        /// closes the stream.
        /// </summary>
        [DllImport("TypedNetworkStream.dll", EntryPoint = "close")]
        public static extern bool close(ref IntPtr /*void[] DLL*/ hStream);

        [DllImport("TypedNetworkStream.dll", EntryPoint = "isConnected")]
        public static extern bool isConnected(IntPtr /*void[] DLL*/ hStream);

        [DllImport("TypedNetworkStream.dll", EntryPoint = "writeInt")]
        public static extern bool writeInt(IntPtr /*void[] DLL*/ hStream, int i);

        [DllImport("TypedNetworkStream.dll", EntryPoint = "writeShort")]
        public static extern bool writeShort(IntPtr /*void[] DLL*/ hStream, Int16 s);

        /// <summary>
        /// writeChar and writeUnsignedChar both take one byte but are separate native entry points.
        /// </summary>
        [DllImport("TypedNetworkStream.dll", EntryPoint = "writeChar")]
        public static extern bool writeChar(IntPtr /*void[] DLL*/ hStream, byte c);

        [DllImport("TypedNetworkStream.dll", EntryPoint = "writeUnsignedChar")]
        public static extern bool writeUnsignedChar(IntPtr /*void[] DLL*/ hStream, byte uc);

        /// <summary>
        /// Unlike writeBinary, no length is passed with the byte array.
        /// </summary>
        [DllImport("TypedNetworkStream.dll", EntryPoint = "writeString")]
        public static extern bool writeString(IntPtr /*void[] DLL*/ hStream, byte[] str);

        [DllImport("TypedNetworkStream.dll", EntryPoint = "writeBinary")]
        public static extern bool writeBinary(IntPtr /*void[] DLL*/ hStream, byte[] buf, int bufLen);

        // reading methods
        [DllImport("TypedNetworkStream.dll", EntryPoint = "readInt")]
        public static extern bool readInt(IntPtr /*void[] DLL*/ hStream, out int i);

        [DllImport("TypedNetworkStream.dll", EntryPoint = "readShort")]
        public static extern bool readShort(IntPtr /*void[] DLL*/ hStream, out Int16 s);

        [DllImport("TypedNetworkStream.dll", EntryPoint = "readChar")]
        public static extern bool readChar(IntPtr /*void[] DLL*/ hStream, out byte c);

        [DllImport("TypedNetworkStream.dll", EntryPoint = "readUnsignedChar")]
        public static extern bool readUnsignedChar(IntPtr /*void[] DLL*/ hStream, out byte uc);

        /// <summary>
        /// maxLen must not exceed str.Length, because the native code fills the marshaled array in
        /// place; nBytesRead tells how much of it was filled.
        /// </summary>
        [DllImport("TypedNetworkStream.dll", EntryPoint = "readString")]
        public static extern bool readString(IntPtr /*void[] DLL*/ hStream, [MarshalAs(UnmanagedType.LPArray)] byte[] str, int maxLen, out int nBytesRead);

        /// <summary>
        /// The same buffer rule as readString applies: maxLen must not exceed buf.Length.
        /// </summary>
        [DllImport("TypedNetworkStream.dll", EntryPoint = "readBinary")]
        public static extern bool readBinary(IntPtr /*void[] DLL*/ hStream, [MarshalAs(UnmanagedType.LPArray)] byte[] buf, int maxLen, out int nBytesRead);
    }
}
