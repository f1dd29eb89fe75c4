/*
 * Hands out depth values for fight actors by layer. Each layer has a fixed base z from -1 to -5,
 * and each request in a layer returns a value slightly more negative than the last, so actors in
 * the same layer never share a depth. Init builds the base table and a zeroed counter per layer;
 * Awake calls it, and calling it again resets every counter.
 */
using System.Collections.Generic;
using BrareLix.Tools;

public class FightActorZIndexManager : SingletonMonoBehaviour <FightActorZIndexManager> {

  /// <summary>
  /// The spacing between successive actors in one layer.
  /// </summary>
  public const float OFFSET_EPSILON = 0.0001f;

  private Dictionary < FightActorZIndex, float > _zIndexesValues;
  private Dictionary < FightActorZIndex, int > _fightActorCountInLayer;

  protected override void Awake() {
        base.Awake();
        Init();
  }

  public void Init() {
    _zIndexesValues = new Dictionary<FightActorZIndex, float>() {
      {FightActorZIndex.BuildingSocle, -1},
      {FightActorZIndex.Building_LocalIsAttacking, -1.5f},
      {FightActorZIndex.MissileEffect_Back, -2},
      {FightActorZIndex.Trail, -2.5f},
      {FightActorZIndex.Missile, -3},
      {FightActorZIndex.Building_LocalIsDefending, -3.5f},
      {FightActorZIndex.Explosion, -4},
      {FightActorZIndex.MissileEffect_Front, -4.5f},
      {FightActorZIndex.BuildingEffect_Front, -5},
    };

    _fightActorCountInLayer = new Dictionary<FightActorZIndex, int>();
    // Counters are created from the base table's keys, so both dictionaries always hold the same
    // layers.
    foreach(KeyValuePair<FightActorZIndex, float> pair in _zIndexesValues) {
      _fightActorCountInLayer.Add(pair.Key, 0);
    }
  }

  public float GetBaseZIndex(FightActorZIndex pZIndex) {
    // A layer absent from the table gets 0.
    if(!_zIndexesValues.ContainsKey(pZIndex))
      return 0;
    return  _zIndexesValues[pZIndex];
  }

  public float GetRelativeZIndex(FightActorZIndex pZIndex) {
    if(!_fightActorCountInLayer.ContainsKey(pZIndex))
      return 0;

    // The count is read before it is incremented, so the first actor gets the exact base. For
    // Missile (-3), successive calls return -3, -3.0001, -3.0002. Counters only grow, so after
    // 5000 calls the offset reaches 0.5 and equals the base of the next layer (-3.5).
    float recivedZIndex = GetBaseZIndex(pZIndex) - _fightActorCountInLayer[pZIndex] * OFFSET_EPSILON;
    _fightActorCountInLayer[pZIndex]++;
    return recivedZIndex;
  }

}
