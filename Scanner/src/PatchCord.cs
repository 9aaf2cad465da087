/*
 * Models a patch cord that links one PP-type port to one CC-type port, tracking two independent
 * flags: whether the cord is in the design and whether it is physically connected. Instances come
 * only from the static Connect and AddToDesign factories, which first look on the PP port for an
 * existing cord and reuse it before building a new one. Each state change is mirrored on both
 * ports by registering or removing the cord as their designed or connected cord. When the scanner
 * has a patch-cord work order, its CheckPCCompletion result supplies the work-order id that is
 * attached to reports and that decides design changes.
 */
using System;

namespace Scanner
{
    public class PatchCord
    {
        #region Events
        /// <summary>
        /// Fired only through RaiseDeletedEvent, which code outside the class calls.
        /// </summary>
        public event PatchCordDeleted PatchCordDeletedEvent;        
        #endregion
        //-------------------------------------------------------------------

        #region Fields
        private PatchCordSupportPort m_ppPort;
        private PatchCordSupportPort m_ccPort;
        /// <summary>
        /// Receives the pushed reports and supplies the optional PatchCordWorkOrder consulted on
        /// every connect and disconnect.
        /// </summary>
        private ScannerProxy m_scanner;

        //Patch cord's status        
        private bool m_isDesigned;
        private bool m_isConnected;
        #endregion
        //-------------------------------------------------------------------

        #region Ctor and Dtor
        private PatchCord(ScannerProxy scanner, PatchCordSupportPort ppPort, PatchCordSupportPort ccPort, bool isDesigned, bool isConnected, int woId, bool report)
        {
            // Both ports must be non-null, with the PP port and the CC port given in that order;
            // otherwise construction throws before either port is touched.
            if (scanner == null || ppPort == null || ccPort == null)
            {
                throw new ArgumentNullException();
            }
            if (ccPort.Type != Scanner.WebService.ScannerPortType.CC || ppPort.Type != Scanner.WebService.ScannerPortType.PP)
            {
                throw new ArgumentException();
            }

            m_scanner = scanner;
            this.m_ppPort = ppPort;
            this.m_ccPort = ccPort;
            this.m_isDesigned = isDesigned;
            this.m_isConnected = isConnected;

            // Register with both ports only after the fields are set, because the ports receive
            // this instance.
            if (this.m_isDesigned == true)
            {
                this.m_ppPort.SetDesignedPatchCord(this);
                this.m_ccPort.SetDesignedPatchCord(this);
            }

            if (this.m_isConnected == true)
            {
                this.m_ppPort.SetConnectedPatchCord(this);
                this.m_ccPort.SetConnectedPatchCord(this);
                this.m_ccPort.ScanPortEvenIfFoundPC = true;
            }

            if (report == true)
            {
                // A freshly built cord is always reported with isNew true; later state changes
                // report with isNew false.
                Report(woId, true);
            }
        }

        /// <summary>
        /// Uses -1 as the work-order id, the same value used everywhere here for "no work order".
        /// </summary>
        private PatchCord(ScannerProxy scanner, PatchCordSupportPort ppPort, PatchCordSupportPort ccPort, bool isDesigned, bool isConnected, bool report)
            : this(scanner, ppPort, ccPort, isDesigned, isConnected, -1, report)
        {
        }

        
        #endregion
        //-------------------------------------------------------------------

        #region Private methods
        private void Report(int woId, bool isNew)
        {
            m_scanner.Push(new Scanner.WebService.PatchcordReport(this, woId, isNew));
        }


       
        #endregion
        //-------------------------------------------------------------------

        #region Public methods
       


        //-------------------------------------------------------------------

        //This function is called to signal the event from otside the class.
        public void RaiseDeletedEvent()
        {
            // The null check makes raising the event with no subscribers a no-op.
            if (PatchCordDeletedEvent != null)
            {
                this.PatchCordDeletedEvent(this);
            }
        }        


        //Gets information about the patch cord
        public bool IsDesigned
        {
            get { return m_isDesigned; }
        }
        public bool IsConnected
        {
            get { return m_isConnected; }
        }
        public bool IsFalse
        {
            // True when either end carries more than one connected cord; for example, two cords
            // connected to the same PP port make both of them report IsFalse.
            get { return ((this.m_ppPort.ConnectedPatchCordsNum > 1) || (this.m_ccPort.ConnectedPatchCordsNum > 1)); }
        }
        public PatchCordSupportPort PpPort
        {
            get { return m_ppPort; }
        }
        public PatchCordSupportPort CcPort
        {
            get { return m_ccPort; }
        }

        public void Disconnect(bool reportStateChangeEvent)
        {            
            // Disconnecting an already disconnected cord does nothing and pushes no report.
            if(this.IsConnected == false)
            {
                    return;
            }

            Scanner.Console.Log.Instance.WriteLine(string.Format("Patchcord PP{0}:{1} CC{2}:{3} is disconnected", this.m_ppPort.panel.Number + 1, this.m_ppPort.Number + 1, this.m_ccPort.panel.Number + 1, this.m_ccPort.Number + 1), Scanner.Console.Log.Severity.Trace);

            int woId = -1;
            if (this.m_scanner.PatchCordWorkOrder != null)
            {
                bool isValidForWO;
                // The false argument marks a disconnection; if the work order says it is not
                // valid, the method returns early and the cord stays connected and unreported.
                woId = this.m_scanner.PatchCordWorkOrder.CheckPCCompletion(false, m_ppPort, m_ccPort, out isValidForWO);
                if (isValidForWO == false)
                {
                    return;
                }
            }

            if (this.IsDesigned == true)
            {
                // The design link is dropped only when the work order returns an id above -1;
                // without one, a designed cord stays designed after it is unplugged.
                if (woId > -1)
                {
                    this.m_ppPort.RemoveDesignedPatchCord();
                    this.m_ccPort.RemoveDesignedPatchCord();
                    this.m_isDesigned = false;
                }
            }

            this.m_ppPort.RemoveConnectedPatchCord(this);
            this.m_ccPort.RemoveConnectedPatchCord(this);

            this.m_ppPort.ForceSendReportAfterDeletePC = true;
            this.m_ccPort.ForceSendReportAfterDeletePC = true;

            this.m_isConnected = false;

            if (reportStateChangeEvent == true)
            {
                Report(woId, false);
            }

            return;
        }

        public static PatchCord Connect(ScannerProxy scanner, PatchCordSupportPort ppPort, PatchCordSupportPort ccPort, bool reportStateChangeEvent)
        {
            // Returns null instead of throwing when a port is missing or the types are swapped.
            if (ppPort == null || ccPort == null
                || ppPort.Type != Scanner.WebService.ScannerPortType.PP || ccPort.Type != Scanner.WebService.ScannerPortType.CC)
            {
                return null;
            }
            // An already connected cord between these ports is returned as is, with no log and no
            // report.
            PatchCord pc = ppPort.GetConnectedPatchCordToPort(ccPort);
            if(pc != null)
            {
                return pc;
            }


            int woId = -1;
            if (scanner.PatchCordWorkOrder != null)
            {
                bool isValidForWO;
                woId = scanner.PatchCordWorkOrder.CheckPCCompletion(true, ppPort, ccPort, out isValidForWO);                                                
            }

            // The CONNECTED_PC_MAX limit applies only without a work-order id; a connection
            // matching a work order is accepted even on a full port.
            if (woId == -1)
            {
                if (ppPort.ConnectedPatchCordsNum == ppPort.CONNECTED_PC_MAX ||
                    ccPort.ConnectedPatchCordsNum == ccPort.CONNECTED_PC_MAX)
                {
                    return null;
                }
            }

            Scanner.Console.Log.Instance.WriteLine(string.Format("Patchcord PP{0}:{1} CC{2}:{3} connected", ppPort.panel.Number + 1, ppPort.Number + 1, ccPort.panel.Number + 1, ccPort.Number + 1), Scanner.Console.Log.Severity.Trace);
            Scanner.Console.Log.Instance.DebugWriteLine(String.Format("Connected\t{0}\t{1}", ppPort, ccPort));


            // If the PP port's designed cord already runs to this CC port, that instance is
            // connected and returned instead of a second cord being created.
            pc = ppPort.GetDesignedPatchCord();
            if (pc != null && pc.CcPort == ccPort)
            {                
                pc.Connect(reportStateChangeEvent, woId);
                return pc;
            }


            // A new cord is marked designed only when the work order returned an id above -1.
            return new PatchCord(scanner, ppPort, ccPort, (woId > -1), true, woId, reportStateChangeEvent);            
        }

        private bool Connect(bool report, int woId)
        {
            if(IsConnected == true)
            {
                return true;
            }
            
            // Registers on the PP port first and, if the CC port refuses, removes it from the PP
            // port again, so a cord never stays linked to only one end.
            if (this.PpPort.SetConnectedPatchCord(this) == true)
            {
                if (this.CcPort.SetConnectedPatchCord(this) == true)
                {
                    this.m_isConnected = true;

                    if (report == true)
                    {
                        this.Report(woId, false);
                    }
                    return true;
                }
                else
                {
                    this.PpPort.RemoveConnectedPatchCord(this);
                }
            }
            return false;
        }

        public bool Connect(bool report)
        {
            int woId = -1;
            if (m_scanner.PatchCordWorkOrder != null)
            {
                bool isValidForWO;
                // The true argument marks a connection; the id found is passed on to the report.
                woId = m_scanner.PatchCordWorkOrder.CheckPCCompletion(true, PpPort, CcPort, out isValidForWO);
            }
            return this.Connect(report, woId);            
        }
        
        public static PatchCord AddToDesign(ScannerProxy scanner, PatchCordSupportPort ppPort, PatchCordSupportPort ccPort)
        {
            if (ppPort == null || ccPort == null
                || ppPort.Type != Scanner.WebService.ScannerPortType.PP || ccPort.Type != Scanner.WebService.ScannerPortType.CC)
            {
                return null;
            }

            // The PP port holds a single designed cord, so a designed cord running to a different
            // CC port makes this call fail with null.
            PatchCord pc = ppPort.GetDesignedPatchCord();
            if (pc != null)
            {
                if (pc.CcPort == ccPort)
                {
                    return pc;
                }
                return null;
            }

            // The CC port likewise refuses a second designed cord.
            if (ccPort.GetDesignedPatchCord() != null)
            {
                return null;
            }

            // A cord that is only connected is promoted into the design rather than duplicated.
            pc = ppPort.GetConnectedPatchCordToPort(ccPort);
            if (pc != null)
            {
                if (pc.AddToDesign() == true)
                {
                    return pc;
                }
                return null;
            }

            Scanner.Console.Log.Instance.WriteLine(string.Format("Patchcord PP{0}:{1} CC{2}:{3} is designed", ppPort.panel.Number + 1, ppPort.Number + 1, ccPort.panel.Number + 1, ccPort.Number + 1), Scanner.Console.Log.Severity.Trace);
            // A design-only cord is built without a report.
            return new PatchCord(scanner, ppPort, ccPort, true, false, false);            
        }

        public bool AddToDesign()
        {
            if (m_isDesigned == false)
            {
                // Same rollback pattern as the private Connect; it returns true, and logs again,
                // when the cord was already designed.
                if (this.PpPort.SetDesignedPatchCord(this) == true)
                {
                    if (this.CcPort.SetDesignedPatchCord(this) == true)
                    {
                        m_isDesigned = true;
                    }
                    else
                    {
                        this.PpPort.RemoveDesignedPatchCord();
                    }
                }
            }
            if (m_isDesigned == true)
            {
                Scanner.Console.Log.Instance.WriteLine(string.Format("Patchcord PP{0}:{1} CC{2}:{3} is designed", this.m_ppPort.panel.Number + 1, this.m_ppPort.Number + 1, this.m_ccPort.panel.Number + 1, this.m_ccPort.Number + 1), Scanner.Console.Log.Severity.Trace);
            }
            return m_isDesigned;
        }

       /// <summary>
       /// Clears only the design link on both ports; the connected state is left unchanged and no
       /// report is pushed.
       /// </summary>
       public void RemoveFromDesign()
       {
           if (IsDesigned == true)
           {
               Scanner.Console.Log.Instance.WriteLine(string.Format("Patch cord PP{0}:{1} CC{2}:{3} is removed from design", this.PpPort.panel.Number + 1, this.PpPort.Number + 1, this.CcPort.panel.Number + 1, this.CcPort.Number + 1), Scanner.Console.Log.Severity.Trace);

               this.PpPort.RemoveDesignedPatchCord();
               this.CcPort.RemoveDesignedPatchCord();
               this.m_isDesigned = false;
           }
       }

        #endregion        
    }
}
