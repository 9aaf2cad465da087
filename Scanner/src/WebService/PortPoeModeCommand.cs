/*
 * Sets the power-over-Ethernet mode of one outlet port on a panel. Execute converts both port
 * numbers to 0-based, reaches the outlet through the attached panel and records whether SetPoe
 * succeeded. UpdateDb saves the new mode only after success.
 */
using System;
using System.Diagnostics;
using Scanner.Server;

namespace Scanner.WebService
{
    [System.ComponentModel.DesignerCategory("code")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.Xml.Serialization.XmlType(Namespace = "http://localhost/ScannerWebService")]
    public class PortPoeModeCommand : PanelPortCommand
    {
        public override int nCommandType
        {
            get { return (int)ScannerCommand.Type.PanelPortPoeMode; }
            set { base.nCommandType = value; } //needed to keep SOAP serializer happy with auto generated proxy
        }

        public PoeMode m_mode;


        public override void Execute(ScannerProxy scanner)
        {
            --m_scannerPortNum;
            --m_panelPortNum;
            m_completionStatus = Status.Invalid;

            Panel scannerPort = scanner.GetPanel(m_scannerPortType, m_scannerPortNum);
            if (scannerPort != null && scannerPort.IsAttached && scannerPort.SupportsOutletScan())
            {
                // The cast yields null for ports without an outlet, which leaves the status
                // Invalid unless the check below applies.
                var port = scannerPort.GetPort(m_panelPortNum) as IOutletPort;
                if (port != null)
                {
                    if (port.Outlet.SetPoe(m_mode))
                        m_completionStatus = Status.Succeeded;
                    else
                        m_completionStatus = Status.Failed;

                }

                // On a CC scanner port, asking for TypeB on a port with no outlet is reported as
                // Failed rather than Invalid.
                if (m_scannerPortType == ScannerPortType.CC && m_mode == PoeMode.TypeB && port == null)
                    m_completionStatus = Status.Failed;            
            }

            scanner.Push(this); 
        }

        public override bool UpdateDb(Scanner.Server.Database database)
        {
            // Any status other than Succeeded, including Invalid, returns false and saves nothing.
            if (m_completionStatus != Status.Succeeded)
                return false;

            return database.SaveOutlet(m_scannerPortType, m_scannerPortNum, m_panelPortNum, m_mode);
        }
    }
}
