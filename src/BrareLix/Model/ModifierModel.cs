/*
 * Sorts modifiers by category, as buff, debuff or invocation, and by type, telling whether they
 * can be debuffed or act once.
 */
namespace BrareLix.Model
{
    using BrareLix.BehaviorTree;
    using BrareLix.FSM;



    using UnityEngine;

    public enum ModifierCategory
    {
        Buff,
        Debuff,
        Invocation
    }

    public enum ModifierType
    {
        NonDebuffable,
        Punctual,
        Debuffable
    }
}
