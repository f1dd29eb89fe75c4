/*
 * A graph state that performs a camera action read from the context and reports done two seconds
 * after Run. Init pulls the fight context and camera controller by fixed keys, and reads the
 * action as an int-backed enum. Run replaces the progress object, starts the fight animation when
 * TransitToFight is selected, and schedules Done through Unity's Invoke whatever the action.
 */
using System;
using UnityEngine;
using BrareLix.FSM;

[InputValue("CameraAction", typeof(CameraAction))]
[RuntimeValue("CameraController", "CameraController")]
[RuntimeValue("FightContext", "FightContext")]
[OutputValue(0, "DONE")]
public class CameraState : MonoBehaviour, IFSMState {

    private CameraAction _actionToPerform;
    StateCompletionInfo _comp = new StateCompletionInfo();
    public StateCompletionInfo Progress { get { return _comp; } }
    FightContext _fightContext;
    CameraController _cameraController;

    public int GetOutputValue()
    {
        return 0;
    }

    public void Init(ref FSMContext pContext)
    {
        _fightContext = (FightContext)pContext.Get("FightContext");
        _cameraController = (CameraController)pContext.Get("CameraController");
        // A stored 1 comes back from GetEnum as 1f, and the cast turns it into the CameraAction
        // member whose value is 1.
        _actionToPerform = (CameraAction)pContext.GetEnum("CameraAction");
        _comp = new StateCompletionInfo
        {
            Completion = 0,
            IsDone = false,
            IsRunning = false,
        };
    }

    public void Run()
    {
        _comp = new StateCompletionInfo
        {
            IsRunning = true,
        };

        switch (_actionToPerform)
        {
            case CameraAction.TransitToFight:
                _cameraController.StartAnimationFight(!_fightContext.Player.IsDefending);
                break;
        }

        Invoke("Done", 2);
    }

    public void Done()
    {
        _comp.IsRunning = false;
        _comp.IsDone = true;
    }

    public void Stop()
    {
    }
}
