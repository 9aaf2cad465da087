/*
 * Records a panel moving from one scanner connector to another. Execute converts the ports to
 * 0-based, moves the panel object to the new slot, regenerates its ID and sets m_completionStatus,
 * then always pushes itself to the scanner. UpdateDb later writes the move to the database only
 * after a successful Execute, using the hardware type, version and ID that Execute saved.
 */
using System;

using Scanner.Server;

namespace Scanner.WebService
{
    [System.Diagnostics.DebuggerStepThrough]
    [System.Xml.Serialization.XmlType(Namespace = "http://localhost/ScannerWebService")]
    [System.ComponentModel.DesignerCategory("code")]
    public class MovePanelCommand : ScannerCommand
    {
        public override int nCommandType
        {
            // The getter ignores any value stored by the setter, so the command type stays fixed.
            get { return (int)ScannerCommand.Type.MovePanel; }
            set { base.nCommandType = value; } //needed to keep SOAP serializer happy with auto generated proxy
        }


        public ScannerPortType m_scannerPortType;
        public byte m_oldPort;
        public byte m_newPort;

        private PanelHWType m_hwType;
        private PanelVersion m_panelVersion;
        private int m_movedPanelID;

        public override void Execute(ScannerProxy scanner)
        {
            // Both ports arrive 1-based, so requested ports 3 and 5 become connectors 2 and 4, and
            // UpdateDb also uses these values.
            --m_oldPort;
            --m_newPort; //connectors are counted from 0
            m_completionStatus = Status.Invalid;

            Panel oldPanel = scanner.GetPanel(m_scannerPortType, m_oldPort);
            Panel newPanel = scanner.GetPanel(m_scannerPortType, m_newPort);

            // The move is valid only when the old slot still holds an attached panel that has lost
            // its connection, and the new slot sees a connection with no attached panel; otherwise
            // the status stays Invalid.
            if (oldPanel != null && newPanel != null
                && !oldPanel.IsConnected && oldPanel.IsAttached
                && newPanel.IsConnected && !newPanel.IsAttached)
            {
                scanner.SetPanel(m_scannerPortType, m_newPort, oldPanel);
                scanner.SetPanel(m_scannerPortType, m_oldPort, null);

                oldPanel.Number = newPanel.Number;
                oldPanel.SetConnected(true, false);
                
                if (oldPanel.GeneratePanelID(true))
                {
                    m_movedPanelID = oldPanel.ID; //save the panel id for the update database operations

                    if (scanner.PatchCordWorkOrder != null)
                    {
                        scanner.PatchCordWorkOrder.MovePanelUpdate(m_scannerPortType, m_oldPort, m_newPort);
                    }

                    //Save details of the new panel config before reconfiguring the new one
                    //As the configuration may have changed from old config
                    m_hwType = oldPanel.HWType;
                    m_panelVersion = oldPanel.PanelVersion;

                    m_completionStatus = Status.Succeeded;

                    Scanner.Console.Log.Instance.WriteLine(string.Format("{0} at scanner port {1} moved to {2}",
                        m_scannerPortType, m_oldPort, m_newPort), Scanner.Console.Log.Severity.Trace);
                }
                else
                    m_completionStatus = Status.Failed;
            }

            scanner.Push(this); 
        }

        public override bool UpdateDb(Scanner.Server.Database database)
        {
            // Returning true when nothing moved means there is nothing to write.
            if (m_completionStatus != Status.Succeeded) 
                return true;

            return database.MovePanel(m_scannerPortType, m_oldPort, m_newPort, m_hwType, m_panelVersion, m_movedPanelID);
        }
    }
}
