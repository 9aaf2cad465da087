/*
 * Resets the outlet on one panel port, logs the rescan, and records the outlet as Open. Execute
 * turns the port numbers into 0-based values and requires a panel that supports outlet scanning
 * and a port implementing IOutletPort. Exceptions during the reset are caught, so they never leave
 * Execute. UpdateDb saves the Open status only when Execute succeeded.
 */
namespace Scanner.WebService
{
	using System.Diagnostics;
	using System;
	using System.Xml.Serialization;

	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://localhost/ScannerWebService")]
	public class RescanOutletCommand : PanelPortCommand
	{
		public override int nCommandType
		{
			get { return (int) Type.RescanOutlet;}
			set { base.nCommandType = value;}
		}

		public override void Execute(ScannerProxy scanner) 
		{
			// Converting ports numbers to 0 based
			--m_scannerPortNum;
			--m_panelPortNum;
			m_completionStatus = Status.Invalid;
            IOutletPort outlet = null;

			Panel panel = scanner.GetPanel(m_scannerPortType, m_scannerPortNum);
			if (panel != null && panel.SupportsOutletScan()) {
				// If Reset throws, the status is still Invalid; an exception from logging comes
				// after Succeeded has been set, so the status keeps that value.
				try {
					outlet = panel.GetPort(m_panelPortNum) as IOutletPort;
					if (outlet != null) {
						outlet.Outlet.Reset();
						m_completionStatus = Status.Succeeded;
						// One is added back to each number so the log shows the 1-based numbers
						// that were received.
						Scanner.Console.Log.Instance.WriteLine(
							string.Format("Outlet {0} {1}:{2} is {3}", ((ScannerPortType)m_scannerPortType).ToString(),
							m_scannerPortNum + 1, m_panelPortNum + 1, "rescanned"), Scanner.Console.Log.Severity.Trace);
					}
				} catch (System.Threading.ThreadAbortException) {
				} catch (System.Exception) {
				} 
			}
			scanner.Push(this);
		}

		public override bool UpdateDb(Scanner.Server.Database database) 
		{
			// Marks the outlet Open and returns the database result.
			if (m_completionStatus == Status.Succeeded)
				return database.SaveOutlet(m_scannerPortType, m_scannerPortNum, m_panelPortNum, OutletStatus.Open);
			return true;
		}
	}
}
