/*
 * Represents one pending patch cord job between a PP port and a CC port of a scanner.
 * CreateWorkOrder runs the private constructor, which checks the scanner, panels and ports and
 * throws CompletedWOException when the requested connect or disconnect already holds, or
 * InvalidWOException when the order cannot apply. It refuses a scanner that already holds an
 * order. An accepted order lights both port LEDs. CheckPCCompletion detaches it from the scanner
 * when a matching cord event arrives. Full-disconnect orders also listen to both connectors'
 * disconnect events and push a report once both are free. ClearWorkOrder turns the LEDs off and
 * removes those listeners.
 */
using System;

namespace Scanner
{
    public class PatchCordWorkOrder
    {
        private PatchCordSupportPort m_ppPort;
        private PatchCordSupportPort m_ccPort;
        private bool m_isConnect;
        private int m_id;
        private bool m_isFullDisconnect;
        private ScannerProxy m_scanner;

        public PatchCordSupportPort PpPort { get { return m_ppPort; } }
        public PatchCordSupportPort CcPort { get { return m_ccPort; } }
        public byte PpPanelNumber { get { return m_ppPort.panel.Number; } }
        public byte CcPanelNumber { get { return m_ccPort.panel.Number; } }
        public byte PpPortNumber { get { return m_ppPort.Number; } }
        public byte CcPortNumber { get { return m_ccPort.Number; } }
        public bool IsConnect { get { return m_isConnect; } }
        public int Id { get { return m_id; } }

        /// <summary>
        /// Returns true with isCompleted false when a new order is stored on the scanner. It
        /// returns true with isCompleted true when the request was already satisfied, and nothing
        /// is stored then. It returns false for invalid requests and for any other exception,
        /// including a thread abort.
        /// </summary>
        public static bool CreateWorkOrder(ScannerProxy scanner, byte ppPanelNumber, byte ppPortNumber, byte ccPanelNumber, byte ccPortNumber, 
            bool isConnect, bool isFullDisconnect, int id, out bool isCompleted)
        {
            isCompleted = false;
            try
            {
                // The scanner property is assigned only if the constructor returns, so a throwing
                // constructor leaves the scanner's current order untouched.
                scanner.PatchCordWorkOrder = new PatchCordWorkOrder(scanner, ppPanelNumber, ppPortNumber, ccPanelNumber, ccPortNumber,
                    isConnect, isFullDisconnect, id);
                return true;
            }
            catch (System.Threading.ThreadAbortException) { return false; }
            catch (CompletedWOException)
            {
                isCompleted = true;
                return true;
            }
            catch (InvalidWOException)
            {
                return false;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        private PatchCordWorkOrder(ScannerProxy scanner, byte ppPanelNumber, byte ppPortNumber, byte ccPanelNumber, byte ccPortNumber,
            bool isConnect, bool isFullDisconnect, int id)
        {
            // The scanner must exist, hold no order yet and not be of InterConnect type.
            if (scanner == null || scanner.PatchCordWorkOrder != null || scanner.ScannerType == Scanner.WebService.ConnectType.InterConnect)
                throw new InvalidWOException();

            Panel ppPanel = scanner.GetPanel(Scanner.WebService.ScannerPortType.PP, ppPanelNumber);
            Panel ccPanel = scanner.GetPanel(Scanner.WebService.ScannerPortType.CC, ccPanelNumber);
            if (ppPanel == null || ppPanel.ConnectType == Scanner.WebService.ConnectType.InterConnect || !ppPanel.IsAttached ||
                ccPanel == null || ccPanel.ConnectType == Scanner.WebService.ConnectType.InterConnect || !ccPanel.IsAttached)
                throw new InvalidWOException();

            // Both panels must report the same HWType.
            if (ppPanel.HWType != ccPanel.HWType)
                throw new InvalidWOException();

            // A port that is not a PatchCordSupportPort makes the cast throw, and CreateWorkOrder
            // turns that into false.
            PatchCordSupportPort ppPort = (PatchCordSupportPort)ppPanel.GetPort(ppPortNumber);
            PatchCordSupportPort ccPort = (PatchCordSupportPort)ccPanel.GetPort(ccPortNumber);

            if (isConnect)
            {
                // Connect case: if these two ports are already joined, the cord is added to the
                // design and the order counts as completed.
                PatchCord pc = ppPort.GetConnectedPatchCordToPort(ccPort);
                if (pc != null)
                {
                    pc.AddToDesign();
                    throw new CompletedWOException();
                }

                // The connect is rejected when either port already has a physical cord or a
                // designed cord.
                if (ppPort.ConnectedPatchCordsNum > 0 || ccPort.ConnectedPatchCordsNum > 0 ||
                   ppPort.GetDesignedPatchCord() != null || ccPort.GetDesignedPatchCord() != null )
                {
                    throw new InvalidWOException();
                }
            }
            else
            {
                // A full disconnect needs port-use scanning on both panels.
                if (isFullDisconnect)
                {
                    if (!ppPanel.SupportsPortUseScan() || !ccPanel.SupportsPortUseScan()) 
                        throw new InvalidWOException();
                }

                PatchCord pc = ppPort.GetConnectedPatchCordToPort(ccPort);
                if (pc == null)
                {
                    // The && binds tighter than ||. The order therefore completes when no cord
                    // joins the pair and either this is not a full disconnect or both connectors
                    // are already free. A designed cord is removed only if it pairs exactly these
                    // two ports.
                    if (!isFullDisconnect || !((IConnectorPort)ppPort).PortConnector.IsConnected && !((IConnectorPort)ccPort).PortConnector.IsConnected)
                    {
                        pc = ppPort.GetDesignedPatchCord();
                        if (pc != null && pc.CcPort == ccPort)
                        {
                            pc.RemoveFromDesign();
                        }
                        throw new CompletedWOException();
                    }
                }

                // These subscriptions stay active until ClearWorkOrder removes them.
                if (isFullDisconnect)
                {
                    ((IConnectorPort)ppPort).PortConnector.m_disconnectedEvent += UpdatePortDisconnected;
                    ((IConnectorPort)ccPort).PortConnector.m_disconnectedEvent += UpdatePortDisconnected;
                }
            }
            
            m_ppPort = ppPort;
            m_ccPort = ccPort;
            m_scanner = scanner;
            m_isConnect = isConnect;
            m_isFullDisconnect = isFullDisconnect;
            m_id = id;
            // LEDs are lit only after every check has passed.
            SetLeds(true);
        }

        /// <summary>
        /// oldPort and newPort are compared with and used as panel numbers. When the order's panel
        /// of the given type moves, the old port's LED goes off and the LCD shows a close event.
        /// The same port number on the new panel is then taken, lit and announced as created.
        /// Because PpPortNumber and CcPortNumber are read before the reassignment, the port number
        /// carries over.
        /// </summary>
        public void MovePanelUpdate(Scanner.WebService.ScannerPortType scannerPortType, byte oldPort, byte newPort)
        {
            if (scannerPortType == Scanner.WebService.ScannerPortType.PP)
            {
                if (PpPanelNumber == oldPort)
                {
                    m_ppPort.SetPortLed(false, true);
                    Scanner.PanelLCD.PanelLCDController.Instance.ShowInfo(Scanner.PanelLCD.PanelLCDController.ScanEvent.PatchCordWoClosed, m_ppPort.panel);
                    m_ppPort = (PatchCordSupportPort)m_scanner.GetPanel(scannerPortType, newPort).GetPort(PpPortNumber);
                    m_ppPort.SetPortLed(true, true);
                    Scanner.PanelLCD.PanelLCDController.Instance.ShowInfo(Scanner.PanelLCD.PanelLCDController.ScanEvent.PatchCordWoCreated, m_ppPort.panel);
                }
            }
            else
            {
                if (CcPanelNumber == oldPort)
                {
                    m_ccPort.SetPortLed(false, true);
                    Scanner.PanelLCD.PanelLCDController.Instance.ShowInfo(Scanner.PanelLCD.PanelLCDController.ScanEvent.PatchCordWoClosed, m_ccPort.panel);
                    m_ccPort = (PatchCordSupportPort)m_scanner.GetPanel(scannerPortType, newPort).GetPort(CcPortNumber);
                    m_ccPort.SetPortLed(true, true);
                    Scanner.PanelLCD.PanelLCDController.Instance.ShowInfo(Scanner.PanelLCD.PanelLCDController.ScanEvent.PatchCordWoCreated, m_ccPort.panel);
                }
            }
        }

        /// <summary>
        /// Both LEDs are always set with a second argument of true.
        /// </summary>
        public void SetLeds(bool isOn)
        {
            m_ppPort.SetPortLed(isOn, true);
            m_ccPort.SetPortLed(isOn, true);
        }

        /// <summary>
        /// Returns m_id only when the event names exactly this order's ports and direction;
        /// otherwise it returns -1. disconnectPC ends false only for a connect event on valid ports
        /// that does not match. Example: for an order to connect PP port 1 with CC port 1, a
        /// connect of PP port 1 with CC port 2 gives -1 and false.
        /// </summary>
        public int CheckPCCompletion(bool isConnected, PatchCordSupportPort ppPort, PatchCordSupportPort ccPort, out bool disconnectPC)
        {
            disconnectPC = true;
            if (ppPort == null || ccPort == null ||
                ppPort.Type != Scanner.WebService.ScannerPortType.PP || ccPort.Type != Scanner.WebService.ScannerPortType.CC)
                return -1;

            if (m_ppPort == ppPort && m_ccPort == ccPort && m_isConnect == isConnected)
            {
                // Detaches the order from the scanner but leaves the LEDs and listeners to
                // ClearWorkOrder.
                m_scanner.PatchCordWorkOrder = null;
                return m_id;
            }
            else if (!isConnected)
            {
                disconnectPC = true;
                return -1;
            }
            disconnectPC = false;
            return -1;
        }

        /// <summary>
        /// Runs for each connector disconnect. It acts only for full-disconnect orders when no cord
        /// joins the pair and the other port's connector is already free, so the second of the two
        /// ports to be freed triggers the report.
        /// </summary>
        private void UpdatePortDisconnected(PortConnector connector)
        {
            if (connector == null) return;
            if (!m_isConnect && m_isFullDisconnect && !connector.IsConnected && m_ppPort.GetConnectedPatchCordToPort(m_ccPort) == null)
            {
                if ((connector.Port == m_ppPort && !((IConnectorPort)m_ccPort).PortConnector.IsConnected) ||
                    (connector.Port == m_ccPort && !((IConnectorPort)m_ppPort).PortConnector.IsConnected) )
                {
                    PatchCord pc = m_ppPort.GetDesignedPatchCord();
                    if (pc != null && pc.CcPort == m_ccPort)
                    {
                        pc.RemoveFromDesign();
                    }
                    // The report carries this order's panel and port numbers and its id.
                    m_scanner.Push(new Scanner.WebService.PatchcordReport(PpPanelNumber, PpPortNumber, CcPanelNumber, CcPortNumber,
                        false, false, m_id, false));
                }
            }
        }

        /// <summary>
        /// The type checks guard the casts. Removing a handler that was never added, as in connect
        /// orders, has no effect.
        /// </summary>
        public void ClearWorkOrder()
        {
            SetLeds(false);
            if (m_ppPort is IConnectorPort)
                ((IConnectorPort)m_ppPort).PortConnector.m_disconnectedEvent -= UpdatePortDisconnected;
            if (m_ccPort is IConnectorPort)
                ((IConnectorPort)m_ccPort).PortConnector.m_disconnectedEvent -= UpdatePortDisconnected;
        }

        /// <summary>
        /// Used only to signal from the constructor to CreateWorkOrder that the request already
        /// holds.
        /// </summary>
        private class CompletedWOException: System.Exception
        {
            public CompletedWOException() { }
        }

        private class InvalidWOException: System.Exception
        {
            public InvalidWOException() { }
        }
    }
}
