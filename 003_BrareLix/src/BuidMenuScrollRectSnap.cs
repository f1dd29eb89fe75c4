/*
 * Resizes this panel's RectTransform to fit its children. Every frame it sets 420 units per child
 * wide by 550 high; on request it sets 680 wide by 180 per child for achievement lists.
 */
using UnityEngine;

public class BuidMenuScrollRectSnap : MonoBehaviour
{
  private int _childCount;

  // Use this for initialization
  void Start()
  {
    _childCount = gameObject.transform.childCount;
  }

  // Update is called once per frame
  void Update()
  {
    _childCount = gameObject.transform.childCount;
    // With no children, the last size is kept.
    if (_childCount == 0)
    {
      return;
    }
    RectTransform rT = GetComponent<RectTransform>();
    rT.sizeDelta = new Vector2(420 * _childCount, 550);
  }

  public void ScrollPanelForAchievement()
  {
    float cartoucheWidth = 180;
    float cartoucheHeight = 680;

    _childCount = gameObject.transform.childCount; //Because of the cartouche and vertical list support

    if (_childCount == 0)
    {
      return;
    }

    RectTransform rT = GetComponent<RectTransform>();
    rT.sizeDelta = new Vector2(cartoucheHeight, cartoucheWidth * _childCount);
  }
}
