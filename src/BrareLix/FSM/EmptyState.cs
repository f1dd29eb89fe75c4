/*
 * A state that does nothing: it reports done on its first Run and always yields output 0, so a
 * graph passes straight through it along its single SUCCESS edge.
 */
using UnityEngine;
using System;
using BrareLix;
using BrareLix.Controller;

namespace BrareLix.FSM
{
    [OutputValue(0, "SUCCESS")]
    public class EmptyState : MonoBehaviour, IFSMState
    {
        private StateCompletionInfo _comp;

        public StateCompletionInfo Progress { get { return _comp; } }

        public int GetOutputValue()
        {
            return 0;
        }

        public void Init(ref FSMContext pContext)
        {
            // The progress object is created here, so Init must come before Run, Reset or Stop.
            _comp = new StateCompletionInfo();
        }

        public void Reset()
        {
            _comp.IsDone = false;
        }

        public void Run()
        {
            _comp.IsDone = true;
        }

        public void Stop()
        {
            _comp.IsRunning = false;
            _comp.IsDone = false;
            _comp.Completion = 0;
        }
    }
}
