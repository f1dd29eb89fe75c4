/*
 * Runs a behaviour tree on the GameObject it is added to: Init takes the tree of its BTAsset and
 * gives the tree's action libraries this agent and its Context; while running, the tree is ticked
 * once a frame. BTAsset is the AI player's asset: the tree, the player's map and loadouts as data,
 * and the error ranges applied to its aim and timing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BrareLix.BehaviorTree
{
    public class BehaviorTreeAgent : MonoBehaviour
    {
        public BTAsset btAsset;
        public Context context = new Context();

        private BehaviorTree _tree;

        public bool IsRunning { get; private set; }

        public void Init()
        {
            _tree = btAsset != null ? btAsset.behaviorTree : null;
            if (_tree == null)
            {
                return;
            }
            foreach (ActionLibrary library in _tree.ActionLibraries.Values)
            {
                library.context = context;
                library.agent = gameObject;
            }
        }

        public void Run()
        {
            IsRunning = true;
        }

        public void Stop()
        {
            IsRunning = false;
        }

        private void Update()
        {
            if (IsRunning && _tree != null)
            {
                _tree.Tick(gameObject, context);
            }
        }
    }

    public class BTAsset : ScriptableObject
    {
        public BehaviorTree behaviorTree;
        public string _defMap;
        public List<EntityDescription> _boomiz = new List<EntityDescription>();
        public List<EntityDescription> _powers = new List<EntityDescription>();
        public Vector2 positionningError;
        public Vector2 timingErrorLate;
        public Vector2 timingErrorAdvance;
        public Vector3 errorPercents;
    }
}
