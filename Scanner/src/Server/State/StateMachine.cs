/*
 * Keeps one instance of each server-communication state, built once and indexed by StateNum, and
 * exposes the current one through state. The machine starts in Typical, and switching through
 * stateNum re-initialises the chosen state.
 */
using Scanner.WebService;
using Scanner.Console;

namespace Scanner.Server.State
{
    public class StateMachine
    {
        /// <summary>
        /// The enum values double as array indexes, so their order must stay 0, 1, 2 and match the
        /// three slots allocated in m_states.
        /// </summary>
        public enum StateNum
        {// Used as index to m_states
            Typical,
            NewInstallation,
            ResetFromServer
        }

        internal State[] m_states;
        internal ServerModule m_serverModule;
        internal StateNum m_currentStateNum;   // saving the state for behaviour between application sessions

        public StateMachine(ServerModule serverModule) {
            m_serverModule = serverModule;
            init();
        }

        void init() {
            m_states = new State[3];
            m_states[(int)StateNum.Typical] = new TypicalState(this);
            m_states[(int)StateNum.NewInstallation] = new NewInstallationState(this);
            m_states[(int)StateNum.ResetFromServer] = new ResetFromServerState(this);

            m_currentStateNum = StateNum.Typical;
        }

        internal StateNum stateNum {
            get { return m_currentStateNum; }
            set {
                // Catch any exception (due to some weird cases)
                try
                {
                    m_currentStateNum = value;
                    // InitState clears the shared static DoesServerHaveDataForMe flag, so every
                    // switch drops any pending notice that the server has data. A
                    // ThreadAbortException is still rethrown by the runtime after its empty catch;
                    // any other exception falls back to Typical.
                    m_states[(int)m_currentStateNum].InitState();
                }
                catch (System.Threading.ThreadAbortException) { }//no log needed - happens all the time
                catch (System.Exception e)
                {
                    Log.Instance.WriteLine("Error changing server state (StateMachine), exception: " + e.Message, Log.Severity.Error);
                    m_currentStateNum = StateNum.Typical;
                }
            }
        }
        
        internal State state { get { return m_states[(int)m_currentStateNum]; } }        
    }
}
