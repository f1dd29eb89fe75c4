/*
 * Turns the local attacker's drags and taps on the fight view into missiles and powers. Drags run
 * onStart, onTransform and onComplete: they record FirstPosition and LastPosition, plus a point
 * path for custom trajectories. Taps fire instant missiles or active powers. createMissile checks
 * the trajectory veto callback, the fight state and the cooldown, then builds the trajectory
 * through setTrajectory. The cooldown restarts only when a missile object is actually created.
 */
using BrareLix.Model;
using System;
using System.Collections.Generic;
using BrareLix.Tools;
using UnityEngine;
using BrareLix.Controller;
using BrareLix.Core;
using TouchScript.Gestures;

	

	public class HumanPlayerAttack : HumanPlayer
	{
		private const float BORDER_HORIZONTAL_DISTANCE_TO_CENTER = 220;

		private TransformGesture _transformGesture;
		private TapGesture _tapGesture;
		
		public Rect DropArea;

		private Vector2 startPoint;

		List<Vector2> points = new List<Vector2>();

		void Awake()
		{
			IsDefending = false;
		}

		public override void Init()
		{
			base.Init();
			// Remote players subscribe to no gestures, so only the local player's input creates
			// entities.
			if (!IsLocalPlayer)
			{
				return;
			}

			_transformGesture = SingletonMonoBehaviour<FightView>.Instance.GetComponent<TransformGesture>();

			_transformGesture.TransformStarted += onStart;
			_transformGesture.Transformed += onTransform;
			_transformGesture.TransformCompleted += onComplete;

			_tapGesture = SingletonMonoBehaviour<FightView>.Instance.GetComponent<TapGesture>();
			_tapGesture.Tapped += onDefaultModeTapped;
		}

		private void onStart(object pSender, EventArgs pArgs)
		{
			if (SingletonMonoBehaviour<FightView>.Instance.Context.State != FightState.Running)
			{
				return;
			}
			FirstPosition = Camera.main.ScreenToWorldPoint(_transformGesture.ScreenPosition);
			LastPosition = (Camera.main.ScreenToWorldPoint(_transformGesture.ScreenPosition));

			if (selectedDefinition == null || selectedDefinition.Type != FightEntityType.Missile)
			{
				return;
			}
			// A new drag starts a fresh path, but only when a missile is selected.
			points.Clear();
		}

		private void onTransform(object pSender, EventArgs pArgs)
		{
			MissileDefinition mDef = selectedDefinition as MissileDefinition;
			if (!IsLocalPlayer || mDef == null || SingletonMonoBehaviour<FightView>.Instance.Context.State != FightState.Running)
			{
				return;
			}
			
			Vector3 worldPosition = Camera.main.ScreenToWorldPoint(_transformGesture.ScreenPosition);
			if (mDef.trajectoryType == TrajectoryType.Custom)
			{
				// The recorded path is capped at 121 points.
				if (points.Count < 121)
				{
					points.Add(worldPosition);
				}
				// For custom trajectories, LastPosition holds a screen position, not a world one.
				// onComplete relies on this for the no-drag check and when converting the final
				// point.
				LastPosition = (_transformGesture.ScreenPosition);
			}
			else if (mDef.trajectoryType == TrajectoryType.Straight)
			{
				LastPosition = (worldPosition);
			}
			else
			{
				LastPosition = (worldPosition);
			}
		}

		private void onComplete(object pSender, EventArgs pArgs)
		{
			if (!IsLocalPlayer || SingletonMonoBehaviour<FightView>.Instance.Context.State != FightState.Running || selectedDefinition == null)
			{
				return;
			}

			if (selectedDefinition.Type == FightEntityType.Power)
			{
				createPower(true);
				return;
			}
			if (selectedDefinition.Type == FightEntityType.Missile)
			{
				MissileDefinition mDef = selectedDefinition as MissileDefinition;
				// The release point is tested in screen space. A custom LastPosition is used as
				// is, and other trajectory types convert it from world space.
				if (SingletonMonoBehaviour<FightView>.Instance.IsScreenPositionInNoDragZone((Vector2)(mDef.trajectoryType == TrajectoryType.Custom ? LastPosition.Value : Camera.main.WorldToScreenPoint(LastPosition.Value))))
				{
					return;
				}
				if (mDef.trajectoryType == TrajectoryType.Custom)
				{
					if (points == null || points.Count == 0)
					{
						return;
					}
					// The release point is appended to the path, then the path is smoothed twice
					// before the trajectory is built.
					Vector3 pos = Camera.main.ScreenToWorldPoint(LastPosition.Value);
					points.Add(new Vector2(pos.x, pos.y));
					points = BoomizFightingPlayer.smoothPoints(points);
					points = BoomizFightingPlayer.smoothPoints(points);
				}

				createMissile();
			}
		}

		private void onDefaultModeTapped(object pSender, EventArgs pEventArgs)
		{
			if (!IsLocalPlayer || SingletonMonoBehaviour<FightView>.Instance.Context.State != FightState.Running || selectedDefinition == null)
			{
				return;
			}

			FirstPosition = Camera.main.ScreenToWorldPoint(_tapGesture.ScreenPosition);
			if (selectedDefinition.Type == FightEntityType.Missile)
			{
				MissileDefinition mDef = selectedDefinition as MissileDefinition;
				// Only Straight_NoDragInAttack missiles fire on a tap. The tap point is used as
				// both start and end.
				if (SingletonMonoBehaviour<FightView>.Instance.Context.State != FightState.Running || mDef.trajectoryType != TrajectoryType.Straight_NoDragInAttack)
				{
					return;
				}
				FirstPosition = (Camera.main.ScreenToWorldPoint(_tapGesture.ScreenPosition));
				LastPosition = FirstPosition;
				createMissile();
			}
			else if (selectedDefinition.Type == FightEntityType.Power)
			{
				PowerDefinition powerDef = selectedDefinition as PowerDefinition;
				if (powerDef.Activation != PowerActivation.Active)
				{
					return;
				}
				// Only active powers with Area, Point, Building or Boomiz targeting can be cast by
				// a tap.
				if (powerDef.TargetingSystem != PowerTargetingSystem.Area && powerDef.TargetingSystem != PowerTargetingSystem.Point && powerDef.TargetingSystem != PowerTargetingSystem.Building  && powerDef.TargetingSystem != PowerTargetingSystem.Boomiz)
				{
					return;
				}
				createPower(true);
			}
		}


		private void createMissile()
		{
			// If the callback is set, it receives the proposed trajectory and returning false
			// cancels the launch.
			if (OnTrajectoryChosen_internal != null)
			{
				List<Vector2> trajectory = setTrajectory();
				if (!OnTrajectoryChosen_internal(trajectory))
				{
					return;
				}
			}
			if (SingletonMonoBehaviour<FightView>.Instance.Context.State != FightState.Running)
			{
				return;
			}

			MissileDefinition missileToCreate = GetSelectedDefinition() as MissileDefinition;
			if(missileToCreate == null)
			{
				return;
			}
			// A missile still cooling down is not fired, and the fight view shows its warning if
			// one is set.
			if (! isTheFightEntityReadyToFire(missileToCreate.id))
			{
				if(SingletonMonoBehaviour<FightView>.Instance.FightWarningMessage != null)
					SingletonMonoBehaviour<FightView>.Instance.FightWarningMessage.OnCooldownBoomiz();
				return;
			}
			startPoint = 120 * Vector2.up;


			GameObject go;
			List<Vector2> listTrajectory = setTrajectory();

			if (!TimedGameObject.GetIsPlaying()) //Do not create missile (that you even didn't see) after result appeared.
			{
				return;
			}
			go = CreateMissile(missileToCreate, listTrajectory, FightSide.Attack, this);
			if (go != null)
			{
				// The cooldown restarts only when CreateMissile returned an object.
				RestartFightEntityCooldown(missileToCreate.id);
			}

		}

		private List<Vector2> setTrajectory()
		{
			MissileDefinition missileToCreate = selectedDefinition as MissileDefinition;
			List<Vector2> listTrajectory = new List<Vector2>();
			if (missileToCreate.trajectoryType == TrajectoryType.Custom)
			{
				// Custom paths go through CustomAssistedTrajectoryOnStart with 24 and 124, and the
				// missile starts from the first point of the result.
				List<Vector2> assistedTrajectory = CustomAssistedTrajectoryOnStart(points, 24, 124);

				listTrajectory = SetTrajectory(assistedTrajectory[0], assistedTrajectory, LastPosition);
			}
			else if (missileToCreate.trajectoryType == TrajectoryType.Straight_NoDragInAttack)
			{
				// Keeps the tap's x and fixes y at 130, so the missile enters straight down toward
				// the tapped point.
				startPoint = LastPosition.Value;
				startPoint.y = 130;
				listTrajectory = SetTrajectory(startPoint, null, SingletonMonoBehaviour<FightView>.Instance.transform.TransformPoint(LastPosition.Value));
			}
			else
			{
				startPoint = GetStartPosition(FirstPosition, LastPosition.Value);
				listTrajectory = SetTrajectory(startPoint, null, SingletonMonoBehaviour<FightView>.Instance.transform.TransformPoint(LastPosition.Value));
			}
			return listTrajectory;
		}


		/// <summary>
		/// Give the position of the one point of the line we are seeking ( the hit on the border )
		/// </summary>
		public Vector3 GetStartPosition(Vector3 pFirstPoint, Vector3 pSecondPoint)
		{
			//We add the 130f (BORDER_VERTICAL_DISTANCE_TO_CENTER) value to take in consideration the position of the startpoint on the y axes, in relation to the center of the screen.
			Vector3 startPoint = new Vector3(pFirstPoint.x, 130, 0);
			// Intersects the drag line through both points with the horizontal line y = 130,
			// writing the result into startPoint. For example, first (0,0) and second (10,10) meet
			// y = 130 at x = 130, giving (130,130,0).
			BrareLix.Tools.Utils.TryToFindIntersectionPointBetweenLines(pFirstPoint, pSecondPoint, startPoint, startPoint + new Vector3(-1, 0, 0), ref startPoint);
			// Keeps the entry point within ±220 horizontally. For example, a drag from (0,0) to
			// (100,10) meets y = 130 at x = 1300, which is clamped to 220.
			startPoint.x = Mathf.Clamp(startPoint.x, -BORDER_HORIZONTAL_DISTANCE_TO_CENTER, BORDER_HORIZONTAL_DISTANCE_TO_CENTER);
			return startPoint;
		}
	}
