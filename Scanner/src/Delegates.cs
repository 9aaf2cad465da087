/*
 * Declares the callback signatures for connection state, panel connection, patch cord, port
 * disconnect and scanner action events.
 */
using System;

namespace Scanner
{
    public delegate void ConnectionStateUpdated(object obj);

    public delegate void PanelConnected();

    public delegate void PatchCordDeleted(PatchCord pc);

    public delegate void PatchCordEvent(object sender, EventArgs e);

    public delegate void PortDisonnected(PortConnector connector);

    public delegate void ScannerActionHandler(ScannerProxy scanner, ScannerAction action);
}
