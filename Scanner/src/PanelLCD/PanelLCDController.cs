using Scanner.WebService;
using Scanner.Util;
using System;
#if CF2_0
using System.Windows.Forms;
using DataAccess.CF_DA;
using System.Data.SqlClient;
#endif

namespace Scanner.PanelLCD
{
    /// <summary>
    /// Based on http://www.dofactory.com/Patterns/PatternSingleton.aspx
    /// </summary>
    class PanelLCDController
    {
        #region Members

        private static PanelLCDController _instance;
        private ScannerProxy _scanner;

        #endregion Members

        #region Nested enums

        public enum ScanEvent
        {
            PortLedOn,
            PortLedOff,
            PatchCordWoCreated,
            PatchCordWoClosed,
            PanelActivated,
            PanelMoved,
            PowerOn,
            Clear
        }

        #endregion Nested enums

        #region Properties

        public static PanelLCDController Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new PanelLCDController();
                }
                return _instance;
            }
        }

        #endregion Properties

        #region Constructors

        private PanelLCDController()
        {
        }

        #endregion Constructors

        /// <summary>
        /// Set the ScannerProxy object which is necessary for the ShowInfo
        /// methods.
        /// </summary>
        public ScannerProxy Scanner
        {
            set
            {
                _scanner = value;
            }
        }

        /// <summary>
        /// Shows a pre-defined message on a Panel LCD depending on the given ScanEvent
        /// </summary>
        /// <param name="sEvent"></param>
        /// <param name="panel"></param>
        public void ShowInfo(ScanEvent sEvent, Panel panel)
        {
            // Do not send any state request to panels that does not support LCD or
            // to the network port panel
            if ((panel == null) || (!panel.SupportsLCD()))
            {
                return;
            }

            if (_scanner == null)
            {
                // Cannot proceed to send LCD messages
                return;
            }

            string brandID;

            // Configure to display a message depending on the scan event.
            switch (sEvent)
            {
                case ScanEvent.PortLedOn:
                    _scanner.HardwareState.PanelLcd_ShowPanelPort(panel.m_type, panel.m_number);
                    break;
                case ScanEvent.PortLedOff:
                    _scanner.HardwareState.PanelLcd_EraseLcd(panel.m_type, panel.m_number);
                    break;
                case ScanEvent.PatchCordWoCreated:
                    _scanner.HardwareState.PanelLcd_ShowWoPort(panel.m_type, panel.m_number);
                    break;
                case ScanEvent.PatchCordWoClosed:
                    _scanner.HardwareState.PanelLcd_EraseLcd(panel.m_type, panel.m_number);
                    break;
                case ScanEvent.PanelActivated:
                    _scanner.HardwareState.PanelLcd_ShowPanelInfo(panel.m_type, panel.m_number);
                    break;
                case ScanEvent.PanelMoved:
                    _scanner.HardwareState.PanelLcd_ShowPanelInfo(panel.m_type, panel.m_number);
                    break;
                case ScanEvent.PowerOn:
                    try
                    {
                        if (BrandConfiguration.Instance.TryGetValue("BRAND_ID", out brandID))
                        {
                            _scanner.HardwareState.PanelLcd_ShowLogo(panel.m_type, panel.m_number, Convert.ToByte(brandID));
                        }
                    }
                    catch (Exception)
                    {
                        // Dont let this stop the scanner if anything goes wrong
                    }
                    break;
                case ScanEvent.Clear:
                    _scanner.HardwareState.PanelLcd_EraseLcd(panel.m_type, panel.m_number);
                    break;
            }
        }

        /// <summary>
        /// Shows a pre-defined message on a Panel LCD depending on the given ScanEvent
        /// </summary>
        /// <param name="sEvent"></param>
        /// <param name="portType"></param>
        /// <param name="panelNum"></param>
        public void ShowInfo(ScanEvent sEvent, ScannerPortType portType, byte panelNum)
        {
            if (_scanner == null)
            {
                return;
            }
            
            // Show the info on LCD
            ShowInfo(sEvent, _scanner.GetPanel(portType, panelNum));
        }
    }
}
