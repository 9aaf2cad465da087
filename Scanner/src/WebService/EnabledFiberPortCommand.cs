/*
 * Sets the enabled flag on one port connector of a fiber panel, records whether that worked, and
 * hands the command back to the scanner. UpdateDb then writes the same flag to the database only
 * after a successful Execute.
 */
namespace Scanner.WebService {
    using System.Diagnostics;
    using System.ComponentModel;
    using System.Xml.Serialization;
    using System.Web.Services;
    using System.Web.Services.Protocols;


    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://localhost/ScannerWebService")]
    public class EnabledFiberPortCommand : PanelPortCommand {

        public bool m_isEnabled; 

        public override void Execute(ScannerProxy scanner)
        {
            m_completionStatus = Status.Invalid;
			// Both numbers drop by one before lookup, and UpdateDb later uses these shifted
			// values, e.g. panel port 4 becomes 3.
			m_scannerPortNum--;
			m_panelPortNum--;

			Panel panel = scanner.GetPanel(m_scannerPortType, m_scannerPortNum);

			if (null != panel && panel.IsFiber)
				{
				Port port = panel.GetPort(m_panelPortNum);
				if (null != port && (object)port is IConnectorPort)
					{
					((IConnectorPort)(object)port).PortConnector.IsEnabled = m_isEnabled;
					m_completionStatus = Status.Succeeded;
					}
				}

			// Pushed whether or not the change succeeded.
			scanner.Push(this);
        }

        public override bool UpdateDb(Scanner.Server.Database database)
        {
            if(Status.Succeeded == m_completionStatus)
			{
				database.UpdatePortConnectorEnabled(m_scannerPortType, m_scannerPortNum, 
													m_panelPortNum, m_isEnabled);
			}
			// Reports true even when nothing was written.
			return true;
        }
    }
}
