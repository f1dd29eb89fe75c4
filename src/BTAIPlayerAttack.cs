/*
 * Marks the player as attacking on wake, then writes that role as a string into the tree's shared
 * state.
 */
using UnityEngine;
using BrareLix.BehaviorTree;


public class BTAIPlayerAttack : BTAIPlayer {

    public void Awake() {
        IsDefending = false;
    }

    public override void Init() {
        base.Init();
        this.bt.context.Set("FIGHT_TYPE", IsDefending ? FightType.Defense.ToString() : FightType.Attack.ToString());
    }
}
