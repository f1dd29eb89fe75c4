/*
 * Once the fight is initialised and its context is ready to start, this loads an icon prefab from
 * the "hud" asset bundle and makes two icons for each "bunker" building on the defending side. One
 * copy of each pair is queued under IconRoot as an attack icon. The other is parented to this
 * panel and moved every frame so it sits over its bunker on screen. Each time a bunker explodes,
 * one queued icon is used: its child flies from the bunker's screen position into the icon, and
 * the panel is shown. About a second after the last running flight ends, the panel hides, the
 * defense icons shrink and are disabled, and tracking stops.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using BrareLix.Core;
using BrareLix.Controller;
using BrareLix.Model;

public class DisplayBunkerLeft : MonoBehaviour
{
	public Transform IconRoot;
	/// <summary>
	/// Seconds per lerp animation, because the ratio grows by deltaTime divided by this value: 1
	/// gives one second and 0.5 gives half a second.
	/// </summary>
	public float TimeTranslation = 1f;

	private Queue<GameObject> _bunkerIconsAttack;
	private List<GameObject> _bunkerIconsDefense;
	private List<BuildingView> _bunkers;
	/// <summary>
	/// Set when the shrink coroutine finishes, so Hide starts that coroutine only until it has
	/// completed once.
	/// </summary>
	private bool hasDefenseIconsBeenDisabled;
	/// <summary>
	/// Counts icon flights still running, so that only the last one to end hides the panel.
	/// </summary>
	private int nbBunkerDestroyed;

	float bunkerApparitionDelay = 3.5f;

	/// <summary>
	/// Maps each defense icon to the bunker transform it follows. Update reads this map and Hide
	/// clears it, which stops the tracking.
	/// </summary>
	Dictionary<Transform,Transform> _bunkerIconsAndThereTarget;
	GameObject _bunkerIconModel;
	Animator AttackPanelAnimator;


	void Awake()
	{
		AttackPanelAnimator = GetComponent<Animator>();
		_bunkerIconsAndThereTarget = new Dictionary<Transform, Transform>();

	}

	void Start()
	{
		// Either subscribes or calls at once, and CheckForReadyToStart does the same, so
		// initBunkers runs whichever readiness event comes first.
		if(!FightView.Instance.IsInit)
		{
			FightView.Instance.OnFightInitDone += CheckForReadyToStart;
		}else{
			CheckForReadyToStart();
		}
	}

	void Update()
	{
		foreach (KeyValuePair<Transform, Transform> bunkerIconPair in _bunkerIconsAndThereTarget) {
					
			if(bunkerIconPair.Key != null && bunkerIconPair.Value != null)
			{
				// Converts the bunker's world position to screen pixels. The null checks skip
				// icons or bunkers that have been destroyed.
				bunkerIconPair.Key.position = Camera.main.WorldToScreenPoint(bunkerIconPair.Value.position);
			}
		}
	}

	void CheckForReadyToStart()
	{
		if(FightView.Instance.Context.State != FightState.ReadyToStart)
		{
			FightView.Instance.Context.OnContextReadyToStart += initBunkers;
		}else{
			initBunkers();
		}
	}


	public void Show()
	{
		if(AttackPanelAnimator != null)
		{
			AttackPanelAnimator.Play("Show");
		}
	}

	public void Hide()
	{
		if(AttackPanelAnimator != null)
		{
			AttackPanelAnimator.Play("Hide");
		}
		// StartCoroutine needs an active component, and the flag keeps the shrink from restarting
		// after the icons are already disabled.
		if(isActiveAndEnabled && !hasDefenseIconsBeenDisabled)
		{
			StartCoroutine("scaleDownToZero_Coroutine",_bunkerIconsDefense);
		}
		if(_bunkerIconsAndThereTarget != null)
			_bunkerIconsAndThereTarget.Clear();
	}

	IEnumerator scaleDownToZero_Coroutine(List<GameObject> pObjects)
	{
		float lerpRatio = 0;

		while(lerpRatio < 1)
		{
			for(int i = 0; i < pObjects.Count; i++)
			{
				// Lerps from the current scale each frame, so shrinking eases out: at a ratio of
				// 0.5, each frame removes half of the scale that remains.
				pObjects[i].transform.localScale = Vector3.Lerp(pObjects[i].transform.localScale,Vector3.zero,lerpRatio);

			}

			lerpRatio += Time.deltaTime / TimeTranslation;

			yield return null;
		}

		for(int i = 0; i < pObjects.Count; i++)
		{
			pObjects[i].SetActive(false);
		}

		hasDefenseIconsBeenDisabled = true;
	}


	void initBunkers()
	{
		// Unsubscribes first so that a repeated ready event cannot build a second set of icons.
		FightView.Instance.Context.OnContextReadyToStart -= initBunkers;
		FightContext context = FightView.Instance.Context;

		_bunkerIconModel = GameController.Instance.AssetBundleController.GetAssetInBundle<GameObject>("hud","BunkerIcon");

		if(_bunkerIconModel == null)
		{
			Debug.LogError("[DisplayBunkerLeft] Error : can't load BunkerIcon prefab from hud asset bundle");
			return;
		}

		// Uses the player's buildings when the player defends, and the opponent's buildings
		// otherwise.
		_bunkers = context.Player.IsDefending ? context.Player.DefenseBuildings: context.Opponent.DefenseBuildings;
		_bunkers = _bunkers.FindAll(b => b.BuildingEntity.gameDefinitionId == "bunker");
		addBunker(_bunkers);
	}

	void addBunker (List<BuildingView> pBunkers)
	{

		_bunkerIconsAttack = new Queue<GameObject>(4);//capicity set for 4 bunkers so no copy on every insertion
		_bunkerIconsDefense = new List<GameObject>(4);//capicity set for 4 bunkers so no copy on every insertion

		FightView.Instance.Context.OnFightActorExplodes += onBunkerDestroyed;

		for(int i = 0; i < pBunkers.Count; i++)
		{

			//attack icon
			GameObject gun_clone = GameObject.Instantiate(_bunkerIconModel);
			
			if(FightView.Instance.Context.Player.IsDefending)
			{
				gun_clone.transform.rotation = Quaternion.Euler(0,0,180);
			}

			gun_clone.transform.SetParent(IconRoot,false);
			gun_clone.GetComponent<Animator>().SetFloat("WaitDuration",bunkerApparitionDelay);
			_bunkerIconsAttack.Enqueue(gun_clone);

			//defense icon
			GameObject bunker_clone = GameObject.Instantiate(_bunkerIconModel);

			if(FightView.Instance.Context.Player.IsDefending)
			{
				bunker_clone.transform.rotation = Quaternion.Euler(0,0,180);
			}

			bunker_clone.GetComponent<Animator>().SetFloat("WaitDuration",bunkerApparitionDelay);
			
			Transform bunkeInBunker_clone = bunker_clone.transform.GetChild(0);
			// The LayoutElement is removed at once, because this copy is placed by Update rather
			// than by layout.
			Object.DestroyImmediate(bunker_clone.GetComponent<UnityEngine.UI.LayoutElement>());

			bunkeInBunker_clone.gameObject.SetActive(true);
			bunkeInBunker_clone.GetComponent<Animator>().SetTrigger("Idle");
			
			_bunkerIconsAndThereTarget.Add(bunker_clone.transform,pBunkers[i].transform);
			// Keeps the world position while moving this copy from the prefab's root to this
			// panel.
			bunker_clone.transform.SetParent(transform,true);
			bunker_clone.transform.localScale = new Vector3(1.3f,1.3f,1.3f);
			_bunkerIconsDefense.Add(bunker_clone);
		}
	}

	void onBunkerDestroyed(FightActor pExplodingActor)
	{
		BuildingView currentBunker = pExplodingActor as BuildingView;

		if(currentBunker == null || currentBunker.BuildingEntity.gameDefinitionId != "bunker")
		{
			return;
		}

		if(_bunkerIconsAttack == null || _bunkerIconsAttack.Count == 0)
		{
			CustomDebug.LogWarning("[DisplayBunkerLeft] _bunkerIconsAttack is null or empty but your are still listening to OnBunkerDestroy !");
			FightView.Instance.Context.OnFightActorExplodes -= onBunkerDestroyed;
			return;
		}



		// Icons are used in creation order and are not matched to the bunker that exploded; only
		// the start point of the flight comes from that bunker.
		GameObject icon = _bunkerIconsAttack.Dequeue();
		if(icon != null)
		{
			StartCoroutine(iconAnimation_Coroutine(icon.transform,currentBunker.transform));
		}
			
		if(_bunkerIconsAttack.Count == 0)
		{
			FightView.Instance.Context.OnFightActorExplodes -= onBunkerDestroyed;
		}
	}

	IEnumerator iconAnimation_Coroutine(Transform pIcon, Transform pTargetStart)
	{
		nbBunkerDestroyed++;
		var child = pIcon.GetChild(0);
		child.position = Camera.main.WorldToScreenPoint(pTargetStart.position);
		child.gameObject.SetActive(true);
		// Parents the child to the panel while its destroyed animation is triggered, then puts it
		// back under the icon with its world position kept. As a result, startLocalPosition is its
		// offset from the icon.
		child.transform.SetParent(transform,true);
		var childAnimator = child.GetComponent<Animator>();
		childAnimator.SetTrigger("OnBunkerDestroyed");
		Show();

		child.transform.SetParent(pIcon,true);
		var startLocalPosition = child.localPosition;
		childAnimator.SetTrigger("Move");

		float lerpRatio = 0;
		while(lerpRatio < 1)
		{
			// Uses a fixed start, so the motion is linear: halfway through TimeTranslation, the
			// child is halfway to the icon's origin.
			child.localPosition = Vector3.Lerp(startLocalPosition,Vector3.zero,lerpRatio);
			lerpRatio += Time.deltaTime / TimeTranslation;
			yield return null;
		}
		child.localPosition = Vector3.zero;
		childAnimator.SetTrigger("Idle");
		nbBunkerDestroyed--;
		yield return new WaitForSeconds(1);
		// After the one-second wait, the panel hides only if no other flight is running, so
		// back-to-back explosions keep it visible.
		if(nbBunkerDestroyed <= 0)
		{
			Hide();
		}
	}

}
