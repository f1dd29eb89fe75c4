/*
 * Resizes this panel's RectTransform to fit its children. Every frame it sets 420 units per child
 * wide by 550 high; once requested it sets 680 wide by 180 per child for achievement lists instead.
 */
using UnityEngine;

public class BuidMenuScrollRectSnap : MonoBehaviour
{
  private int _childCount;
  private bool _achievementLayout;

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
    if (_achievementLayout)
    {
      ScrollPanelForAchievement();
      return;
    }
    RectTransform rT = GetComponent<RectTransform>();
    rT.sizeDelta = new Vector2(420 * _childCount, 550);
  }

  public void ScrollPanelForAchievement()
  {
    float cartoucheHeight = 180;
    float cartoucheWidth = 680;
    _achievementLayout = true;

    _childCount = gameObject.transform.childCount; //Because of the cartouche and vertical list support

    if (_childCount == 0)
    {
      return;
    }

    RectTransform rT = GetComponent<RectTransform>();
    rT.sizeDelta = new Vector2(cartoucheWidth, cartoucheHeight * _childCount);
  }
}
