/*
 * Drives the main camera on the map as a singleton with three states. In Free, two-finger gestures
 * only edit a clamped target position and orthographic size, and Update eases the camera toward
 * them each frame, following Target first when one is set. StartZoomOut switches to a timed linear
 * move toward a fixed wide view, and StopZoomOut returns to Free. StartAnimationFight enters a
 * state in which Update does nothing, so an Animation clip moves the camera. The pan limits come
 * from updateCameraBounds and depend on the target size, so they are rebuilt whenever that size
 * changes.
 */
using BrareLix.Core;
using System;
using TouchScript.Gestures;
using UnityEngine;

public class CameraController : SingletonMonoBehaviour<CameraController>
{

    public enum State
    {
        Free,
        ZoomOut,
        GoToFightAnimation
    }

    public State CurrentState { get; private set; }

    public ScreenTransformGesture TwoFingerMoveGesture;

    public float minCameraSize = 6f;
    public float maxCameraSize = 20f;
    /// <summary>
    /// Start applies this value, then Update eases the size toward a target clamped to the range
    /// [minCameraSize, maxCameraSize].
    /// </summary>
    public float StartingSizeValue = 50f;

    public Rect Bounds;

    public GameObject AttackingWhales;

    [Header("Target values")]
    public Vector3 TargetPosition;
    public Quaternion TargetRotation;
    public float TargetOrthoSize;

    [Range(0.05f, 0.8f)]
    public float dragValueTranslation = 0.2f;
    [Range(0.05f, 0.8f)]
    public float dragValueZoom = 0.2f;
    private float _dragValueZoomInitialValue;
    private Rect _cameraPositionBoundaries;
    private GameObject _target;
    /// <summary>
    /// While Target is set, the pinch handler is detached so gestures do not compete with
    /// following. Clearing Target re-attaches the handler, removing it first so this setter does
    /// not add a second copy.
    /// </summary>
    public GameObject Target
    {
        get { return _target; }
        set
        {
            if (value == null)
            {
                //On se rajoute en tant qu'interlocuteur lors du zoom
                if (TwoFingerMoveGesture != null)
                {
                    TwoFingerMoveGesture.Transformed -= onTwoFingerTransformedHandleZoom;
                    TwoFingerMoveGesture.Transformed += onTwoFingerTransformedHandleZoom;
                }
            }
            else
            {
                //On s'enleve en tant qu'interlocuteur lors du zoom
                if (TwoFingerMoveGesture != null)
                    TwoFingerMoveGesture.Transformed -= onTwoFingerTransformedHandleZoom;

            }

            _target = value;
        }
    }

    private Camera _camera;

    private Vector3 _clampedTargetedPosition;
    private float _clampedTargetedSize;

    private Vector3 _initialPosition;
    private Quaternion _initialRotation;
    private float _initialOrthoSize;

    public float ZoomDuration = 1.0f;
    private float _zoomTimer;

    private bool _isMoving;
    public bool IsMoving
    {
        get
        {
            return _isMoving;
        }
    }
    private bool _isZooming;
    public bool IsZooming
    {
        get
        {
            return _isZooming;
        }
    }

    /// <summary>
    /// Backing delegate for OnOrthographicSizeChanged; the OrthographicSize setter raises it only
    /// when the value actually changes.
    /// </summary>
    private Action OnOrthographicSizeChanged_Internal;
    public event Action OnOrthographicSizeChanged
    {
        add
        {
            OnOrthographicSizeChanged_Internal += value;
        }

        remove
        {
            OnOrthographicSizeChanged_Internal -= value;
        }
    }

    public float OrthographicSize
    {
        get { return _camera.orthographicSize; }
        set
        {
            if (_camera.orthographicSize != value)
            {
                _camera.orthographicSize = value;
                if (OnOrthographicSizeChanged_Internal != null)
                {
                    OnOrthographicSizeChanged_Internal();
                }
            }
        }
    }

    protected override void Awake()
    {
        base.Awake();
        CurrentState = State.Free;
        _camera = Camera.main;
        // Called with null arguments to seed the targets from the camera's current position and
        // size and to build the first bounds. _clampedTargetedSize starts at 0, so the clamped
        // size differs from it and the bounds are computed.
        onTransformStarted(null, null);
        updateCameraBounds();
    }

    void OnEnable()
    {
        if (TwoFingerMoveGesture != null)
        {
            TwoFingerMoveGesture.TransformStarted += onTransformStarted;
            TwoFingerMoveGesture.Transformed += onTwoFingerTransformedHandleZoom;
        }
    }

    void OnDisable()
    {
        if (TwoFingerMoveGesture != null)
        {
            TwoFingerMoveGesture.TransformStarted -= onTransformStarted;
            TwoFingerMoveGesture.Transformed -= onTwoFingerTransformedHandleZoom;
        }
    }

    protected void Start()
    {
        // The saved drag is restored by the first two-finger transform. Until then, 0.02 makes the
        // first approach from StartingSizeValue slow: going from 50 toward 20, the first frame
        // moves 0.6.
        _dragValueZoomInitialValue = dragValueZoom;
        OrthographicSize = StartingSizeValue;
        dragValueZoom = 0.02f;
    }

    protected void Update()
    {
        if (_camera == null)
            return;
        switch (CurrentState)
        {
            case State.Free:
                if (_target != null)
                {
                    // Follow mode: the target point moves 10% of the way toward Target each frame,
                    // scaled by the game time scale. Following ends once a step is shorter than
                    // 0.05 units.
                    Vector3 clamped = Vector3.Lerp(_clampedTargetedPosition, _target.transform.position, 0.1f * TimedGameObject.GetTimeScale());
                    clamped.z = transform.position.z;

                    if (Vector3.Distance(clamped, _clampedTargetedPosition) < 0.05f)
                    {
                        Target = null;
                    }
                    _clampedTargetedPosition = clamped;
                }


                // The camera covers the dragValueTranslation fraction of the remaining distance
                // each frame and stops once that distance is at or under the same value; for
                // example, with 0.2 and 10 units left, it moves 2 units.
                if (Vector3.Distance(transform.position, _clampedTargetedPosition) > dragValueTranslation)
                {
                    _isMoving = true;
                    transform.position = Vector3.Lerp(transform.position, _clampedTargetedPosition, dragValueTranslation);
                }
                else
                {
                    _isMoving = false;
                }

                // Zoom uses the same scheme, with dragValueZoom as both the fraction and the stop
                // threshold.
                if (Mathf.Abs(OrthographicSize - _clampedTargetedSize) > dragValueZoom)
                {
                    _isZooming = true;
                    OrthographicSize = Mathf.Lerp(OrthographicSize, _clampedTargetedSize, dragValueZoom);
                }
                else
                {
                    _isZooming = false;
                }
                break;
            case State.ZoomOut:
                // Lerp clamps its factor to [0,1], so once the timer passes ZoomDuration the
                // camera holds the target pose.
                _zoomTimer += Time.deltaTime;
                transform.position = Vector3.Lerp(_initialPosition, TargetPosition, _zoomTimer / ZoomDuration);
                transform.rotation = Quaternion.Lerp(_initialRotation, TargetRotation, _zoomTimer / ZoomDuration);
                OrthographicSize = Mathf.Lerp(_initialOrthoSize, TargetOrthoSize, _zoomTimer / ZoomDuration);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Builds the rectangle the camera centre may occupy. The view's half height is taken off both
    /// ends of Bounds.height, and the width is that span times the aspect; only Bounds.y and
    /// Bounds.height are read. Example: height 100, y -50, size 10 and aspect 1.5 give x from -60
    /// to 60 and y from -40 to 40. Negative spans are reduced to zero.
    /// </summary>
    void updateCameraBounds()
    {
        if (_camera == null)
            return;
        float cameraAABBDimension = Bounds.height - 2.0f * OrthographicSize;
        _cameraPositionBoundaries = new Rect()
        {
            x = Mathf.Min(0f, (OrthographicSize - 0.5f * Bounds.height) * _camera.aspect),
            y = Mathf.Min(0f, Bounds.y + OrthographicSize),
            height = Mathf.Max(0.0f, cameraAABBDimension),
            width = Mathf.Max(0.0f, cameraAABBDimension * _camera.aspect)
        };
    }

    private void onTransformStarted(object pSender, EventArgs pArgs)
    {
        if (CurrentState == State.ZoomOut)
            return;
        if (_camera == null)
            return;

        // A new gesture starts from where the camera is now, dropping any pan target not yet
        // reached.
        _clampedTargetedPosition = transform.position;
        float newValue = Mathf.Clamp(OrthographicSize, minCameraSize, maxCameraSize);
        // The bounds depend on the target size, so they are rebuilt only when it changes.
        if (newValue != _clampedTargetedSize)
        {
            _clampedTargetedSize = newValue;
            updateCameraBounds();
        }
    }

    private void onTwoFingerTransformedHandleZoom(object pSender, EventArgs pArgs)
    {
        if (CurrentState == State.ZoomOut)
            return;

        //Si on transforme la position, on constate que les gestes se sont stopés, on annule le temps de latence
        dragValueZoom = _dragValueZoomInitialValue;

        // Each event either zooms or pans, not both.
        bool isScale = TwoFingerMoveGesture.DeltaScale != 1f;

        if (isScale)
        {
            // Spreading the fingers gives a DeltaScale above 1 and shrinks the size: with limits 6
            // and 20, a DeltaScale of 1.1 adds 14 × -0.1 = -1.4.
            float scaleValue = (maxCameraSize - minCameraSize) * (1f - TwoFingerMoveGesture.DeltaScale);
            _clampedTargetedSize = Mathf.Clamp(_clampedTargetedSize + scaleValue, minCameraSize, maxCameraSize);
            updateCameraBounds();
        }
        else
        {
            if (_camera == null)
                return;
            // The finger movement in world space is subtracted, so the map follows the fingers.
            Vector3 screenDisplacement = _camera.ScreenToWorldPoint(TwoFingerMoveGesture.ScreenPosition) - _camera.ScreenToWorldPoint(TwoFingerMoveGesture.PreviousScreenPosition);
            _clampedTargetedPosition -= screenDisplacement;
        }

        // Both paths end by clamping the target into the bounds rectangle.
        _clampedTargetedPosition.x = Mathf.Clamp(_clampedTargetedPosition.x, _cameraPositionBoundaries.x, _cameraPositionBoundaries.xMax);
        _clampedTargetedPosition.y = Mathf.Clamp(_clampedTargetedPosition.y, _cameraPositionBoundaries.y, _cameraPositionBoundaries.yMax);
    }

    /// <summary>
    /// Records the current pose as the start and aims at the origin with no rotation and size 55.2,
    /// and hides the map UI. The gesture handlers ignore input while in ZoomOut.
    /// </summary>
    public void StartZoomOut()
    {
        CurrentState = State.ZoomOut;

        MapView.Instance.HideMapUI = true;

        TargetPosition = new Vector3(0f, 0f, 0f);
        _initialPosition = transform.position;

        TargetRotation = Quaternion.identity;
        _initialRotation = transform.rotation;

        TargetOrthoSize = 55.2f;
        _initialOrthoSize = OrthographicSize;

        _zoomTimer = 0f;
    }

    public void StopZoomOut()
    {
        // The clamped targets are not changed during ZoomOut, so back in Free, Update eases the
        // camera back to them.
        CurrentState = State.Free;

        MapView.Instance.HideMapUI = false;
    }


    /// <summary>
    /// Entering GoToFightAnimation stops Update from moving the camera, so the clip that is played
    /// controls it. On attack, each map whale gets a Mover with additive data of (-3,-3,0) or
    /// (-2,-2,0), chosen 50/50. On defense, every child of AttackingWhales is activated.
    /// </summary>
    public void StartAnimationFight(bool pIsAtk)
    {
        Animation anim = _camera.GetComponent<Animation>();


        CurrentState = State.GoToFightAnimation;
        if (pIsAtk)
        {
            MapView.Instance.GetWhales().ForEach(obj =>
            {
                Mover mover = obj.AddComponent<Mover>();
                mover.moveType = Mover.MoveType.Add;
                if (UnityEngine.Random.Range(0f, 1f) >= 0.5f)
                {
                    mover.data = new Vector3(-3f, -3f, 0f);
                }
                else
                {
                    mover.data = new Vector3(-2f, -2f, 0f);
                }
            });

            anim.Play("Fight_Attack_Animation");
        }
        else
        {
            if (AttackingWhales != null)
            {
                for (int i = 0; i < AttackingWhales.transform.childCount; i++)
                {
                    AttackingWhales.transform.GetChild(i).gameObject.SetActive(true);
                }
            }
            anim.Play("Fight_Defense_Animation");
        }
    }


    /// <summary>
    /// Done when the camera is within 1 unit of TargetPosition (squared distance ≤ 1), within 1 of
    /// TargetOrthoSize and within 1 degree of TargetRotation.
    /// </summary>
    public bool IsZoomOutDone()
    {
        Vector3 diffPos = transform.position - TargetPosition;
        float diffOrthoSize = Mathf.Abs(TargetOrthoSize - OrthographicSize);
        float diffRotation = Mathf.Abs(Quaternion.Angle(transform.rotation, TargetRotation));
        return diffPos.sqrMagnitude <= 1f && diffOrthoSize <= 1f && diffRotation <= 1f;
    }

}
