/*
 * A state that writes the float from FloatValue into the context under the key read from Name,
 * letting a graph define a named value for later nodes; it finishes on its first Run and always
 * yields output 0.
 */
using UnityEngine;

namespace BrareLix.FSM
{
    [InputValue("FloatValue", typeof(float))]
    [InputValue("Name", typeof(string))]
    [OutputValue(0, "SUCCESS")]
    public class SetCtxValueFloat : IFSMState
    {
        private FSMContext context;
        private StateCompletionInfo _comp;

        private float value;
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
            value = context.GetFloat("FloatValue");
            name = context.GetString("Name");
        }

        public void Reset()
        {
            _comp.IsDone = false;
        }

        public void Run()
        {
            // Written into the context captured in Init, so later nodes of the same graph can read
            // it under that name.
            context.Set(name, value);
            _comp.IsDone = true;
        }

        public void Stop()
        {
            _comp.IsDone = false;
            _comp.IsRunning = false;
            _comp.Completion = 0;
        }
    }
}
