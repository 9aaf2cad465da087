/*
 * Base for commands aimed at one scanner port, which is identified by a port type and a number.
 * The XmlInclude attributes list the derived commands for the serializer.
 */
namespace Scanner.WebService
{
	using System.Diagnostics;
	using System.Xml.Serialization;

	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://localhost/ScannerWebService")]
	[System.Xml.Serialization.XmlIncludeAttribute(typeof(PanelLedCommand))]
	[System.Xml.Serialization.XmlIncludeAttribute(typeof(ScannerPortActivateCommand))]
	[System.Xml.Serialization.XmlIncludeAttribute(typeof(PoeModeCommand))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RescanPanelPatchCordsCommand))]
	[System.Xml.Serialization.XmlIncludeAttribute(typeof(ScannerPortScanCommand))]
	[System.Xml.Serialization.XmlIncludeAttribute(typeof(SetScannerPortLedCommand))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ScannerPortAttachCommand))]
	public abstract class ScannerPortCommand : ScannerCommand
	{
	public ScannerPortType m_scannerPortType;
	/// <summary>
	/// Every subclass decrements this in Execute, so it arrives 1-based and is then used as the
	/// 0-based panel index.
	/// </summary>
	public byte m_number;

	}
}
