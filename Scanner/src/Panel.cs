/*
 * Models one patch panel attached to a scanner. It decodes the panel's packed hardware version and
 * ports-info bytes into a panel version, hardware type, box type and port count, and from those
 * decides which scan features apply and which Port subclass fills each slot. Construction runs
 * SetVersions first, then checks the connect type, and then InitPanel resolves the panel id
 * through the scanner's hardware state and creates the ports. Later calls drive connection,
 * attachment, activation and PoE changes, and each state change can push a ScannerPortReport
 * through the owning ScannerProxy. Version-related values sit behind per-field locks, and a
 * separate lock guards the LCD clear deadline that SetLcdTimer arms and CheckLcdTimer polls.
 */
using System;
using System.Collections.Generic;
using Scanner.WebService;
using Scanner.Util;
using Scanner.Console;
using Scanner.Hardware;
using Scanner.PanelLCD;

namespace Scanner
{
    public class Panel
    {
        /// <summary>
        /// Port state sent to the remote console: a connected patch cord makes the port busy.
        /// </summary>
        public enum PanelLedsStatus
        {
            Idle = 0,
            Busy = 1
        }

        #region PanelFactory

        #region Patch panel ID masks

        /// <summary>
        /// Sentinel ids handled in InitPanel: 0 asks the hardware state for the stored id, and -1
        /// builds one with GeneratePanelID. Any other value is kept as given.
        /// </summary>
        public const int READ_PANEL_ID = 0;
        public const int GENERATE_PANEL_ID = -1;

        #endregion // Patch panel ID masks

        #region Patch panel HW versions and related info
        /// <summary>
        /// Major codes compared with the high nibble (bits 4 to 7) of a panel's hardware version.
        /// Each is a one-byte array read through index 0.
        /// </summary>
        public static readonly byte[] FIBER_MAJOR = new byte[] { 0x2 };
        public static readonly byte[] COPPER_MAJOR = new byte[] { 0x1 };
        public static readonly byte[] COPPERG2_MAJOR = new byte[] { 0x4 };
        public static readonly byte[] CONTACTG2_MAJOR = new byte[] { 0x7 };
        public static readonly byte[] CONTACTG3_MAJOR = new byte[] { 0x9 };

        /// <summary>
        /// For G3 contact panels these are compared with the high nibble of the ports-info byte to
        /// choose box type and hardware type. The 0x3 and 0x4 codes have no branch in
        /// CalculateBoxType or CalculateHWType, so they end in an exception there.
        /// </summary>
        public static readonly byte[] PORTS_INFO_STANDARD_COPPER_MAJOR = new byte[] { 0x0 };
        public static readonly byte[] PORTS_INFO_CASSETE_SC_MAJOR = new byte[] { 0x1 };
        public static readonly byte[] PORTS_INFO_CASSETE_LC_MAJOR = new byte[] { 0x2 };
        public static readonly byte[] PORTS_INFO_CASSETE_MPO_MAJOR = new byte[] { 0x3 };
        public static readonly byte[] PORTS_INFO_CASSETE_MIXED_MAJOR = new byte[] { 0x4 };
        public static readonly byte[] PORTS_INFO_STANDARD_LC_MAJOR = new byte[] { 0x5 };

        /// <summary>
        /// Compared with the low nibble of the ports-info byte in CalculateNumOfPorts. Low nibbles
        /// 0x0 to 0x8 map in order to 1, 2, 3, 6, 12, 18, 24, 36 and 48 ports.
        /// </summary>
        public static readonly byte[] NUM_OF_PORTS_1_MINOR = new byte[] { 0x0, };
        public static readonly byte[] NUM_OF_PORTS_2_MINOR = new byte[] { 0x1, };
        public static readonly byte[] NUM_OF_PORTS_3_MINOR = new byte[] { 0x2, };
        public static readonly byte[] NUM_OF_PORTS_6_MINOR = new byte[] { 0x3, };
        public static readonly byte[] NUM_OF_PORTS_12_MINOR = new byte[] { 0x4, };
        public static readonly byte[] NUM_OF_PORTS_18_MINOR = new byte[] { 0x5, };
        public static readonly byte[] NUM_OF_PORTS_24_MINOR = new byte[] { 0x6, };
        public static readonly byte[] NUM_OF_PORTS_36_MINOR = new byte[] { 0x7, };
        public static readonly byte[] NUM_OF_PORTS_48_MINOR = new byte[] { 0x8, };

        /// <summary>
        /// 24 ports, returned by CalculateNumOfPorts for every panel whose hardware major is not
        /// the G3 contact code. It is a mutable static field, not a constant.
        /// </summary>
        public static byte DEFAULT_NUMBER_OF_PORTS = 0x18;
        #endregion // Patch panel HW versions and related info

        /// <summary>
        /// PP or another port type. It decides the top bit of a generated id, the port classes
        /// CreatePort picks, and whether Attach may move the panel to inter-connect.
        /// </summary>
        internal ScannerPortType m_type;
        /// <summary>
        /// Sized to NumOfPorts in the constructors and filled by CreatePort. Attach may replace
        /// each entry with a port of another class when the connect type changes.
        /// </summary>
        internal Port[] m_ports;
        internal byte m_number;
        /// <summary>
        /// Set by Attach from the result of GeneratePanelID. IsActivated refuses to turn on while
        /// this is false, and SetConnected removes an unattached panel when it disconnects.
        /// </summary>
        private bool m_isAttached;
        private bool m_isActive;
        internal bool m_isConnected;
        /// <summary>
        /// Holds the resolved panel id once construction succeeds, because InitPanel replaces both
        /// sentinel values or throws. Afterwards only UpdatePanelID changes it.
        /// </summary>
        private int m_id;
        private ScannerProxy m_scanner;
        /// <summary>
        /// Each version-related value has its own lock. A reader therefore gets each value whole,
        /// but HWType, PanelVersion, BoxType and the version numbers are not read together as one
        /// snapshot.
        /// </summary>
        private Object _hardwareVersionLocker = new Object();
        private Object _softwareVersionLocker = new Object();
        private Object _hwTypeLocker = new Object();
        private Object _panelVersionLocker = new Object();
        private Object _boxTypeLocker = new Object();
        private Object _numOfPortsLocker = new Object();
        private Int32 _hardwareVersion;
        private Int32 _softwareVersion;
        /// <summary>
        /// HardwareVersion, SoftwareVersion, HWType, BoxType and PanelVersion change only through
        /// SetVersions. NumOfPorts is set only by the constructors.
        /// </summary>
        public Int32 HardwareVersion
        {
            get
            {
                int version;
                lock (_hardwareVersionLocker)
                {
                    version = _hardwareVersion;
                }
                return version;
            }
            private set
            {
                lock (_hardwareVersionLocker)
                {
                    _hardwareVersion = value;
                }
            }
        }
        public Int32 SoftwareVersion
        {
            get
            {
                int version;
                lock (_softwareVersionLocker)
                {
                    version = _softwareVersion;
                }
                return version;
            }
            private set
            {
                lock (_softwareVersionLocker)
                {
                    _softwareVersion = value;
                }
            }
        }
        private PanelHWType m_hwType;
        public PanelHWType HWType
        {
            get
            {
                PanelHWType type;
                lock (_hwTypeLocker)
                {
                    type = m_hwType;
                }
                return type;
            }
            private set
            {
                lock (_hwTypeLocker)
                {
                    m_hwType = value;
                }
            }
        }
        /// <summary>
        /// Derived from HardwareVersion by CalculatePanelVersion, and only when that value is
        /// positive. Every Supports* check reads it.
        /// </summary>
        private PanelVersion m_panelVersion;
        public PanelVersion PanelVersion
        {
            get
            {
                PanelVersion version;
                lock (_panelVersionLocker)
                {
                    version = m_panelVersion;
                }
                return version;
            }
            private set
            {
                lock (_panelVersionLocker)
                {
                    m_panelVersion = value;
                }
            }
        }
        private BoxType m_boxType;
        public BoxType BoxType
        {
            get
            {
                BoxType type;
                lock (_boxTypeLocker)
                {
                    type = m_boxType;
                }
                return type;
            }
            private set
            {
                lock (_boxTypeLocker)
                {
                    m_boxType = value;
                }
            }
        }
        private byte m_numOfPorts;
        public byte NumOfPorts
        {
            get
            {
                byte numPorts;
                lock (_numOfPortsLocker)
                {
                    numPorts = m_numOfPorts;
                }
                return numPorts;
            }

            private set
            {
                lock (_numOfPortsLocker)
                {
                    m_numOfPorts = value;
                }
            }
        }
        /// <summary>
        /// InitPanel sets this to TypeB for G1 smart fiber panels. Otherwise it keeps its zero
        /// value until UpdatePoeStatus changes it.
        /// </summary>
        private PoeMode m_poe;
        /// <summary>
        /// Each TypeA or TypeB report adds one and each Default report removes one. The count stays
        /// between 0 and NumOfPorts, and the mode returns to Default only when it reaches zero.
        /// </summary>
        private Byte m_poeCounter;
        private ConnectType m_connectType;
        /// <summary>
        /// Set when the panel is activated or its versions change and the panel supports P2P
        /// scanning. SetP2PScanned clears it after reporting completion.
        /// </summary>
        private bool m_isP2PScanNeeded;
        private Object _LcdTimerLocker = new Object();
        /// <summary>
        /// UpdatePoeStatus clears this whenever a non-default PoE mode is applied. Only the public
        /// setter can set it to true.
        /// </summary>
        private bool m_isPoeSuspected;

        public bool IsPoeSuspected
        {
            get { return m_isPoeSuspected; }
            set { m_isPoeSuspected = value; }
        }

        /// <summary>
        /// Raised with no arguments on the change from disconnected to connected, before any id
        /// generation or state report.
        /// </summary>
        public event PanelConnected m_connectEvent;

        /// <summary>
        /// Deadline for clearing the panel LCD; null means no clear is pending.
        /// </summary>
        private DateTime? _turnLcdOffTime = null;

        /// <summary>
        /// Arms the deadline 10 seconds after the current local time. Calling it again moves the
        /// single deadline later rather than adding a second one.
        /// </summary>
        private void SetLcdTimer()
        {
            lock (_LcdTimerLocker)
            {
                _turnLcdOffTime = DateTime.Now;
                _turnLcdOffTime = _turnLcdOffTime.Value.AddSeconds(10);
            }
        }

        /// <summary>
        /// Has an effect only when polled from outside. Once the deadline has passed it clears the
        /// LCD and resets the deadline to null, so each arming gives at most one clear. The check
        /// and the reset share the lock with SetLcdTimer, so a re-arm cannot slip in between them.
        /// </summary>
        internal void CheckLcdTimer()
        {
            lock (_LcdTimerLocker)
            {
                if ((_turnLcdOffTime != null) && (_turnLcdOffTime <= DateTime.Now))
                {
                    PanelLCDController.Instance.ShowInfo(PanelLCDController.ScanEvent.Clear, this);
                    _turnLcdOffTime = null;
                }
            }
        }
        
        /// <summary>
        /// Builds a panel that starts connected but neither attached nor active, with its connect
        /// type taken from the scanner. Version changes are not reported during construction, while
        /// reportStateChangeEvent still governs port creation and the final new-panel report.
        /// </summary>
        internal Panel(ScannerProxy scanner, ScannerPortType type,
            byte panelNumber, int id, bool reportStateChangeEvent, Int32 softwareVersion, Int32 hardwareVersion,
            PanelHWType hwType, Scanner.WebService.BoxType boxType, byte panelNumOfPorts) :
            this(scanner, type, panelNumber, id, reportStateChangeEvent, softwareVersion, hardwareVersion, false, false, true, hwType, boxType, panelNumOfPorts)
        {
        }

        /// <summary>
        /// Builds a panel with explicit attachment, activation, connection and connect type. The
        /// report flag governs the version report, the ports' reports and the final new-panel
        /// report.
        /// </summary>
        internal Panel(ScannerProxy scanner, ScannerPortType type,
            byte panelNumber, int id, bool isAttached, bool isActive, bool isConnected, ConnectType connectType, Int32 hwVersion, Int32 swVersion, bool p2pScan,
            PanelHWType hwType, Scanner.WebService.BoxType boxType, byte panelNumOfPorts, bool report)
        {
            m_scanner = scanner;
            this.m_type = type;
            // Set before allocating m_ports, because the array length comes from it.
            NumOfPorts = panelNumOfPorts;
            m_ports = new Port[NumOfPorts];
            this.m_number = panelNumber;
            this.m_isAttached = isAttached;
            this.m_isActive = isActive;
            this.m_connectType = connectType;
            this.m_id = id;
            this.m_isConnected = isConnected;
            this.m_isP2PScanNeeded = p2pScan;
            // Runs before the connect-type checks below because IsContact reads PanelVersion,
            // which SetVersions derives from the hardware version.
            SetVersions(swVersion, hwVersion, hwType, boxType, report);
            // An inter-connect scanner accepts only inter-connect panels. On a cross-connect
            // scanner, a CC panel may be inter-connect only if it is a G2 or G3 contact panel.
            // Both failures throw before any port is created.
            if (scanner.ScannerType == ConnectType.InterConnect)
            {
                if (connectType != ConnectType.InterConnect)
                {
                    throw new System.Exception("A cross connect panel cannot be attached to an inter connect scanner");
                }
            }
            else if (type == ScannerPortType.CC && connectType == ConnectType.InterConnect && !IsContact)
            {
                throw new System.Exception("A CC panel cannot be an inter connect panel in a cross connect scanner");
            }
            // Resolves the id and creates the ports last, so CreatePort sees the final versions
            // and connect type.
            InitPanel(report, type.ToString(), panelNumber);
        }

        private Panel(ScannerProxy scanner, ScannerPortType type, byte panelNumber, int id,
            bool reportStateChangeEvent, Int32 softwareVersion, Int32 hardwareVersion,
            bool attached,
            bool active,
            bool connected,
            PanelHWType hwType, Scanner.WebService.BoxType boxType, byte numOfPorts)
        {
            m_scanner = scanner;
            this.m_type = type;
            this.m_number = panelNumber;
            this.m_isAttached = attached;
            this.m_isActive = active;
            this.m_isConnected = connected;
            this.m_id = id;
            SetVersions(softwareVersion, hardwareVersion, hwType, boxType, false);
            // This path takes the connect type from the scanner and runs no connect-type checks.
            this.m_connectType = scanner.ScannerType;
            NumOfPorts = numOfPorts;
            m_ports = new Port[NumOfPorts];
            InitPanel(reportStateChangeEvent, type.ToString(), panelNumber);
        }

        /// <summary>
        /// The order matters. PoE mode comes first, then the id, which can throw before any port
        /// exists, then one port per slot, and finally a report marked as new.
        /// </summary>
        private void InitPanel(bool reportStateChangeEvent,string type, byte number)
        {
            if (HWType == PanelHWType.FiberOptics && PanelVersion == PanelVersion.G1Smart)
            {
                this.m_poe = PoeMode.TypeB;
            }
            // Reading writes the scanner hardware state's id straight into m_id, while generating
            // first writes to the hardware through UpdatePanelID. The exception messages count
            // panel numbers from 1.
            if (this.m_id == READ_PANEL_ID)
            {
                if (!m_scanner.HardwareState.getPannelId(this.m_type, this.m_number, out m_id))
                {
                    throw new InvalidOperationException(string.Format("{0} Panel {1}: Unable to read panel id", type, number + 1));
                }
            }
            else if (this.m_id == GENERATE_PANEL_ID)
            {
                if (!GeneratePanelID(false))
                {
                    throw new InvalidOperationException(string.Format("{0} Panel {1}: Unable to generate panel id", type, number + 1));
                }
            }
            // The byte loop variable matches NumOfPorts, whose largest decoded value is 48.
            for (byte i = 0; i < NumOfPorts; i++)
            {
                CreatePort(i, reportStateChangeEvent, type, number);
            }
            ReportPanelState(reportStateChangeEvent, true);
        }

        /// <summary>
        /// Shows the power-on screen and arms the 10 second clear, which takes effect only when
        /// CheckLcdTimer is polled later.
        /// </summary>
        public void PowerOn()
        {
            PanelLCDController.Instance.ShowInfo(PanelLCDController.ScanEvent.PowerOn, this);
            SetLcdTimer();       
        }

        /// <summary>
        /// Sends nothing when reporting is off or the panel has no scanner. isnew is true only for
        /// the report at the end of InitPanel.
        /// </summary>
        private void ReportPanelState(bool report, bool isnew)
        {
            if (!report || m_scanner == null)
            {
                return;
            }
            m_scanner.Push(new ScannerPortReport(this, isnew));
        }

        /// <summary>
        /// Returns true without touching the hardware when the id is unchanged. Otherwise the new
        /// id is stored only if the scanner hardware state accepts the write, and only then is a
        /// state change reported. A rejected write leaves m_id as it was and returns false.
        /// </summary>
        public bool UpdatePanelID(int id, bool report)
        {
            if (id == m_id)
            {
                return true;
            }
            if (m_scanner.HardwareState.setPannelId(m_type, m_number, id))
            {
                m_id = id;
                ReportPanelState(report, false);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Takes every designed patch cord out of the design and disconnects all cords on each
        /// patch-cord port. The returned list holds only the designed cords that had no connected
        /// cord on entry, and deleting them is left to the caller. Ports of other classes are
        /// skipped.
        /// </summary>
        public List<PatchCord> ClearAllPC(ScannerPortType scannerPortType)
        {
            List<PatchCord> patchCordsToDelete = new List<PatchCord>();
            //Remove all patch cords important so ports' validity is not deleted too
            for (byte iter = 0; iter < this.NumOfPorts; iter++)
            {
                if ((this.GetPort(iter) is PatchCordSupportPort))
                {
                    PatchCordSupportPort pcSupportPort = (this.GetPort(iter) as PatchCordSupportPort);
                    if (pcSupportPort != null)
                    {
                        if (pcSupportPort.GetDesignedPatchCord() != null)
                        {
                            // Read before DisconnectAllPatchCords runs below, so the count
                            // reflects the state on entry.
                            if (pcSupportPort.ConnectedPatchCordsNum == 0)
                            {
                                patchCordsToDelete.Add(pcSupportPort.GetDesignedPatchCord());
                            }

                            // Every designed cord leaves the design, whether or not it was
                            // collected above.
                            pcSupportPort.GetDesignedPatchCord().RemoveFromDesign();
                        }
                        pcSupportPort.DisconnectAllPatchCords(true);
                    }
                }
            }

            return patchCordsToDelete;
        }

        /// <summary>
        /// Bit layout: bits 0 to 17 hold the low 18 bits of the scanner id, bits 18 to 22 hold the
        /// panel number masked to 5 bits, and bit 23 is 0 for PP and 1 otherwise. For example,
        /// scanner id 1000 with panel number 3 on a CC panel gives 1000 | (3 &lt;&lt; 18) |
        /// 0x800000 = 9175040.
        /// </summary>
        public bool GeneratePanelID(bool report)
        {
            //Make sure bits are zeroed before assigning some value
            int id = (GeneralParams.ScannerId & 0x3ffff) |
                ((m_number & 0x00000001f) << 18) |
                ((m_type == ScannerPortType.PP ? 0 : 0x800000));
            // Success depends on UpdatePanelID: an id that already matches succeeds with no
            // hardware write, and otherwise the hardware must accept it. Scanner id bits above bit
            // 17 are dropped.
            return UpdatePanelID(id, report);
        }

        /// <summary>
        /// Two panels are equal when they share the same scanner (compared with ==), port type and
        /// number. Id, versions and state are ignored, so changing Number changes equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            // The parameter is null or the instances are of different types
            if (obj == null || this.GetType() != obj.GetType())
            {
                return false;
            }
            Panel tmp = (Panel)obj;

            return (this.m_scanner == tmp.m_scanner
                && this.m_type == tmp.m_type
                && this.m_number == tmp.m_number
                );
        }
        public override int GetHashCode()
        {
            int res = m_scanner == null ? 
                0 : 
                m_scanner.GetHashCode();
            int i = ((byte)m_type) + m_number << 1 + res << 5;
            return i;
        }

        public Scanner.WebService.PoeMode GetPoeMode()
        {
            return m_poe;
        }

        /// <summary>
        /// Resolved during InitPanel and changed afterwards only through UpdatePanelID.
        /// </summary>
        public int ID
        {
            get
            {
                return m_id;
            }
        }

        public bool IsP2PScanNeeded
        {
            get
            {
                return m_isP2PScanNeeded;
            }
            set
            {
                m_isP2PScanNeeded = value;
            }
        }

        /// <summary>
        /// Pushes a P2PScanCompleteReport only when a scan was pending, so repeated calls report
        /// once. The flag is cleared either way.
        /// </summary>
        public void SetP2PScanned()
        {
            if (m_isP2PScanNeeded)
            {
                m_scanner.Push(new P2PScanCompleteReport(this));
            }
            m_isP2PScanNeeded = false;
        }

        /// <summary>
        /// Inverse of the layout built by GeneratePanelID, formatted as serial-type-panel with the
        /// panel number as stored, counting from 0. For example, 524293 splits into low bits 5,
        /// panel (524293 &gt;&gt; 18) &amp; 0x1f = 2 and bit 23 = 0, which gives 5-PP-2.
        /// </summary>
        public static string GetDecoratedId(int id)
        {
            int serialNumber = id & 0x3ffff;
            int panelNumber = (id >> 18) & 0x1f;
            int type = (id >> 23) & 0x1;
            return string.Format("{0}-{1}-{2}",
                serialNumber,
                type == 0 ? "PP" : "CC",
                panelNumber);
        }

        /// <summary>
        /// Formats the two nibbles of the low byte as major.minor. Bits above 7 are dropped, so
        /// 0x23 and 0x123 both give 2.3.
        /// </summary>
        public static string GetDecoratedSoftwareVersion(int version)
        {
            byte major, minor;
            GetInputMajorMinor(version, out major, out minor);

            return string.Format("{0}.{1}",
                major,
                minor);
        }

        /// <summary>
        /// Same nibble decoding as the software version; for example, 0x92 gives 9.2.
        /// </summary>
        public static string GetDecoratedHardwareVersion(int version)
        {
            byte major, minor;
            GetInputMajorMinor(version, out major, out minor);

            return string.Format("{0}.{1}",
                major,
                minor);
        }

        /// <summary>
        /// Bits 4 to 7 of the input. Casting to byte before masking gives the same result as
        /// masking first.
        /// </summary>
        private static byte GetInputMajor(int input)
        {
            return (byte)((byte)(input >> 4) & 0xf);
        }

        /// <summary>
        /// Bits 0 to 3 of the input.
        /// </summary>
        private static byte GetInputMinor(int input)
        {
            return (byte)((byte)(input & 0xf));
        }

        public static void GetInputMajorMinor(int input, out byte major, out byte minor)
        {
            major = GetInputMajor(input);
            minor = GetInputMinor(input);
        }

        /// <summary>
        /// High nibble of the hardware version; for example, 0x72 gives 7, which equals
        /// CONTACTG2_MAJOR.
        /// </summary>
        public byte GetMajor()
        {
            return GetInputMajor(HardwareVersion);
        }

        /// <summary>
        /// Recomputes hardware type and box type from freshly read panel info before storing
        /// anything. Either calculation throws for an unsupported hardware major or ports-info
        /// code, leaving the stored values untouched. The port count is not recalculated here, so
        /// m_ports keeps its size.
        /// </summary>
        public void SetVersions(PanelInfo info, bool report)
        {
            PanelHWType hwType = CalculateHWType(info, Type.ToString(), Number);
            BoxType boxType = CalculateBoxType(info, Type.ToString(), Number);
            SetVersions((int)info.softwareVersion, (int)info.hardwareVersion, hwType, boxType, report);
        }

        /// <summary>
        /// Does nothing when all four values match the stored ones, so re-reading identical info
        /// sends no report. Otherwise it stores them, and only when hardware is positive it
        /// recomputes PanelVersion, resets the P2P flag and reports. A zero or negative hardware
        /// value keeps the previous PanelVersion and sends no report.
        /// </summary>
        private void SetVersions(int software, int hardware, PanelHWType hwType, BoxType boxType, bool report)
        {
            if (SoftwareVersion == software
                && HardwareVersion == hardware
                && hwType == HWType &&
				boxType == BoxType)
            {
                return;
            }
            SoftwareVersion = software;        
            HardwareVersion = hardware;
            HWType = hwType;
            BoxType = boxType;

            if (hardware > 0)
            {
                PanelVersion = CalculatePanelVersion(HardwareVersion, Type.ToString(), Number);
                // Assigns rather than only setting, so a panel that no longer supports P2P
                // scanning loses any pending scan.
                m_isP2PScanNeeded = SupportsP2pScan();
                ReportPanelState(report, false);
            }
        }

        /// <summary>
        /// Maps the hardware major to a generation: 1 and 2 are G1 smart, 4 is G2 smart, 7 is G2
        /// contact and 9 is G3 contact. For example, 0x41 has major 4 and gives G2Smart. Any other
        /// major throws, and the static Supports* overloads that take a raw version throw in the
        /// same cases.
        /// </summary>
        public static PanelVersion CalculatePanelVersion(int hwVersion, string type, byte number)
        {
            byte major, minor;

            GetInputMajorMinor(hwVersion, out major, out minor);

            if (major == FIBER_MAJOR[0] || major == COPPER_MAJOR[0])
            {
                return PanelVersion.G1Smart;
            }
            else if (major == COPPERG2_MAJOR[0])
            {
                return PanelVersion.G2Smart;
            }
            else if (major == CONTACTG2_MAJOR[0])
            {
                return PanelVersion.G2Contact;
            }
            else if (major == CONTACTG3_MAJOR[0])
            {
                return PanelVersion.G3Contact;
            }
            else
            {
                throw new InvalidOperationException(string.Format("{0} Panel {1}: panel version is not supported", type, number + 1));
            }
        }

        /// <summary>
        /// Only G3 contact panels carry a port count, taken from the low nibble of portsInfo; for
        /// example, 0x26 gives 24 ports. There a low nibble above 8 throws, and every other
        /// hardware major gets DEFAULT_NUMBER_OF_PORTS whatever portsInfo holds.
        /// </summary>
        public static byte CalculateNumOfPorts(PanelInfo panelInfo, string type, byte number)
        {
            byte major, minor;
            GetInputMajorMinor(panelInfo.hardwareVersion, out major, out minor);
            if (major == CONTACTG3_MAJOR[0])
            {
                byte portMajor, portMinor;
                GetInputMajorMinor(panelInfo.portsInfo, out portMajor, out portMinor);
                if (portMinor == NUM_OF_PORTS_1_MINOR[0])
                {
                    return 1;
                }
                else if (portMinor == NUM_OF_PORTS_2_MINOR[0])
                {
                    return 2;
                }
                else if (portMinor == NUM_OF_PORTS_3_MINOR[0])
                {
                    return 3;
                }
                else if (portMinor == NUM_OF_PORTS_6_MINOR[0])
                {
                    return 6;
                }
                else if (portMinor == NUM_OF_PORTS_12_MINOR[0])
                {
                    return 12;
                }
                else if (portMinor == NUM_OF_PORTS_18_MINOR[0])
                {
                    return 18;
                }
                else if (portMinor == NUM_OF_PORTS_24_MINOR[0])
                {
                    return 24;
                }
                else if (portMinor == NUM_OF_PORTS_36_MINOR[0])
                {
                    return 36;
                }
                else if (portMinor == NUM_OF_PORTS_48_MINOR[0])
                {
                    return 48;
                }
                else
                {
                    throw new InvalidOperationException(string.Format("{0} Panel {1}: number of ports is not supported", type, number + 1));
                }
            }
            else
            {
                return DEFAULT_NUMBER_OF_PORTS;
            }
        }
        
        /// <summary>
        /// G1 fiber maps to Standard_LC and every copper generation to Standard_Copper, without
        /// reading portsInfo. For G3 contact the ports-info high nibble decides; for example, 0x26
        /// gives Cassette_LC. The MPO and mixed codes and any unknown hardware major reach the
        /// exception.
        /// </summary>
        public static Scanner.WebService.BoxType CalculateBoxType(PanelInfo panelInfo, string type, byte number)
        {
            byte major, minor;

            GetInputMajorMinor(panelInfo.hardwareVersion, out major, out minor);

            if (major == FIBER_MAJOR[0])
            {
                return BoxType.Standard_LC;
            }
            else if (major == COPPER_MAJOR[0])
            {
                return BoxType.Standard_Copper;
            }
            else if (major == COPPERG2_MAJOR[0])
            {
                return BoxType.Standard_Copper;
            }
            else if (major == CONTACTG2_MAJOR[0])
            {
                return BoxType.Standard_Copper;
            }
            else if (major == CONTACTG3_MAJOR[0])
            {
                byte portsMajor, portsMinor;
                GetInputMajorMinor(panelInfo.portsInfo, out portsMajor, out portsMinor);
                if (portsMajor == PORTS_INFO_STANDARD_COPPER_MAJOR[0])
                {
                    return BoxType.Standard_Copper;
                }
                else if (portsMajor == PORTS_INFO_CASSETE_SC_MAJOR[0])
                {
                    return BoxType.Cassette_SC;
                }
                else if (portsMajor == PORTS_INFO_CASSETE_LC_MAJOR[0])
                {
                    return BoxType.Cassette_LC;
                }
                else if (portsMajor == PORTS_INFO_STANDARD_LC_MAJOR[0])
                {
                    return BoxType.Standard_LC;
                }
            }
            throw new InvalidOperationException(string.Format("{0} Panel {1}: panel box type is not supported", type, number + 1));
        }

        /// <summary>
        /// Follows the same branches as CalculateBoxType. For G3 contact, high nibble 0 is copper
        /// while the SC, LC and standard LC codes are fiber optics, so portsInfo 0x26 gives
        /// FiberOptics with 24 ports. Majors 1, 4 and 7 are copper, 2 is fiber, and anything else
        /// throws.
        /// </summary>
        public static PanelHWType CalculateHWType(PanelInfo panelInfo, string type, byte number)
        {
            byte major, minor;

            GetInputMajorMinor(panelInfo.hardwareVersion, out major, out minor);

            if (major == FIBER_MAJOR[0])
            {
                return PanelHWType.FiberOptics;
            }
            else if (major == COPPER_MAJOR[0])
            {
                return PanelHWType.Copper;
            }
            else if (major == COPPERG2_MAJOR[0])
            {
                return PanelHWType.Copper;
            }
            else if (major == CONTACTG2_MAJOR[0])
            {
                return PanelHWType.Copper;
            }
            else if (major == CONTACTG3_MAJOR[0])
            {
                byte portsMajor, portsMinor;
                GetInputMajorMinor(panelInfo.portsInfo, out portsMajor, out portsMinor);
                if (portsMajor == PORTS_INFO_STANDARD_COPPER_MAJOR[0])
                {
                    return PanelHWType.Copper;
                }
                else if (portsMajor == PORTS_INFO_CASSETE_SC_MAJOR[0] ||
                    portsMajor == PORTS_INFO_CASSETE_LC_MAJOR[0] ||
                    portsMajor == PORTS_INFO_STANDARD_LC_MAJOR[0]
                    )
                {
                    return PanelHWType.FiberOptics;
                }
            }
            throw new InvalidOperationException(string.Format("{0} Panel {1}: hardware type is not supported", type, number + 1));
        }

        /// <summary>
        /// Tears the panel down. On a cross-connect panel every patch-cord port deletes its cords,
        /// every non-null port turns its LED off, and then the panel is marked disconnected and its
        /// slot on the scanner is set to null. The attached and active flags are left as they were.
        /// </summary>
        public void Remove()
        {
            Log.Instance.WriteLine(string.Format("Removing {0} Panel {1}", Type.ToString(), Number + 1), Log.Severity.Trace);
            foreach (Port port in this.m_ports)
            {
                if (this.m_connectType == ConnectType.CrossConnect)
                {
                    PatchCordSupportPort pcPort = port as PatchCordSupportPort;
                    if (pcPort != null)
                    {
                        pcPort.DeleteAllPatchCords();
                    }
                }
                if (port != null)
                {
                    port.SetPortLed(false, true);
                }
            }
            this.m_isConnected = false;
            this.m_scanner.SetPanel(Type, Number, null);
        }

        /// <summary>
        /// Changing Number also changes Equals and the scanner slot that Remove clears, but it does
        /// not regenerate the stored id.
        /// </summary>
        public byte Number {
            get {
                return m_number;
            }
            set {
                m_number = value;
            }
        }

        public bool IsConnected
        {
            get
            {
                return m_isConnected;
            }
        }

        public bool IsActivated
        {
            get
            {
                return m_isActive;
            }
            set
            {
                // Activation is refused with an error log and no change while the panel is not
                // attached. Deactivation is always accepted.
                if (value && !m_isAttached)
                {
                    Log.Instance.WriteLine(string.Format("Error activating {0} panel {1}, the panel is not attached.", m_type.ToString(), m_number + 1), Log.Severity.Error);
                    return;
                }
                // Only the change from inactive to active marks a P2P scan as needed on capable
                // panels and shows the activation screen for 10 seconds. Turning on an already
                // active panel only logs again.
                if (value && !m_isActive)
                {
                    if (SupportsP2pScan())
                    {
                        m_isP2PScanNeeded = true;
                    }
                    PanelLCDController.Instance.ShowInfo(PanelLCDController.ScanEvent.PanelActivated, this);
                    SetLcdTimer();
                }
                m_isActive = value;
                Log.Instance.WriteLine(string.Format("{0} {1} {2}", m_type.ToString(), m_number + 1, value ? "activated" : "deactivated"), Log.Severity.Trace);
            }
        }

        public bool IsAttached
        {
            get { return m_isAttached; }

        }

        /// <summary>
        /// An already attached panel returns true only if the requested connect type matches, and
        /// nothing changes. Otherwise, when the type differs, the ports are rebuilt for the new
        /// type before the id is generated. A refused move returns false with ports and connect
        /// type unchanged.
        /// </summary>
        public bool Attach(ConnectType connectType)
        {
            if (IsAttached)
            {
                if (ConnectType != connectType)
                {
                    return false;
                }
                return true;
            }
            if (connectType != m_connectType)
            {
                if (connectType == ConnectType.InterConnect)
                {
                    // Moving to inter-connect on a cross-connect scanner: CC panels are refused.
                    // Other panels have their patch-cord ports replaced by the matching
                    // inter-connect classes, keeping outlet status and dropping patch cords and
                    // port-use links.
                    if (m_scanner.ScannerType != ConnectType.InterConnect)
                    {
                        // only OO panels are allowed in IC scanner
                        if (m_type == ScannerPortType.CC)
                        {
                            return false;
                        }
                        else
                        {
                            // The three feature mixes match copper G1 smart, copper G2 smart and
                            // fiber G1 smart. Contact panels match none of them and keep their
                            // port-use ports. Each cast expects the class that CreatePort gives a
                            // PP panel in cross-connect mode.
                            if (SupportsOutletScan() && SupportsPatchCordScan() && !SupportsPortUseScan())
                            {
                                for (byte i = 0; i < NumOfPorts; i++)
                                {
                                    PatchCordOutletScanSupportPort ccPort = (PatchCordOutletScanSupportPort)m_ports[i];
                                    ccPort.DeleteAllPatchCords();
                                    OutletScanSupportPort ooPort = new OutletScanSupportPort(m_scanner, this, i, false);
                                    // Copies outlet status so the replacement port keeps the last
                                    // scanned outlet state. The new port is created with reporting
                                    // off.
                                    ooPort.Outlet.Status = ccPort.Outlet.Status;
                                    m_ports[i] = ooPort;
                                }
                            }
                            if (SupportsOutletScan() && SupportsPatchCordScan() && SupportsPortUseScan())
                            {
                                for (byte i = 0; i < NumOfPorts; i++)
                                {
                                    PatchCordOutletScanPortUseSupportPort ccPort = (PatchCordOutletScanPortUseSupportPort)m_ports[i];
                                    ccPort.DeleteAllPatchCords();
                                    ccPort.PortConnector.DisconnectPortUse();
                                    OutletScanPortUseSupportPort ooPort = new OutletScanPortUseSupportPort(m_scanner, this, i, false);
                                    ooPort.Outlet.Status = ccPort.Outlet.Status;
                                    m_ports[i] = ooPort;
                                }
                            }
                            if (!SupportsOutletScan() && SupportsPatchCordScan() && SupportsPortUseScan())
                            {
                                for (byte i = 0; i < NumOfPorts; i++)
                                {
                                    PatchCordPortUseSupportPort ccPort = (PatchCordPortUseSupportPort)m_ports[i];
                                    ccPort.DeleteAllPatchCords();
                                    ccPort.PortConnector.DisconnectPortUse();
                                    PortUseSupportPort ooPort = new PortUseSupportPort(m_scanner, this, i, false);
                                    m_ports[i] = ooPort;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Moving back to cross-connect is refused on an inter-connect scanner.
                    // Otherwise each port is rebuilt as the patch-cord class CreatePort picks for
                    // PP panels, copying outlet status where the old port had an outlet.
                    if (m_scanner.ScannerType == ConnectType.InterConnect)
                    {
                        return false;
                    }
                    else
                    {
                        if (SupportsOutletScan() && SupportsPatchCordScan() && !SupportsPortUseScan())
                        {
                            for (byte i = 0; i < NumOfPorts; i++)
                            {
                                OutletScanSupportPort ooPort = (OutletScanSupportPort)m_ports[i];
                                PatchCordOutletScanSupportPort ccPort = new PatchCordOutletScanSupportPort(m_scanner, this, i, false);
                                ccPort.Outlet.Status = ooPort.Outlet.Status;
                                m_ports[i] = ccPort;
                            }
                        }

                        if (SupportsOutletScan() && SupportsPatchCordScan() && SupportsPortUseScan())
                        {
                            for (byte i = 0; i < NumOfPorts; i++)
                            {
                                OutletScanPortUseSupportPort ooPort = (OutletScanPortUseSupportPort)m_ports[i];
                                PatchCordOutletScanPortUseSupportPort ccPort = new PatchCordOutletScanPortUseSupportPort(m_scanner, this, i, false);
                                ccPort.Outlet.Status = ooPort.Outlet.Status;
                                m_ports[i] = ccPort;
                            }
                        }

                        if (!SupportsOutletScan() && SupportsPatchCordScan() && SupportsPortUseScan())
                        {
                            for (byte i = 0; i < NumOfPorts; i++)
                            {
                                // The fiber G1 case has no outlet status to carry over, so the new
                                // port starts fresh.
                                PatchCordPortUseSupportPort ccPort = new PatchCordPortUseSupportPort(m_scanner, this, i, false);
                                m_ports[i] = ccPort;
                            }
                        }
                    }
                }
            }
            // Committed before the id is generated. m_isAttached then takes GeneratePanelID's
            // result, and generation pushes a report when the id changes.
            m_connectType = connectType;
            m_isAttached = GeneratePanelID(true);
            if (IsAttached)
            {
                Log.Instance.WriteLine(string.Format("Panel {0}{1} is attached", Type.ToString(), Number + 1), Log.Severity.Trace);
            }
            else
            {
                Log.Instance.WriteLine(string.Format("Error attaching panel {0}{1}", Type.ToString(), Number + 1), Log.Severity.Trace);
            }

            return m_isAttached;
        }

        public bool IsFiber
        {
            get 
            {
                return this.HWType == PanelHWType.FiberOptics;
            }
        }

        public bool IsCopperG2
        {
            get
            {
                return this.HWType == PanelHWType.Copper &&
                    this.PanelVersion == PanelVersion.G2Smart;
            }
        }

        public bool IsCopperG1
        {
            get
            {
                return this.HWType == PanelHWType.Copper &&
                    this.PanelVersion == PanelVersion.G1Smart;
            }
        }

        /// <summary>
        /// Matches G2 and G3 contact panels of any hardware type. The constructor uses it to let CC
        /// contact panels be inter-connect on a cross-connect scanner.
        /// </summary>
        public bool IsContact
        {
            get
            {
                return (PanelVersion == PanelVersion.G2Contact) ||
                (PanelVersion == PanelVersion.G3Contact);
            }
        }

        public ConnectType ConnectType
        {
            get 
            {
                return m_connectType;
            }
        }


        /// <summary>
        /// Acts only on a real change of state, so repeated calls with the same value do nothing
        /// and report nothing.
        /// </summary>
        public void SetConnected(bool isConnected, bool reportStateChangeEvent)
        {
            if (!isConnected)
            {
                if (!m_isConnected)
                {
                    return;
                }
                Log.Instance.WriteLine(string.Format("{0} Panel {1} is disconnected", this.m_type.ToString(), this.m_number + 1), Log.Severity.Trace);
                this.m_isConnected = false;
                // A panel that disconnects without ever being attached is removed from its scanner
                // slot at once; an attached one stays in place.
                if (!IsAttached)
                {
                    this.Remove();
                }
            }
            else
            {
                if (m_isConnected)
                {
                    return;
                }
                Log.Instance.WriteLine(string.Format("{0} Panel {1} is connected", this.m_type.ToString(), this.m_number + 1), Log.Severity.Trace);
                this.m_isConnected = true;
                // Subscribers run synchronously here, before the id check and the report.
                if (m_connectEvent != null)
                {
                    m_connectEvent();
                }
                // If the id is still the generate sentinel, a successful generation forces a
                // report even when reportStateChangeEvent is false and skips the final report. On
                // failure, control falls through to the normal report.
                if (m_id == GENERATE_PANEL_ID)
                {
                    GeneratePanelID(false);
                    if (m_id != GENERATE_PANEL_ID)
                    {
                        ReportPanelState(true, false);
                        return;
                    }
                }
            }
            ReportPanelState(reportStateChangeEvent, false);
        }

        /// <summary>
        /// Indices past the last slot return null through the caught exception instead of throwing.
        /// </summary>
        public Port GetPort(byte index)
        {
            try
            {
                return this.m_ports[index];
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// On an inter-connect scanner only outlet or port-use ports exist. On a cross-connect
        /// scanner the panel's own connect type decides, and within the patch-cord layouts PP
        /// panels get outlet ports while other types get switch ports. Any feature mix not covered
        /// throws.
        /// </summary>
        private void CreatePort(byte index, bool reportStateChangeEvent, string type, byte number)
        {
            // Example: a copper G2 smart CC panel with cross-connect type on a cross-connect
            // scanner has outlet, patch-cord and port-use scan, so it gets
            // PatchCordSwitchScanPortUseSupportPort. The same panel as PP gets
            // PatchCordOutletScanPortUseSupportPort.
            Port port = null;
            // Inter-connect mapping: copper G1 smart gets outlet-only ports, copper G2 smart gets
            // outlet plus port-use ports, and fiber G1 and contact panels get port-use ports. An
            // inter-connect panel on a cross-connect scanner is mapped the same way below.
            if (this.Scanner.ScannerType == ConnectType.InterConnect)
            {
                if (this.SupportsOutletScan() && !this.SupportsPortUseScan())
                {
                    port = new OutletScanSupportPort(this.Scanner, this, index, reportStateChangeEvent);
                }
                else if (this.SupportsOutletScan() && this.SupportsPortUseScan())
                {
                    port = new OutletScanPortUseSupportPort(this.Scanner, this, index, reportStateChangeEvent);
                }
                else if (!this.SupportsOutletScan() && this.SupportsPortUseScan())
                {
                    port = new PortUseSupportPort(this.Scanner, this, index, reportStateChangeEvent);
                }
                else
                {
                    throw new InvalidOperationException(string.Format("{0} Panel {1}: panel version is not supported", type, number + 1));
                }
            }
            else
            {
                if (ConnectType == ConnectType.InterConnect)
                {
                    if (!this.SupportsOutletScan() && this.SupportsPortUseScan())
                    {
                        port = new PortUseSupportPort(this.Scanner, this, index, reportStateChangeEvent);
                    }
                    else if (this.SupportsOutletScan() && this.SupportsPortUseScan())
                    {
                        port = new OutletScanPortUseSupportPort(this.Scanner, this, index, reportStateChangeEvent);
                    }
                    else if (this.SupportsOutletScan() && !this.SupportsPortUseScan())
                    {
                        port = new OutletScanSupportPort(this.Scanner, this, index, reportStateChangeEvent);
                    }
                    else
                    {
                        throw new InvalidOperationException(string.Format("{0} Panel {1}: panel version is not supported", type, number + 1));
                    }
                }
                else
                {
                    // For cross-connect panels, fiber G1 smart gets PatchCordPortUseSupportPort
                    // and contact panels get plain port-use ports, while the two copper smart
                    // generations split on m_type.
                    if (!this.SupportsOutletScan() && this.SupportsPatchCordScan() && this.SupportsPortUseScan())
                    {
                        port = new PatchCordPortUseSupportPort(this.Scanner, this, index, reportStateChangeEvent);
                    }
                    else if (this.SupportsOutletScan() && this.SupportsPatchCordScan() && this.SupportsPortUseScan())
                    {
                        if (this.m_type == ScannerPortType.PP)
                        {
                            port = new PatchCordOutletScanPortUseSupportPort(this.Scanner, this, index, reportStateChangeEvent);
                        }
                        else
                        {
                            port = new PatchCordSwitchScanPortUseSupportPort(this.Scanner, this, index, reportStateChangeEvent);
                        }
                    }
                    else if (this.SupportsOutletScan() && this.SupportsPatchCordScan() && !this.SupportsPortUseScan())
                    {
                        if (this.m_type == ScannerPortType.PP)
                        {
                            port = new PatchCordOutletScanSupportPort(this.Scanner, this, index, reportStateChangeEvent);
                        }
                        else
                        {
                            port = new PatchCordSwitchScanSupportPort(this.Scanner, this, index, reportStateChangeEvent);
                        }
                    }
                    else if (!this.SupportsOutletScan() && !this.SupportsPatchCordScan() && this.SupportsPortUseScan())
                    {
                        port = new PortUseSupportPort(this.Scanner, this, index, reportStateChangeEvent);
                    }
                    else
                    {
                        throw new InvalidOperationException(string.Format("{0} Panel {1}: panel version is not supported", type, number + 1));
                    }
                }
            }          
            // Assigned only after a class was chosen. The throws above leave the slot empty and
            // abort the constructor.
            this.m_ports[index] = port;
        }

        public ScannerPortType Type {
            get {
                return m_type;
            }
        }

        /// <summary>
        /// Settable; ReportPanelState sends nothing while this is null.
        /// </summary>
        public ScannerProxy Scanner {
            get {
                return m_scanner;
            }
            set {
                m_scanner = value;
            }
        }

        /// <summary>
        /// Returns false and changes nothing for G1 smart fiber panels, whose mode stays TypeB, and
        /// for a direct switch between TypeA and TypeB. Default reports count down and restore
        /// Default only at zero, while TypeA or TypeB reports count up to at most NumOfPorts. For
        /// example, three TypeA reports on a 24-port panel make the counter 3, and the mode returns
        /// to Default only on the third Default report.
        /// </summary>
        internal bool UpdatePoeStatus(PoeMode poe)
        {
            if (HWType == PanelHWType.FiberOptics &&
                PanelVersion == PanelVersion.G1Smart)
            {
                return false;
            }
            // A switch between TypeA and TypeB must first pass through Default, which happens only
            // when the counter drops to zero.
            if ((poe == PoeMode.TypeA && m_poe == PoeMode.TypeB) ||
                (poe == PoeMode.TypeB && m_poe == PoeMode.TypeA))
            {
                Log.Instance.WriteLine(string.Format("Error setting {0}:{1} PoE {2} panel is already a {3}", Type, Number + 1, poe, m_poe), Log.Severity.Trace);
                return false;
            }
            if (poe == PoeMode.Default)
            {
                if (m_poeCounter > 0)
                {
                    m_poeCounter--;
                }
                if (m_poeCounter == 0)
                {
                    Log.Instance.WriteLine(string.Format("{0}:{1} PoE set to Default", Type, Number + 1), Log.Severity.Trace);
                    m_poe = PoeMode.Default;
                }
            }
            else
            {
                // The cap keeps the byte counter within the port count, and later reports still
                // apply the mode.
                if (m_poeCounter < NumOfPorts)
                {
                    m_poeCounter++;
                }
                if (m_poe != poe)
                {
                    Log.Instance.WriteLine(string.Format("{0}:{1} PoE set to {2}", Type, Number + 1, poe), Log.Severity.Trace);            
                }
                m_poe = poe;
                // A confirmed PoE mode clears any suspicion flag set through the public setter.
                if (IsPoeSuspected)
                {
                    IsPoeSuspected = false;
                }
            }
            return true;
        }

        /// <summary>
        /// The instance forms pass the stored HWType and PanelVersion to the static rules below.
        /// </summary>
        internal bool SupportsPatchCordScan()
        {
            return SupportsPatchCordScan(this.HWType,this.PanelVersion);
        }

        internal bool SupportsOutletScan()
        {
            return SupportsOutletScan(this.HWType, this.PanelVersion);
        }

        internal bool SupportsPortUseScan()
        {
            return SupportsPortUseScan(this.HWType, this.PanelVersion);
        }

        internal bool SupportsPortUseScanType1()
        {
            return SupportsPortUseScanType1(this.HWType, this.PanelVersion);
        }

        internal bool SupportsPortUseScanType2()
        {
            return SupportsPortUseScanType2(this.HWType, this.PanelVersion);
        }

        internal bool SupportsP2pScan()
        {
            return SupportsP2pScan(this.HWType, this.PanelVersion);
        }
        internal bool SupportsLCD()
        {
            return SupportsLCD(this.HWType, this.PanelVersion);
        }

        // Static methods

        internal static bool SupportsPatchCordScan(PanelHWType hwType,PanelVersion panelVersion)
        {
            // Patch-cord scan applies to G1 smart copper or fiber and to G2 smart copper.
            return ((panelVersion == PanelVersion.G1Smart) &&
                      ((hwType == PanelHWType.Copper) ||
                       hwType == PanelHWType.FiberOptics))
                    ||
                    ((hwType == PanelHWType.Copper) &&
                     (panelVersion == PanelVersion.G2Smart));

        }

        /// <summary>
        /// The overloads that take a raw hardware version derive PanelVersion first, so they throw
        /// for any unsupported major just as CalculatePanelVersion does.
        /// </summary>
        internal static bool SupportsPatchCordScan(int hwVersion, PanelHWType hwType, string type, byte number)
        {
            PanelVersion panelVersion = Panel.CalculatePanelVersion(hwVersion, type, number);
            return SupportsPatchCordScan(hwType, panelVersion);
        }

        /// <summary>
        /// Outlet scan exists only on copper G1 smart and G2 smart panels.
        /// </summary>
        internal static bool SupportsOutletScan(PanelHWType hwType, PanelVersion panelVersion)
        {
            return ((hwType == PanelHWType.Copper) &&
                      (panelVersion == PanelVersion.G1Smart))
                    ||
                    ((hwType == PanelHWType.Copper) &&
                        (panelVersion == PanelVersion.G2Smart));
        }

        internal static bool SupportsOutletScan(int hwVersion, PanelHWType hwType, string type, byte number)
        {
            PanelVersion panelVersion = Panel.CalculatePanelVersion(hwVersion, type, number);
            return SupportsOutletScan(hwType, panelVersion);
        }

        /// <summary>
        /// Port-use scan covers fiber G1 smart, copper G2 smart, copper G2 contact and G3 contact
        /// of either type. Among the types the Calculate methods decode, copper G1 smart is the
        /// only one without it.
        /// </summary>
        internal static bool SupportsPortUseScan(PanelHWType hwType, PanelVersion panelVersion)
        {
            return ((hwType == PanelHWType.FiberOptics) &&
                    (panelVersion == PanelVersion.G1Smart))
                     ||
                     ((hwType == PanelHWType.Copper) &&
                      (panelVersion == PanelVersion.G2Smart))
                     ||
                     ((hwType == PanelHWType.Copper) &&
                    (panelVersion == PanelVersion.G2Contact))
                     ||
                     ((hwType == PanelHWType.Copper ||
                        hwType == PanelHWType.FiberOptics) &&
                       (panelVersion == PanelVersion.G3Contact));
        }

        internal static bool SupportsPortUseScan(int hwVersion, PanelHWType hwType, string type, byte number)
        {
            PanelVersion panelVersion = Panel.CalculatePanelVersion(hwVersion, type, number);
            return SupportsPortUseScan(hwType, panelVersion);
        }

        /// <summary>
        /// Type 1 covers every port-use case except fiber G1 smart, which alone is type 2. The two
        /// never overlap, and together they equal SupportsPortUseScan.
        /// </summary>
        internal static bool SupportsPortUseScanType1(PanelHWType hwType, PanelVersion panelVersion)
        {
            return ((hwType == PanelHWType.Copper) &&
                      (panelVersion == PanelVersion.G2Smart))
                     ||
                     ((hwType == PanelHWType.Copper) &&
                    (panelVersion == PanelVersion.G2Contact))
                     ||
                     ((hwType == PanelHWType.Copper ||
                        hwType == PanelHWType.FiberOptics) &&
                       (panelVersion == PanelVersion.G3Contact));
        }

        internal static bool SupportsPortUseScanType1(int hwVersion, PanelHWType hwType, string type, byte number)
        {
            PanelVersion panelVersion = Panel.CalculatePanelVersion(hwVersion, type, number);
            return SupportsPortUseScanType1(hwType, panelVersion);
        }

        internal static bool SupportsPortUseScanType2(PanelHWType hwType, PanelVersion panelVersion)
        {
            return ((hwType == PanelHWType.FiberOptics) &&
                      (panelVersion == PanelVersion.G1Smart));
        }

        internal static bool SupportsPortUseScanType2(int hwVersion, PanelHWType hwType, string type, byte number)
        {
            PanelVersion panelVersion = Panel.CalculatePanelVersion(hwVersion, type, number);
            return SupportsPortUseScanType2(hwType, panelVersion);
        }

        /// <summary>
        /// Only copper G2 smart panels do P2P scans. SetVersions and IsActivated consult this to
        /// set IsP2PScanNeeded.
        /// </summary>
        internal static bool SupportsP2pScan(PanelHWType hwType, PanelVersion panelVersion)
        {
            return (hwType == PanelHWType.Copper) && (panelVersion == PanelVersion.G2Smart);
        }

        internal static bool SupportsP2pScan(int hwVersion, PanelHWType hwType, string type, byte number)
        {
            PanelVersion panelVersion = Panel.CalculatePanelVersion(hwVersion, type, number);
            return SupportsP2pScan(hwType, panelVersion);
        }

        /// <summary>
        /// LCD support is reported only for copper G2 contact panels.
        /// </summary>
        internal static bool SupportsLCD(PanelHWType hwType, PanelVersion panelVersion)
        {
            return (hwType == PanelHWType.Copper) && (panelVersion == PanelVersion.G2Contact);
        }

        internal static bool SupportsLCD(int hwVersion, PanelHWType hwType, string type, byte number)
        {
            PanelVersion panelVersion = Panel.CalculatePanelVersion(hwVersion, type, number);
            return SupportsLCD(hwType, panelVersion);
        }

        #endregion
    }
}
