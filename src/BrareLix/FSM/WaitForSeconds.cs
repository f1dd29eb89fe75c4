/*
 * A graph state that completes after a configured number of seconds. Init reads WaitTime and
 * UseTimedGameObjectTime, both required (the latter as a generic bool), plus an optional Verbose
 * value from the context, and Run restarts the timer. Unity's per-frame Update then adds either
 * TimedGameObject time, which is skipped while that clock is not playing, or Time.deltaTime, until
 * the wait is reached. The output code is always 0.
 */
using UnityEngine;
using BrareLix.Core;

namespace BrareLix.FSM
{
    [InputValue("WaitTime", typeof(float))]
    [InputValue("Verbose", typeof(float))]
    [InputValue("UseTimedGameObjectTime", typeof(bool))]
    [OutputValue(0, "End of wait")]
    public class WaitForSeconds : MonoBehaviour, IFSMState
    {
        /// <summary>
        /// A static counter shared by all instances; each Init takes the next value as a tag for
        /// the progress texts.
        /// </summary>
        public static int id = 0;
        //Variables utilities
        public int currentId;
        private bool _useTimedGameObjectTime;
        private float _timePassed;
        //End of variables utilities

        private float _duration = -1;
        private float _verboseLevel;
        private StateCompletionInfo _comp = new StateCompletionInfo();
        public StateCompletionInfo Progress { get { return _comp; } }

        public void Init(ref FSMContext pContext)
        {
            currentId = id++;
            _useTimedGameObjectTime = (bool)pContext.Get("UseTimedGameObjectTime");
            _duration = pContext.GetFloat("WaitTime");
            // _verboseLevel is left unchanged when Verbose is absent.
            pContext.TryGetFloat("Verbose", ref _verboseLevel);
            Debug.Log("INIT WaitForSeconds (WAIT TIME = " + _duration + "(s))");

            _comp.IsRunning = false;
            _comp.IsDone = false;
            _comp.Completion = 0;
            _timePassed = 0;
            _comp.Information1 = string.Format("[{0}] Waiting", currentId);
            _comp.Information2 = string.Format("[{0}] we wait because we want to. OK ?! ", currentId);
        }

        public void Run()
        {
            _comp.IsDone = false;
            _comp.IsRunning = true;
            _timePassed = 0;
        }

        public void Stop()
        {
            _comp.IsRunning = false;
            _comp.IsDone = false;
            _comp.Completion = 0;
            _duration = -1;
            _timePassed = 0;
        }

        public void Update()
        {
            if (!_comp.IsRunning)
                return;

            if (_useTimedGameObjectTime && !TimedGameObject.GetIsPlaying())
                return;

            _timePassed += _useTimedGameObjectTime ? TimedGameObject.GetDeltaTime() : Time.deltaTime;
            // Completion is the elapsed fraction; for example, 0.5 s of a 2 s wait gives 0.25. It
            // is set to exactly 1 when the wait finishes.
            _comp.Completion = _timePassed / _duration;
            if (_timePassed >= _duration)
            {
                _comp.Completion = 1;
                _comp.IsRunning = false;
                _comp.IsDone = true;
                _timePassed = 0;
            }
        }

        public int GetOutputValue()
        {
            return 0;
        }
    }
}
