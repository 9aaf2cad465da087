/*
 * Command objects for a scripted hardware test scenario, read from XML. Each XmlInclude names a
 * concrete subclass so the serializer can rebuild a mixed list from its type attributes, and each
 * command's settings arrive as XML attributes. Execute gets the hardware interface and a shared
 * message string, appends an HTML fragment ending in <br/>, and returns false when its hardware
 * call fails so the caller can stop the sequence. Select and Set commands append a label and then
 * "Passed" or "Failed", while Get commands append either the reading or an error line.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using Scanner.Hardware;
using Scanner.WebService;

namespace Scanner.Console.Scenario
{
    /// <summary>
    /// A concrete command type has to be listed here, or deserializing an element of that type
    /// fails.
    /// </summary>
    [XmlInclude(typeof(Delay)), XmlInclude(typeof(SelectPpPanel)), XmlInclude(typeof(SelectCcPanel)), XmlInclude(typeof(SelectPpPort)),
     XmlInclude(typeof(SelectCcPort)), XmlInclude(typeof(SetPp)), XmlInclude(typeof(SetCc)), XmlInclude(typeof(SetScanner)),
     XmlInclude(typeof(GetPp)), XmlInclude(typeof(GetCc)), XmlInclude(typeof(GetScanner)), XmlInclude(typeof(GetPpP2P)),
     XmlInclude(typeof(GetCcP2P)), XmlInclude(typeof(GetPpPCP2PLow)), XmlInclude(typeof(GetCcPCP2PLow)),
     XmlInclude(typeof(GetPpPCP2PHigh)), XmlInclude(typeof(GetCcPCP2PHigh))]
    public abstract class ScenarioCommand
    {
        /* Return true to continue processing commands */
        internal abstract bool Execute(HardwareAbstractionInterface hardware, ref string msg);
    }

    /// <summary>
    /// Pauses the scenario and adds nothing to the message; it has no failure path, so it always
    /// continues.
    /// </summary>
    public class Delay : ScenarioCommand
    {
        /// <summary>
        /// Milliseconds to wait, so msec="500" pauses half a second.
        /// </summary>
        [XmlAttribute]
        public int msec;

        internal override bool Execute(HardwareAbstractionInterface hardware, ref string msg)
        {
            // Uses the static delay on the implementation class rather than the hardware argument.
            HardwareAbstractionLayerImpl.Delay(msec);
            return true;
        }
    }

    /// <summary>
    /// Selects one PP panel by number; with port 2 a success appends "Select PP Panel 2:
    /// Passed&lt;br/&gt;".
    /// </summary>
    public class SelectPpPanel : ScenarioCommand
    {
        [XmlAttribute]
        public byte port;

        internal override bool Execute(HardwareAbstractionInterface hardware, ref string msg)
        {
            // The label goes in before the call so that the result word follows it on the same
            // line.
            msg += "Select PP Panel " + port + ": ";
            if (hardware.selectPpPanel(port) == false)
            {
                msg += "Failed<br/>";
                return false;
            }
            else
            {
                msg += "Passed<br/>";
            }
            return true;
        }
    }

    public class SelectCcPanel : ScenarioCommand
    {
        [XmlAttribute]
        public byte port;

        internal override bool Execute(HardwareAbstractionInterface hardware, ref string msg)
        {
            msg += "Select CC Panel " + port + ": ";
            if (hardware.selectCcPanel(port) == false)
            {
                msg += "Failed<br/>";
                return false;
            }
            else
            {
                msg += "Passed<br/>";
            }
            return true;
        }
    }

    /// <summary>
    /// Selects two PP ports; with port1 3 and port2 5 the message starts "Select PP Ports:
    /// 3-&lt;pair1&gt; 5-&lt;pair2&gt;: ".
    /// </summary>
    public class SelectPpPort : ScenarioCommand
    {
        [XmlAttribute]
        public byte port1;
        [XmlAttribute]
        public PairType pair1;
        [XmlAttribute]
        public byte port2;
        [XmlAttribute]
        public PairType pair2;

        internal override bool Execute(HardwareAbstractionInterface hardware, ref string msg)
        {
            msg += "Select PP Ports: " + port1 + "-" + pair1 + " " + port2 + "-" + pair2 + ": ";
            if (hardware.selectPpPorts(port1, port2, pair1) == false)
            {
                msg += "Failed<br/>";
                return false;
            }
            else
            {
                msg += "Passed<br/>";
            }
            return true;
        }
    }

    /// <summary>
    /// Same shape as SelectPpPort, but for the CC side through selectCcPorts.
    /// </summary>
    public class SelectCcPort : ScenarioCommand
    {
        [XmlAttribute]
        public byte port1;
        [XmlAttribute]
        public PairType pair1;
        [XmlAttribute]
        public byte port2;
        [XmlAttribute]
        public PairType pair2;

        internal override bool Execute(HardwareAbstractionInterface hardware, ref string msg)
        {
            msg += "Select CC Ports: " + port1 + "-" + pair1 + " " + port2 + "-" + pair2 + ": ";
            if (hardware.selectCcPorts(port1, port2, pair1) == false)
            {
                msg += "Failed<br/>";
                return false;
            }
            else
            {
                msg += "Passed<br/>";
            }
            return true;
        }
    }

    /// <summary>
    /// Sets the PP panel's test mode and submode in one call; the message shows both enum names.
    /// </summary>
    public class SetPp : ScenarioCommand
    {
        [XmlAttribute]
        public TestMode mode;
        [XmlAttribute]
        public TestSubMode submode;

        internal override bool Execute(HardwareAbstractionInterface hardware, ref string msg)
        {
            msg += "Set PP Panel " + mode + " - " + submode + ": ";
            if (hardware.setPpPanel2(mode, submode) == false)
            {
                msg += "Failed<br/>";
                return false;
            }
            else
            {
                msg += "Passed<br/>";
            }
            return true;
        }
    }

    /// <summary>
    /// CC counterpart of SetPp, using setCcPanel2.
    /// </summary>
    public class SetCc : ScenarioCommand
    {
        [XmlAttribute]
        public TestMode mode;
        [XmlAttribute]
        public TestSubMode submode;

        internal override bool Execute(HardwareAbstractionInterface hardware, ref string msg)
        {
            msg += "Set CC Panel " + mode + " - " + submode + ": ";
            if (hardware.setCcPanel2(mode, submode) == false)
            {
                msg += "Failed<br/>";
                return false;
            }
            else
            {
                msg += "Passed<br/>";
            }
            return true;
        }
    }

    /// <summary>
    /// Sets the scanner's test mode and PoE mode in one call.
    /// </summary>
    public class SetScanner : ScenarioCommand
    {
        [XmlAttribute]
        public TestMode mode;
        [XmlAttribute]
        public PoeMode poe;

        internal override bool Execute(HardwareAbstractionInterface hardware, ref string msg)
        {
            msg += "Set Scanner " + mode + " PoE: " + poe + ": ";
            if (hardware.setScanner(mode, poe) == false)
            {
                msg += "Failed<br/>";
                return false;
            }
            else
            {
                msg += "Passed<br/>";
            }
            return true;
        }
    }

    /// <summary>
    /// Reads the PP panel result; on success the TestResult is printed, as in "Get PP:
    /// &lt;result&gt;&lt;br/&gt;".
    /// </summary>
    public class GetPp : ScenarioCommand
    {
        internal override bool Execute(HardwareAbstractionInterface hardware, ref string msg)
        {
            TestResult res;
            // False here means the reading could not be taken at all; a successful call whose
            // TestResult is a failing result still lets the scenario continue.
            if (hardware.getPpPanel(out res) == false)
            {
                msg += "Error executing Get PP<br/>";
                return false;
            }
            else
            {
                msg += "Get PP: " + res + "<br/>";
            }
            return true;
        }
    }

    public class GetCc : ScenarioCommand
    {
        internal override bool Execute(HardwareAbstractionInterface hardware, ref string msg)
        {
            TestResult res;
            if (hardware.getCcPanel(out res) == false)
            {
                msg += "Error executing Get CC<br/>";
                return false;
            }
            else
            {
                msg += "Get CC: " + res + "<br/>";
            }
            return true;
        }
    }

    /// <summary>
    /// Same pattern as GetPp, reading the scanner's own result.
    /// </summary>
    public class GetScanner : ScenarioCommand
    {
        internal override bool Execute(HardwareAbstractionInterface hardware, ref string msg)
        {
            TestResult res;
            if (hardware.getScanner(out res) == false)
            {
                msg += "Error executing Get Scanner<br/>";
                return false;
            }
            else
            {
                msg += "Get Scanner: " + res + "<br/>";
            }
            return true;
        }
    }

    /// <summary>
    /// Like GetPp, but also prints the ADC value returned with the result; a reading of 512 adds "
    /// ADC: 512" after the result.
    /// </summary>
    public class GetPpP2P : ScenarioCommand
    {
        internal override bool Execute(HardwareAbstractionInterface hardware, ref string msg)
        {
            TestResult res;
            int adcValue;
            if (hardware.getPpPanelP2P(out res, out adcValue) == false)
            {
                msg += "Error executing Get PP P2P<br/>";
                return false;
            }
            else
            {
                msg += "Get PP P2P: " + res + " ADC: " + adcValue + "<br/>";
            }
            return true;
        }
    }
}
