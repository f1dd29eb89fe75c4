/*
 * Shows a speech bubble that points at a screen position and closes itself after TimeOnScreen
 * seconds. CreateDialogScript instantiates it from the "hud" bundle. SetData stores the target,
 * point, side and text, then a coroutine keeps the bubble transparent for one frame before placing
 * it. Placement converts a spacing authored for 1920x1080 to the current screen and clamps the
 * bubble inside the screen. It then moves the pivot toward the pointing position and anchors the
 * arrow at that pivot.
 */
using BrareLix.Controller;
using BrareLix.Tools;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class DialogScript : MonoBehaviour
{
    public const string PrefabName = "InfosBubble";
    public RectTransform Target { get; private set; }
    public Vector2 PointingPosition;
    public float TimeOnScreen = 2;
    public Text DialogText;
    public RectTransform Arrow;

    public Vector2 SpaceBetweenTargetAndDialog;


    private float _timer;
    private RectTransform _rectTransform;
    private DialogPointingPosition _currentPosition;

    // Use this for initialization
    private void Start()
    {
        this._rectTransform = this.GetComponent<RectTransform>();
    }

    private void OnEnable()
    {
        // Each enable restarts the countdown; SetData restarts it again once the bubble is placed.
        this._timer = this.TimeOnScreen;
    }

    private void OnDisable()
    {
        this.StopAllCoroutines();
    }

    // Update is called once per frame
    private void Update()
    {
        // Closes once, when the countdown crosses zero; a TimeOnScreen of zero or less means the
        // bubble never closes by itself.
        if (this._timer > 0)
        {
            this._timer -= Time.deltaTime;
            if (this._timer <= 0)
            {
                this.Close();
            }
        }
    }

    public void Close()
    {
        // Only fires the closing animation trigger; the object is not deactivated here.
        this.gameObject.GetComponent<Animator>().SetTrigger("Close");    
    }

    public void Open()
    {
        this.gameObject.SetActive(true);
        // Alpha is forced back to 1 because the coroutine sets it to 0, and OnDisable can stop the
        // coroutine before it restores it.
        this.GetComponent<CanvasGroup>().alpha = 1;
        this.gameObject.GetComponent<Animator>().Play("Pop", 0, 0);
    }

    public void SetData(RectTransform pTarget, Vector2 pWorldPositionTarget, DialogPointingPosition pPosition, string pDialogText)
    {
        this.Target = pTarget;
        this.PointingPosition = pWorldPositionTarget;
        this._currentPosition = pPosition;
        if (!string.IsNullOrEmpty(pDialogText))
        {
            DialogText.text = pDialogText;
        }

        this.StartCoroutine(this.waitAFrame_Coroutine());
    }


    private IEnumerator waitAFrame_Coroutine()
    {
        this.GetComponent<CanvasGroup>().alpha = 0;
        // The bubble stays transparent until the end of the frame, and only then is its rect
        // measured and placed.
        yield return new WaitForEndOfFrame();
        this.GetComponent<CanvasGroup>().alpha = 1;

        this.setBubblePosition(_currentPosition);
        this.setArrowPosition();

        this._timer = this.TimeOnScreen;
    }

    private Vector2 calculateSpaceOnScreenSize(Vector2 pRealSize)
    {
        Vector2 _screenSize = new Vector2(Screen.width, Screen.height);
        // Scales the authored spacing by the ratio of screen size to reference size: spacing (40,
        // 20) on a 1280x720 screen becomes (26.7, 13.3).
        Vector2 _convertSize = new Vector2((SpaceBetweenTargetAndDialog.x * _screenSize.x) / pRealSize.x, (SpaceBetweenTargetAndDialog.y * _screenSize.y) / pRealSize.y);
        return _convertSize;
    }

    private void setBubblePosition(DialogPointingPosition pPosition)
    {        
        Vector2 _spaceOnScreen = this.calculateSpaceOnScreenSize(new Vector2(1920, 1080));

        this.PointingPosition.x += _spaceOnScreen.x;
        this.PointingPosition.y += _spaceOnScreen.y;
        this._rectTransform.position = this.PointingPosition;

        // Clamping uses the pivot from the previous placement, since the new pivot is set only in
        // the switch below.
        this._rectTransform.position = this.getPosClampInScreen(_rectTransform);

        switch (pPosition)
        {
            case DialogPointingPosition.Down:
                this._rectTransform.pivot = new Vector2(0.5f, 1);
                this.PointingPosition.x += _spaceOnScreen.x;
                this.Arrow.localRotation = Quaternion.identity;
                break;
            case DialogPointingPosition.Left:
                this._rectTransform.pivot = new Vector2(0, 0.5f);
                this.Arrow.localRotation = Quaternion.Euler(0, 0, 90);
                break;
            case DialogPointingPosition.Right:
                this._rectTransform.pivot = new Vector2(1, 0.5f);
                this.Arrow.localRotation = Quaternion.Euler(0, 0, -90);
                break;
            case DialogPointingPosition.Up:
                this._rectTransform.pivot = new Vector2(0.5f, 0);
                this.PointingPosition.x -= _spaceOnScreen.x;
                this.Arrow.localRotation = Quaternion.Euler(0, 0, 180);
                break;
        }

        // Normalised offset of the rect's position from the pointing position. Subtracting it from
        // the pivot shifts the pivot toward that position: pivot (0.5, 1) with offset (0.1, 0)
        // becomes (0.4, 1).
        Vector2 _changePivotOffset = new Vector2((this._rectTransform.position.x - this.PointingPosition.x) / this._rectTransform.rect.width, (this._rectTransform.position.y - this.PointingPosition.y) / this._rectTransform.rect.height);
        _changePivotOffset = this._rectTransform.pivot - _changePivotOffset;
        Utils.SetPivotWithoutChangingPosition(this._rectTransform, _changePivotOffset);
    }

    private void setArrowPosition()
    {
        // Puts the arrow at the pivot with no offset; the step before moved that pivot toward the
        // pointing position.
        this.Arrow.anchorMax = this._rectTransform.pivot;
        this.Arrow.anchorMin = this._rectTransform.pivot;
        this.Arrow.anchoredPosition = Vector2.zero;
    }

    private Vector2 getPosClampInScreen(RectTransform pRect)
    {
        Vector2 _final = pRect.position;
        Vector2 _offset = pRect.pivot;
        Vector2 _totalSize = Utils.GetSizeOnScreen(pRect);
        // Screen-space extents on each side of the pivot: x holds the part to the left or below,
        // and y the part to the right or above.
        Vector2 _WidthOff = new Vector2(_totalSize.x * _offset.x, _totalSize.x * (1f - _offset.x));
        Vector2 _HeightOff = new Vector2(_totalSize.y * _offset.y, _totalSize.y * (1f - _offset.y));

        // Each edge that leaves the screen pushes the position back by the overflow. For a rect
        // 200 px wide with pivot 0.5 at x 50, the left edge is at -50, so x becomes 100.
        if (_final.x - _WidthOff.x < 0)
        {
            _final.x += -(_final.x - _WidthOff.x);
        }
        if (_final.x + _WidthOff.y > Screen.width)
        {
            _final.x -= (_final.x + _WidthOff.y) - Screen.width;
        }
        if (_final.y - _HeightOff.x < 0)
        {
            _final.y += -(_final.y - _HeightOff.x);
        }
        if (_final.y + _HeightOff.y > Screen.height)
        {
            _final.y -= (_final.y + _HeightOff.y) - Screen.height;
        }
        
        return _final;
    }

    public static DialogScript CreateDialogScript()
    {
        var _DialogAsset = GameController.Instance.AssetBundleController.GetAssetInBundle<GameObject>("hud", DialogScript.PrefabName);
        // Returns null when the prefab is not in the bundle.
        if (_DialogAsset != null)
        {
            var _obj = Instantiate<GameObject>(_DialogAsset);
            return _obj.GetComponent<DialogScript>();
        }
        return null;
    }
}
