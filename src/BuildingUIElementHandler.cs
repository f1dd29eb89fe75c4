/*
 * Base for UI elements that float over a building mesh on the map UI canvas. Initialize stores the
 * entity, caches the mesh bounds (throwing if there is no MeshFilter), subscribes to the static
 * enabled and disabled events, and finds the camera controller and map view; it must run before
 * elements are created or positioned. createUIElement instantiates a prefab from the "hud" bundle,
 * marks it shown, raises the enabled event and places it; destroyUIElement reverses this and
 * raises the disabled event. Each raise makes every subscribed handler recompute its offsets in
 * setOffset, which stacks elements with a nonzero offsetOrder above lower-ordered siblings on the
 * same GameObject.
 */
using BrareLix.Controller;
using BrareLix.Error;
using BrareLix.Model;
using System;
using System.Linq;
using UnityEngine;

public abstract class BuildingUIElementHandler : MonoBehaviour
{
    public enum EntityUsed
    {
        None,
        Missile,
        Power,
        Building,
        Advertisement
    }

    /// <summary>
    /// Gap in unscaled UI units that setOffset adds above each lower layer that has an active
    /// element.
    /// </summary>
    public const float MARGIN_BETWEEN_ELEMENT = 15;

    /// <summary>
    /// Static events shared by all handlers; the accessors forward to the protected static
    /// delegates that createUIElement and destroyUIElement invoke.
    /// </summary>
    public static event Action<BuildingUIElementHandler> OnUIElementDisabled
    {
        add { onUIElementDisabled_Internal += value; }
        remove { onUIElementDisabled_Internal -= value; }
    }
    public static event Action<BuildingUIElementHandler> OnUIElementEnabled
    {
        add { onUIElementEnabled_Internal += value; }
        remove { onUIElementEnabled_Internal -= value; }
    }

    protected PlayerEntity playerEntity;
    private Bounds _meshBounds;
    private Vector3 _worldOffset;
    private Vector3 _screenOffset;
    /// <summary>
    /// Stacking layer: order 0 keeps its screen offset unchanged (zero unless set earlier), and
    /// order n is stacked above sibling elements of orders 0 through n-1.
    /// </summary>
    protected int offsetOrder = 0;
    protected GameObject uiElement;
    protected bool _isShown;
    protected CameraController CameraController = null;
    protected MapView mapView = null;
    protected static Action<BuildingUIElementHandler> onUIElementDisabled_Internal;
    protected static Action<BuildingUIElementHandler> onUIElementEnabled_Internal;

    protected bool IsShown
    {
        get
        {
            return _isShown;
        }
    }

    protected virtual void Update()
    {
        if (IsShown)
        {
            if(CameraController.IsMoving || CameraController.IsZooming)
                setUIPosition();
        }
    }

    protected virtual void OnDestroy()
    {
        destroyUIElement();
        // The static events keep references to this handler, so removing them here stops calls
        // into a destroyed object.
        OnUIElementDisabled -= setOffset;
        OnUIElementEnabled -= setOffset;
    }

    public virtual void Initialize(PlayerEntity pPlayerEntity)
    {
        playerEntity = pPlayerEntity;
        var meshFilter = GetComponent<MeshFilter>();
        if (meshFilter == null)
        {
            throw new BoomizGameLogicException(string.Format("[BuildingUIElementHandler] No mesh filter found on {0}!", name));
        }
        // Bounds are read once; setOffset later places the element's world anchor extents.y above
        // the transform position.
        _meshBounds = meshFilter.mesh.bounds;

        OnUIElementDisabled += setOffset;
        OnUIElementEnabled += setOffset;

        CameraController = FindObjectOfType<CameraController>();
        mapView = MapView.Instance;
    }

    protected virtual void createUIElement(string pUIElementName)
    {
        var uiElementPrefab = GameController.Instance.AssetBundleController.GetAssetInBundle<GameObject>("hud", pUIElementName);
        if (uiElementPrefab == null)
        {
            CustomDebug.LogWarningFormat("[BuildingUIElementHandler] Can't find {0} in hud asset bundle", pUIElementName);
            return;
        }
        uiElement = GameObject.Instantiate(uiElementPrefab);
        _isShown = true;

        // Raised before the element is parented and placed, so setOffset on this handler already
        // sees uiElement set.
        if (onUIElementEnabled_Internal != null)
            onUIElementEnabled_Internal(this);

        // Passing false keeps the prefab's local transform values under the UI root.
        uiElement.transform.SetParent(mapView.MapUIRoot.transform, false);
        setUIPosition();
    }

    protected void destroyUIElement()
    {
        if (uiElement == null)
            return;

        Destroy(uiElement);
        uiElement = null;

        _isShown = false;

        if (onUIElementDisabled_Internal != null)
            onUIElementDisabled_Internal(this);
    }

    protected void setUIPosition()
    {
        Vector3 pos = transform.position + _worldOffset;
        pos = RectTransformUtility.WorldToScreenPoint(Camera.main, pos);
        // The screen offset is multiplied by the canvas scale factor so the stacking spacing
        // follows the canvas scaling.
        uiElement.transform.position = pos + _screenOffset * mapView.MapUIRoot.scaleFactor;
    }

    private void setOffset(BuildingUIElementHandler pSender = null)
    {
        // Missing or inactive elements keep the offsets they had before.
        if (uiElement == null || !uiElement.activeSelf)
            return;
        _worldOffset = _meshBounds.extents.y * Vector3.up;
        if (offsetOrder == 0)
            return;
        var siblingHandle = GetComponents<BuildingUIElementHandler>().Where(other => other != this);
        if (siblingHandle == null || siblingHandle.Count() == 0)
            return;

        // The screen offset is rebuilt from zero on every call that gets this far.
        _screenOffset = Vector3.zero;

        var scaleFactor = mapView.MapUIRoot.scaleFactor;
        // Start to the y position with half of my height
        var height = getUIElementHeight();
        // Example: order 2, own height 40, an order-0 sibling of height 60 and no order-1 sibling:
        // i=0 adds 20, then 30+15 for a total of 65; i=1 adds 30, half the carried-over height of
        // 60, giving 95.
        for (int i = 0; i < offsetOrder; i++)
        {
            _screenOffset.y += height * 0.5f;

            var others = siblingHandle.Where(other =>
                other.offsetOrder == i &&
                other.uiElement != null &&
                other.uiElement.activeSelf).ToList();

            if (others == null || others.Count() == 0)
                continue;

            // Get other element max height
            height = others.Max(other => other.getUIElementHeight());
            _screenOffset.y += height * 0.5f + MARGIN_BETWEEN_ELEMENT;
        }
    }

    private float getUIElementHeight()
    {
        if (uiElement == null)
            return 0;


        // Height is the tallest child RectTransform, including inactive ones, times the element's
        // local y scale.
        return uiElement.GetComponentsInChildren<RectTransform>(true).Max(childRectTransform => childRectTransform.rect.height * uiElement.transform.localScale.y);
    }

    public void SetActive(bool pActive)
    {
        if (uiElement != null)
        {
            // Only toggles visibility; no enabled or disabled event is raised, so sibling offsets
            // are not recomputed.
            _isShown = pActive;
            uiElement.SetActive(pActive);
        }
    }
}
