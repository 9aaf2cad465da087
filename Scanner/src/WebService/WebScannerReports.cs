/*
 * Defines the XML-serializable state reports a scanner produces about its ports, LEDs, outlets,
 * patchcords and connect type. Each constructor stamps the creation time and a numeric report
 * type. Each report exposes three operations: UpdateDb applies it to the local Database,
 * IsServerReportRequired says whether it must also go to the server, and ReportToServer logs it
 * and hands it to the server module. Port-based reports store panel and port numbers one higher
 * than the zero-based values they are given and subtract one again before each database call. As a
 * result, ToString prints one-based locations while the database receives offsets. The XmlInclude
 * lists let XmlSerializer write and read derived reports through the abstract base types.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;
using Scanner.Server;

namespace Scanner.WebService
{
    /// <summary>
    /// XmlSerializer can only write or read a ScannerReport-typed reference as a derived class that
    /// is listed here, so every new concrete report class must be added to this list, and also to
    /// PanelPortReport's list if it derives from that class.
    /// </summary>
    [XmlInclude( typeof( PortConnectionReport ) )]
    [XmlInclude( typeof( LedStateReport ) )]
    [XmlInclude( typeof( OutletReport ) )]
    [XmlInclude( typeof( PatchcordReport ) )]
    [XmlInclude( typeof( ScannerPortReport ) )]
    [XmlInclude( typeof( LedScannerPortReport ) )]
    [XmlInclude( typeof( ScannerConnectTypeReport ) )]
    [XmlInclude( typeof( PanelPortReport ) )]
    [DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute( "code" )]
    [XmlTypeAttribute( Namespace = "http://localhost/ScannerWebService" )]
    public abstract class ScannerReport : IScannerStateReport
    {
        /// <summary>
        /// Set from the local clock in the base constructor; the port-based constructors set it
        /// again, and deserialization replaces it with the value carried in the XML.
        /// </summary>
        public DateTime m_time;
        /// <summary>
        /// Tag chosen by each subclass constructor: 1 port connection, 2 LED scanner port, 3 LED
        /// state, 4 outlet, 6 patchcord, 7 connect type; XmlSerializer overwrites it with whatever
        /// value the XML carries.
        /// </summary>
        public int m_reportType;

        /// <summary>
        /// Runs before every subclass constructor body, including the parameterless ones
        /// XmlSerializer calls, so a freshly built report always has a time even before any fields
        /// are read.
        /// </summary>
        public ScannerReport()
        {
            m_time = DateTime.Now;
        }

        /// <summary>
        /// Logs this report's ToString at trace severity, then passes the report to the server
        /// module's _server.ScannerReport and returns that call's result; the out flag is whatever
        /// that call sets.
        /// </summary>
        public virtual bool ReportToServer( ServerModule server, out bool doesServerHaveDataForMe )
        {
            Scanner.Console.Log.Instance.WriteLine( ToString(), Console.Log.Severity.Trace );
            return server._server.ScannerReport( this, out doesServerHaveDataForMe );
        }

        /// <summary>
        /// Archiving is delegated entirely to the server module, which receives this report as it
        /// is.
        /// </summary>
        public virtual void ArchiveReport( ServerModule server )
        {
            server.ArchiveReports( this );
        }
        /// <summary>
        /// Subclasses return false for reports that only need the local database, as
        /// PortConnectionReport and OutletReport do for newly found ports.
        /// </summary>
        public abstract bool IsServerReportRequired();
        /// <summary>
        /// Subclasses return the result of their database call, or true when they make no change.
        /// </summary>
        public abstract bool UpdateDb( Scanner.Server.Database database );

    }

    //////////////////////////////////////////////////////////////////////////
    // Scanner port report
    //////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// report a change in port state (LED only)
    /// </summary>
    [XmlTypeAttribute( Namespace = "http://localhost/ScannerWebService" )]
    [System.ComponentModel.DesignerCategoryAttribute( "code" )]
    [DebuggerStepThroughAttribute()]
    public class LedScannerPortReport : ScannerReport
    {
        public ScannerPortType m_type;
        public byte m_number;
        public bool m_state;

        public LedScannerPortReport( ScannerPortType type, byte number, bool state )
            : base()
        {
            m_type = type;
            m_number = number;
            m_state = state;
            // Both constructors set tag 2 so that deserialized and directly built instances carry
            // the same type.
            m_reportType = 2;
        }

        public LedScannerPortReport()
            : base()
        {
            m_reportType = 2;
        }

        /// <summary>
        /// for debug printouts
        /// </summary>
        override public string ToString()
        {
            return String.Format( "Scanner port report: port type:{0}, port number:{1}, port state:{2}",
                m_type.ToString(), m_number.ToString(), m_state.ToString() );
        }

        public override bool IsServerReportRequired()
        {
            return true;
        }

        //////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// update the database with latest report
        /// </summary>
        /// <param name="database">database</param>
        /// <returns>run report status (true/false)</returns>
        public override bool UpdateDb( Database database )
        {
            // Makes no database change and always reports success; this report has effect only
            // through the server, since IsServerReportRequired returns true.
            return true;
        }
    }

    //////////////////////////////////////////////////////////////////////////
    // scanner connect type report
    //////////////////////////////////////////////////////////////////////////
    [XmlTypeAttribute( Namespace = "http://localhost/ScannerWebService" )]
    [System.ComponentModel.DesignerCategoryAttribute( "code" )]
    [DebuggerStepThroughAttribute()]
    public class ScannerConnectTypeReport : ScannerReport
    {
        public ConnectType m_connectType;

        /// <summary>
        /// default constructor
        /// </summary>
        /// <param name="connectType">scanner connect type</param>
        public ScannerConnectTypeReport( ConnectType connectType )
            : base()
        {
            m_connectType = connectType;
            m_reportType = 7;
        }

        /// <summary>
        /// constructor mapping scanner properties to a connect type
        /// </summary>
        public ScannerConnectTypeReport( ScannerProperties connectType )
            : base()
        {
            // Only CrossConnect and InterConnect are mapped; any other ScannerProperties value
            // leaves m_connectType at its enum default while the report type is still set to 7.
            if ( connectType == ScannerProperties.CrossConnect )
            {
                m_connectType = ConnectType.CrossConnect;
            }
            if ( connectType == ScannerProperties.InterConnect )
            {
                m_connectType = ConnectType.InterConnect;
            }
            m_reportType = 7;
        }


        /// <summary>
        /// empty constructor for deserialization
        /// </summary>
        public ScannerConnectTypeReport()
            : base()
        {
            m_reportType = 7;
        }

        /// <summary>
        /// for debug printouts
        /// </summary>
        override public string ToString()
        {
            return String.Format( "Scanner connect type: {0}",
                m_connectType.ToString() );
        }

        public override bool IsServerReportRequired()
        {
            return true;
        }

        //////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// update the database with latest report
        /// </summary>
        /// <param name="database">database</param>
        /// <returns>run report status (true/false)</returns>
        public override bool UpdateDb( Database database )
        {
            // No database change is made and the report always succeeds.
            return true;
        }
    }


    //////////////////////////////////////////////////////////////////////////
    // Panel-Port Reports - abstract class to ease LED/Port connectors on "right" side
    //////////////////////////////////////////////////////////////////////////
    [System.ComponentModel.DesignerCategoryAttribute( "code" )]
    [DebuggerStepThroughAttribute()]
    [XmlTypeAttribute( Namespace = "http://localhost/ScannerWebService" )]
    [XmlInclude( typeof( PortConnectionReport ) )]
    [XmlInclude( typeof( OutletReport ) )]
    [XmlInclude( typeof( LedStateReport ) )]
    public abstract class PanelPortReport : ScannerReport
    {
        public ScannerPortType m_scannerPortType; // scanner port type is mapped to server scanner id (use mnemonics)
        public byte m_scannerPortNum; // scanner port number 
        public byte m_panelPortNum;   // scanner panel number
    }

    //////////////////////////////////////////////////////////////////////////
    //LED state report
    //////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// report an update to an led (on or off)
    /// </summary>
    [XmlTypeAttribute( Namespace = "http://localhost/ScannerWebService" )]
    [DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute( "code" )]
    public class LedStateReport : PanelPortReport, IScannerStateReport
    {
        /// <summary>
        /// True means the LED is on; UpdateDb adds the LED record when true and deletes it when
        /// false.
        /// </summary>
        public bool m_state;

        /// <summary>
        /// regular constructor
        /// </summary>
        /// <param name="type">scanner port type</param>
        /// <param name="scnnerPortNum">scanner port number</param>
        /// <param name="panelPortNum">panel (connector) number</param>
        /// <param name="state">state of led (on/off)</param>
        public LedStateReport( ScannerPortType type, byte scnnerPortNum, byte panelPortNum, bool state )
            : base()
        {
            m_scannerPortType = type;
            // Stored one-based: scanner port 0 and panel port 4 are kept as 1 and 5, and UpdateDb
            // subtracts one to pass 0 and 4 back; inputs are expected below 255 so the sum still
            // fits in a byte.
            m_scannerPortNum = (byte)( scnnerPortNum + 1 );
            m_panelPortNum = (byte)( panelPortNum + 1 );
            m_state = state;
            m_time = DateTime.Now;
            m_reportType = 3;
        }

        /// <summary>
        /// empty constructor used for xml deserialization
        /// </summary>
        public LedStateReport()
            : base()
        {
            m_reportType = 3;
        }

        public override bool UpdateDb( Database database )
        {
            if ( m_state )
            {
                // Subtracting one turns the stored one-based numbers back into the zero-based
                // offsets that the database methods take.
                return database.AddPortLed( m_scannerPortType, (byte)( m_scannerPortNum - 1 ), (byte)( m_panelPortNum - 1 ) );
            }
            return database.DeletePortLed( m_scannerPortType, (byte)( m_scannerPortNum - 1 ), (byte)( m_panelPortNum - 1 ) );
        }

        /// <summary>
        /// for debug printouts
        /// note the state has to be + 1 to print locations vs. offsets
        /// </summary>
        override public string ToString()
        {
            // Prints the stored one-based numbers directly, so panel port offset 4 shows as 5.
            return String.Format( "Led state report: {0} {1}:{2} {3}",
              m_scannerPortType.ToString(), m_scannerPortNum, m_panelPortNum, ( m_state ? "ON" : "OFF" ) );
        }

        public override bool IsServerReportRequired()
        {
            return true;
        }

    }

    //////////////////////////////////////////////////////////////////////////
    // Port connector change report
    //////////////////////////////////////////////////////////////////////////
    [XmlTypeAttribute( Namespace = "http://localhost/ScannerWebService" )]
    [DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute( "code" )]
    public class PortConnectionReport : PanelPortReport
    {
        public bool m_isConnected;
        public bool m_isEnabled;
        /// <summary>
        /// Private, so XmlSerializer neither writes nor reads it; a report rebuilt from XML has it
        /// false and takes the update path in UpdateDb and IsServerReportRequired.
        /// </summary>
        private bool m_isNew;

        /// <summary>
        /// panelNum goes into m_scannerPortNum and portNum into m_panelPortNum, each incremented by
        /// one; the same pairing is used when UpdateDb reverses it.
        /// </summary>
        public PortConnectionReport( ScannerPortType scannerPortType, byte panelNum, byte portNum, bool isConnected, bool isNew, bool isEnabled )
            : base()
        {
            m_isNew = isNew;
            m_scannerPortType = scannerPortType;
            m_scannerPortNum = (byte)( panelNum + 1 );
            m_panelPortNum = (byte)( portNum + 1 );
            m_isConnected = isConnected;
            m_isEnabled = isEnabled;
            m_time = DateTime.Now;
            m_reportType = 1;
        }

        public PortConnectionReport()
            : base()
        {
            m_reportType = 1;
        }

        public override bool UpdateDb( Database database )
        {
            // A new connector is inserted with its connected flag only, so m_isEnabled is not
            // passed on that path; an existing connector is updated with both the connected and
            // enabled flags.
            if ( m_isNew )
            {
                return database.AddPortConnector( m_scannerPortType, (byte)( m_scannerPortNum - 1 ),
                    (byte)( m_panelPortNum - 1 ), m_isConnected );
            }
            else
            {
                return database.UpdatePortConnector( m_scannerPortType, (byte)( m_scannerPortNum - 1 ),
                    (byte)( m_panelPortNum - 1 ), m_isConnected, m_isEnabled );
            }
        }
        /// <summary>
        /// for debug printouts
        /// </summary>
        override public string ToString()
        {
            return String.Format( "Port connector report: {0} {1}:{2} {3}",
              m_scannerPortType.ToString(), m_scannerPortNum, m_panelPortNum, ( m_isConnected ? "Connected" : "Disconnected" ) );
        }

        public override bool IsServerReportRequired()
        {
            // Connectors seen for the first time are recorded only locally; changes to existing
            // connectors also go to the server.
            if ( m_isNew )
            {
                return false;
            }
            return true;
        }
    }


    //////////////////////////////////////////////////////////////////////////
    //Outlet state report
    //////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// report an update to an outlet status
    /// </summary>
    [XmlTypeAttribute( Namespace = "http://localhost/ScannerWebService" )]
    [System.ComponentModel.DesignerCategoryAttribute( "code" )]
    [DebuggerStepThroughAttribute()]
    public class OutletReport : PanelPortReport, IScannerStateReport
    {
        public OutletStatus m_state;
        /// <summary>
        /// Both flags are private and therefore not serialized, so they steer UpdateDb and
        /// IsServerReportRequired only on instances built by the full constructor.
        /// </summary>
        private bool m_isNewPort;
        private bool m_isNewStatus;

        public OutletReport( ScannerPortType portType, byte panelNumber, byte portNumber, OutletStatus outletStatus,
          bool isNewPort, bool isNewStatus )
            : base()
        {
            m_scannerPortType = portType;
            m_scannerPortNum = (byte)( panelNumber + 1 );
            m_panelPortNum = (byte)( portNumber + 1 );
            m_state = outletStatus;
            m_isNewPort = isNewPort;
            m_isNewStatus = isNewStatus;
            m_time = DateTime.Now;
            m_reportType = 4;
        }

        /// <summary>
        /// empty constructor used for xml deserialization
        /// </summary>
        public OutletReport()
            : base()
        {
            m_reportType = 4;
        }

        /// <summary>
        /// update the database with latest report
        /// </summary>
        /// <param name="database">database</param>
        public override bool UpdateDb( Database database )
        {
            // A new port takes priority: it is added with its status and a false final argument
            // even when m_isNewStatus is also set. Otherwise a status change is saved, and with
            // neither flag the database is left untouched and true is returned.
            if ( m_isNewPort )
            {
                return database.AddOutlet( m_scannerPortType, (byte)( m_scannerPortNum - 1 ),
                    (byte)( m_panelPortNum - 1 ), m_state, false );
            }
            else if ( m_isNewStatus )
            {
                return database.SaveOutlet( m_scannerPortType, (byte)( m_scannerPortNum - 1 ),
                    (byte)( m_panelPortNum - 1 ), m_state );
            }
            return true; // no changes
        }

        /// <summary>
        /// for debug printouts
        /// </summary>
        override public string ToString()
        {
            // Placeholder {3}, the port type, is printed first, followed by the one-based panel
            // and port numbers and then the outlet status.
            return String.Format( "Outlet state report: {3} {0}:{1} State: {2}",
              m_scannerPortNum, m_panelPortNum, m_state,
              m_scannerPortType );
        }

        public override bool IsServerReportRequired()
        {
            // New outlets stay local; every other outlet report, including one whose UpdateDb made
            // no change, goes to the server.
            if ( m_isNewPort )
            {
                return false;
            }
            return true;
        }
    }


    //////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// update patchcord connection state report
    /// </summary>
    [DebuggerStepThroughAttribute()]
    [XmlTypeAttribute( Namespace = "http://localhost/ScannerWebService" )]
    [System.ComponentModel.DesignerCategoryAttribute( "code" )]
    public class PatchcordReport : ScannerReport, IScannerStateReport
    {
        /// <summary>
        /// The pp and cc ends each have a scanner number and a panel port number, all stored
        /// one-based like the panel-port reports.
        /// </summary>
        public byte m_scannerPpPort;
        public byte m_panelPpPort;
        public byte m_scannerCcPort;
        public byte m_panelCcPort;
        public bool m_isConnected;
        /// <summary>
        /// A value of -1 or below means there is no work order; UpdateDb removes the work order for
        /// any value of 0 or above.
        /// </summary>
        public int m_workOrderId;
        /// <summary>
        /// These private flags are not serialized, so a report rebuilt from XML has both false and
        /// takes the remove-or-connect branch of UpdateDb.
        /// </summary>
        private bool m_isDesigned;
        private bool m_isNew;

        public PatchcordReport()
            : base()
        {
            m_reportType = 6;
        }

        /// <summary>
        /// regular constructor
        /// </summary>
        /// <param name="scannerPpPort">pp scanner port number</param>
        /// <param name="panelPpPort">pp panel port number</param>
        /// <param name="scannerCcPort">cc scanner port number</param>
        /// <param name="panelCcPort">cc panel port number</param>
        /// <param name="isConnected">port state</param>
        public PatchcordReport( byte scannerPpPort, byte panelPpPort, byte scannerCcPort, byte panelCcPort, bool isConnected,
          bool isDesigned, int workOrderId, bool isNew )
            : base()
        {
            m_scannerPpPort = (byte)( scannerPpPort + 1 );
            m_panelPpPort = (byte)( panelPpPort + 1 );
            m_scannerCcPort = (byte)( scannerCcPort + 1 );
            m_panelCcPort = (byte)( panelCcPort + 1 );
            m_isConnected = isConnected;
            m_isDesigned = isDesigned;
            m_workOrderId = workOrderId;
            m_isNew = isNew;
            m_time = DateTime.Now;
            m_reportType = 6;
        }

        /// <summary>
        /// regular constructor
        /// </summary>
        /// <param name="patchcord">patchcord to report</param>
        /// <param name="workOrderId">work order id</param>
        /// <param name="isNew">true for a new patchcord</param>
        public PatchcordReport( PatchCord patchcord, int workOrderId, bool isNew )
            : base()
        {
            // Each end's panel number becomes the scanner number and its port number becomes the
            // panel number, plus one, matching the layout the byte constructor expects.
            m_scannerPpPort = (byte)( patchcord.PpPort.panel.Number + 1 );
            m_panelPpPort = (byte)( patchcord.PpPort.Number + 1 );
            m_scannerCcPort = (byte)( patchcord.CcPort.panel.Number + 1 );
            m_panelCcPort = (byte)( patchcord.CcPort.Number + 1 );
            m_isConnected = patchcord.IsConnected;
            m_isDesigned = patchcord.IsDesigned;
            m_workOrderId = workOrderId;
            m_isNew = isNew;
            m_time = DateTime.Now;
            m_reportType = 6;
        }

        /// <summary>
        /// update the database with latest state report
        /// </summary>
        /// <param name="database"></param>
        public override bool UpdateDb( Database database )
        {
            // The work order is removed first and its result is ignored, so the returned value
            // reflects only the patchcord operation that follows.
            if ( m_workOrderId > -1 )
            {
                database.RemovePatchCordWorkOrder( m_workOrderId );
            }
            if ( m_isNew )
            {
                return database.AddPatchCord( (byte)( m_scannerPpPort - 1 ), (byte)( m_panelPpPort - 1 ),
                    (byte)( m_scannerCcPort - 1 ), (byte)( m_panelCcPort - 1 ), m_isConnected, m_isDesigned );
            }
            else
            {
                // A cord that is neither designed nor connected is removed; any other case updates
                // its connected state. For example, a designed but unplugged cord calls
                // ConnectPatchCord with false.
                if ( !m_isDesigned && !m_isConnected )
                {
                    return database.RemovePatchcord( (byte)( m_scannerPpPort - 1 ), (byte)( m_panelPpPort - 1 ),
                        (byte)( m_scannerCcPort - 1 ), (byte)( m_panelCcPort - 1 ) );
                }
                else
                {
                    return database.ConnectPatchCord( (byte)( m_scannerPpPort - 1 ), (byte)( m_panelPpPort - 1 ),
                        (byte)( m_scannerCcPort - 1 ), (byte)( m_panelCcPort - 1 ), m_isConnected );
                }
            }
        }

        /// <summary>
        /// for debug printouts
        /// note the number has to be + 1 to print locations vs. offsets
        /// </summary>
        override public string ToString()
        {
            return String.Format( "Patchcord state report:  PP {0}:{1} CC {2}:{3} Connected: {4} WO ID:{5}",
              m_scannerPpPort, m_panelPpPort, m_scannerCcPort, m_panelCcPort, m_isConnected, m_workOrderId );
        }

        public override bool IsServerReportRequired()
        {
            return true;
        }
    }
}
