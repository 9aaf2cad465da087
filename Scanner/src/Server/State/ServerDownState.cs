using Scanner.Util;

namespace Scanner.Server.State
{
    class ServerDownState : TypicalState
    {
        public ServerDownState(StateMachine stateMachine) : base(stateMachine)
        {
            m_communicateWithServerEverySec = 5 * 60;
        }

        public override void HandleServerComSuccess()
        {
            m_stateMachine.stateNum = StateMachine.StateNum.Typical;
        }

        public override void HandleServerComFailure()
        {
        }

        public override void initState()
        {
            m_communicateWithServerEverySec = 5 * 60;
        }
    }
}
