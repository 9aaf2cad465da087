using System;
using Scanner.Server;
using Scanner.Hardware;
using Scanner.WebService;
using Scanner.Console;

namespace Scanner
{
    public class Port
    {
        internal Panel m_panel; // the panel this port is attached to, if null (free port) - scan commands are single ports created on the fly
        internal ScannerPortType m_type;
        internal byte m_number;
        protected ScannerProxy m_scanner;
        bool m_isLedOn;

        public bool IsLedOn { get { return m_isLedOn; } }

        internal Port(ScannerProxy scanner, Panel panel, byte number) {
            m_scanner = scanner;
            m_panel = panel;
            m_number = number;
        }

        public override bool Equals(object obj) {
            if (obj == null || GetType() != obj.GetType())
                return false;

            Port port = (Port)obj;
            // Free ports (null panel) are equal in panel only to other free ports.
            return m_type == port.m_type && m_number == port.m_number && object.Equals(m_panel, port.m_panel);
        }

        public override int GetHashCode() {
            // Example: port 3 on panel 2 with type 1 gives 3 + 512 + 512 = 1027. Panel and type
            // bits overlap, so different ports can share a hash.
            return m_number + ((panel == null ? 0 : panel.m_number) << 8) + (((byte)m_type) << 9);
        }

        public byte Number {
            get { return m_number; }
        }

        public ScannerPortType Type {
            get { return m_type; }
        }

        public Panel panel {
            get { return m_panel; }
        }

        public bool SetPortLed(bool isOn, bool report) { // report port state to the server or not    
            if (isOn != m_isLedOn) {
                if (isOn) {
                    // Lighting a port first switches off any lit port in the same panel, and each
                    // of those turn-offs is reported to the server.
                    foreach (Port port in m_panel.m_ports) {
                        if (port.IsLedOn) {
                            port.SetPortLed(false, true); // Only one port in the panel can be ON
                        }
                    }
                }
                else if (!m_panel.IsConnected) { // port LED was already ON
                // special case: when panel is disconected - we do not allow to switch it on, because
                // there will be no PanelConnected() notification and the LED will stuck on
                    m_panel.m_connectEvent -= new PanelConnected(PanelConnectedHandle);
                    m_isLedOn = false;
                    m_scanner.Push(new LedStateReport(m_type, m_panel.Number, Number, false));
                    return true;
                }

                // The port LED is set only if the panel LED call succeeded; on any hardware
                // failure m_isLedOn stays unchanged and the method returns false.
                if (m_scanner.HardwareState.setPanelLed(isOn, m_type, m_panel.Number) &&
                    m_scanner.HardwareState.setPortLed(isOn, m_type, m_panel.Number, Number)) {
                    if (report) {
                        m_scanner.Push(new LedStateReport(m_type, m_panel.Number, Number, isOn));
                    }
                    m_isLedOn = isOn;
                   // the panel connected event is to be raised upon LED change. That lead to a hunging port,
                    if (isOn) {
                        // The handler relights the LEDs when the panel reconnects. It is removed
                        // on turn-off, so handlers do not pile up.
                        m_panel.m_connectEvent += new PanelConnected(PanelConnectedHandle); // for relit of the panel lid when pressed
                    }
                    else {
                        m_panel.m_connectEvent -= new PanelConnected(PanelConnectedHandle);
                    }
                }
            }

            return m_isLedOn == isOn;
        }

        /// <summary>
        /// Unlike SetPortLed, this writes to the hardware even when the LED is already off.
        /// </summary>
        public bool turnPortLedOff(bool report) {
            if (m_scanner.HardwareState.setPanelLed(false, m_type, m_panel.Number) &&
                    m_scanner.HardwareState.setPortLed(false, m_type, m_panel.Number, Number)) {
                if (report) {
                    m_scanner.Push(new LedStateReport(m_type, m_panel.Number, Number, false));
                }
                m_isLedOn = false;
                m_panel.m_connectEvent -= new PanelConnected(PanelConnectedHandle);
            }
            return !m_isLedOn;
        }

        private void PanelConnectedHandle() { // relit the panel lid
            // print panel led and silently set port LED without pushing to server
            if (m_scanner.HardwareState.setPanelLed(true, m_type, m_panel.Number) && !m_scanner.HardwareState.setPortLed(true, m_type, m_panel.Number, Number)) {
                m_scanner.Push(new LedStateReport(m_type, m_panel.Number, Number, false));
            }
        }
        public override string ToString() {
            // The display is 1-based, e.g. panel 0, port 4 shows as "PP1:5".
            return Type.ToString() + (panel.Number + 1) + ":" + (Number + 1);
        }
    }

    // Spcial port used to represent outlets in a panel for sacnning. 
    // Outlet port is only used for scanning
    // It is unique for every outlet and the port number is the outlet number as well
    // Internal class used by ScannerProxy
    internal class OutletScanSupportPort : Port, IOutletPort
    {
        Outlet m_outlet;

        public Outlet Outlet { get { return m_outlet; } }

        // isNew should be true if the panel is new and always for ports that represent outlets
        // false is used when loading the configuration from the db
        public OutletScanSupportPort(ScannerProxy scanner, Panel panel, byte number, bool isNew)
            : base(scanner, panel, number)
        {
            m_outlet = new Outlet(this, isNew);
            // Outlet ports take their type from the panel; the base constructor leaves m_type at
            // its default.
            m_type = panel.Type;
            
        }
    }
}
