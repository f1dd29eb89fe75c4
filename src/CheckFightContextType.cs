/*
 * A synchronous branching state. Run classifies the FightContext found in the context by its
 * runtime type and finishes at once, and GetOutputValue returns the matching code listed in the
 * OutputValue attributes. It is not a MonoBehaviour, so it needs no frame updates.
 */
using System;
using UnityEngine;
using BrareLix.FSM;

[InputValue("Verbose", typeof(float))]
[RuntimeValue("FightContext", "FightContext")]
[OutputValue(0, "Ctx is null")]
[OutputValue(1, "Ctx is Local")]
[OutputValue(2, "Ctx is Photon")]
[OutputValue(3, "Ctx is Duel")]
[OutputValue(4, "Ctx is BoomizTuto")]
[OutputValue(5, "Ctx is Tuto")]
public class CheckFightContextType : IFSMState {

    private FightContext _fight;

    StateCompletionInfo _comp = new StateCompletionInfo();
    private int _outputValue;

    public StateCompletionInfo Progress
    {
        get
        {
            return _comp;
        }
    }

    public int GetOutputValue()
    {
        return _outputValue;
    }

    public void Init(ref FSMContext pContext)
    {
        _comp = new StateCompletionInfo
        {
            Completion = 0,
            IsDone = false,
            IsRunning = false,
            Information1 = "Checking Fight Context"
        };
        _fight = (FightContext)pContext.Get("FightContext");
    }

    public void Run()
    {
        _comp.IsRunning = true;
        // The first matching test wins, so a context deriving from two listed classes gets the
        // earlier code. A context matching none of them keeps the previous output value.
        if (_fight == null) _outputValue = 0;
        else if (_fight is TutorialFight) _outputValue = 5;
        else if (_fight is LocalFight)          _outputValue = 1;
        else if (_fight is PhotonFight) _outputValue = 2;
        else if (_fight is FriendlyFight) _outputValue = 3;
        else if (_fight is BoomizFightContext) _outputValue = 4;

        _comp.Completion = 1;
        _comp.IsDone = true;
    }

    public void Stop()
    {
        _comp.IsDone = false;
        _comp.IsRunning = false;
        _comp.Completion = 0;
    }
}
