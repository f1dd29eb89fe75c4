/*
 * Holds a description bubble's position and text for other scripts to fill in.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuildingDescriptionBubbleScript : MonoBehaviour
{
  public Vector2 Position;
  public Text Text;
}
