/*
 * Draws the aiming feedback for the local player's drags during a fight: a dotted trajectory line,
 * a start-of-drag marker and an explosion-point marker. Start waits for the game controller, then
 * init attaches either the attack or the defense handler pair to the gesture's started and
 * completed events, depending on the player's role. The per-move handler is attached only after a
 * drag start passes its checks, and it is detached again when the drag completes. Both the
 * straight and custom drawing paths share one dictionary of dots, keyed by distance, which
 * clearTrajectoryFeedback empties. When a local missile spawns, the current explosion marker is
 * handed to a coroutine that removes it after the missile object is gone.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using TouchScript.Gestures;

using BrareLix.Controller;
using BrareLix.Model;
using BrareLix.Tools;
using BrareLix.Core;

public class FightDragFeedback : MonoBehaviour
{
	#region Variables

	/// <summary>
	/// Impact marker created by tryInitExplosionPoint. It is set back to null once handed to the
	/// destruction coroutine, so later drags cannot move or destroy that marker.
	/// </summary>
	private GameObject _explosionPoint;

	private GameObject _startDragPointAttack;

	public Transform TrajectoryLineContainer;

	/// <summary>
	/// Base gap between dots, multiplied by _selectedMissileSpeedFactor. For example, 20 with a
	/// factor of 5 gives a dot every 100 world units.
	/// </summary>
	public float TrajectoryDotSpace = 20f;
	private GameObject _trajectoryDotModel;
	/// <summary>
	/// Each key is a dot's distance from the container origin. The sorted order lets
	/// drawStraightTrajectory find the first dot at or beyond a given distance.
	/// </summary>
	private SortedDictionary<float, GameObject> _instanciatedTrajectoryDots;

	private float _selectedMissileSpeedFactor;
	/// <summary>
	/// Path length drawn since the last dot on a custom trajectory. It is reset to 0 whenever a dot
	/// is placed.
	/// </summary>
	private float _customDrawnDistance;

	private GameObject _noDragZone;

	private TransformGesture _transformGesture;
	private TapGesture _tapGesture;

	private HumanPlayerDefense _defendingPlayer;
	private HumanPlayerAttack _attackingPlayer;

	/// <summary>
	/// Screen position of the latest drag sample. The custom path reads it before overwriting it,
	/// so the step between consecutive samples can be measured. The completion handlers test it
	/// against the no-drag zone.
	/// </summary>
	private Vector3 _lastTouchedPosition;

	private Vector3 _startPointAtk;
	private Vector2 _startPointDef;
	#endregion Variables

	#region Init/Destroy

	/// <summary>
	/// If the controller is not yet initialized, init is deferred to OnGameReady, and init
	/// unsubscribes itself so it runs once.
	/// </summary>
	private void Start()
	{
		if (Singleton<GameController>.IsInitialized)
		{
			init();
		}
		else
		{
			Singleton<GameController>.Instance.OnGameReady += init;
		}
	}
	private void init()
	{
		Singleton<GameController>.Instance.OnGameReady -= init;

		_transformGesture = SingletonMonoBehaviour<FightView>.Instance.GetComponent<TransformGesture>();
		_tapGesture = SingletonMonoBehaviour<FightView>.Instance.GetComponent<TapGesture>();

		var lBoomizFightingPlayer = SingletonMonoBehaviour<FightView>.Instance.Context.Player;
		// Feedback is only shown for the local player; otherwise the component removes itself
		// before any handler is attached.
		if (!lBoomizFightingPlayer.IsLocalPlayer)
		{
			Destroy(this);
			return;
		}

		// Only one of _defendingPlayer and _attackingPlayer is set, and only the matching handler
		// pair is attached. The as-cast leaves the field null if the player is not of the expected
		// type.
		if (lBoomizFightingPlayer.IsDefending)
		{
			_defendingPlayer = lBoomizFightingPlayer as HumanPlayerDefense;

			_transformGesture.TransformStarted += onTransformStartedDefense;
			_transformGesture.TransformCompleted += onTransformCompletedDefense;
		}
		else
		{
			_attackingPlayer = lBoomizFightingPlayer as HumanPlayerAttack;

			_transformGesture.TransformStarted += onTransformStartedAttack;
			_transformGesture.TransformCompleted += onTransformCompletedAttack;
		}

		_noDragZone = SingletonMonoBehaviour<FightView>.Instance.NoDragZone;
		// Stays hidden until a drag sample falls inside the zone.
		_noDragZone.SetActive(false);

		SingletonMonoBehaviour<FightView>.Instance.Context.OnMissileInstantiated += onMissileInstantiatedHandleExplosionPointDestruction;

		_instanciatedTrajectoryDots = new SortedDictionary<float, GameObject>();
		_trajectoryDotModel = Singleton<GameController>.Instance.AssetBundleController.GetAssetInBundle<GameObject>("hud", "TrajectoryDot");
	}
	#endregion Init/Destroy

	#region Attack Events Handling
	/// <summary>
	/// Each failed check returns before onTransformedAttack is attached, so that drag gets no move
	/// updates.
	/// </summary>
	private void onTransformStartedAttack(object pSender, EventArgs pEvents)
	{
		if (SingletonMonoBehaviour<FightView>.Instance.Context.State != FightState.Running)
		{
			return;
		}

		var lSelectedAttackDefinition = _attackingPlayer.GetSelectedDefinition() as MissileDefinition;
		if (lSelectedAttackDefinition == null)
		{
			return;
		}

		// Also sets the dot spacing factor, which must be known before any dot is drawn.
		if (!trySetMissileSpeedFactor(_attackingPlayer))
		{
			return;
		}

		_transformGesture.Transformed += onTransformedAttack;

		var lTrajectoryType = lSelectedAttackDefinition.trajectoryType;
		// Dividing local scale by lossy scale cancels the parents' scale, so the container's world
		// x and y scale become 1. For example, local 1 under a parent of 0.5 gives lossy 0.5, so
		// the new local scale is 2. This keeps dot distances in world units.
		TrajectoryLineContainer.transform.localScale = new Vector3(TrajectoryLineContainer.transform.localScale.x / TrajectoryLineContainer.transform.lossyScale.x, TrajectoryLineContainer.transform.localScale.y / TrajectoryLineContainer.transform.lossyScale.y, 1);
		if (lTrajectoryType == TrajectoryType.Straight)
		{
			// The start point is kept in world space; each move computes the launch point from it.
			_startPointAtk = Camera.main.ScreenToWorldPoint(_transformGesture.ScreenPosition);
			_startDragPointAttack = Singleton<GameController>.Instance.AssetBundleController.GetAssetInBundle<GameObject>("hud", "StartDragPointAtk");
			// If the marker asset is missing, the move handler is detached again, so this drag
			// draws nothing.
			if (_startDragPointAttack == null)
			{
				_transformGesture.Transformed -= onTransformedAttack;
				return;
			}

			_startDragPointAttack = Instantiate(_startDragPointAttack);
			_startDragPointAttack.transform.SetParent(transform, false);
			_startDragPointAttack.transform.position = Camera.main.ScreenToWorldPoint(_transformGesture.ScreenPosition);
			// Zeroing local z puts the marker back in this object's plane, since the point
			// converted from the camera keeps a depth away from it.
			_startDragPointAttack.transform.localPosition = new Vector3(_startDragPointAttack.transform.localPosition.x, _startDragPointAttack.transform.localPosition.y, 0);
		}
		else if (lTrajectoryType == TrajectoryType.Custom)
		{
			// Custom trajectory: the accumulated length is reset, the line is anchored at height
			// 130 above the touch x, and a first straight segment is drawn toward the touch.
			_customDrawnDistance = 0f;
			_lastTouchedPosition = _transformGesture.ScreenPosition;

			var lCustomStartPoint = Camera.main.ScreenToWorldPoint(_lastTouchedPosition);

			var lTrajectoryLineStartPosition = new Vector3(lCustomStartPoint.x, 130f, 0f);
			TrajectoryLineContainer.position = lTrajectoryLineStartPosition;
			TrajectoryLineContainer.localPosition = new Vector3(TrajectoryLineContainer.localPosition.x, TrajectoryLineContainer.localPosition.y, 0);

			drawStraightTrajectory(lCustomStartPoint);
		}
		else if (lTrajectoryType == TrajectoryType.Straight_NoDragInAttack)
		{
			// For this type only the explosion marker is created at the start; the line is drawn
			// on each move.
			if (!tryInitExplosionPoint())
			{
				_transformGesture.Transformed -= onTransformedAttack;
				return;
			}
		}
	}
	private void onTransformedAttack(object pSender, EventArgs pEvents)
	{
		// The trajectory type is read again on every sample rather than cached from the start.
		var lTrajectoryType = (_attackingPlayer.GetSelectedDefinition() as MissileDefinition).trajectoryType;
		if (lTrajectoryType == TrajectoryType.Straight)
		{
			_lastTouchedPosition = _transformGesture.ScreenPosition;

			var lEndPoint = Camera.main.ScreenToWorldPoint(_lastTouchedPosition);
			// GetStartPosition derives the launch point from the drag start and the current point.
			// The line then runs from there to where the drag direction crosses y = -120.
			var lStartPoint = _attackingPlayer.GetStartPosition(_startPointAtk, lEndPoint);
			var lTrajectoryTarget = getAttackTrajectoryTarget(lStartPoint, lEndPoint);
			TrajectoryLineContainer.position = lStartPoint;
			TrajectoryLineContainer.localPosition = new Vector3(TrajectoryLineContainer.localPosition.x, TrajectoryLineContainer.localPosition.y, 0);

			drawStraightTrajectory(lTrajectoryTarget);
		}
		else if (lTrajectoryType == TrajectoryType.Custom)
		{
			// The previous sample is passed before it is overwritten, so the measured step lies
			// between consecutive samples.
			handleCustomTrajectory(_lastTouchedPosition);
			_lastTouchedPosition = _transformGesture.ScreenPosition;
		}
		else if (lTrajectoryType == TrajectoryType.Straight_NoDragInAttack)
		{
			_lastTouchedPosition = _transformGesture.ScreenPosition;

			var lEndPoint = Camera.main.ScreenToWorldPoint(_lastTouchedPosition);
			// The line starts at height 130 straight above the touch, so it is drawn vertically
			// down to the touch, where the explosion marker is also placed.
			TrajectoryLineContainer.position = new Vector3(lEndPoint.x, 130f, 0f);
			TrajectoryLineContainer.localPosition = new Vector3(TrajectoryLineContainer.localPosition.x, TrajectoryLineContainer.localPosition.y, 0);

			drawStraightTrajectory(lEndPoint);

			_explosionPoint.transform.position = lEndPoint;
			_explosionPoint.transform.localPosition = new Vector3(_explosionPoint.transform.localPosition.x, _explosionPoint.transform.localPosition.y, 0);
		}
		_noDragZone.SetActive(SingletonMonoBehaviour<FightView>.Instance.IsScreenPositionInNoDragZone(_lastTouchedPosition));
	}
	private void onTransformCompletedAttack(object pSender, EventArgs pEvents)
	{
		// The move handler is detached first so no sample arrives after cleanup.
		_transformGesture.Transformed -= onTransformedAttack;
		// If the fight has stopped, the start marker and the dots are removed without the firing
		// checks below.
		if (SingletonMonoBehaviour<FightView>.Instance.Context.State != FightState.Running)
		{
			if (_startDragPointAttack != null)
			{
				Destroy(_startDragPointAttack.gameObject);
			}
			clearTrajectoryFeedback();
			return;
		}

		var lSelectedMissileDefinition = (_attackingPlayer.GetSelectedDefinition() as MissileDefinition);
		if (lSelectedMissileDefinition == null)
		{
			return;
		}

		var lSelectedAttackTrajectoryType = lSelectedMissileDefinition.trajectoryType;
		if (lSelectedAttackTrajectoryType == TrajectoryType.Straight)
		{
			if (_startDragPointAttack != null)
			{
				Destroy(_startDragPointAttack.gameObject);
			}
		}
		else if (lSelectedAttackTrajectoryType == TrajectoryType.Straight_NoDragInAttack)
		{
			// The marker is removed when the drag ends in the no-drag zone, when the entity is not
			// ready to fire while a marker exists, or when TimedGameObject reports it is not
			// playing. Otherwise the marker stays for
			// onMissileInstantiatedHandleExplosionPointDestruction to take over.
			if (SingletonMonoBehaviour<FightView>.Instance.IsScreenPositionInNoDragZone(_lastTouchedPosition) || (!_attackingPlayer.IsSelectedFightEntityReadyToFire() && _explosionPoint != null) || !TimedGameObject.GetIsPlaying())
			{
				forceExplosionPointDestruction();
			}
		}

		clearTrajectoryFeedback();
	}
	#endregion Attack Events Handling

	#region Attack strategies
	/// <summary>
	/// Extends the line through both points down to the horizontal y = -120, with A being the
	/// higher point. Example: (0,0) and (10,-20) reach y = -120 at x = 60. The default (0,-120,0)
	/// is passed by ref and is returned as it is unless Utils writes to it.
	/// </summary>
	private Vector3 getAttackTrajectoryTarget(Vector3 pStartPoint, Vector3 pEndPoint)
	{
		var lTrajectoryTarget = new Vector3(0f, -120f, 0f);

		var lPointA = pStartPoint;
		var lPointB = pEndPoint;

		if (pStartPoint.y < pEndPoint.y)
		{
			lPointA = pEndPoint;
			lPointB = pStartPoint;
		}

		Utils.TryToFindIntersectionPointBetweenLines(lPointA, lPointB, lTrajectoryTarget, lTrajectoryTarget + Vector3.left, ref lTrajectoryTarget);

		return lTrajectoryTarget;
	}
	#endregion Attack strategies

	#region Defense Events Handling
	private void onTransformStartedDefense(object pSender, EventArgs pEvents)
	{
		var lSelectedDefenseDefinition = _defendingPlayer.GetSelectedDefinition() as MissileDefinition;
		// Short-circuit order matters: trySetMissileSpeedFactor runs only after the fight state,
		// selection and live-launcher checks pass.
		if (SingletonMonoBehaviour<FightView>.Instance.Context.State != FightState.Running || lSelectedDefenseDefinition == null || SingletonMonoBehaviour<FightView>.Instance.GetFirstMissileLauncherStillAlive() == null || !trySetMissileSpeedFactor(_defendingPlayer))
		{
			return;
		}

		_transformGesture.Transformed += onTransformedDefense;

		TrajectoryLineContainer.transform.localScale = new Vector3(TrajectoryLineContainer.transform.localScale.x / TrajectoryLineContainer.transform.lossyScale.x, TrajectoryLineContainer.transform.localScale.y / TrajectoryLineContainer.transform.lossyScale.y, 1);

		// A failure here is only logged, and _startPointDef keeps its previous value.
		if (!_defendingPlayer.TryToGetStartPoint(ref _startPointDef, false))
		{
			CustomDebug.LogError("[FightDragFeedback] onTransformStartedDefense: Couldn't find the closest missile launcher position.");
		}

		var lSelectedDefenseTrajectoryType = lSelectedDefenseDefinition.trajectoryType;
		// Both straight types get an explosion marker and a line anchored at the launcher start
		// point.
		if (lSelectedDefenseTrajectoryType == TrajectoryType.Straight || lSelectedDefenseTrajectoryType == TrajectoryType.Straight_NoDragInAttack)
		{
			if (!tryInitExplosionPoint())
			{
				_transformGesture.Transformed -= onTransformedDefense;
				return;
			}

			TrajectoryLineContainer.position = _startPointDef;
			TrajectoryLineContainer.localPosition = new Vector3(TrajectoryLineContainer.localPosition.x, TrajectoryLineContainer.localPosition.y, 0);
		}
		else if (lSelectedDefenseTrajectoryType == TrajectoryType.Custom)
		{
			_customDrawnDistance = 0f;
			_lastTouchedPosition = _transformGesture.ScreenPosition;
			TrajectoryLineContainer.position = _startPointDef;
			TrajectoryLineContainer.localPosition = new Vector3(TrajectoryLineContainer.localPosition.x, TrajectoryLineContainer.localPosition.y, 0);
			drawStraightTrajectory(Camera.main.ScreenToWorldPoint(_lastTouchedPosition));
		}
	}
	private void onTransformedDefense(object pSender, EventArgs pEvents)
	{
		var lTrajectoryType = (_defendingPlayer.GetSelectedDefinition() as MissileDefinition).trajectoryType;
		// For straight types the container stays at the launch point, so the line runs from the
		// launcher to the touch.
		if (lTrajectoryType == TrajectoryType.Straight || lTrajectoryType == TrajectoryType.Straight_NoDragInAttack)
		{
			_lastTouchedPosition = _transformGesture.ScreenPosition;
			var lEndPoint = Camera.main.ScreenToWorldPoint(_lastTouchedPosition);

			drawStraightTrajectory(lEndPoint);

			// The marker can be null here, for example after a missile spawn handed it to the
			// coroutine.
			if (_explosionPoint != null)
			{
				_explosionPoint.transform.position = lEndPoint;
				_explosionPoint.transform.localPosition = new Vector3(_explosionPoint.transform.localPosition.x, _explosionPoint.transform.localPosition.y, 0);
			}
		}
		else if (lTrajectoryType == TrajectoryType.Custom)
		{
			handleCustomTrajectory(_lastTouchedPosition);
			_lastTouchedPosition = _transformGesture.ScreenPosition;
		}
		_noDragZone.SetActive(SingletonMonoBehaviour<FightView>.Instance.IsScreenPositionInNoDragZone(_lastTouchedPosition));
	}
	private void onTransformCompletedDefense(object pSender, EventArgs pEvents)
	{
		_transformGesture.Transformed -= onTransformedDefense;
		// When the fight has stopped, the explosion marker is removed as well as the dots.
		if (SingletonMonoBehaviour<FightView>.Instance.Context.State != FightState.Running)
		{
			forceExplosionPointDestruction();
			clearTrajectoryFeedback();
			return;
		}

		if (_defendingPlayer == null || _defendingPlayer.GetSelectedDefinition() == null)
		{
			return;
		}

		// Non-missile selections return before the firing checks and cleanup.
		if (_defendingPlayer.GetSelectedDefinition().Type != FightEntityType.Missile)
		{
			return;
		}

		if (SingletonMonoBehaviour<FightView>.Instance.IsScreenPositionInNoDragZone(_lastTouchedPosition) || (!_defendingPlayer.IsSelectedFightEntityReadyToFire() && _explosionPoint != null) || !TimedGameObject.GetIsPlaying())
		{
			forceExplosionPointDestruction();
		}

		clearTrajectoryFeedback();
	}
	#endregion Defense Events Handling

	#region Explosion Point handling
	/// <summary>
	/// Instantiates a fresh marker under this object on every call and overwrites _explosionPoint.
	/// It returns false, leaving the field unchanged, when the asset is missing.
	/// </summary>
	private bool tryInitExplosionPoint()
	{
		var lExplosionPointModel = Singleton<GameController>.Instance.AssetBundleController.GetAssetInBundle<GameObject>("hud", "ExplosionPoint");
		if (lExplosionPointModel == null)
		{
			return false;
		}
		_explosionPoint = Instantiate(lExplosionPointModel);
		_explosionPoint.transform.SetParent(transform, false);
		return true;
	}
	private void forceExplosionPointDestruction()
	{
		if (_explosionPoint == null)
		{
			return;
		}

		Destroy(_explosionPoint.gameObject);
	}
	/// <summary>
	/// Runs on every missile spawn. It ignores missiles owned by other players and the id "loco".
	/// </summary>
	private void onMissileInstantiatedHandleExplosionPointDestruction(MissileInstantiatedArgs pArgs)
	{
		if (!pArgs.Owner.IsLocalPlayer || pArgs.MissileId == "loco")
		{
			return;
		}

		// A tap position with NaN components is skipped. Otherwise a new marker is created at the
		// tap point, replacing the field's value from a drag.
		if (!float.IsNaN(_tapGesture.ScreenPosition.x))
		{
			if (!float.IsNaN(_tapGesture.ScreenPosition.y))
			{
				if (tryInitExplosionPoint())
				{
					_explosionPoint.transform.position = Camera.main.ScreenToWorldPoint(_tapGesture.ScreenPosition);
					_explosionPoint.transform.localPosition = new Vector3(_explosionPoint.transform.localPosition.x, _explosionPoint.transform.localPosition.y, 0);
				}
			}
		}

		if (_explosionPoint == null)
		{
			return;
		}

		// The coroutine takes ownership of the marker, and clearing the field stops later drags or
		// forced destruction from reaching it.
		StartCoroutine(delayExplosionPointDesctruction(_explosionPoint, pArgs.InstantiatedMissileGO));

		_explosionPoint = null;
	}
	/// <summary>
	/// Fires the "Sent" trigger, then polls each frame until the missile object is destroyed, which
	/// Unity's null comparison reports. It stops early if the marker was destroyed elsewhere.
	/// </summary>
	private IEnumerator delayExplosionPointDesctruction(GameObject pExplosionPoint, GameObject pMissileGO)
	{
		var lExplosionPointAnimator = pExplosionPoint.GetComponent<Animator>();
		if (lExplosionPointAnimator)
			lExplosionPointAnimator.SetTrigger("Sent");

		while (pMissileGO != null)
		{
			if (pExplosionPoint == null)
			{
				yield break;
			}

			yield return null;
		}

		if (pExplosionPoint != null)
		{
			Destroy(pExplosionPoint);
		}
	}
	#endregion Explosion Point handling

	#region Straight trajectory handling
	/// <summary>
	/// Shows the dots that lie short of the target distance and turns the container so its local up
	/// points at the target. Example with a spacing of 100 and a distance of 250: dots are added
	/// until one is keyed at least 250 (0, 100, 200, 300), and only 0, 100 and 200 are shown.
	/// </summary>
	private void drawStraightTrajectory(Vector3 pTargetPoint)
	{
		var lTrajectory = pTargetPoint - TrajectoryLineContainer.position;
		var lDistance = lTrajectory.magnitude;

		// On an empty dictionary FirstOrDefault returns a default pair with key 0, so the loop
		// adds dots from distance 0 upward.
		var lupperKeyValuePair = _instanciatedTrajectoryDots.FirstOrDefault(entry => entry.Key >= lDistance);

		while (lupperKeyValuePair.Key < lDistance)
		{
			lupperKeyValuePair = addStraightTrajectoryDot();
		}

		foreach (var lInstanciatedTrajectoryDotEntry in _instanciatedTrajectoryDots)
		{
			lInstanciatedTrajectoryDotEntry.Value.SetActive(lInstanciatedTrajectoryDotEntry.Key < lDistance);
		}

		var newRotation = Quaternion.FromToRotation(Vector3.up, lTrajectory);
		// Only the z angle is kept, so the line stays in the screen plane.
		newRotation.eulerAngles = new Vector3(0, 0, newRotation.eulerAngles.z);
		TrajectoryLineContainer.rotation = newRotation;
	}
	private KeyValuePair<float, GameObject> addStraightTrajectoryDot()
	{
		var lDistance = getNextStraightTrajectoryDotDistance();
		var lTrajectoryDot = Instantiate(_trajectoryDotModel);
		lTrajectoryDot.transform.SetParent(TrajectoryLineContainer, false);
		// Dots are laid along the container's local up axis, the axis the rotation above aims at
		// the target.
		lTrajectoryDot.transform.localPosition = Vector3.up * lDistance;

		var lNewDotEntry = new KeyValuePair<float, GameObject>(lDistance, lTrajectoryDot);

		_instanciatedTrajectoryDots.Add(lNewDotEntry.Key, lNewDotEntry.Value);

		return lNewDotEntry;
	}
	private float getNextStraightTrajectoryDotDistance()
	{
		// The first dot lies at 0. For example, with 3 existing dots, a spacing of 20 and a factor
		// of 5, the next one is at 300.
		return _instanciatedTrajectoryDots.Count * TrajectoryDotSpace * _selectedMissileSpeedFactor;
	}
	#endregion Straight trajectory handling

	#region Custom trajectory handling
	/// <summary>
	/// Adds the world distance between the previous and current samples. Once the total reaches
	/// spacing times factor, it drops a dot at the previous sample's point, overriding the position
	/// addStraightTrajectoryDot gave it, and resets the total.
	/// </summary>
	private void handleCustomTrajectory(Vector3 pLastTouchedPosition)
	{
		var lPreviewMovement = Camera.main.ScreenToWorldPoint(_transformGesture.ScreenPosition);
		lPreviewMovement = lPreviewMovement - Camera.main.ScreenToWorldPoint(pLastTouchedPosition);

		_customDrawnDistance += lPreviewMovement.magnitude;
		if (_customDrawnDistance >= TrajectoryDotSpace * _selectedMissileSpeedFactor)
		{
			// Keys grow with the dot count, so the last entry is the most recently added dot.
			var lLastInstantiatedDotEntry = _instanciatedTrajectoryDots.LastOrDefault(x => x.Value != null);
			var lNewInstantiatedDotEntry = addStraightTrajectoryDot();

			lNewInstantiatedDotEntry.Value.transform.position = Camera.main.ScreenToWorldPoint(pLastTouchedPosition);
			lNewInstantiatedDotEntry.Value.transform.localPosition = new Vector3(lNewInstantiatedDotEntry.Value.transform.localPosition.x, lNewInstantiatedDotEntry.Value.transform.localPosition.y, 0);
			if (lLastInstantiatedDotEntry.Value != null)
			{
				// Turns the new dot's up axis toward the direction from the previous dot to this
				// one.
				lNewInstantiatedDotEntry.Value.transform.Rotate(Quaternion.FromToRotation(lNewInstantiatedDotEntry.Value.transform.up, lNewInstantiatedDotEntry.Value.transform.position - lLastInstantiatedDotEntry.Value.transform.position).eulerAngles);
			}
			_customDrawnDistance = 0;
		}
	}
	#endregion Custom trajectory handling

	/// <summary>
	/// Destroys every dot and empties the dictionary so the next drag starts with keys from 0. It
	/// also hides the no-drag zone.
	/// </summary>
	private void clearTrajectoryFeedback()
	{
		foreach (var lInstanciatedTrajectoryDotEntry in _instanciatedTrajectoryDots)
		{
			Destroy(lInstanciatedTrajectoryDotEntry.Value);
		}
		_instanciatedTrajectoryDots.Clear();

		_noDragZone.SetActive(false);
	}

	/// <summary>
	/// Reads the speed stat for the 1-based upgrade level and scales it by 0.1, halving it for
	/// custom trajectories. Example: speed 40 at level 2 gives 4, or 2 for custom. Levels outside
	/// 1..Count log a warning and return false.
	/// </summary>
	private bool trySetMissileSpeedFactor(BoomizFightingPlayer pBoomizFightingPlayer)
	{
		var lSelectedMissileDefinition = pBoomizFightingPlayer.GetSelectedDefinition() as MissileDefinition;
		var lSelectedMissileLvl = Singleton<GameController>.Instance.PlayerData.MissileData.GetFightEntityUpgradeLvl(lSelectedMissileDefinition.id);
		var lBaseStatsPerLevel = lSelectedMissileDefinition.BaseStatsPerLevel;

		if (lBaseStatsPerLevel.Count == 0 || lSelectedMissileLvl <= 0 || lSelectedMissileLvl > lBaseStatsPerLevel.Count)
		{
			CustomDebug.LogWarning("[FightDragFeedback] setMissileSpeedFactor: Couldn't get selected missile's speed.");
			return false;
		}

		_selectedMissileSpeedFactor = lBaseStatsPerLevel[lSelectedMissileLvl - 1].GetStat("speed") * 0.1f;

		if (lSelectedMissileDefinition.trajectoryType == TrajectoryType.Custom)
		{
			_selectedMissileSpeedFactor *= 0.5f;
		}

		return true;
	}
}
