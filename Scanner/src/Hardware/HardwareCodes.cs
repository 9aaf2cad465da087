/*
 * Numeric codes for the scanner hardware: targets for alive tests, error codes reported by the
 * device, and integer exception codes for PP and CC panel and port errors, plus fail and success
 * values.
 */
namespace Scanner.Hardware
{
    public enum AliveTest
    {
        AliveScanner = 0,
        AlivePanel = 255
    }

    public enum ErrorCode
    {
        NoErrorOccured = 0,
        CommandReceivedWithCheckSumError = 1,
        ComunicationTimeOut = 2,
        InvalidPortNumberAcceptableRange = 3,
        InvalidPortPinNumber = 4,
        InvalidPanelNumber = 5,
        InvalidPortNumber = 6,
        WritingToFlashHasFailed = 7,
        /// <summary>
        /// No code 8 is defined; the values go from 7 to 9.
        /// </summary>
        UndefinedErrorOccurred = 9
    }

    public static class ExceptionCodes
    {
        public const int ppPanelError = -2086338559;
        public const int ccPanelError = -2086338558;
        public const int ppPortError = -2086338557;
        public const int ccPortError = -2086338556;
        public const int fail = -2147467259;
        public const int success = 0;
    }
}
