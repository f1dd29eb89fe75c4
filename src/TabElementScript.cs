/*
 * Shows a tab's selected state by swapping the sprite on its Image: setting IsSelected picks
 * SelectedSprite or NotSelectedSprite. The Button and Image are fetched on first use and cached,
 * and RequireComponent keeps both on the object.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
[RequireComponent(typeof(Image))]
public class TabElementScript : MonoBehaviour {

    #region Public
    public Sprite SelectedSprite;
    public Sprite NotSelectedSprite;

    private Button _button;
    public Button TabButton {
        get {
            if (_button == null)
                _button = GetComponent<Button>();

            return _button;
        }
        private set { _button = value; }
    }

    private Image _image;
    private Image TabImage {
        get {
            if (_image == null)
                _image = GetComponent<Image>();

            return _image;
        }
        set { _image = value; }
    }

    private bool _isSelected;
    public bool IsSelected {
        get { return _isSelected; }
        set {
            // Setting the same value again still reassigns the sprite.
            _isSelected = value;

            if (_isSelected)
                TabImage.sprite = SelectedSprite;
            else
                TabImage.sprite = NotSelectedSprite;
        }
    }
    #endregion
}
