/*
 * Moves a map sprite along a list of city map cells. A caller takes the next cell with NextTarget,
 * which converts it to a local position and flags Update to recompute the heading; Update then
 * slides the object along that heading every frame and sets z from the map view. HasValidTarget
 * reports false once the distance to the target stops shrinking, signalling the caller to move on.
 */
using UnityEngine;
using System.Collections.Generic;
using BrareLix.Model;
using System.Linq;

public class AxolotMover : MonoBehaviour {

    /// <summary>
    /// Local units per second along the normalized heading.
    /// </summary>
    public float Speed = 7.5f;//comply with StreamingMap BoardManagerSpawn seaSlugSpeed

    /// <summary>
    /// Remaining cells; NextTarget consumes them from the front.
    /// </summary>
    public List<int2> Path = new List<int2>();

    /// <summary>
    /// Set by SetPath to the final cell of the path and left unchanged while moving.
    /// </summary>
    public int2 Position
    {
        get;
        internal set;
    }

    private Vector3? target;

    private Animator _animator;

    private void Awake()
    {
        _animator = GetComponentInChildren<Animator>();
    }

    float _oldDist = float.MaxValue;

    /// <summary>
    /// Set by NextTarget so the heading and the animation blend are recomputed once per target.
    /// </summary>
    bool _needUpdate;
    Vector3 _direction;
    private void Update()
    {
        Vector3 newPos = transform.localPosition;

        if (target != null && _needUpdate)
        {
            _direction = (target.Value - transform.localPosition);
            _direction.z = 0;
            _direction.Normalize();

            // The blend value is a signed angle from the right: heading up gives 90, down gives
            // -90, and left gives 180 since Mathf.Sign returns 1 for zero.
            float angle = Vector3.Angle(Vector3.right, _direction);
            float sideSign = Mathf.Sign(Vector3.Dot(_direction, Vector3.up));
            _animator.SetFloat("Blend", sideSign * angle);

            _needUpdate = false;
        }

        newPos.z = SingletonMonoBehaviour<MapView>.Instance.GetZOrderFromLocalPosition(newPos);
        // Once a heading is set the object keeps moving along it; only a new target changes it.
        transform.localPosition = newPos + (Speed * _direction * Time.deltaTime);
    }

    public bool NextTarget()
    {
        if (Path.Count == 0)
            return false;

        int2 current = Path.First();

        target = SingletonMonoBehaviour<MapView>.Instance.MapCoordToLocalPosition(current, MapType.City);
        Path.RemoveAt(0);
        
        _needUpdate = true;
        return true;
    }

    public bool HasValidTarget()
    {
        if (target == null)
            return false;

        float dist = Vector3.Distance(transform.localPosition, target.Value);
        // Each call compares with the previous distance; e.g. 3, 1.5 and 0.2 return true, then 1.1
        // returns false and resets the memory for the next target.
        if (dist >= _oldDist)
        {
            _oldDist = float.MaxValue;
            return false;
        }
        _oldDist = dist;

        return true;
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.black;

        if (Path != null)
        {
            for (int i = 0; i < Path.Count - 1; i++)
            {
                Vector3 current = SingletonMonoBehaviour<MapView>.Instance.MapCoordToWorldPosition(Path[i], MapType.City);
                Vector3 next = SingletonMonoBehaviour<MapView>.Instance.MapCoordToWorldPosition(Path[i + 1], MapType.City);

                Gizmos.DrawLine(current, next);
            }
        }

        Gizmos.color = Color.white;
    }

    public void SetPath(List<int2> list)
    {
        Path = list;

        // Path keeps the caller's list, so NextTarget empties it; Last throws on an empty list.
        Position = Path.Last();
    }
}
