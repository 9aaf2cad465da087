using Scanner.WebService;
using Scanner.Console;
using Scanner.Algorithm;
using Scanner.Util;
using Scanner.Hardware;

namespace Scanner.Server.State
{
    public class State
    {
        protected static int COMMUNICATE_WITH_SERVER_EVERY_SEC = 5;
        internal StateMachine _stateMachine;
        /// <summary>
        /// These flags are static, so every state shares one server-data flag and one MAC-sent
        /// flag.
        /// </summary>
        static object _doesServerHaveDataForMeLock = new object();
        static bool _doesServerHaveDataForMe = false;
        static bool _wasMacSent = false;

        internal static bool DoesServerHaveDataForMe
        {
            get
            {
                lock (_doesServerHaveDataForMeLock)
                {
                    return _doesServerHaveDataForMe;
                }
            }
            set
            {
                lock (_doesServerHaveDataForMeLock)
                {
                    _doesServerHaveDataForMe = value;
                }
            }
        }

        public State(StateMachine stateMachine) {
            _stateMachine = stateMachine;
            // InitState clears the shared static flag, so creating any state object resets it for
            // all states.
            InitState();
        }

        // This is called periodicly, when multitask module has time slice to do so
        public virtual void Run() {
            _stateMachine.m_serverModule.UpdateClock();

            // The MAC is sent again on every Run until the server accepts it, and it is never sent
            // again after that.
            if (!_wasMacSent)
            {
                bool doesServerHaveDataForMe;
                _wasMacSent = _stateMachine.m_serverModule._server.SendScannerMac(out doesServerHaveDataForMe);
                DoesServerHaveDataForMe = doesServerHaveDataForMe;
            }
        }

        protected virtual void Handle(IScannerStateReport stateReport) {
            stateReport.UpdateDb(_stateMachine.m_serverModule.Database);
        }

        // Initial values or restore after a state is interruped by another state (for instnace during installation when a server picks up and connect, and have priority)
        public void InitState() {
            DoesServerHaveDataForMe = false;
        }
    }

}
