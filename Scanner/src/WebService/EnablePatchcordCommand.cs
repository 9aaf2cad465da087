/*
 * Sets IsEnabled on one patch-cord port of a cross-connect panel and saves the setting. Execute
 * turns the scanner port and panel port numbers into 0-based values, looks up the panel and port,
 * applies m_isEnabled and pushes itself. UpdateDb writes the same 0-based numbers and flag only
 * when Execute succeeded.
 */
namespace Scanner.WebService
{
	using System.Diagnostics;
	using System;
	using System.Xml.Serialization;

	/// <summary>
	///  Enable/Disable patchcord
	/// </summary>
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://localhost/ScannerWebService")]
	public class EnablePatchcordCommand : PanelPortCommand
	{
		public bool m_isEnabled;
		
		public override int nCommandType
		{
			get { return (int) Type.EnablePatchcord;}
			set { base.nCommandType = value;}
		}

		public override void Execute(ScannerProxy scanner) 
		{
			m_completionStatus = Status.Invalid;
			// Converting ports numbers to 0 based
			--m_scannerPortNum;
			--m_panelPortNum;

			Panel panel = scanner.GetPanel(m_scannerPortType, m_scannerPortNum);
			// A missing panel or one that is not cross-connect leaves the status Invalid.
			if (panel != null && panel.ConnectType == ConnectType.CrossConnect) {
				// A missing or unsuitable port leaves the status Invalid.
				PatchCordSupportPort port = panel.GetPort(m_panelPortNum) as PatchCordSupportPort;
				if (port != null) {
					port.IsEnabled = m_isEnabled;
					m_completionStatus = Status.Succeeded;
				}
			}
			scanner.Push(this);
		}

		public override bool UpdateDb(Scanner.Server.Database database) 
		{
			if (m_completionStatus == Status.Succeeded) {
				database.UpdatePatchcordPort(m_scannerPortType, m_scannerPortNum, m_panelPortNum,m_isEnabled);
			}
			// Reports true whether or not it wrote, and ignores the result of the database call.
			return true;
		}
	}
}
