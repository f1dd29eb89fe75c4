/*
 * Drives a fight screen's energy bar and one marker for each distinct power cost. Init picks the
 * player's defense or attack powers depending on whether the fight context player is defending. It
 * sets the bar fill, instantiates one indicator per unique energy cost placed along the
 * container's height, then pushes apart indicator animation rects that overlap vertically.
 * SetPowerAmount animates the fill toward a new amount and forwards it to every indicator so each
 * can toggle its availability. SetPowerAmount iterates the list Init creates, so Init must run
 * first.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using BrareLix.Tools;
using BrareLix.Model;
using BrareLix.Error;
using BrareLix.Controller;

public class PowerFightBar : MonoBehaviour {
	#region PublicVariables
	public Image BarImage;
	public RectTransform PowerContainer;

	public RectTransform PowerLvlIndicatorContainer;
	public float PowerIndicatorOverlapMargin = 5;
	public float TimeAnimation = 0.3f;
	#endregion

	#region Public methods
	public void Init () {
		_listPower = (SingletonMonoBehaviour<FightView>.Instance.Context.Player.IsDefending) ? Singleton<GameController>.Instance.PlayerData.PowerData.Defenses : Singleton<GameController>.Instance.PlayerData.PowerData.Attacks;
		_listPowerIndicator = new List<PowerLvlIndicatorScript>();

		List<float> listPowerEnergyCostAdded = new List<float>();
		foreach(string power in _listPower){
			PowerDefinition powerDefinition = Singleton<GameController>.Instance.FightEntityController.GetFightEntityDefinition<PowerDefinition>(power);
			if(powerDefinition != null) {

				// Max and current energy are reread for each found power, so the fill left after
				// the loop comes from the last power found, including one later skipped for a
				// repeated cost.
				_maxValue = SingletonMonoBehaviour<FightView>.Instance.Context.Player.GetCurrentStat("global_maxEnergy");
				_currentPowerAmount = SingletonMonoBehaviour<FightView>.Instance.Context.Player.GetCurrentEnergy(power);

				BarImage.fillAmount = _currentPowerAmount / _maxValue;

				float energyCost = powerDefinition.EnergyCost;
				// Powers sharing a cost get one indicator; the first power with that cost supplies
				// its texture.
				if(listPowerEnergyCostAdded.Contains(energyCost)){
					continue;
				}
				listPowerEnergyCostAdded.Add(energyCost);
				//UI STUFF
				GameObject o = Singleton<GameController>.Instance.AssetBundleController.GetAssetInBundle<GameObject>("hud", "PowerLvlIndicator");
				GameObject powerLvlIndicator = Instantiate(o);
				powerLvlIndicator.transform.SetParent(PowerLvlIndicatorContainer, false);

				((RectTransform)powerLvlIndicator.transform).anchoredPosition = energyCost / _maxValue * new Vector2(0, PowerLvlIndicatorContainer.rect.height);

				PowerLvlIndicatorScript powerLvlIndicatorScript = powerLvlIndicator.GetComponent<PowerLvlIndicatorScript>();

				if(powerLvlIndicatorScript == null) {
					// The indicator is already instantiated and parented when this exception
					// aborts Init.
					throw new BoomizGameLogicException("[PowerFightBar] No PowerLvlIndicatorScript attached to the instanciated power level indicator !");
				}

				powerLvlIndicatorScript.Cost = energyCost;
				powerLvlIndicatorScript.CurrentPower = _currentPowerAmount;

				// The texture name is the power id plus "_Description_Fight"; if none is found the
				// indicator keeps its current image.
				Texture2D powerLvlIndicatorTexture = Singleton<GameController>.Instance.AssetBundleController.GetAssetInBundle<Texture2D>("thumbnails", powerDefinition.id + "_Description_Fight");

				if(powerLvlIndicatorTexture != null){
					powerLvlIndicatorScript.SetSprite(powerLvlIndicatorTexture);
				}

				_listPowerIndicator.Add(powerLvlIndicatorScript);
			}
			else {
				Debug.LogWarningFormat("Power '{0}' as not found. Skipped adding it in power bar", power);
			}
		}
		handlePowerIndicatorVerticalOverlap();
	}

	public void SetPowerAmount(string pPowerId, float pAmount){
		// Stopping the running fill keeps one animation writing _currentPowerAmount; the new one
		// starts from the value already reached.
		StopAllCoroutines();
		StartCoroutine(fillBar_Coroutine(pAmount));
		foreach(PowerLvlIndicatorScript powerIndicator in _listPowerIndicator){
			powerIndicator.CurrentPower = pAmount;
		}
	}
	#endregion
	#region Private and protected
	private IEnumerator fillBar_Coroutine(float pCurrentEnergy) {
		// t grows by deltaTime / TimeAnimation, so the lerp lasts about TimeAnimation seconds,
		// roughly 18 frames for 0.3 at 60 fps; the loop ends before t reaches 1, so the final
		// lines snap to the exact target.
		float startValue = _currentPowerAmount;
		float target = pCurrentEnergy;
		float t = 0;
    	while(t < 1) {
       		_currentPowerAmount = Mathf.Lerp(startValue, target, t);
			BarImage.fillAmount = _currentPowerAmount / _maxValue;
			t += Time.deltaTime/ TimeAnimation;
			yield return null;
		}
		_currentPowerAmount = target;
		BarImage.fillAmount = _currentPowerAmount / _maxValue;
	}

	private List<PowerLvlIndicatorScript> _listPowerIndicator;
	private List<string> _listPower;
	private float _maxValue = 1;
	private float _currentPowerAmount;

	private void handlePowerIndicatorVerticalOverlap() {
		// Takes the AnimRight rects of indicators that have one, ordered bottom to top by world y.
		List<RectTransform> listNeedOverlapCheck = _listPowerIndicator.Where(powerIndicator => powerIndicator != null && powerIndicator.AnimRight != null).Select(powerIndicatorNotNull => powerIndicatorNotNull.AnimRight.GetComponent<RectTransform>()).OrderBy(powerIndicatorRect => powerIndicatorRect.position.y).ToList();

		if(listNeedOverlapCheck == null || listNeedOverlapCheck.Count == 0){
			return;
		}
		List<List<RectTransform>> listVerticalOverlaps = new List<List<RectTransform>>();
		// Passes repeat until one finds no adjacent pair overlapping, since moving one group can
		// create a new overlap with its neighbours.
		do { 
			listVerticalOverlaps.Clear();
			bool previousOverlap = false;
			List<RectTransform> localOverlaps = null;
			// Adjacent pairs are scanned and each unbroken run of overlaps becomes a group: if A
			// overlaps B and B overlaps C but C not D, the group is [A, B, C].
			for(int i = 0, j = listNeedOverlapCheck.Count - 1 ; i < j ; i++){
				bool overlap = Utils.DoOverlapVertically(listNeedOverlapCheck[i], listNeedOverlapCheck[i+1]);
				if(overlap){
					if(!previousOverlap){
						localOverlaps = new List<RectTransform>();
						localOverlaps.Add(listNeedOverlapCheck[i]);
					}
					localOverlaps.Add(listNeedOverlapCheck[i+1]);
				}
				// A group closes when a pair doesn't overlap or when the last pair has been
				// checked.
				if(!overlap || j-i==1){
					if(localOverlaps != null && localOverlaps.Count != 0){
						listVerticalOverlaps.Add(localOverlaps);
					}
					localOverlaps = null;
				}
				previousOverlap = overlap;
			}
		
			localOverlaps = new List<RectTransform>();
			foreach (List<RectTransform> overlapGroup in listVerticalOverlaps){
				localOverlaps.Clear();
				localOverlaps.Add(overlapGroup[0]);
				for(int i=0, j=overlapGroup.Count-1; i<j; i++){
					// The first pair of a group is separated directly around its midpoint.
					if(i == 0){
						KeyValuePair<Vector3, Vector3> newPositions = getNewPositionsToAvoidVerticalOverlap(overlapGroup[i].rect, overlapGroup[i].position, overlapGroup[i].lossyScale.y, overlapGroup[i+1].rect, overlapGroup[i+1].position, overlapGroup[i+1].lossyScale.y);
						overlapGroup[i].position = newPositions.Key;
						overlapGroup[i+1].position = newPositions.Value;
					}
					else {
						// Items already placed are merged into one virtual rect whose centre is a
						// running midpoint; that block is separated from the next item and all its
						// members are shifted by the same vertical offset.
						Rect firstRect = localOverlaps[0].rect;
						Vector3 firstPosition = localOverlaps[0].position;
						for(int k = 1 ; k < localOverlaps.Count; k++){
							// The merged height is half the block's height, plus the distance
							// between centres, plus half the next item's height.
							firstRect.height = firstRect.height * 0.5f + Mathf.Abs(localOverlaps[k].position.y - firstPosition.y) + localOverlaps[k].rect.height * 0.5f; 
							firstPosition = (localOverlaps[k].position + firstPosition) * 0.5f;
						}

						KeyValuePair<Vector3, Vector3> newPositions = getNewPositionsToAvoidVerticalOverlap(firstRect, firstPosition, overlapGroup[i+1].lossyScale.y, overlapGroup[i+1].rect, overlapGroup[i+1].position, overlapGroup[i+1].lossyScale.y);

						// The offset is how far the block's centre moved; only y changes for each
						// member.
						float newFirstPowerIndicatorHeight = newPositions.Key.y - firstPosition.y;
						for(int k = 0 ; k < localOverlaps.Count ; k++) {
							localOverlaps[k].position = new Vector3(localOverlaps[k].position.x, localOverlaps[k].position.y + newFirstPowerIndicatorHeight, localOverlaps[k].position.z);
						}
						overlapGroup[i+1].position = newPositions.Value;
						
					}
					localOverlaps.Add(overlapGroup[i+1]);
				}
			}
		} while (listVerticalOverlaps.Count != 0);
	}

	private KeyValuePair<Vector3, Vector3> getNewPositionsToAvoidVerticalOverlap(Rect pFirstRect, Vector3 pFirstRectPosition, float pFirstScaleFactor, Rect pSecondRect, Vector3 pSecondRectPosition, float pSecondScaleFactor) {
		// Both rects are placed around the midpoint of their positions, separated by the average
		// scaled height plus the margin, split by each rect's share of the unscaled height, the
		// first moving down and the second up. Heights 20 and 20, scale 1, margin 5 give 25, so
		// each moves 12.5 from the midpoint.
		Vector3 zeroPosition = (pSecondRectPosition + pFirstRectPosition) * 0.5f;

		float firstRectRatio = Mathf.Clamp01(pFirstRect.height / (pFirstRect.height + pSecondRect.height));
		float secondRectRatio = Mathf.Clamp01(1 - firstRectRatio);
		float averageHeight = (pFirstRect.height * pFirstScaleFactor + pSecondRect.height * pSecondScaleFactor) * 0.5f + PowerIndicatorOverlapMargin;

		float firstRectHeightMove = averageHeight * firstRectRatio;
		float secondRectHeightMove = averageHeight * secondRectRatio;

		return new KeyValuePair<Vector3, Vector3>(zeroPosition - Vector3.up * firstRectHeightMove, zeroPosition + Vector3.up * secondRectHeightMove);
	}
	#endregion
}
