/*
 * Requests a patch-cord scan by OR-ing the PatchCordScan flag into scanner.CustomScan, but only
 * while the scanner state is the Typical algorithm. Any other state leaves the command Invalid and
 * changes nothing. No database update is needed.
 */
namespace Scanner.WebService
{
	using System.Diagnostics;
	using System;
	using System.Xml.Serialization;

	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://localhost/ScannerWebService")]
	public class PatchCordScanCommand : ScannerCommand
	{
		public override int nCommandType
		{
			get { return (int) Type.PatchCordScan;}
			set { base.nCommandType = value;}
		}
		
		public override void Execute(ScannerProxy scanner) 
		{
			m_completionStatus = Status.Invalid;
			if (scanner.State == Algorithm.AlgorithmManager.Algorithms.Typical) {
				// OR-ing keeps any other custom scan flags that are already set.
				scanner.CustomScan |= ScannerProxy.CustomScanType.PatchCordScan;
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
