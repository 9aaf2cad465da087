/*
 * Requests a panel scan by setting the PanelScan flag in scanner.CustomScan, but only while the
 * scanner state is the Typical algorithm; in any other state the command reports Invalid. The flag
 * is OR'ed in, so other pending custom scan flags stay set. UpdateDb has nothing to store.
 */
namespace Scanner.WebService
{
	using System.Diagnostics;
	using System;
	using System.Xml.Serialization;

	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://localhost/ScannerWebService")]
	public class PanelScanCommand : ScannerCommand
	{
		public override int nCommandType
		{
			get { return (int) Type.PanelScan;}
			set { base.nCommandType = value;}
		}
		
		public override void Execute(ScannerProxy scanner) 
		{
			m_completionStatus = Status.Invalid;
			if (scanner.State == Algorithm.AlgorithmManager.Algorithms.Typical) {
				scanner.CustomScan |= ScannerProxy.CustomScanType.PanelScan;
				m_completionStatus = Status.Succeeded;
			}
			scanner.Push(this);
		}
		
		public override bool UpdateDb(Scanner.Server.Database database) 
		{
			return true;
		}
	}
}
