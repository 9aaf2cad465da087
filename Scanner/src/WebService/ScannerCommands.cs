/*
 * Defines server-queued commands that are deserialized from XML, where each XmlInclude lets the
 * serializer recognise a concrete subclass. A command's Execute acts on the scanner and pushes the
 * command back onto the scanner's report queue. The server loop later calls UpdateDb and, when
 * IsServerReportRequired holds, ReportToServer, which acknowledges with the command ID, completion
 * status and numeric type. If that acknowledgement is not sent, ArchiveReport is used instead.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;
using Scanner.Server;
using Scanner.Console;
using Scanner.Hardware;


namespace Scanner.WebService
{
    // This is the base command for all commands that can be queued at the server 
    [XmlType(Namespace = "http://localhost/ScannerWebService")]
    [XmlInclude(typeof(SetPortLedCommand))]
    [XmlInclude(typeof(RemovePatchCordWorkOrderCommand))]
    [XmlInclude(typeof(PatchCordCommand))]
    [XmlInclude(typeof(PatchCordWorkOrderCommand))]
    [XmlInclude(typeof(DesignPatchCordCommand))]
    [XmlInclude(typeof(MovePanelCommand))]
    [XmlInclude(typeof(PanelScanCommand))]
    [XmlInclude(typeof(ScannerPortCommand))]
    [XmlInclude(typeof(ScannerPortActivateCommand))]
    [XmlInclude(typeof(PanelLedCommand))]
    [XmlInclude(typeof(PoeModeCommand))]
    [XmlInclude(typeof(ScannerPortScanCommand))]
    [XmlInclude(typeof(SetScannerPortLedCommand))]
    [XmlInclude(typeof(RescanPanelPatchCordsCommand))]
    [XmlInclude(typeof(ScannerPortAttachCommand))]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlInclude(typeof(RescanScannerPatchCordsCommand))]
    [XmlInclude(typeof(PatchCordScanCommand))]
    [XmlInclude(typeof(SetScannerStateCommand))]
    [XmlInclude(typeof(GetScannerConnectTypeCommand))]
    [XmlInclude(typeof(PanelPortCommand))]
    [XmlInclude(typeof(EnableOutletCommand))]
    [XmlInclude(typeof(EnablePatchcordCommand))]
    [XmlInclude(typeof(EnablePortCommand))]
    [XmlInclude(typeof(PortPoeModeCommand))]
    [XmlInclude(typeof(RescanOutletCommand))]

    public  abstract class ScannerCommand : IScannerStateReport
    {
        #region Fields
        /// <summary>
        /// Identifier echoed back to the server in CommandAck and ArchiveAck, so the
        /// acknowledgement can be matched to its queued command.
        /// </summary>
        public string m_commandID;
        int m_commandType;
        internal Status m_completionStatus;
        #endregion

        /// <summary>
        /// Command codes sent back in CommandAck. The classes that return a literal hold the rest:
        /// SetPortLed 1, RemovePatchCordWorkOrder 3, EnableOutlet 5, RescanScannerPatchCords 17,
        /// ScannerPortAttach 19, SetScannerState 22.
        /// </summary>
        public enum Type
        {
            PatchCordWorkOrder = 2,
            DesignPatchcord = 4,
            EnablePatchcord = 6,
            EnablePort = 7,
            PanelLed = 8,
            SetScannerPortLed = 9,
            PanelScan = 10,
            PatchCordScan = 11,
            ScannerPortScan = 12,
            ScannerPortActivate = 13,
            PoeMode = 14,
            PanelPortPoeMode = 15,
            RescanOutlet = 16,
            RescanPanelPatchCords = 18,
            MovePanel = 20,
            GetScannerConnectType = 21
        }

        #region methods
        public abstract void Execute(ScannerProxy scanner); // execute the command and report back
        public abstract bool UpdateDb(Server.Database database); // update the DB (the DB is minimal and updated to the latest command) 

        /// <summary>
        /// Returns the stored code unless a subclass overrides the getter with a literal, as
        /// SetPortLedCommand does with 1. There the setter still writes the base field, but reads
        /// ignore it.
        /// </summary>
        public virtual int nCommandType { 
            get { return m_commandType; }
            set { m_commandType = value;  }
        }

        /// <summary>
        /// The bool result reports whether the acknowledgement went through, and the out flag
        /// carries the server's answer on whether more data waits. A false result makes
        /// TypicalState archive the acknowledgement instead.
        /// </summary>
        public virtual Boolean ReportToServer(ServerModule server, out Boolean doesServerHaveDataForMe) // do the reporting
        {
            return server._server.CommandAck(m_commandID, m_completionStatus, out doesServerHaveDataForMe, nCommandType);
        }

        public virtual void ArchiveReport(ServerModule server)
        {
            server.ArchiveAck(m_commandID, m_completionStatus);
        }
        
        /// <summary>
        /// Returning true means every command is acknowledged unless a subclass overrides this.
        /// </summary>
        public virtual bool IsServerReportRequired() {
            return true;
        }
        #endregion
    }

    [XmlInclude(typeof(SetPortLedCommand))]
    [XmlType(Namespace = "http://localhost/ScannerWebService")]
    [XmlInclude(typeof(EnablePatchcordCommand))]
    [XmlInclude(typeof(EnablePortCommand))]
    [XmlInclude(typeof(PortPoeModeCommand))]
    [XmlInclude(typeof(RescanOutletCommand))]
    [XmlInclude(typeof(EnableOutletCommand))]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public abstract class PanelPortCommand : ScannerCommand
    {
        public ScannerPortType m_scannerPortType;
        public byte m_scannerPortNum;
        /// <summary>
        /// Panel and port numbers arrive 1-based from the server; SetPortLedCommand.Execute
        /// converts them in place.
        /// </summary>
        public byte m_panelPortNum;
    }

    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "http://localhost/ScannerWebService")]
    public class SetPortLedCommand : PanelPortCommand
    {
        public bool m_ledState;
   
        public override int nCommandType { get { return 1; } set { base.nCommandType = value; } }
        
        public override void Execute(ScannerProxy scanner) {
            // Converts to zero-based indexes in place, e.g. scanner port 3 and panel port 1 become
            // panel 2, port 0. A value of 0 wraps to 255 under C#'s default unchecked byte
            // arithmetic.
            m_scannerPortNum--;
            m_panelPortNum--;
            // Invalid is kept when no panel or port matches, so the server still gets an
            // acknowledgement for a bad address.
            m_completionStatus = Status.Invalid;
        
            Panel panel = scanner.GetPanel(m_scannerPortType, m_scannerPortNum);
            if (panel != null) {
                Port port = panel.GetPort(m_panelPortNum);
                if(port != null)
                {
                    // Lighting a port is refused while the active patch cord work order uses this
                    // panel number on the same side. Switching a LED off is never blocked here.
                    if (m_ledState && scanner.PatchCordWorkOrder != null) {
                        if (m_scannerPortType == ScannerPortType.PP && scanner.PatchCordWorkOrder.PpPanelNumber == m_scannerPortNum) {
                            m_completionStatus = Status.Failed;
                        }
                        else if(m_scannerPortType == ScannerPortType.CC && scanner.PatchCordWorkOrder.CcPanelNumber == m_scannerPortNum)
                            m_completionStatus = Status.Failed;
                    }

                    // SetPortLed returns true when the LED ends in the requested state, so asking
                    // for a state it already has still counts as Succeeded.
                    if(m_completionStatus != Status.Failed)
                        m_completionStatus = port.SetPortLed(m_ledState, true) ? Status.Succeeded : Status.Failed;
                }
            }
            // The command is pushed whatever the outcome, so the server loop later acknowledges
            // even Invalid and Failed results. Port.SetPortLed also switches off any other lit
            // port in the panel, reporting each one.
            scanner.Push(this);
        }

        public override Boolean UpdateDb(Server.Database database) {
            return true; // this command does not need DB update
        }
    }
}
