/*
 * Web-service command that stores the requested scanner state as the configured scanning method
 * and asks the scanner to restart.
 */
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
	public class SetScannerStateCommand : ScannerCommand
	{	
		public ScannerState m_state;
		public override int nCommandType
		{
			get
			{
				return 22;
			}
			set
			{
				base.nCommandType = value;
			}
		}
        public override void Execute(ScannerProxy scanner)
        {
            // Success is set and the command pushed before the configuration is written, so the
            // reported status does not depend on the save or the restart.
            m_completionStatus = Status.Succeeded;
            scanner.Push(this);

            Scanner.Util.Configuration.Instance.Set(Scanner.Util.Configuration.KEY_SCANNING_METHOD, m_state.ToString());
            Scanner.Util.Configuration.Instance.Save();
            Scanner.Util.StartupManager.RestartScannerIfPossible(false, false, false);            
        }
        /// <summary>
        /// Nothing is stored in the database for this command.
        /// </summary>
        public override bool UpdateDb(Database database)
        {
            return true;
        }
	}
}
