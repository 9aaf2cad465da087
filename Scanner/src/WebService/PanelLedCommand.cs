namespace Scanner.WebService
{

	using System.Diagnostics;
	using System;
	using System.Xml.Serialization;

	/// <summary>
	/// Toggle the LED in the specified panel on the scanner
	/// </summary>
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://localhost/ScannerWebService")]
	public class PanelLedCommand : ScannerPortCommand
	{
		public bool m_ledState;
		
		public override int nCommandType
		{
			get { return (int) Type.PanelLed;}
			set { base.nCommandType = value;}
		}
		
		public override void Execute(ScannerProxy scanner) 
		{
			// A value of 0 wraps to 255 and then fails the panel-count check, leaving the status
			// Invalid.
			--m_number;	// LEDs index is 0 based
			m_completionStatus = Status.Invalid;
			if (m_number < ScannerProxy.NUMBER_OF_PANELS)
			{
				if(scanner.HardwareState.setPanelLed(m_ledState,m_scannerPortType,m_number))
				    m_completionStatus = Status.Succeeded;
                else
					m_completionStatus = Status.Failed;
			}
			scanner.Push(this);
		}
		
		public override bool UpdateDb(Scanner.Server.Database database) 
		{
			// LED state is not stored in the database.
			return true; // not update DB, not nedded
		}

	}
}
