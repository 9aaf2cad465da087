/*
 * Calls scanner.ChangeWoLedStatus for one scanner port with the requested state, and always
 * reports success; nothing is stored.
 */
using System.Diagnostics;
using System;
using System.Xml.Serialization;

namespace Scanner.WebService
{
	/// <summary>
	///  Set Scanner port led
	/// </summary>
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://localhost/ScannerWebService")]
	public class SetScannerPortLedCommand : ScannerPortCommand
	{
		public bool m_ledState;

		public override int nCommandType
		{
			get { return (int) Type.SetScannerPortLed;}
			set { base.nCommandType = value;}
		}
 
		public override void Execute(ScannerProxy scanner) 
		{
			// Converting ports numbers to 0 based
			--m_number;
            // Passes false as the last argument, where ScannerPortScanCommand passes true.
            scanner.ChangeWoLedStatus(m_scannerPortType, m_number, m_ledState, false);
			m_completionStatus = Status.Succeeded;
			scanner.Push(this);
		}
		
		public override bool UpdateDb(Scanner.Server.Database database) 
		{
			// There is no database state to change.
			return true; 
		}
	}
}
