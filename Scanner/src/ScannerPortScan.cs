/*
 * Immutable pair of port type and zero-based port number; PortScan logs it as Number + 1.
 */
using System;
using Scanner.WebService;

namespace Scanner
{
    public class ScannerPortScan
    {
        private ScannerPortType _type;
        private byte _number;

        public ScannerPortType Type
        {
            get { return _type; }
        }

        public byte Number
        {
            get { return _number; }
        }

        public ScannerPortScan(ScannerPortType type, byte number)
        {
            _type = type;
            _number = number;
        }
    }
}
