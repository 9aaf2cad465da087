/*
 * Web-service command that enables or disables the outlet at one panel port and later records that
 * state through SaveOutlet. Execute turns the 1-based port numbers it receives into 0-based ones,
 * which both the scanner lookups and SaveOutlet then use.
 */
using System;
using System.Threading;
using Scanner.Console;
using Scanner.Server;
using Scanner.WebService;
using Scanner.Util;
using System.Xml.Serialization;
using System.Web.Services.Protocols;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;

namespace Scanner.WebService
{
	[DesignerCategory("code")]
	[XmlType(Namespace="http://localhost/ScannerWebService")]
	[DebuggerStepThrough()]
	public class EnableOutletCommand : PanelPortCommand
	{	
		public bool m_isEnabled;
		
		public override int nCommandType
		{
			get
			{
				return 5;
			}
			set
			{
				base.nCommandType = value;
			}
		}

		public override void Execute(ScannerProxy scanner)
		{
			m_scannerPortNum--; // 0 based
			m_panelPortNum--; // 0 based
			// Status stays Invalid when the panel is missing, lacks outlet scan, or the port is
			// not an IOutletPort, or when an exception is thrown before success is set.
			m_completionStatus = Status.Invalid;

            IOutletPort outletPortRef = null;

			Panel panel = scanner.GetPanel(m_scannerPortType, m_scannerPortNum);
			if (panel != null && panel.SupportsOutletScan())
			{
				try
				{
                    outletPortRef = panel.GetPort(m_panelPortNum) as IOutletPort;
                    if (outletPortRef != null)
					{
                        outletPortRef.Outlet.IsEnabled = m_isEnabled;
						m_completionStatus = Status.Succeeded;
						Scanner.Console.Log.Instance.WriteLine(String.Format("Outlet {0} {1}:{2} is {3}", m_scannerPortType.ToString(), m_scannerPortNum + 1, m_panelPortNum + 1, (m_isEnabled ? "Enabled" : "Disabled")), Scanner.Console.Log.Severity.Trace);
					}
				}
				catch (ThreadAbortException)
				{
				}
				catch (Exception)
				{
				}
			}
            scanner.Push(this);

            // A fresh outlet report is sent only when enabling a port that was found; disabling
            // sends none.
            if (m_isEnabled && outletPortRef != null)
            {
                outletPortRef.Outlet.Report(false, false);
            }
		}

		public override bool UpdateDb(Database database)
		{
			// Short-circuits: a command that did not succeed returns true without touching the
			// database; otherwise the SaveOutlet result decides.
			return ((m_completionStatus != Status.Succeeded) || database.SaveOutlet(m_scannerPortType, m_scannerPortNum, m_panelPortNum, m_isEnabled));
		}
	}
}
