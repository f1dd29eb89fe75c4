/*
 * Moves a bar right in proportion to the loading progress and cycles a text of zero to three dots,
 * one dot added every half second.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingGaugeScript : MonoBehaviour
{
    public RectTransform MovingBar;
    public Text LoadingText;

    private Vector3 _initialLocalPosition;
    private string _addingPoint = string.Empty;
    private float TimeLoad = 0;
    private void Awake()
    {
        _initialLocalPosition = MovingBar.localPosition;
        _addingPoint = string.Empty;
    }

    private void Update()
    {
        // A dot is added once more than 0.5 s of fixed time has passed since the last one.
        if (TimeLoad + 0.5 < Time.fixedTime)
        {
            _addingPoint += ".";
            TimeLoad = Time.fixedTime;
        }
    }


    public void SetProgression(float pProgression)
    {
        if (MovingBar == null)
        {
            return;
        }

        // Four dots reset to none, so SetProgression shows "", ".", "..", "..." in turn.
        if (_addingPoint.Length > 3)
        {
            _addingPoint = string.Empty;
        }

        LoadingText.text = _addingPoint;

        Vector3 newPosition = MovingBar.localPosition;
        // Progress 1 moves the bar 575 units right of its start; 0.5 moves it 287.5.
        newPosition.x = _initialLocalPosition.x + 575 * pProgression;
        MovingBar.localPosition = newPosition;
    }
}
