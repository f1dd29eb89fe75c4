/*
 * Walks one named graph while being a state itself, so a graph node can run a nested graph. Init
 * builds the entry node's state; after Run, each Update either starts the current state or, once
 * it reports done, follows the first edge whose condition accepts its output value, writes the
 * next node's parameters into the shared context and initializes that node's state. The run ends
 * when a followed edge leads to no node.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using BrareLix;
using BrareLix.Controller;

namespace BrareLix.FSM
{
    [InputValue("GraphName", typeof(string))]
    [InputValue("Verbose", typeof(float))]
    [OutputValue(0, "Graph Run Is Done")]
    public class GraphRunner : MonoBehaviour, IFSMState
    {
        /// <summary>
        /// Public add and remove forward to private events raised as states are initialized, run,
        /// done and stopped; OnStateInit is not raised for the entry state, which Init sets up
        /// directly.
        /// </summary>
        public event Action<IFSMState> OnStateInit 
        {
            add
            {
                OnStateInit_internal += value;
            }
            remove
            {
                OnStateInit_internal -= value;
            }
        }
        private event Action<IFSMState> OnStateInit_internal;

        public event Action<IFSMState> OnStateRun
        {
            add
            {
                OnStateRun_internal += value;
            }
            remove
            {
                OnStateRun_internal -= value;
            }
        }
        private event Action<IFSMState> OnStateRun_internal;

        public event Action<IFSMState> OnStateDone
        {
            add
            {
                OnStateDone_internal += value;
            }
            remove
            {
                OnStateDone_internal -= value;
            }
        }
        private event Action<IFSMState> OnStateDone_internal;

        public event Action<IFSMState> OnStateStop
        {
            add
            {
                OnStateStop_internal += value;
            }
            remove
            {
                OnStateStop_internal -= value;
            }
        }
        private event Action<IFSMState> OnStateStop_internal;

        /// <summary>
        /// Taken from the static counter in Init and used only as a log prefix; the first runner
        /// initialized gets 0, the next 1.
        /// </summary>
        public int currentId; //only for debug purpose
        /// <summary>
        /// When true, Progress copies only the child's information fields, so the graph's
        /// completion changes only when Update sets it to 1 at the end or Stop resets it.
        /// </summary>
        public bool linearGraph;

        public static int id = 0; //only for debug purpose

        public IFSMState CurrentState { get { return _currentState; } }
        public FSMNode CurrentNode { get { return _currentNode; } }

        protected static Dictionary<string, IFSMState> _instantiatedState = new Dictionary<string, IFSMState>();
        /// <summary>
        /// Shared by every state of this run: node parameters are written here before each state's
        /// Init reads them, and values a state writes stay for later states.
        /// </summary>
        protected FSMContext _context;
        protected float _verboseLevel;
        protected FSMModel _graphToExecute;
        protected FSMNode _currentNode;
        protected IFSMState _currentState;
        /// <summary>
        /// Every state created during the run, kept so Stop can destroy the component ones;
        /// finished states are not removed.
        /// </summary>
        protected List<IFSMState> _createdState = new List<IFSMState>();

        protected StateCompletionInfo _comp = new StateCompletionInfo();

        public virtual StateCompletionInfo Progress
        {
            get
            {
                if (_currentState != null)
                {
                    _comp.Information1 = _currentState.Progress.Information1;
                    _comp.Information2 = _currentState.Progress.Information2;
                    if (!linearGraph)
                    {
                        _comp.Completion = _currentState.Progress.Completion;
                    }
                }
                return _comp;
            }
        }

        /// <summary>
        /// Reads the graph name and verbosity from the caller's context, resets progress and the
        /// created-state list, then builds and initializes the entry node's state; for an unknown
        /// graph it logs and returns before choosing an entry node.
        /// </summary>
        public virtual void Init(ref FSMContext pContext)
        {
            _context = pContext;
            pContext.TryGetFloat("Verbose", ref _verboseLevel);
            string FSMName = pContext.GetString("GraphName");

            currentId = id++;

            _comp = new StateCompletionInfo();
            _comp.IsDone = false;
            _comp.IsRunning = false;
            _createdState = new List<IFSMState>();

            _graphToExecute = GraphBundleTMP.GetGraph(FSMName);

            if (_graphToExecute == null)
            {
                Debug.LogErrorFormat("FSM '{0}' not found", FSMName);
                return;
            }

            _currentNode = _graphToExecute.Entry;
            _currentState = GetStateFromNodeType(_currentNode);

            if (_verboseLevel > 0)
                Debug.Log("[" + currentId + "] Will Run " + _currentState.GetType());

            // Parameters go into the context before Init so the state can read its inputs there.
            PutNodeParametersToContext(_currentNode);

            if (_currentState != null)
                _currentState.Init(ref _context);
        }

        /// <summary>
        /// Only flags the run; states are started and advanced from Update on later frames.
        /// </summary>
        public virtual void Run()
        {
            _comp.IsRunning = true;
        }

        /// <summary>
        /// Stops the child only if it reports running, then resets this runner's progress and
        /// destroys every component state it added to this GameObject.
        /// </summary>
        public virtual void Stop()
        {
            if (_currentState != null)
            {
                if (_currentState.Progress.IsRunning)
                {
                    _currentState.Stop();
                    if (OnStateStop_internal != null)
                        OnStateStop_internal(_currentState);
                }
            }

            _comp.IsRunning = false;
            _comp.IsDone = false;
            _comp.Completion = 0;

            for (int i = 0; i < _createdState.Count; i++)
            {
                IFSMState state = _createdState[i];
                if (state != null && state.GetType().IsSubclassOf(typeof(MonoBehaviour)))
                {
                    Destroy((MonoBehaviour)state);
                }
            }
        }

        public virtual int GetOutputValue()
        {
            return 0;
        }

        /// <summary>
        /// One step per frame while running. A state that finishes inside Run still costs two
        /// frames: the first Update calls Run, the next sees it done and moves on.
        /// </summary>
        protected virtual void Update()
        {
            if (_comp.IsRunning)
            {
                // Reached once a followed edge led to no node; the graph then reports done with
                // completion 1.
                if (_currentState == null) //Say the Graph is finished to run
                {
                    if (_verboseLevel > 0)
                        Debug.Log("[" + currentId + "] FSM Run is done");
                    _currentNode = null;
                    _currentState = null;
                    _comp.IsRunning = false;
                    _comp.IsDone = true;
                    _comp.Completion = 1f;
                    return;
                }

                if (_currentState.Progress.IsDone)
                {
                    if (_verboseLevel > 0)
                        Debug.Log("[" + currentId + "] " + _currentState.GetType() + " IS DONE");
                    if (OnStateDone_internal != null)
                        OnStateDone_internal(_currentState);

                    // Edges are tested in list order and the first whose condition accepts the
                    // output wins, so order decides between overlapping conditions; output -1
                    // passes over an edge for 0 and takes one for -1.
                    int retVal = _currentState.GetOutputValue();
                    FSMNode nextNode = null;
                    for (int i = 0; i < _currentNode.Edges.Count; i++)
                    {
                        FSMEgde edgeOutput = _currentNode.Edges[i];
                        if (edgeOutput.Value.Condition.IsVerified(retVal))
                        {
                            nextNode = edgeOutput.TargetNode;
                            break;
                        }
                    }
                    _currentNode = nextNode;

                    if (_currentNode != null)
                    {
                        // A fresh state object is built for each node visit, even when the same
                        // node is visited again.
                        _currentState = GetStateFromNodeType(_currentNode);
                        if (_currentState != null)
                        {
                            if (_verboseLevel > 0)
                                Debug.Log("[" + currentId + "] Will Run " + _currentState.GetType());

                            PutNodeParametersToContext(_currentNode);
                            _currentState.Init(ref _context);

                            if (OnStateInit_internal != null)
                                OnStateInit_internal(_currentState);
                        }
                    }
                    else
                    {
                        // An edge with no target, or no edge accepting the output, ends the graph:
                        // the next Update finds no current state.
                        _currentState = null;
                    }
                }
                else if (!_currentState.Progress.IsRunning)
                {
                    // Also reached when a state's Run set neither IsRunning nor IsDone, so Run is
                    // called again each frame until the state reports one of them.
                    _currentState.Run();
                    if (OnStateRun_internal != null)
                        OnStateRun_internal(_currentState);
                }
            }
        }

        /// <summary>
        /// Copies the node's typed parameters into the context under their names, overwriting
        /// values left by earlier nodes under the same name; enums are stored by their integer
        /// value.
        /// </summary>
        protected virtual void PutNodeParametersToContext(FSMNode pNode)
        {
            for (int i = 0; i < pNode.Value.Parameters.Count; i++)
            {
                Value val = pNode.Value.Parameters[i];
                switch (val._type)
                {
                    case handledType.Int:
                        _context.Set(val._name, val._value.intValue);
                        break;
                    case handledType.Float:
                        _context.Set(val._name, val._value.floatValue);
                        break;
                    case handledType.Bool:
                        _context.Set(val._name, val._value.boolValue);
                        break;
                    case handledType.String:
                        _context.Set(val._name, val._value.stringValue);
                        break;
                    case handledType.Enum:
                        _context.Set(val._name, val._value.intValue);
                        break;
                    default:
                        Debug.Log("[" + currentId + "] [IGNORED PARAM] " + val._name + " (" + val._type + ") in context "); //Should never happen
                        break;
                }
            }

            // Runtime references are read when the node is entered; only "Time" is handled and
            // gets this frame's delta time, others are skipped.
            for (int i = 0; i < pNode.Value.RuntimeReferences.Count; i++)
            {
                Value runtimeValue = pNode.Value.RuntimeReferences[i];
                switch (runtimeValue._value.stringValue)
                {
                    case "Time":
                        _context.Set(runtimeValue._name, Time.deltaTime);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Resolves the node's stored type name; component types are added to this GameObject,
        /// other types are built with their parameterless constructor.
        /// </summary>
        protected virtual IFSMState GetStateFromNodeType(FSMNode pNode)
        {
            IFSMState newState;
            Type stateType = Type.GetType(pNode.Value.StateType);
            if (stateType.IsSubclassOf(typeof(MonoBehaviour)))
            {
                newState = (IFSMState)gameObject.AddComponent(stateType);
            }
            else
            {
                newState = (IFSMState)Activator.CreateInstance(stateType);
            }
            _createdState.Add(newState);
            return newState;
        }
    }
}
