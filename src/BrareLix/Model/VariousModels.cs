/*
 * Declares how powers activate, cast, shape their area, apply over time and raise events, plus the
 * comparison and arithmetic operators they use.
 */
namespace BrareLix.Model
{
    using BrareLix.BehaviorTree;
    using BrareLix.FSM;

    using UnityEngine;

    /// <summary>
    /// Bits 1, 2 and 4, so Active | AutoCast is 5.
    /// </summary>
    [System.Flags]
    public enum PowerActivation
    { 
		Active      = 1 << 0,
		Passive     = 1 << 1,
		AutoCast    = 1 << 2
    }

	public enum PowerPassiveCastCondition
	{ 
		Time    = 1 << 0, 
		Energy  = 1 << 1 
	}

    public enum AreaShape
    {
        Circle,
        Quad,
        Cone
    }

    public enum ApplicationPolicy
    {
        Instant,
        OverTime,
        TickRate
    }

    public enum PowerOperator
    { 
		LowerThan, 
		GreaterThan, 
		Equals 
    }

    [System.Serializable]
    public enum Operand
    {
        Add, 
        Sub, 
        Mult, 
        Equals
    }

    /// <summary>
    /// One bit per phase, so EffectStart | EffectStop gives 5.
    /// </summary>
    [System.Flags]
    public enum PowerEventType
    {
        EffectStart = 1 << 0,
        EffectTriggered = 1 << 1,
        EffectStop = 1 << 2
    }
}
