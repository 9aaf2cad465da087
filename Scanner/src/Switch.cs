/*
 * Extends Outlet with a list of links from this switch port to other switch ports, each link
 * marked High or Low. Links are one-way. ConnectToSwitchPort and DisconnectFromSwitchPort change
 * only this object's list, and GetConnectedFromList finds the reverse direction by asking every
 * port on the same panel. Changes are logged and, when requested, pushed to the panel's scanner as
 * a SwitchPortConnectionReport. A High link can also mark the panel as PoE suspected.
 * FindPortForPCP2PTest uses the links to choose a partner port for a PC+P2P test, preferring one
 * that links back.
 */
using System;
using Scanner.WebService;
using System.Collections.Generic;
using Scanner.Console;


namespace Scanner
{
    public class Switch : Outlet
    {
        /// <summary>
        /// Records one outgoing link. The implicit conversion to Switch lets an entry be passed
        /// where a Switch is expected, which ClearAllSwitchConnections relies on.
        /// </summary>
        private class SwitchPortConnection
        {
            private Switch m_otherSwitchPort;

            public Switch OtherSwitchPort
            {
                get { return m_otherSwitchPort; }
            }

            private bool m_isHigh = false;

            public bool IsHigh
            {
                get { return m_isHigh; }
                set { m_isHigh = value; }
            }

            public SwitchPortConnection(Switch sw, bool isHigh)
            {
                m_otherSwitchPort = sw;
                m_isHigh = isHigh;
            }
            public static implicit operator Switch(SwitchPortConnection swCon)
            {
                return swCon.OtherSwitchPort;
            }
        }

        bool m_isConnected = false;//Inicates if the switch port has connected to something
        /// <summary>
        /// The list holds at most one entry per other switch, because ConnectToSwitchPort updates
        /// an existing link instead of adding a second one.
        /// </summary>
        List<SwitchPortConnection> m_connectedToPorts = new List<SwitchPortConnection>();

        public Switch(Port port, bool report)
            : base(port, report)
        {
        }

        /// <summary>
        /// Two switches are equal when their Port values compare equal, not when they are the same
        /// object.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            Switch sw = obj as Switch;
            if (sw == null)
            {
                return false;
            }

            if (sw.Port == this.Port)
            {
                return true;
            }

            return false;
        }


        public bool IsConnected
        {
            get { return m_isConnected; }
        }

        public override OutletStatus Status
        {
            set
            {
                base.Status = value;
                // m_isConnected is recomputed on every status set. It is true only for
                // DeviceOrSwitch or DeviceAndSwitch and false for any other status.
                m_isConnected = (Status == OutletStatus.DeviceOrSwitch ||
                                   Status == OutletStatus.DeviceAndSwitch);
            }
        }

        private void ReportSwitchPortConnectionChange(Switch otherPort,
            bool isConnected, bool isHigh, bool isNew)
        {
            // This reads Port.panel and its Scanner; otherPort supplies only its port number to
            // the report.
            m_port.panel.Scanner.Push(new SwitchPortConnectionReport(this.Port.Type,
                this.Port.panel.Number, this.Port.Number, otherPort.Port.Number,
                isConnected, isHigh, isNew));
        }

        public bool IsConnectedToPort(byte portNum)
        {
            // Matches on the other port's number alone, without checking its panel.
            return m_connectedToPorts.Exists(delegate(SwitchPortConnection con) { return con.OtherSwitchPort.m_port.Number == portNum; });
        }

        /// <summary>
        /// isHigh stays false when no link to otherPort is found.
        /// </summary>
        public bool IsConnectedToPort(Switch otherPort, out bool isHigh)
        {
            isHigh = false;
            SwitchPortConnection sw = m_connectedToPorts.Find(delegate(SwitchPortConnection con) { return con.OtherSwitchPort == otherPort; });
            if (sw != null)
            {
                isHigh = sw.IsHigh;
                return true;
            }
            return false;
        }

        public bool IsConnectedToPort(Switch otherPort)
        {
            return m_connectedToPorts.Exists(delegate(SwitchPortConnection con) { return con.OtherSwitchPort == otherPort; });
        }

        public void ClearAllSwitchConnections()
        {
            try
            {
                // Each pass removes the first entry through the Switch overload (via the implicit
                // conversion) and reports it, so the loop ends when the list is empty. An
                // exception stops the loop silently and leaves the remaining links in place.
                while(m_connectedToPorts.Count != 0)
                {
                
                    DisconnectFromSwitchPort(m_connectedToPorts[0], true);
                }
            }
            catch(Exception)
            {
            }
        }
        public bool ConnectToSwitchPort(Switch otherPort, bool isHigh, bool report)
        {
            // A null or self target is refused, so a switch never links to itself.
            if (otherPort == null || this == otherPort)
            {
                return false;
            }


            // An existing link to otherPort is reused. If the level is the same, the method
            // returns true with no log or report. If the level changed, the link is updated and
            // reported with isNew false.
            SwitchPortConnection newConnection = m_connectedToPorts.Find(delegate(SwitchPortConnection con) { return con.OtherSwitchPort == otherPort; });

            bool isNew = true;
            if (newConnection != null)
            {
                isNew = false;

                if (newConnection.IsHigh == isHigh)
                {
                    return true;
                }
                newConnection.IsHigh = isHigh;                
            }
            else
            {
                newConnection = new SwitchPortConnection(otherPort, isHigh);
                m_connectedToPorts.Add(newConnection);  
            }
                      
            Log.Instance.WriteLine("Connecting switch port: " + m_port +
                " to " + otherPort.m_port + (isHigh ? " High" : " Low"), Log.Severity.Trace);

            // Only a High link on a panel that is in PoeMode.Default and not already suspected
            // sets IsPoeSuspected; nothing in this class clears that flag.
            if (isHigh && !this.Port.panel.IsPoeSuspected &&
                this.Port.panel.GetPoeMode() == PoeMode.Default)
            {
                this.Port.panel.IsPoeSuspected = true;
            }

            if (report)
            {
                ReportSwitchPortConnectionChange(otherPort, true, isHigh, isNew);
            }

            return true;
        }

        public bool DisconnectFromSwitchPort(Switch otherPort, bool report)
        {
            if (otherPort == null)
            {
                return false;
            }

            // RemoveAll returns how many links were removed. Zero means no link existed, giving
            // false with no log or report. A removal is reported as disconnected, with isHigh and
            // isNew both false.
            if (m_connectedToPorts.RemoveAll(delegate(SwitchPortConnection swCon){ return swCon.OtherSwitchPort == otherPort; }) > 0)
            {
                Log.Instance.WriteLine("Disconnecting switch port: " + m_port +
                    " from " + otherPort.m_port, Log.Severity.Trace);
                 
                if (report)
                {
                    ReportSwitchPortConnectionChange(otherPort, false, false, false);
                }
                return true;
            }

            return false;
        }

        public bool DisconnectFromSwitchPort(byte portNum, bool report)
        {
            // A port number that is not linked returns false.
            SwitchPortConnection connection = m_connectedToPorts.Find(delegate(SwitchPortConnection swCon) { return swCon.OtherSwitchPort.m_port.Number == portNum; });
            // The link is found by port number and then removed by its Switch. With no match, the
            // other overload is never called.
            return connection != null && DisconnectFromSwitchPort(connection.OtherSwitchPort, report);
        }

        public bool IsConnectedToSwitchPorts
        {
            get { return m_connectedToPorts.Count > 0; }
        }

        public int ConnectedToPortsCount
        {
            get { return m_connectedToPorts.Count; }
        }

        public byte PortNumber
        {
            get { return m_port.Number; }
        }

        public Port Port
        {
            get { return m_port; }
        }

        /// <summary>
        /// Returns a new list, so changing it does not change the links.
        /// </summary>
        public List<Switch> GetConnectToList()
        {
            List<Switch> switchList = new List<Switch>();
            foreach(SwitchPortConnection swCon in m_connectedToPorts)
            {
                switchList.Add(swCon.OtherSwitchPort);
            }

            return switchList;
        }

        public List<Switch> GetConnectedFromList()
        {
            List<Switch> switchList = new List<Switch>();
            // Every port on this switch's panel is cast to ISwitchPort, so a port that does not
            // implement it makes the cast throw.
            foreach (Port port in m_port.panel.m_ports)
            {
                ISwitchPort swPort = (ISwitchPort)port;
                // The first test compares the ISwitchPort to this switch's Port by reference,
                // which excludes this switch's own port.
                if (swPort != this.Port && swPort.Switch.IsConnectedToPort(this))
                {
                    switchList.Add(swPort.Switch);
                }
            }
            return switchList;
        }

        /// <summary>
        /// Returns a partner only when this switch's port is a PatchCordSupportPort. The first link
        /// whose other end links back wins: it sets isBidirectional, and sets isHigh from this
        /// side's link. That port replaces any earlier fallback, so the result is null if that port
        /// is not a PatchCordSupportPort. Without such a link, the first other end that is a
        /// PatchCordSupportPort is returned, with both flags false. For example, links A (one-way,
        /// PatchCordSupportPort) and then B (links back) return B's port with isBidirectional true.
        /// </summary>
        public PatchCordSupportPort FindPortForPCP2PTest(out bool isBidirectional, out bool isHigh)
        {
            PatchCordSupportPort pcPort = null;
		    isBidirectional = false;
		    isHigh = false;
		    if(this.Port is PatchCordSupportPort)
		    {
                foreach(SwitchPortConnection swCon in m_connectedToPorts)
		        {
                    if(swCon.OtherSwitchPort.IsConnectedToPort(this))
                    {
                        isBidirectional = true;
                        isHigh = swCon.IsHigh;
                        pcPort = swCon.OtherSwitchPort.Port as PatchCordSupportPort;
                        break;
                    }
                    else if(pcPort == null)
                    {
                        pcPort = swCon.OtherSwitchPort.Port as PatchCordSupportPort;
                    }
		        }
		    }

		    return pcPort;
        }
    }
}
