/*
 * Capability interfaces for ports, which expose a connector, an outlet, or a switch (a switch port
 * is also an outlet port), plus a source that yields scanner commands.
 */
namespace Scanner
{
    public interface IConnectorPort
    {
        PortConnector PortConnector { get; }
    }

    public interface IOutletPort
    {
        Outlet Outlet { get; }
    }

    public interface ISwitchPort : IOutletPort
    {
        Switch Switch { get; }
    }

    public interface IScannerCommandSource
    {
        bool GetNextScannerCommand(out Scanner.WebService.ScannerCommand cmd);
    }
}
