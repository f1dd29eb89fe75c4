/*
 * Extends the generic graph runner so nodes can receive scene components and share one Matchmaking
 * component. When a node's parameters are pushed into the shared FSM context, each runtime
 * reference whose string value matches a known name gets the scene's instance of that component,
 * stored under the reference's own name. When a node's state is built, a Matchmaking type or
 * subclass maps to the existing scene instance, or to a new component on this object. Every other
 * type is left to the base runner.
 */
using BrareLix.FSM;
using System;
using UnityEngine;

public class BoomizGraphRunner : GraphRunner
{
    public string GraphToLoad = "LoadFightScene";
    public float Verbose = 1;

    protected override void PutNodeParametersToContext(FSMNode pNode)
	{
		base.PutNodeParametersToContext (pNode);

        for (int i = 0; i < pNode.Value.RuntimeReferences.Count; i++)
        {
            Value v = pNode.Value.RuntimeReferences[i];

            // Names not listed here are skipped. FindObjectOfType returns null when no such
            // component is active, and that null is stored under the name.
            switch (v._value.stringValue)
            {
                case BoomizHandledRefNames.Matchmaking:
                    _context.Set<Matchmaking>(v._name, FindObjectOfType<Matchmaking>());
                    break;

                case BoomizHandledRefNames.FightContext:
                    _context.Set<FightContext>(v._name, FindObjectOfType<FightContext>());
                    break;

                case BoomizHandledRefNames.FightEntryDoors:
                    _context.Set<NewFightTransitionScreen>(v._name, FindObjectOfType<NewFightTransitionScreen>());
                    break;

                case BoomizHandledRefNames.CameraController:
                    _context.Set<CameraController>(v._name, FindObjectOfType<CameraController>());
                    break;
            }
        }
	}

	protected override IFSMState GetStateFromNodeType (FSMNode pNode)
	{
		Type type = Type.GetType (pNode.Value.StateType);
		if (type == null) {
			Debug.LogError ("State Not Found " + pNode.Value.StateType);
			return null;
        }

        if (type == typeof(Matchmaking) || type.IsSubclassOf(typeof(Matchmaking)))
        {
            Debug.Log("MATCHMAKING FOUND");
            IFSMState obj = FindObjectOfType<Matchmaking>();
            if (obj == null)
            {
                obj = gameObject.AddComponent<Matchmaking>();
                // The component is recorded in _createdState because this runner created it
                // itself.
                _createdState.Add(obj);
            }
            return obj;
        }

        return base.GetStateFromNodeType (pNode);
	}
}
