/*
 * Always succeeds and answers with the scanner's connection type; nothing is stored.
 */
namespace Scanner.WebService
{
	using System.Diagnostics;
	using System;
	using System.Xml.Serialization;

    [System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://localhost/ScannerWebService")]
	public class GetScannerConnectTypeCommand : ScannerCommand
	{
		public override int nCommandType
		{
			get { return (int) Type.GetScannerConnectType;}
			set { base.nCommandType = value;}
		}
		
		public override void Execute(ScannerProxy scanner) 
		{
			m_completionStatus = Status.Succeeded;
			scanner.Push(this);

			// The command itself is pushed first, followed by a ScannerConnectTypeReport that
			// carries scanner.ScannerType.
			scanner.Push(new ScannerConnectTypeReport(scanner.ScannerType));
		}
		
		public override bool UpdateDb(Scanner.Server.Database database) 
		{
			// There is no database state to change.
			return true;
		}
	}
}
