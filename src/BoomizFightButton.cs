/*
 * Keeps a row of effect icons on a fight button in step with the player's active powers. On every
 * cooldown update it walks the player's activePowers. A positive count shows an icon for that key,
 * creating and caching it the first time. Zero, a negative count or an empty key hides a cached
 * icon. Icons sit under AppliedEffectFeedback and are coloured as bonus or malus.
 */
using BrareLix.Core;
using BrareLix.Controller;
using BrareLix.Model;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
    [RequireComponent (typeof(Button))]
    public class BoomizFightButton : FightActorCartoucheInFight{

        public GameObject AppliedEffectFeedback;
        public Color BonusBackgroundColor;
        public Color MalusBackgroundColor;

        /// <summary>
        /// One icon per power key, created once and afterwards only shown or hidden, never removed.
        /// </summary>
        private Dictionary<string, GameObject> _activeEffectsGameObject = new Dictionary<string, GameObject>();

        #region ICooldownProgression implementation
        protected override void cooldownProgressUpdate ()
        {
            base.cooldownProgressUpdate ();
            FightContext context = SingletonMonoBehaviour<FightView>.Instance.Context;
            foreach(KeyValuePair<string, int> kv in context.Player.activePowers)
            {
                if(!string.IsNullOrEmpty(kv.Key) && kv.Value > 0)
                {
                    string description = kv.Key + "_Description"; 
                    // Keys shaped like "blackHat_<id>" belong to one fighter. "blackHat_cruzader"
                    // splits into ["blackHat", "cruzader"] and shows only on the button whose
                    // definition id is "cruzader", using a shared thumbnail.
                    if(kv.Key.StartsWith("blackHat_"))
                    {
                        string[] tab = kv.Key.Split('_');
                        if(tab.Length < 2 || tab[1] != this.Definition.id) continue;
                        description = "blackHat_Description_Fight";
                    }

                    if(!_activeEffectsGameObject.ContainsKey(kv.Key))
                    {
                        GameObject go = Instantiate(GameController.Instance.AssetBundleController.GetAssetInBundle<GameObject>("screens", "EffectIcon"));
                        go.GetComponentInChildren<RawImage>().texture = GameController.Instance.AssetBundleController.GetAssetInBundle <Texture2D>("thumbnails", description);
                        // false keeps the prefab's local layout instead of its world position, and
                        // placing it last appends it after the icons already shown.
                        go.transform.SetParent(AppliedEffectFeedback.transform, false);
                        go.transform.SetAsLastSibling();

                        _activeEffectsGameObject.Add(kv.Key, go);
                        if(kv.Key.StartsWith("blackHat_"))
                        {
                            _activeEffectsGameObject[kv.Key].GetComponent<Image>().color = MalusBackgroundColor;
                            continue;
                        }
                        // Other powers take their colour from the IsBonus flag of their
                        // PowerDefinition; blackHat effects above are always malus.
                        if(GameController.Instance.FightEntityController.GetFightEntityDefinition<PowerDefinition>(kv.Key).IsBonus)
                        {
                            _activeEffectsGameObject[kv.Key].GetComponent<Image>().color = BonusBackgroundColor;
                        }else
                        {
                            _activeEffectsGameObject[kv.Key].GetComponent<Image>().color = MalusBackgroundColor;
                        }
                    }
                    else
                    {
                        // An icon coming back from hidden moves to the end, so re-shown effects
                        // line up after the ones still visible.
                        if(!_activeEffectsGameObject[kv.Key].activeInHierarchy)
                        {
                            _activeEffectsGameObject[kv.Key].transform.SetAsLastSibling();
                        }
                        _activeEffectsGameObject[kv.Key].SetActive(true);
                    }
                }else
                {
                    if(_activeEffectsGameObject.ContainsKey(kv.Key))
                    {
                        _activeEffectsGameObject[kv.Key].SetActive(false);
                    }
                }
            }                          
        }
        #endregion ICooldownProgression implementation            
    }
