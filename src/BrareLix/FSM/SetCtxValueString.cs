/*
 * A state that writes the string from StringValue into the context under the key read from Name,
 * for later nodes to read; it finishes on its first Run and always yields output 0.
 */
using UnityEngine;

namespace BrareLix.FSM
{
    [InputValue("StringValue", typeof(string))]
    [InputValue("Name", typeof(string))]
    [OutputValue(0, "SUCCESS")]
    public class SetCtxValueString : IFSMState
    {
        private FSMContext context;
        private StateCompletionInfo _comp;

        private string value;
        private string name;

        public StateCompletionInfo Progress { get { return _comp; } }

        public int GetOutputValue()
        {
            return 0;
        }

        public void Init(ref FSMContext pContext)
        {
            _comp = new StateCompletionInfo();
            context = pContext;
            // Inputs are read in Init, so they reflect the parameters the runner wrote for this
            // node just before.
            value = context.GetString("StringValue");
            name = context.GetString("Name");
        }

        public void Reset()
        {
            _comp.IsDone = false;
        }

        public void Run()
        {
            // Done in the same call, so the runner moves to the next node at its following Update.
            context.Set(name, value);
            _comp.IsDone = true;
            _comp.IsRunning = false;
            _comp.Completion = 0;
        }

        public void Stop()
        {
            _comp.IsDone = false;
        }
    }
}
