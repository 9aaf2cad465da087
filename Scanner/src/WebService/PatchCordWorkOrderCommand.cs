/*
 * Creates a patch-cord work order between a PP port and a CC port. Execute turns the four port
 * numbers into 0-based values, calls PatchCordWorkOrder.CreateWorkOrder, and sets Succeeded or
 * Failed from its result. It pushes itself and then, when CreateWorkOrder sets shouldReport, also
 * pushes a PatchcordReport. UpdateDb stores the order only on success.
 */
using System.Diagnostics;
using System;
using System.Xml.Serialization;

namespace Scanner.WebService
{
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://localhost/ScannerWebService")]
	public class PatchCordWorkOrderCommand : PatchCordCommand
	{
		public bool m_isConnect;
		/// <summary>
		/// Passed unchanged to the work order, the report and the database record.
		/// </summary>
		public int m_id;
		public bool m_isFullDisconnect;
		
		public override int nCommandType
		{
			get { return (int) Type.PatchCordWorkOrder;}
			set { base.nCommandType = value;}
		}

		public override void Execute(ScannerProxy scanner) 
		{
			//Converting ports numbers to 0 based
			m_scannerPpPort--;
			m_panelPpPort--;
			m_scannerCcPort--;
			m_panelCcPort--;

			m_completionStatus = Status.Invalid;
			bool shouldReport;
			if (PatchCordWorkOrder.CreateWorkOrder(scanner, m_scannerPpPort, m_panelPpPort ,
				m_scannerCcPort, m_panelCcPort, m_isConnect, m_isFullDisconnect, m_id, out shouldReport))
			{
				m_completionStatus = Status.Succeeded;
			} else {
				m_completionStatus = Status.Failed;
			}

			scanner.Push(this);
			// The report is pushed after the command, so the acknowledgement comes first.
			if (shouldReport) {
				scanner.Push(new PatchcordReport(m_scannerPpPort, m_panelPpPort, 
					m_scannerCcPort, m_panelCcPort, m_isConnect, m_isConnect, m_id, false));
			}
		}


		public override bool UpdateDb(Scanner.Server.Database database) 
		{
			if (m_completionStatus != Status.Succeeded)
				return true;
			// A connect is stored as byte 1 and a disconnect as 0; the database result is
			// returned.
			return database.addPatchCordWorkOrder(m_scannerPpPort, m_panelPpPort, 
				m_scannerCcPort, m_panelCcPort, (byte) (m_isConnect ? 1 : 0) , m_isFullDisconnect, m_id);
		}
	}
}
