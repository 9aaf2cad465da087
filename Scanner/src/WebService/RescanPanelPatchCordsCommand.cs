using System;
using System.Collections.Generic;

namespace Scanner.WebService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://localhost/ScannerWebService")]
    public class RescanPanelPatchCordsCommand : ScannerPortCommand {

        private List<PatchCord> m_missing_patchCords = new List<PatchCord>();

        public override int nCommandType {
            get { return (int)Type.RescanPanelPatchCords; }
            set { base.nCommandType = value; }
        }

        public override void Execute(ScannerProxy scanner) {
            m_completionStatus = Status.Invalid;

            // Converting panel port numbers to 0 based
            --m_number;
            
            //clear the missing pp/cc that was founded in this cycle
            m_missing_patchCords.Clear();

            Panel panel = scanner.GetPanel(m_scannerPortType, m_number);
            //check if the panel is exits and its panel supports patchcord scan (if the panel is not inter-connect)
            if (panel != null && panel.SupportsPatchCordScan()) {
                // ClearAllPC returns the cords that were removed, and UpdateDb deletes exactly
                // those from the database.
                m_missing_patchCords = panel.ClearAllPC(m_scannerPortType);
            }
            // Reports success even when the panel is missing or has no patch-cord support; the
            // list is then empty and nothing is deleted.
            m_completionStatus = Status.Succeeded;
            scanner.Push(this);
        }

        public override bool UpdateDb(Scanner.Server.Database database) {
            foreach(PatchCord p in m_missing_patchCords){
                // The database key is each cord's panel and port numbers, taken from the cord
                // itself, not from the command fields.
                database.RemovePatchcord(p.PpPort.panel.Number, p.PpPort.Number, p.CcPort.panel.Number, p.CcPort.Number);
            }
            return true;
        }
    }
}
