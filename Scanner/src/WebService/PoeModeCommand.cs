/*
 * Applies one PoE mode to every port of a panel and then saves it for all ports. The panel must
 * support outlet scanning and must be inter-connect or of CC type; otherwise the status stays
 * Invalid. When the panel's current mode and the requested mode are both non-Default and differ,
 * every outlet is first set to Default before the new mode is applied. A port that is not an
 * IOutletPort stops the loop and fails the command. UpdateDb saves the mode only on success.
 */
namespace Scanner.WebService
{
	using System.Diagnostics;
	using System;
	using System.Xml.Serialization;

	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://localhost/ScannerWebService")]
	public class PoeModeCommand : ScannerPortCommand
	{
		public PoeMode m_mode;

		public override int nCommandType
		{
			get { return (int) Type.PoeMode;}
			set { base.nCommandType = value;}
		}

		public override void Execute(ScannerProxy scanner) 
		{
            --m_number;  // ports index is 0 based
            m_completionStatus = Status.Invalid;

            Panel panel = scanner.GetPanel(m_scannerPortType, m_number);
            if (panel != null && panel.SupportsOutletScan())
            {
                if (panel.ConnectType == ConnectType.InterConnect || panel.Type == ScannerPortType.CC)
                {
                    // Example: the panel is at mode A and B is requested, so all outlets go to
                    // Default and then to B; a request for Default skips the first pass.
                    if ((panel.GetPoeMode() != PoeMode.Default) && (m_mode != PoeMode.Default) && (panel.GetPoeMode() != m_mode))
                    {
                        for (byte portNum = 0; portNum < panel.NumOfPorts; portNum++)
                        {
                            IOutletPort outlet = panel.GetPort(portNum) as IOutletPort;
                            if (outlet == null)
                            {
                                m_completionStatus = Status.Failed;
                                // Ports before the failing one have already been changed and are
                                // not restored.
                                break;
                            }
                            outlet.Outlet.SetPoe(PoeMode.Default);
                        }
                    }
                    // An Invalid status here means no failure has occurred so far.
                    if (m_completionStatus != Status.Failed)
                    {
                        for (byte portNum = 0; portNum < panel.NumOfPorts; portNum++)
                        {
                            IOutletPort outlet = panel.GetPort(portNum) as IOutletPort;

                            if (outlet == null)
                            {
                                m_completionStatus = Status.Failed;
                                break;
                            }
                            outlet.Outlet.SetPoe(m_mode);
                        }
                    }
                    // Only the panel types that pass the checks above can reach Succeeded.
                    if (m_completionStatus != Status.Failed)
                        m_completionStatus = Status.Succeeded;
                }
            }
            scanner.Push(this);
        }

        public override bool UpdateDb(Scanner.Server.Database database)
        {
            if (m_completionStatus != Status.Succeeded)
                return true;

            // The database result is ignored and true is returned.
            database.SaveOutletAllPorts(m_scannerPortType, m_number, m_mode);
            return true;
        }
	}
}
