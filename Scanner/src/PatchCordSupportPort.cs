using System;
using System.Collections.Generic;
using Scanner;
using Scanner.WebService;


namespace Scanner
{
    /// <summary>
    /// A port holding at most CONNECTED_PC_MAX connected patch cords and at most one designed cord.
    /// It subscribes to the deleted event of every cord it holds, so a cord deleted elsewhere drops
    /// out of this port.
    /// </summary>
    public class PatchCordSupportPort : Port
    {
        /// <summary>
        /// Set once in the constructor: 1 for fiber panels, 4 for copper panels.
        /// </summary>
        public readonly byte CONNECTED_PC_MAX;                  // The maximum number of patch cords allowed to connect to this port
        private PatchCord m_designedPatchCord;                  // The expected patch cord connected to this port by design
        private List<PatchCord> m_connectedPatchCords;          // List of patch cords connected to the port
        bool m_scanPortEvenIfFoundPC = false;                   // A Flag that set the current behavior of the scanner:    
                                                                //      if true: the scanner will scan the port even if there is already at least one pc on the port
                                                                //      if false: the scanner wont scan the port.
        bool m_forceSendReportAfterDeletePC = false;            // If there are more than one pc on a port and one get disconnected, the port should be rescan. To
                                                                // avoid this extra scan, we set this field to true and wait for the last pc to get disconnected before scanning.
        private bool m_isEnabled;

        public bool IsEnabled
        {
            get { return m_isEnabled; }
            set { m_isEnabled = value; }
        }

        public PatchCordSupportPort(ScannerProxy scanner, Panel panel, byte number)
            : base(scanner, panel, number)
        {
            // The port type comes from the panel. GetConnectedPatchCordToPort,
            // GetFirstConnectedPatchCord and SetConnectedPatchCord all branch on it.
            m_type = panel.Type;
            m_designedPatchCord = null;
            m_connectedPatchCords = new List<PatchCord>();
            m_scanner = scanner;
            m_isEnabled = true;
            
            // Fiber Panels support only one connected/designed Patch Cord
            if (panel.IsFiber)
            {
                CONNECTED_PC_MAX = 1;
            }
            else // Copper Panels support up to four connected/designed Patch Cord
            {
                CONNECTED_PC_MAX = 4;
            }
        }

        #region Designed Patch Cords Methods
        /// <summary>
        /// Returns the port's designed Patch Cord
        /// </summary>
        /// <returns>PatchCord pc</returns>
        public PatchCord GetDesignedPatchCord()
        {
            return m_designedPatchCord;
        }
        /// <summary>
        /// Sets the port's designed Patch Cord
        /// </summary>
        /// <param name="pc">PatchCord</param>
        /// <returns>True - if the designed patch cord for the port was set, otherwise False.</returns>
        public bool SetDesignedPatchCord(PatchCord pc)
        {
            // if this port already has a  designed patch cord, we return false and do nothing
            if (m_designedPatchCord != null)
            {
                return false;
            } 
            // if there unplanned connectiond to this port, disconnect them
            List<PatchCord> disconnectedpc = new List<PatchCord>();
            foreach (PatchCord connectPc in m_connectedPatchCords)            
            {
                // If pc is already connected it is kept. Every other connected cord is
                // disconnected with reporting on.
                if (connectPc != pc)
                    disconnectedpc.Add(connectPc);
            }
            
            // We need two foreach loops and not one because "Disconnect" also changes the list m_connectedPatchCords
            foreach (PatchCord diconectPc in disconnectedpc)
            {
                diconectPc.Disconnect(true);
            }            
            // pc must not be null, or this line throws. A cord that is both designed and connected
            // ends up subscribed twice, and each removal path takes off one of the two handlers.
            pc.PatchCordDeletedEvent += HandleDeletedPatchCord;
            // Set this designed patch cord
            m_designedPatchCord = pc;
            return true;
        }
        /// <summary>
        /// Remove the port's designed Patch Cord
        /// </summary>
        /// <returns>True - if the designed patch cord for the port was removed, otherwise False.</returns>
        public bool RemoveDesignedPatchCord()
        {
            if (m_designedPatchCord != null)
            {
                m_designedPatchCord.PatchCordDeletedEvent -= HandleDeletedPatchCord;
                m_designedPatchCord = null;
                return true;
            }
            return false;
        }
        #endregion // Designed Patch Cords Methods


        #region Connected Patch Cords Methods
        /// <summary>
        /// Copper - Return the PatchCord that connects to PP port
        /// Fiber - Returns the only connected PatchCord
        /// </summary>
        /// <param name="port">PP in Copper/Fiber</param>
        /// <returns>Connected PatchCord</returns>
        public PatchCord GetConnectedPatchCordToPort(PatchCordSupportPort port)
        {
            if (this.Type == ScannerPortType.PP)
            {
                // On a PP port every connected cord has its PP end here, so the cord is found by
                // its CC end. The CC branch works the other way round.
                return m_connectedPatchCords.Find(pc => pc.CcPort == port);
            }
            // this.Type == ScannerPortType.CC
            else
            {
                return m_connectedPatchCords.Find(pc => pc.PpPort == port);
            }
        }

        /// <summary>
        /// Returns the connected patch cord who is plugged to the lowest port number. 
        /// In Copper - patch cords aren't symmetric, so you need to consider the type of port we're checking.
        /// If the type is PP, then we'll only compare the CC ports (and vice versa).
        /// </summary>
        /// <returns>PatchCord</returns>
        public PatchCord GetFirstConnectedPatchCord()
        {
            // Returns null when no cord is connected.
            if (ConnectedPatchCordsNum == 0)
            {
                return null;
            }

            PatchCord firstPatchCord = null;
            foreach (var pc in m_connectedPatchCords)
            {
                // The first cord in the list seeds the minimum.
                if (firstPatchCord == null)
                {
                    firstPatchCord = pc;
                    continue;
                }

                // Ordered by the far end's panel number, then by its port number. On a full tie
                // the earlier cord in the list wins. Example: far ends at panel 2 port 1 and panel
                // 1 port 5 give the panel 1 port 5 cord.
                if (this.Type == ScannerPortType.PP)    // PP ScanPort - compare the CC ports of the connected patch cords
                {
                    if (pc.CcPort.panel.Number < firstPatchCord.CcPort.panel.Number)
                    {
                        firstPatchCord = pc;
                    }
                    else if (pc.CcPort.panel.Number == firstPatchCord.CcPort.panel.Number)
                    {
                        if (pc.CcPort.Number < firstPatchCord.CcPort.Number)
                        {
                            firstPatchCord = pc;
                        }
                    }
                }
                else  // CC ScanPort - compare the PP ports of the connected patch cords
                {
                    if (pc.PpPort.panel.Number < firstPatchCord.PpPort.panel.Number)
                    {
                        firstPatchCord = pc;
                    }
                    else if (pc.PpPort.panel.Number == firstPatchCord.PpPort.panel.Number)
                    {
                        if (pc.PpPort.Number < firstPatchCord.PpPort.Number)
                        {
                            firstPatchCord = pc;
                        }
                    }
                }
            }

            return firstPatchCord;
        }

        /// <summary>
        /// Sets a connected PatchCord
        /// </summary>
        /// <param name="pc">connected PatchCord</param>
        /// <returns>True - if pc was added, otherwise False</returns>
        public virtual bool SetConnectedPatchCord(PatchCord pc)
        {
            // Check that the limitation of connected PC was not exceeded
            if (pc == null || m_connectedPatchCords.Count == CONNECTED_PC_MAX)
            {
                return false;
            }
            // Check that the type of the incenterring port is not incompatible with the type of the patch cord
            if (Type == ScannerPortType.PP && pc.PpPort != this)
            {
                return false;
            }
            if (Type == ScannerPortType.CC && pc.CcPort != this)
            {
                return false;
            }
            // A cord that is already connected still returns true, but it is not added or
            // subscribed again. This keeps one handler per connected cord.
            if (!m_connectedPatchCords.Contains(pc))
            {                
                m_connectedPatchCords.Add(pc);
                pc.PatchCordDeletedEvent += HandleDeletedPatchCord;
                // More than one cord is legal on copper ports, so this only logs at trace level.
                if (m_connectedPatchCords.Count > 1)
                {
                    Console.Log.Instance.WriteLine(String.Format("!!!m_connectedPatchCords include {0} Patch Cords", m_connectedPatchCords.Count), Console.Log.Severity.Trace);
                }                
            }

            return true;
        }
        /// <summary>
        /// Remove a connected PatchCord
        /// </summary>
        /// <param name="pc">Connected PatchCord</param>
        /// <returns>True - if removed, otherwise False</returns>
        public virtual bool RemoveConnectedPatchCord(PatchCord pc)
        {
            // The handler is removed only when the cord was actually held. A cord that was never
            // held returns false.
            if (m_connectedPatchCords.Remove(pc))
            { 
                pc.PatchCordDeletedEvent -= HandleDeletedPatchCord;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns the number of connected PatchCords
        /// </summary>
        public int ConnectedPatchCordsNum
        {
            get { return m_connectedPatchCords.Count; }
        }
        /// <summary>
        /// Sets the flag that determines whether a port should be scanned even if there is already at least one pc connected to it. 
        /// Made to fit the real lab scanner behavior.    
        /// True: the port will be scanned even if there is already at least one pc on the port.
        /// False: the port wont be scanned.
        /// </summary>
        public bool ScanPortEvenIfFoundPC
        {
            set{ m_scanPortEvenIfFoundPC = value;}
            get{ return m_scanPortEvenIfFoundPC;}
        }
        /// <summary>
        /// Turns on/off the the Force policy. 
        /// </summary>
        public bool ForceSendReportAfterDeletePC
        {
            set { m_forceSendReportAfterDeletePC = value; }
            get { return m_forceSendReportAfterDeletePC; }
        }

        /// <summary>
        /// Disconnect all connected PatchCords to the port
        /// </summary>
        public void DisconnectAllPatchCords(bool report)
        {
            // Always takes index 0, because Disconnect is relied on to shrink the list. The loop
            // is capped at the starting count so it cannot spin if a cord stays, and it stops
            // early once the list is empty.
            int count = m_connectedPatchCords.Count;
            for (int i = 0; i < count; i++)
            {
                if (m_connectedPatchCords.Count <= 0)
                {
                    break;
                }
                m_connectedPatchCords[0].Disconnect(report);
            }
        }

        #endregion // Connected Patch Cords Methods

        #region internal

        /// <summary>
        /// This adjust is called after a scan commond was received to simulate the scanner's deletion and patch cord and report
        /// </summary>
        internal void DeleteAllPatchCords()
        {
            if (m_designedPatchCord != null)
            {
                m_designedPatchCord.PatchCordDeletedEvent -= HandleDeletedPatchCord;
                m_designedPatchCord = null;
            }

            foreach (PatchCord pc in m_connectedPatchCords)
            {
                // Unsubscribing before raising the event stops HandleDeletedPatchCord from
                // removing items from the list while this foreach walks it. That removal would
                // throw InvalidOperationException.
                pc.PatchCordDeletedEvent -= HandleDeletedPatchCord;
                pc.RaiseDeletedEvent();
            }

            // Cleared only after the loop, since the list cannot change during enumeration.
            m_connectedPatchCords.Clear();
        }

        /// <summary>
        /// Handles deleting a patch cord associated with this port.
        /// </summary>
        /// <param name="pc">The patch cord to delete.</param>
        private void HandleDeletedPatchCord(PatchCord pc)
        {
            // A cord that is both designed and connected is cleared from both places by one event.
            if (pc == m_designedPatchCord)
            {
                m_designedPatchCord.PatchCordDeletedEvent -= HandleDeletedPatchCord;
                m_designedPatchCord = null;
            }

            if (m_connectedPatchCords.Remove(pc))
            {
                pc.PatchCordDeletedEvent -= HandleDeletedPatchCord;
            }
        }

        #endregion
        /// <summary>
        /// Enumerates the live list, so connecting or disconnecting cords during enumeration
        /// throws.
        /// </summary>
        public System.Collections.Generic.IEnumerator<PatchCord> GetConnectedPatchCordsEnumerator()
        {
            return m_connectedPatchCords.GetEnumerator();
        }
    } // class PatchCordSupportPort
} // namespace Scanner
