/*
 * Declares the state-machine contract: a state is initialised with an FSMContext, run and stopped,
 * reports progress through StateCompletionInfo and yields an int output.
 */
namespace BrareLix.FSM
{
    public enum ComparisonOperator
    {
        Equals,
        LowerThan,
        GreaterThan,
        LowerThanOrEqual,
        GreaterThanOrEqual,
        IsNull
    }

    public enum handledType
    {
        Int,
        Float,
        Bool,
        String,
        Enum
    }

    public struct StateCompletionInfo
    {
        public float Completion;
        public string Information1;
        public string Information2;
        public bool IsDone;
        public bool IsRunning;
    }

    public interface IFSMState
    {
        StateCompletionInfo Progress { get; }

        /// <summary>
        /// ref lets Init update or replace the caller's own context variable, not a copy.
        /// </summary>
        void Init(ref FSMContext pContext);
        void Run();
        void Stop();
        int GetOutputValue();
    }
}
