/*
 * Spawns a floating fight text at a world position. SetAnim copies the FightRewardText prefab from
 * the hud bundle, places it at the point's screen position under FightView's UI root and fills its
 * Text in green. SetText cycles through four localized messages, using FightView.NumberText as a
 * shared counter.
 */
using UnityEngine;
using UnityEngine.UI;
using BrareLix.Controller;
using BrareLix.Lang;

public class AnimationFightText: MonoBehaviour 
{	
	public void SetAnim(Vector3 pPosition)
	{
		GameObject pfAnimationFightText = BrareLix.Controller.Singleton<BrareLix.Controller.GameController>.Instance.AssetBundleController.GetAssetInBundle<GameObject>("hud", "FightRewardText");
		if(pfAnimationFightText != null)
		{
			GameObject myAnimationFighText = Instantiate(pfAnimationFightText);
			GameObject canvas = SingletonMonoBehaviour<FightView>.Instance.FightUiRoot;
	
			if(canvas != null && myAnimationFighText != null)
			{
				myAnimationFighText.transform.position = Camera.main.WorldToScreenPoint(pPosition);
				// SetParent keeps the world position, so the screen point set just above survives
				// reparenting.
				myAnimationFighText.transform.SetParent(canvas.transform);
				// The prefab's local scale is restored because reparenting keeps world scale
				// instead.
				myAnimationFighText.transform.localScale = pfAnimationFightText.transform.localScale;
				Text cText = myAnimationFighText.GetComponentInChildren<Text>();
				if(cText != null)
				{
					cText.text = SetText();
					cText.color = new Color(0.2f, 0.9f, 0.1f, 1f);			
				}
			}
		}
	}

	private string SetText()
	{
		string[] tAnimatonText = new string[4]{"$fight_animation_text_1","$fight_animation_text_2","$fight_animation_text_3", "$fight_animation_text_4"};
	
		for(int i = 0; i < tAnimatonText.Length; ++i)
		{
			tAnimatonText[i] = LocalizationManager.ToLocalized(tAnimatonText[i]);
		}
		// With NumberText 5 the index is 5 % 4 = 1, and the counter then becomes 6.
		int lIndex = SingletonMonoBehaviour<FightView>.Instance.NumberText % tAnimatonText.Length;
		SingletonMonoBehaviour<FightView>.Instance.NumberText = ++SingletonMonoBehaviour<FightView>.Instance.NumberText;
		return tAnimatonText[lIndex].ToString();
	}
	

}
