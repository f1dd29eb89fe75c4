/*
 * Lets UI elements glide into places chosen by a layout group. For each added element, an empty
 * placeholder of the same size goes under PanelLayout, while the element moves under PanelDisplay
 * and follows that placeholder's position. RefreshAll asks every element to move again, for
 * example after the layout changes.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class SmoothUILayoutController : MonoBehaviour {

    #region Public
    public RectTransform PanelDisplay;
    public RectTransform PanelLayout;
    #endregion

    #region Private
    private List<SmoothUILayoutElement> _elements;
    #endregion

    #region Unity functions
    // Use this for initialization
    void Start () {
        // AddElement and RefreshAll need Start to have run first, since the list is only created
        // here.
        _elements = new List<SmoothUILayoutElement>();
    }
    #endregion

    #region Public Methods
    public void AddElement(SmoothUILayoutElement pElement) {
        GameObject go = new GameObject();
        LayoutElement layoutElement = go.AddComponent<LayoutElement>();
        layoutElement.minHeight = ((RectTransform)pElement.transform).rect.height;
        layoutElement.minWidth = ((RectTransform)pElement.transform).rect.width;

        pElement.Target = (RectTransform)go.transform;
        pElement.transform.SetParent(PanelDisplay, false);
        go.transform.SetParent(PanelLayout, false);

        _elements.Add(pElement);
        pElement.RefreshPosition(true);
    }

    public void RefreshAll(bool pInstant = false) {
        foreach (var element in _elements) {
            if (element != null) {
                element.RefreshPosition(pInstant);
            }
        }
    }
    #endregion
}
