/*
 * Base for the commands that address a patch cord by both of its ends: a PP scanner port with its
 * panel port, and a CC scanner port with its panel port. The XmlInclude attributes let the
 * serializer recognise both derived commands.
 */
namespace Scanner.WebService
{
	using System.Diagnostics;
	using System.Xml.Serialization;

	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://localhost/ScannerWebService")]
	[System.Xml.Serialization.XmlIncludeAttribute(typeof(DesignPatchCordCommand))]
	[System.Xml.Serialization.XmlIncludeAttribute(typeof(PatchCordWorkOrderCommand))]
	public abstract class PatchCordCommand : ScannerCommand
	{

	/// <summary>
	/// Both subclasses decrement these in Execute, so they are received 1-based and hold 0-based
	/// values afterwards.
	/// </summary>
	public byte m_scannerPpPort;
	public byte m_panelPpPort;
	public byte m_scannerCcPort;
	public byte m_panelCcPort;

	}
}
