/*
 * Carry the same fields, in the same order, as the Windows SYSTEMTIME and TIME_ZONE_INFORMATION
 * structures, exposed as public fields that XmlSerializer writes as elements; the time-zone record
 * nests two time records for its standard and daylight dates.
 */
using System.Xml.Serialization;
using System.Diagnostics;

//////////////////////////////////////////////////////////////////////////
namespace Scanner.WebService
{
    [DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute( "code" )]
    [XmlTypeAttribute( Namespace = "http://localhost/ScannerWebService" )]
    public class webSYSTEMTIME
    {
        public ushort wYear;

        public ushort wMonth;

        public ushort wDayOfWeek;

        public ushort wDay;

        public ushort wHour;

        public ushort wMinute;

        public ushort wSecond;

        public ushort wMilliseconds;
    }

    [DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute( "code" )]
    [XmlTypeAttribute( Namespace = "http://localhost/ScannerWebService" )]
    public class webTIME_ZONE_INFORMATION
    {
        public int Bias;

        public string StandardName;

        /// <summary>
        /// A reference field, so it can be null, in which case XmlSerializer omits the element.
        /// </summary>
        public webSYSTEMTIME StandardDate;

        public int StandardBias;

        public string DaylightName;

        public webSYSTEMTIME DaylightDate;

        public int DaylightBias;
    }
}
