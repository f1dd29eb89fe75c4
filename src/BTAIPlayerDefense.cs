/*
 * Marks the player as defending on wake, and once initialised writes that role as a string into
 * the tree's shared state.
 */
using UnityEngine;
using BrareLix.BehaviorTree;

public class BTAIPlayerDefense : BTAIPlayer {

    public void Awake() {
        IsDefending = true;
    }

    public override void Init() {
        base.Init();
        this.bt.context.Set("FIGHT_TYPE", IsDefending ? FightType.Defense.ToString() : FightType.Attack.ToString());
    }

    void Start() {
        base.Start();
    }
}
