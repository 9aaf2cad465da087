/*
 * Enables or disables the connector of one panel port and stores the flag. Execute turns the port
 * numbers into 0-based values and requires a panel that supports port-use scanning and a port
 * implementing IConnectorPort. It then sets the connector's IsEnabled and resets
 * StartCounterCycleNum to -1. UpdateDb saves the flag only on success.
 */
using System.Diagnostics;
using System;
using System.Xml.Serialization;

namespace Scanner.WebService
{
	/// <summary>
	///  Enable/Disable port
	/// </summary>
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://localhost/ScannerWebService")]
	public class EnablePortCommand : PanelPortCommand
	{
		public bool m_isEnabled;

		public override int nCommandType
		{
			get { return (int) Type.EnablePort;}
			set { base.nCommandType = value;}
		}

		public override void Execute(ScannerProxy scanner) 
		{
			m_completionStatus = Status.Invalid;
			// Converting ports numbers to 0 based
			--m_scannerPortNum;
			--m_panelPortNum;

			Panel panel = scanner.GetPanel(m_scannerPortType, m_scannerPortNum);
			if (panel != null && panel.SupportsPortUseScan()) {
				Port port = panel.GetPort(m_panelPortNum);
				// A missing port, or one without a connector interface, leaves the status Invalid.
				if (port != null && port is IConnectorPort) {
					((IConnectorPort)port).PortConnector.IsEnabled = m_isEnabled;
					((IConnectorPort)port).PortConnector.StartCounterCycleNum = -1;
					m_completionStatus = Status.Succeeded;
				}
			}
			scanner.Push(this);
		}

		public override bool UpdateDb(Scanner.Server.Database database) 
		{
			if (m_completionStatus == Status.Succeeded) {
				database.UpdatePortConnectorEnabled(m_scannerPortType, m_scannerPortNum, m_panelPortNum, m_isEnabled);
			}
			// Returns true regardless of the database result.
			return true;
		}
	}
}
