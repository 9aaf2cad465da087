/*
 * Attaches or removes the scanner panel at a port type and number, then records the result in the
 * database. Execute runs first: it saves the panel's previous connect type, hardware type, version
 * and box type, changes the panel, clears any port scan or patch-cord work order tied to it, and
 * pushes itself onto the scanner. UpdateDb must run afterwards, because it reads those saved
 * values and the completion status.
 */
namespace Scanner.WebService {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System.Web.Services;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://localhost/ScannerWebService")]
    public class ScannerPortAttachCommand : ScannerPortCommand {
        
        /// <summary>
        /// The public fields are the command's XML-serialized inputs, while the private fields
        /// below are filled only by Execute and read by UpdateDb.
        /// </summary>
        public bool m_isAttached;
        
        public ConnectType m_connectType;
        
        public int m_numOfPortsInPanel;
        
        private ConnectType m_prevConnectType;
        
        private PanelHWType m_hwType;
        
        private PanelVersion m_panelVersion;

        private BoxType m_boxType;

        private int m_panelID;

        /// <summary>
        /// -1 means there is no work order to delete; Execute stores an Id here only when a detach
        /// clears the scanner's patch-cord work order.
        /// </summary>
        private int m_deleteWO = -1;

        public override int nCommandType {
            get {
                return ((int)(19));
            }
            set {
                base.nCommandType = value;
            }
        }
        
        public override void Execute(ScannerProxy scanner) {
            // Decrement port number because the ScannerPortCommandExecutor passes a number +1;
            m_number--;
            // If no panel exists at this port, the status stays Invalid and UpdateDb makes no
            // database changes.
            m_completionStatus = Status.Invalid;
            Panel panel = scanner.GetPanel(m_scannerPortType, m_number);
            if (panel != null)
            {
                // save the current connect type for the UpdateDb() method
                m_prevConnectType = panel.ConnectType;
                // save the current HW type for the UpdateDb() method
                m_hwType = panel.HWType;
                // save the current panel version
                m_panelVersion = panel.PanelVersion;
                // save the current box type
                m_boxType = panel.BoxType;

                if (m_isAttached)
                {
                    if (panel.Attach(m_connectType))
                    {
                        m_completionStatus = Status.Succeeded;
                        // If PortScan, This means we need to turn off WO led
                        if (scanner.PortScan != null)
                        {
                            if (scanner.PortScan.Type == m_scannerPortType && scanner.PortScan.Number == m_number)
                            {
                                scanner.ChangeWoLedStatus(scanner.PortScan.Type, scanner.PortScan.Number, false, true);
                                scanner.PortScan = null;
                            }
                        }
                        m_panelID = panel.ID;
                    }
                    else
                    {
                        m_completionStatus = Status.Failed;
                    }
                }
                else
                {
                    if (scanner.PatchCordWorkOrder != null)
                    {
                        // The work order matches when its PP panel number equals this port number
                        // on a PP port, or when its CC panel number equals it on a CC port.
                        if (((scanner.PatchCordWorkOrder.PpPanelNumber == m_number) && (m_scannerPortType == ScannerPortType.PP)) ||
                            ((scanner.PatchCordWorkOrder.CcPanelNumber == m_number) && (m_scannerPortType == ScannerPortType.CC)))
                            {
                                m_deleteWO = scanner.PatchCordWorkOrder.Id;
                                scanner.PatchCordWorkOrder = null;
                            }
                    }
                    panel.Remove();
                    m_completionStatus = Status.Succeeded;
                }
            }
            // The command is pushed whether the panel was missing, attached, failed to attach or
            // removed.
            scanner.Push(this);
        }
        
        public override bool UpdateDb(Server.Database database) {
            // A failed or invalid command returns true without touching the database, so it is not
            // reported as a database error.
            if (m_completionStatus != Status.Succeeded)
            {
                return true;
            }
            bool success = true;

            if (m_isAttached)
            {
                if (Panel.SupportsPatchCordScan(m_hwType, m_panelVersion)) 
                {
                    // For example, a PP panel that goes from CrossConnect to InterConnect passes
                    // both tests below, so both its patch cords and its patch-cord ports are
                    // deleted; only the first deletion's result feeds success.
                    if ((m_prevConnectType != m_connectType) && (m_scannerPortType == ScannerPortType.PP) && (m_connectType == ConnectType.InterConnect))
                    {
                        success &= database.DeletePanelPatchcords(m_scannerPortType, m_number);
                    }
                    if ((m_prevConnectType == ConnectType.CrossConnect) && (m_connectType == ConnectType.InterConnect))
                    {
                        database.DeletePanelPatchCordPorts(m_scannerPortType, m_number);
                    }
                }
                // Because && short-circuits, AttachPanel is not called if the patch-cord deletion
                // failed.
                return success && database.AttachPanel((byte)m_scannerPortType, m_number, m_isAttached, m_connectType);
            }
            else
            {
                if (m_deleteWO > -1)
                {
                    database.RemovePatchCordWorkOrder(m_deleteWO);
                }
                return database.RemovePanel(m_scannerPortType, m_number, m_hwType, m_panelVersion, m_prevConnectType);
            }
        }
    }
}
