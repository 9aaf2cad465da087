/*
 * Scenario commands that each take one P2P-related reading from the hardware abstraction and
 * append a line of HTML text to msg. The CC P2P command reads a test result and an ADC value. The
 * four PC+P2P commands cover PP and CC panels, at Low or High, chosen by the boolean passed to
 * getPpPanelPCP2P or getCcPanelPCP2P (false for Low, true for High). Each Execute returns true
 * when the hardware call succeeds, and otherwise appends an error line and returns false. Output
 * builds up across commands because msg is passed by ref and appended to, not replaced.
 */
using System;

namespace Scanner.Console.Scenario
{
    /// <summary>
    /// Get CC Panel P2P from HW
    /// </summary>
    public class GetCcP2P : ScenarioCommand
    {

        internal override bool Execute(Hardware.HardwareAbstractionInterface hardware, ref string msg)
        {
            Hardware.TestResult result;
            int adcVal;
            // The bool from the hardware call decides success; result and adcVal are read only
            // when it returns true.
            if (hardware.getCcPanelP2P(out result, out adcVal))
            {
                // Each line ends with <br/>, so the output of several commands joins into one HTML
                // text.
                msg += "Get CC P2P: " + result + " ADC: " + adcVal + "<br/>";
                return true;
            }
            msg += "Error executing Get CC P2P<br/>";
            return false;
        }
    }

    /// <summary>
    /// Get PP panel PC+P2P value for Low
    /// </summary>
    public class GetPpPCP2PLow : ScenarioCommand
    {
        internal override bool Execute(Hardware.HardwareAbstractionInterface hardware, ref string msg)
        {
            Hardware.TestResult result;
            int adcVal;
            // false selects Low; GetPpPCP2PHigh passes true.
            if (hardware.getPpPanelPCP2P(out result, false, out adcVal))
            {
                // Only the ADC value goes into the message; the TestResult is not shown.
                msg += "Get PP PC+P2P Low: " + " ADC: " + adcVal + "<br/>";
                return true;
            }
            msg += "Error executing Get PP PC+P2P Low<br/>";
            return false;
        }
    }

    /// <summary>
    /// Get CC panel PC+P2P value for Low
    /// </summary>
    public class GetCcPCP2PLow : ScenarioCommand
    {
        internal override bool Execute(Hardware.HardwareAbstractionInterface hardware, ref string msg)
        {
            Hardware.TestResult result;
            int adcVal;
            // false selects Low; GetCcPCP2PHigh passes true.
            if (hardware.getCcPanelPCP2P(out result, false, out adcVal))
            {
                msg += "Get CC PC+P2P Low: " + " ADC: " + adcVal + "<br/>";
                return true;
            }
            msg += "Error executing Get CC PC+P2P Low<br/>";
            return false;
        }
    }

    /// <summary>
    /// Same as GetPpPCP2PLow but passes true, reading the PP panel PC+P2P value for High.
    /// </summary>
    public class GetPpPCP2PHigh : ScenarioCommand
    {
        internal override bool Execute(Hardware.HardwareAbstractionInterface hardware, ref string msg)
        {
            Hardware.TestResult result;
            int adcVal;
            if (hardware.getPpPanelPCP2P(out result, true, out adcVal))
            {
                msg += "Get PP PC+P2P High: " + " ADC: " + adcVal + "<br/>";
                return true;
            }
            msg += "Error executing Get PP PC+P2P High<br/>";
            return false;
        }
    }

    /// <summary>
    /// Same as GetCcPCP2PLow but passes true, reading the CC panel PC+P2P value for High.
    /// </summary>
    public class GetCcPCP2PHigh : ScenarioCommand
    {
        internal override bool Execute(Hardware.HardwareAbstractionInterface hardware, ref string msg)
        {
            Hardware.TestResult result;
            int adcVal;
            if (hardware.getCcPanelPCP2P(out result, true, out adcVal))
            {
                msg += "Get CC PC+P2P High: " + " ADC: " + adcVal + "<br/>";
                return true;
            }
            msg += "Error executing Get CC PC+P2P High<br/>";
            return false;
        }
    }
}
