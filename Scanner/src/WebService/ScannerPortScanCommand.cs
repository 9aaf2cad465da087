/*
 * Starts or stops a scan of one scanner port, tracked in scanner.PortScan, so only one port scan
 * exists at a time. Enabling works only when no port scan is active. It fails for a panel that is
 * attached, and succeeds for an unattached panel or for a missing one, after calling
 * ChangeWoLedStatus. Success creates a new ScannerPortScan. Disabling succeeds only when the
 * active scan has the same type and number; it clears the scan and calls ChangeWoLedStatus.
 * UpdateDb adds or removes the scan record.
 */
using System.Diagnostics;
using System;
using System.Xml.Serialization;


namespace Scanner.WebService
{

	/// <summary>
	///  Enable/Disable scanner port
	/// </summary>
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://localhost/ScannerWebService")]
	public class ScannerPortScanCommand : ScannerPortCommand
	{
		public bool m_isEnabled;

		public override int nCommandType
		{
			get { return (int) Type.ScannerPortScan;}
			set { base.nCommandType = value;}
		}

		public override void Execute(ScannerProxy scanner) 
		{
            m_completionStatus = Status.Invalid;
			// Converting ports numbers to 0 based
			--m_number;

			if (m_isEnabled) 
			{
				// While another port scan is active, the status stays Invalid and PortScan is left
				// as it is.
				if (scanner.PortScan == null)
                {
                    Panel panel = scanner.GetPanel(m_scannerPortType, m_number);
                    if (panel != null)
                    {
                        if (panel.IsAttached)
                        {
                            m_completionStatus = Status.Failed;
                        }
                        else
                        {
                            m_completionStatus = Status.Succeeded;
                        }
                    }
                    else
                    {
                        scanner.ChangeWoLedStatus(m_scannerPortType, m_number, m_isEnabled, true);
                        m_completionStatus = Status.Succeeded;
                    }
                }
                if (m_completionStatus == Status.Succeeded)
                {
                    scanner.PortScan = new ScannerPortScan(m_scannerPortType, m_number);
                }
			}
			else 
			{
				// A stop request for a port other than the one being scanned leaves the status
				// Invalid.
				if (scanner.PortScan != null 
                    && scanner.PortScan.Type == m_scannerPortType 
                    && scanner.PortScan.Number == m_number)
				{
					scanner.PortScan = null;
					// m_isEnabled is false on this path, so the state passed is off.
					scanner.ChangeWoLedStatus(m_scannerPortType, m_number, m_isEnabled, true);
					m_completionStatus = Status.Succeeded;
				}
			}
			scanner.Push(this);
			

		}
		
		public override bool UpdateDb(Scanner.Server.Database database) 
		{
			if (m_completionStatus == Status.Succeeded)
			{
				// On success, the database result is returned.
				if (m_isEnabled) 
					return database.AddScannerPortScan(m_scannerPortType, m_number);
				return database.RemoveScannerPortScan(m_scannerPortType, m_number);
			}
			return true;
		}
	}
}
