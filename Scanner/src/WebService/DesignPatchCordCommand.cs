/*
 * Marks or unmarks a patch cord between a PP panel port and a CC panel port as part of the design,
 * then records the change in the database. Execute first turns the four received port numbers into
 * 0-based values. It then requires both panels to be cross-connect and to support patch-cord
 * scanning, sets m_completionStatus, and pushes the command to the scanner. UpdateDb reads the
 * 0-based numbers and the m_isRemove flag that Execute leaves, so it depends on Execute having
 * run.
 */
namespace Scanner.WebService
{
	using System.Diagnostics;
	using System;
	using System.Xml.Serialization;

	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://localhost/ScannerWebService")]
	public class DesignPatchCordCommand : PatchCordCommand
	{
		/// <summary>
		/// True adds the cord now connected between the two ports to the design; false takes the PP
		/// port's designed cord out of it.
		/// </summary>
		public bool m_isDesigned;
		/// <summary>
		/// Set by Execute when a cord taken out of the design is no longer physically connected,
		/// which makes UpdateDb delete the cord record instead of updating its design flag.
		/// </summary>
		private bool m_isRemove;
		
		public override int nCommandType
		{
			get { return (int) Type.DesignPatchcord;}
			set { base.nCommandType = value;}
		}

		public override void Execute(ScannerProxy scanner) 
		{
			//Converting ports numbers to 0 based
			m_scannerPpPort--;
			m_panelPpPort--;
			m_scannerCcPort--;
			m_panelCcPort--;

			// Stays Invalid whenever a panel, port or matching cord is not found.
			m_completionStatus = Status.Invalid;
			Panel ppPanel = scanner.GetPanel(ScannerPortType.PP, m_scannerPpPort);
			Panel ccPanel = scanner.GetPanel(ScannerPortType.CC, m_scannerCcPort);

			if (ppPanel != null && ccPanel != null
				&& ppPanel.ConnectType == ConnectType.CrossConnect && ccPanel.ConnectType == ConnectType.CrossConnect
				&& ppPanel.SupportsPatchCordScan() && ccPanel.SupportsPatchCordScan())
			{
				PatchCordSupportPort ppPort = (PatchCordSupportPort)ppPanel.GetPort(m_panelPpPort);
				PatchCordSupportPort ccPort = (PatchCordSupportPort)ccPanel.GetPort(m_panelCcPort);
				if (ppPort != null && ccPort != null) {
					if (m_isDesigned) {
						m_isRemove = false;
						PatchCord p = ppPort.GetConnectedPatchCordToPort(ccPort);
						// No cord connecting the two ports leaves Invalid; AddToDesign returning
						// false gives Failed.
						if (p != null) {
							if (p.AddToDesign()) m_completionStatus = Status.Succeeded; 
							else m_completionStatus = Status.Failed; 
						}
					} else {
						PatchCord p = ppPort.GetDesignedPatchCord();
						// The designed cord is removed only if its CC end is the requested port.
						if (p != null && p.CcPort == ccPort) {
							p.RemoveFromDesign();
							// A cord that is still connected keeps its database row, and only its
							// design flag is cleared.
							if (!p.IsConnected) m_isRemove = true;
							else m_isRemove = false;
							m_completionStatus = Status.Succeeded; 
						}
					}
				}
			}
			scanner.Push(this);
		}

		public override bool UpdateDb(Scanner.Server.Database database)
		{
			// Commands that did not succeed change nothing and report true.
			if (m_completionStatus != Status.Succeeded) return true;
			if (m_isRemove) {
				return database.RemovePatchcord(m_scannerPpPort, m_panelPpPort, m_scannerCcPort, m_panelCcPort);
			} else {
				return database.DesignPatchCord(m_scannerPpPort, m_panelPpPort, m_scannerCcPort, m_panelCcPort, m_isDesigned);
			}
		}
	}
}
