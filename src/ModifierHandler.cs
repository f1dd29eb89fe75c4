/*
 * Wraps one modifier definition for a power, exposes its buff fields and computes its current
 * contribution from when it was activated. A handler does nothing until Activate stamps the
 * activation time. From then on, Value returns 0 outside the window from activation to EndTime.
 * Inside that window it returns a flat, per-second or per-tick amount, depending on the
 * definition.
 */
using UnityEngine;
using BrareLix.Model;

/// <summary>
/// Encapsulates a modifier model and expose its properties
/// </summary>
public class ModifierHandler {

	#region attribute
	
	private ModifierDefinition model;
	public string ParentPowerID;
	private float computedValue;

	private float _creationTime = -1;
	/// <summary>
	/// -1 means not yet activated; HasBeenActived and EndTime both test for it.
	/// </summary>
	private float ActivationTime = -1;
	#endregion
	
	#region constructor
	public ModifierHandler(string pParentId, ModifierDefinition pModifDefinition){
		_creationTime = Time.time;
		model = pModifDefinition;
		ParentPowerID = pParentId;
	}
	#endregion
	
	#region property
	public float GetCreationTime{
		get{
			return _creationTime;
		}
	}

	public bool HasBeenActived{
		get{
			return ActivationTime != -1;
		}
	}

    public bool IsActive
    {
        get { return HasBeenActived && Time.time <= EndTime; }
    }
	
	public ModifierCategory Category{
		get{ return model.Category;}
	}
	
	public ModifierType Type{
		get{ return model.Type;}
	}
	
	public string StatName {
		get{ return model.Buff.StatName;}
	}
    public Operand Operand{
		get{ return model.Buff.Operand;}
	}
	
	public bool IsPercent{
		get{ return model.Buff.IsPercent;}
	}
	
	public float Value{
		get{
            if (!IsActive)
                return 0;

            if (model.IsOverTime)
            {
                // Accrues linearly, capped at Duration: Buff.Value 10 with ApplicationRuleTime 2
                // gives 5 per second, so 3 seconds in yields 15.
                float overTimeValue = computedValue * Mathf.Min(Time.time - ActivationTime, model.Duration);
                return overTimeValue;
            }
            else if (model.IsTickRate)
            {
                // Counts whole ticks elapsed, truncating: 4 seconds at a 1.5 second rule time
                // gives 2 ticks.
                int numTick = (int)(Mathf.Min(Time.time - ActivationTime, model.Duration) / model.ApplicationRuleTime);
                float value = model.Buff.Value * numTick;
                return value;
            }
            else
                return model.Buff.Value;
		}
	}
	#endregion
	
	#region functions
    public void Activate()
    {
        ActivationTime = Time.time;

        if (model.IsOverTime)
            computedValue = model.Buff.Value / model.ApplicationRuleTime;
    }

    public float EndTime
    {
        get
        {
            if (ActivationTime >= 0)
                return ActivationTime + model.Duration;
            else
                return -1;
        }
    }
	#endregion
}
