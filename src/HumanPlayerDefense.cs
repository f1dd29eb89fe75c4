/*
 * Turns the local defending player's taps and drags on the fight view into missile launches and
 * power activations. Init hooks the fight view's TransformGesture start, update and complete
 * events and its TapGesture, and only for the local player. The handlers share selectedDefinition,
 * FirstPosition, LastPosition and the points list. onStart resets the path and records where the
 * drag began, and onTransform either extends the path (Custom) or moves LastPosition. onComplete
 * or a tap then calls createPower or createMissile. createMissile finds a live launcher through
 * TryToGetStartPoint, builds the path with setTrajectory, checks the cooldown, spawns the missile
 * and restarts the cooldown.
 */
using BrareLix.Core;
using BrareLix.Model;
using TouchScript.Gestures;
using UnityEngine;

public class HumanPlayerDefense : HumanPlayer
{
    /// <summary>
    /// Added to the launcher's local position to get the spawn point; a launcher at (10, 0) gives a
    /// start point of (14, 15).
    /// </summary>
    public static readonly Vector2 MISSILE_SPAWN_OFFSET_FROM_BUNKER = new Vector2(4f, 15f);

    TransformGesture _transformGesture;
    TapGesture _tapGesture;

    public Rect DropArea;

    /// <summary>
    /// World-space path drawn for Custom missiles; onStart puts the drag start at index 0, and
    /// later points are appended by onTransform and onComplete.
    /// </summary>
    System.Collections.Generic.List<Vector2> points = new System.Collections.Generic.List<Vector2>();

    void Awake()
    {
        // Set in Awake so the player is already flagged as defending before Init runs.
        IsDefending = true;
    }

    public override void Init()
    {
        base.Init();

        // Remote players never subscribe to gestures, so the handlers below only fire for the
        // local player.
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

    private void onDefaultModeTapped(object pSender, System.EventArgs pArgs)
    {
        if (!IsLocalPlayer)
        {
            return;
        }

        if (SingletonMonoBehaviour<FightView>.Instance.Context.State != FightState.Running)
        {
            return;
        }

        if (selectedDefinition == null)
        {
            return;
        }

        // Stored as a world point; TryToGetStartPoint falls back to it for Custom paths that have
        // no points.
        FirstPosition = Camera.main.ScreenToWorldPoint(_tapGesture.ScreenPosition);
        if (selectedDefinition.Type == FightEntityType.Missile)
        {
            // Taps inside the fight view's no-drag zone are ignored.
            if (SingletonMonoBehaviour<FightView>.Instance.IsScreenPositionInNoDragZone(_tapGesture.ScreenPosition))
            {
                return;
            }
            var missileDefinition = selectedDefinition as MissileDefinition;
            // Only straight trajectories can be fired by a tap; Custom and TargetLock missiles
            // need a drag.
            if (missileDefinition.trajectoryType != TrajectoryType.Straight && missileDefinition.trajectoryType != TrajectoryType.Straight_NoDragInAttack)
            {
                return;
            }

            // create missile defense
            LastPosition = _tapGesture.ScreenPosition;
            points.Add(Camera.main.ScreenToWorldPoint(_tapGesture.ScreenPosition));

            // Overwrites the screen value just assigned with the world point, which
            // TryToGetStartPoint uses (pIsTapped true) to find the launcher and setTrajectory uses
            // as the target.
            LastPosition = Camera.main.ScreenToWorldPoint(_tapGesture.ScreenPosition);
            createMissile(true);
        }
        else if (selectedDefinition.Type == FightEntityType.Power)
        {
            var powerDefinition = selectedDefinition as PowerDefinition;

            if (powerDefinition.Activation != PowerActivation.Active)
            {
                return;
            }

            // A tap fires an active power only for these four targeting systems; any other system
            // is ignored.
            if (powerDefinition.TargetingSystem != PowerTargetingSystem.Area &&
                powerDefinition.TargetingSystem != PowerTargetingSystem.Point &&
                powerDefinition.TargetingSystem != PowerTargetingSystem.Building &&
                powerDefinition.TargetingSystem != PowerTargetingSystem.Boomiz)
            {
                return;
            }
            createPower(true);
        }
    }

    private void onStart(object pSender, System.EventArgs pArgs)
    {
        if (!IsLocalPlayer)
        {
            return;
        }

        if (SingletonMonoBehaviour<FightView>.Instance.Context.State != FightState.Running)
        {
            return;
        }

        if (selectedDefinition == null)
        {
            return;
        }

        if (selectedDefinition.Type == FightEntityType.Missile)
        {
            // FirstPosition briefly holds the screen position and is converted to world space two
            // lines below.
            FirstPosition = _transformGesture.ScreenPosition;

            // Clearing here makes every drag start a fresh path instead of extending the previous
            // one.
            points.Clear();

            FirstPosition = Camera.main.ScreenToWorldPoint(FirstPosition);
            LastPosition = Camera.main.ScreenToWorldPoint(_transformGesture.ScreenPosition);
            points.Insert(0, FirstPosition);
        }
    }

    private void onTransform(object pSender, System.EventArgs pArgs)
    {
        if (!IsLocalPlayer)
        {
            return;
        }

        if (SingletonMonoBehaviour<FightView>.Instance.Context.State != FightState.Running)
        {
            return;
        }

        if (selectedDefinition == null)
        {
            return;
        }
       
        if (selectedDefinition.Type == FightEntityType.Missile)
        {
            var missileHittingPoint = Camera.main.ScreenToWorldPoint(_transformGesture.ScreenPosition);
            var missileDefinition = selectedDefinition as MissileDefinition;
            if (missileDefinition.trajectoryType == TrajectoryType.Custom)
            {
                // Caps the drawn path at 121 points during the drag; onComplete appends one more
                // before smoothing.
                if (points.Count < 121)
                {
                    points.Add(missileHittingPoint);
                }
                // In Custom mode LastPosition stays in screen coordinates, while the straight and
                // TargetLock branches store world points; onComplete and setTrajectory depend on
                // this difference.
                LastPosition = _transformGesture.ScreenPosition;
            }
            else if (missileDefinition.trajectoryType == TrajectoryType.Straight ||
                missileDefinition.trajectoryType == TrajectoryType.Straight_NoDragInAttack)
            {
                LastPosition = missileHittingPoint;
            }
            else if (missileDefinition.trajectoryType == TrajectoryType.TargetLock)
            {
                LastPosition = missileHittingPoint;
            }
        }
    }

    private void onComplete(object pSender, System.EventArgs pArgs)
    {
        if (!IsLocalPlayer)
        {
            return;
        }

        if (SingletonMonoBehaviour<FightView>.Instance.Context.State != FightState.Running)
        {
            return;
        }

        if (selectedDefinition == null)
        {
            return;
        }

        if (selectedDefinition.Type == FightEntityType.Power)
        {
            createPower(false);
        }
        else if (selectedDefinition.Type == FightEntityType.Missile)
        {
            var missileDefinition = selectedDefinition as MissileDefinition;
            // Because of those mixed spaces, Custom uses LastPosition as it is, and the other
            // modes convert the stored world point back to the screen for the no-drag test.
            var screenPos = missileDefinition.trajectoryType == TrajectoryType.Custom ?
                LastPosition.Value :
                Camera.main.WorldToScreenPoint(LastPosition.Value);

            if (SingletonMonoBehaviour<FightView>.Instance.IsScreenPositionInNoDragZone((Vector2)screenPos))
            {
                return;
            }

            if (missileDefinition.trajectoryType == TrajectoryType.Custom)
            {
                if (points == null || points.Count == 0)
                {
                    return;
                }
                // The release point is converted to world space and appended, so the path ends
                // where the finger lifted; smoothing then runs twice over the whole list.
                var missileLastPosition = Camera.main.ScreenToWorldPoint(LastPosition.Value);
                points.Add(new Vector2(missileLastPosition.x, missileLastPosition.y));

                points = BoomizFightingPlayer.smoothPoints(points);
                points = BoomizFightingPlayer.smoothPoints(points);
            }
            createMissile(false);
        }
    }

    private void createMissile(bool pIsTapped)
    {
        // When a trajectory callback is set, it is shown the computed trajectory first and can
        // cancel the launch by returning false; the start point and trajectory are computed again
        // further down.
        if (OnTrajectoryChosen_internal != null)
        {
            var startPoint = Vector2.zero;
            if (!TryToGetStartPoint(ref startPoint, pIsTapped))
            {
                return;
            }
            var targetMissileSpawnPoint = setTrajectory(startPoint);
            if (OnTrajectoryChosen_internal(targetMissileSpawnPoint) == false )
            {
                return;
            }
        }

        if (SingletonMonoBehaviour<FightView>.Instance.Context.State != FightState.Running)
        {
            return;
        }

        if (selectedDefinition.Type != FightEntityType.Missile)
        {
            return;
        }

        // If the missile is still on cooldown, the warning is shown only when the fight view has a
        // warning message object.
        if (!isTheFightEntityReadyToFire(selectedDefinition.id))
        {
            if (SingletonMonoBehaviour<FightView>.Instance.FightWarningMessage != null)
            {
                SingletonMonoBehaviour<FightView>.Instance.FightWarningMessage.OnCooldownBoomiz();
            }
            return;
        }

        var spawnPoint = Vector2.zero;
        if (!TryToGetStartPoint(ref spawnPoint, pIsTapped))
        {
            return;
        }

        var trajectory = setTrajectory(spawnPoint);

        // Nothing spawns while TimedGameObject reports that play is stopped.
        if (!TimedGameObject.GetIsPlaying())
        {
            return;
        }

        GameObject missile = CreateMissile(selectedDefinition as MissileDefinition, trajectory, FightSide.Defense, this);
        // The cooldown restarts only when a missile object was actually created.
        if (missile != null)
        {
            RestartFightEntityCooldown(selectedDefinition.id);
        }
    }

    /// <summary>
    /// Requires LastPosition to hold a value in the non-Custom branch, because .Value is read
    /// unconditionally there.
    /// </summary>
    private System.Collections.Generic.List<Vector2> setTrajectory(Vector2 startPoint)
    {
        System.Collections.Generic.List<Vector2> trajectory = new System.Collections.Generic.List<Vector2>();
        var missileDefinition = (selectedDefinition as MissileDefinition);
        if (missileDefinition.trajectoryType == TrajectoryType.Custom)
        {
            // Custom passes the drawn path and the screen-space LastPosition, or null when it has
            // none.
            trajectory = SetTrajectory(startPoint, points, LastPosition.HasValue ? (Vector2?)(Vector2)LastPosition.Value : null);
        }
        else
        {
            // Other trajectories get no path, only a target made by passing LastPosition through
            // the fight view's TransformPoint.
            trajectory = SetTrajectory(startPoint, null, SingletonMonoBehaviour<FightView>.Instance.transform.TransformPoint(LastPosition.Value));
        }
        return trajectory;
    }

    /// <summary>
    /// Picks the launcher near the relevant position and returns false if there is none or its
    /// hitpoint stat is below 1. Otherwise startPoint becomes the launcher's local position plus
    /// MISSILE_SPAWN_OFFSET_FROM_BUNKER.
    /// </summary>
    public bool TryToGetStartPoint(ref Vector2 startPoint, bool pIsTapped)
    {
        BuildingView MissileLauncher;
        var missileDefinition = (selectedDefinition as MissileDefinition);
        if (missileDefinition.trajectoryType == TrajectoryType.Custom)
        {
            // Custom paths search near the first path point, or near FirstPosition when the path
            // is empty.
            MissileLauncher = SingletonMonoBehaviour<FightView>.Instance.GetMissilesLauncherAround(points.Count == 0 ? (Vector2)FirstPosition : points[0]);
        }
        else
        {
            // A dragged straight missile launches from near the drag start. A tapped straight
            // missile, and TargetLock, use LastPosition instead.
            if (!pIsTapped &&
                (missileDefinition.trajectoryType == TrajectoryType.Straight ||
                missileDefinition.trajectoryType == TrajectoryType.Straight_NoDragInAttack))
            {
                MissileLauncher = SingletonMonoBehaviour<FightView>.Instance.GetMissilesLauncherAround(FirstPosition);
            }
            else
            {
                MissileLauncher = SingletonMonoBehaviour<FightView>.Instance.GetMissilesLauncherAround(LastPosition.Value);
            }
        }

        if (MissileLauncher == null)
        {
            return false;
        }
        if (MissileLauncher.GetCurrentStat("hitpoint") < 1)
        {
            return false;
        }

        var launchOffset = MissileLauncher.transform.localPosition;
        startPoint = (Vector2)launchOffset + MISSILE_SPAWN_OFFSET_FROM_BUNKER;

        return true;
    }
}
