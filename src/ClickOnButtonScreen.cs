/*
 * Places the tutorial arrow on a button and turns it toward the button's quadrant relative to the
 * parent's origin.
 */
using UnityEngine;
using UnityEngine.UI;

public class ClickOnButtonScreen : MonoBehaviour
{
  public GameObject AnimatedArrow;

  void Start()
  {
    
  }

  void Update()
  {
   
  }

  public void SetTargetButton(Button pButton)
  {
    Vector3 targetPos = pButton.transform.localPosition;
    
    // Resulting Z angles: upper right -45, lower right -135, upper left 45, lower left 135
    // degrees.
    float rotation = -45;
    if (targetPos.y < 0)
    {
      rotation -= 90;
    }

    if (targetPos.x < 0)
    {
      rotation = -rotation;
    }

    AnimatedArrow.transform.position = pButton.transform.position;
    AnimatedArrow.transform.localEulerAngles = Vector3.forward * rotation;
  }
}
