using Scanner.WebService;
using Scanner.Console;
using Scanner.Util;
using System.Net.NetworkInformation;
using Scanner.Algorithm;
using Scanner.Hardware;


namespace Scanner.Server.State
{
    /// <summary>
    /// This is the "normal mode" : scanner resets itself from selected state and informs the server about changes
    /// </summary>
    class TypicalState : State
    {
        /// <summary>
        /// This adds nothing to the base behaviour; Run only updates the clock and sends the MAC
        /// once.
        /// </summary>
        public TypicalState(StateMachine stateMachine)
            : base(stateMachine) { }
    }
}
