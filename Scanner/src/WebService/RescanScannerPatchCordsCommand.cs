/*
 * Clears every patch cord from all panels that support patch-cord scan, collecting the removed
 * cords so UpdateDb can delete each one from the database. Execute and UpdateDb share
 * m_missing_patchCords, so UpdateDb sees those cords only after Execute has run.
 */
using Scanner;
using Scanner.Server;
using Scanner.WebService;
using Scanner.Console;
using Scanner.Util;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Web.Services.Protocols;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;



namespace Scanner.WebService
{
	/// <summary>
	/// Clears all patch cords from the panels that support patch cord scan.
	/// </summary>
	/// <remarks>
	/// The cleared patch cords are removed from the db.
	/// </remarks>
	[DesignerCategory("code")]
	[XmlType(Namespace="http://localhost/ScannerWebService")]
	[DebuggerStepThrough()]
	public class RescanScannerPatchCordsCommand : ScannerCommand
	{
		public override int nCommandType
		{
			get { return 17; }
			set	{ base.nCommandType = value; }
		}

        private System.Collections.Generic.List<PatchCord> m_missing_patchCords = new System.Collections.Generic.List<PatchCord>();

		#region ScannerCommand members
		public override void Execute(ScannerProxy scanner)
		{
			m_completionStatus = Status.Invalid;

            // Emptied on every Execute so a repeated run reports only the cords that run cleared.
            m_missing_patchCords.Clear();

            // i covers the first two ScannerPortType values, cast from 0 and 1, and j every panel
            // index below NUMBER_OF_PANELS; each panel found is cleared for that port type.
            for (int i = 0; i < 2; i++)
            {
                for (byte j = 0; j < ScannerProxy.NUMBER_OF_PANELS; j++)
                {
                    Panel panel = scanner.GetPanel((ScannerPortType)i, j);
                    if (panel != null && panel.SupportsPatchCordScan())
                    {
                        List<PatchCord> missing = panel.ClearAllPC((ScannerPortType)i);
                        m_missing_patchCords.AddRange(missing);
                    }
                }
            }

			m_completionStatus = Status.Succeeded;
			scanner.Push(this);
		}

        public override bool UpdateDb(Scanner.Server.Database database)
        {
            foreach(PatchCord patchCord in m_missing_patchCords)
            {
                // Each cord is identified by its PP panel and port numbers followed by its CC
                // panel and port numbers.
                database.RemovePatchcord(patchCord.PpPort.panel.Number, patchCord.PpPort.Number, patchCord.CcPort.panel.Number, patchCord.CcPort.Number);
            }

            // Returns true whatever the individual removals return.
            return true;
        }
		#endregion
	}
}
