/*
 * Web-service command that clears the scanner's current patch-cord work order when its Id matches
 * m_id, then lets the database delete that order.
 */
using Scanner.Server;
using Scanner.Util;
using Scanner.WebService;
using Scanner.Console;
using System.Xml.Serialization;
using System.Web.Services.Protocols;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;

namespace Scanner.WebService
{
	[DebuggerStepThrough()]
	[DesignerCategory("code")]
	[XmlType(Namespace="http://localhost/ScannerWebService")]
	public class RemovePatchCordWorkOrderCommand : ScannerCommand
	{
		private bool m_wasWORemoved = false;
		public int m_id;
		
		public override int nCommandType
		{
			get
			{
				return 3;
			}
			set
			{
				base.nCommandType = value;
			}
		}

		public override void Execute(ScannerProxy scanner)
		{
			// Three outcomes: no order gives Succeeded with nothing removed; a matching Id clears
			// the order and gives Succeeded; a different Id leaves the order in place and the
			// status Invalid.
			m_completionStatus = Status.Invalid;
			
			if (scanner.PatchCordWorkOrder == null)
			{
				m_completionStatus = Status.Succeeded;
				m_wasWORemoved = false;
			}
			else if (scanner.PatchCordWorkOrder.Id == m_id)
			{
				scanner.PatchCordWorkOrder = null;
				m_completionStatus = Status.Succeeded;
				m_wasWORemoved = true;
			}

            scanner.Push(this);
		}

		public override bool UpdateDb(Database database)
		{
			// The database is touched only when the command succeeded and actually removed an
			// order; every other case returns true.
			return ((m_completionStatus != Status.Succeeded) || !m_wasWORemoved || database.RemovePatchCordWorkOrder(m_id));
		}
	}
}
