/*
 * Writes a remaining time, given in seconds and converted to ticks, to a text field using the date
 * parts chosen in DateDisplay.
 */
using System;
using BrareLix.Core;
using BrareLix.Model;
using BrareLix.Tools;
using UnityEngine;
using UnityEngine.UI;

public class TimerCartouche : MonoBehaviour
{
    public Text TimerText;

    [UnityMask]
    public DateDisplay DateDisplay = DateDisplay.Days | DateDisplay.Hours | DateDisplay.Minutes;

    public void SetTimer(long pSeconds)
    {
        TimerText.text = Utils.RemainingTimeToString(pSeconds * TimeSpan.TicksPerSecond, DateDisplay);
    }
}
