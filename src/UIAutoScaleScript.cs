/*
 * Scales this object against the camera's zoom, so labels grow as the camera zooms in and shrink
 * as it zooms out. The camera singleton is looked up lazily and cached. On enable the object
 * subscribes to orthographic size changes and sets its scale at once. On disable it unsubscribes
 * under the same gesture check.
 */
using UnityEngine;
using BrareLix.Controller;

public class UIAutoScaleScript : MonoBehaviour
{
    CameraController _camera;

    public float MaxScale = 1.5f;
    public float MinScale = 0.3f;

    void Start ()
    {
        if (_camera == null && trySetCamera())
        {
            if (_camera.TwoFingerMoveGesture != null)
            {
                _camera.OnOrthographicSizeChanged += SetScaleDependingOnCamSize;
            }
            SetScaleDependingOnCamSize();
        }
    }

    void OnEnable()
    {
        if (!trySetCamera())
        {
            return;
        }

        if (_camera.TwoFingerMoveGesture != null)
        {
            _camera.OnOrthographicSizeChanged += SetScaleDependingOnCamSize;
        }

        SetScaleDependingOnCamSize();
    }

    void OnDisable()
    {
        if (_camera != null && _camera.TwoFingerMoveGesture != null)
        {
            _camera.OnOrthographicSizeChanged -= SetScaleDependingOnCamSize;
        }
    }

    /// <summary>
    /// Returns true only once the camera is cached, so OnEnable skips subscribing while no
    /// CameraController instance exists.
    /// </summary>
    bool trySetCamera()
    {
        if (_camera == null)
        {
            if (SingletonMonoBehaviour<CameraController>.IsInstantiated)
            {
                _camera = SingletonMonoBehaviour<CameraController>.Instance;
            }
            else
            {
                return false;
            }
        }
        return true;
    }

    void SetScaleDependingOnCamSize()
    {
        if (_camera == null)
        {
            return;
        }
        float currentSize = _camera.OrthographicSize;
        float maxSize = _camera.maxCameraSize;
        float minSize = _camera.minCameraSize;

        // Mathf.Lerp clamps this to 0..1; for example, sizes 5 to 15 at 10 give 0.5, so scale
        // Lerp(1.5, 0.3, 0.5) = 0.9.
        float ratio = (currentSize - minSize) / (maxSize - minSize);
        transform.localScale = Vector3.one * Mathf.Lerp(MaxScale, MinScale, ratio);

    }
}
