/*
 * Countdown bar for a timed action that starts at timestamp, in server ticks, and lasts delay
 * seconds. Each Update reads the server clock, writes the remaining time into the child Text and
 * sets the fill of the child image named ProgressBar. Once the elapsed time passes the delay,
 * DelayOut destroys the object.
 */
using UnityEngine;
using UnityEngine.UI;

using BrareLix.Controller;
using BrareLix.Core;
using BrareLix.Model;
using System;

public class TreeRockTimeBarScript : MonoBehaviour
{


    Text _timeText;

    public float delay;

    long _currentTime;
    public long timestamp;

    Image _progressBar;

    public PlayerEntity playerEntity;

    public bool DelayOut()
    {
        // The delay is converted to ticks at 10,000,000 per second, so a 2.5-second delay expires
        // after 25,000,000 ticks.
        if (_currentTime - timestamp > (long)(delay * TimeSpan.TicksPerSecond))
        {
            Destroy(gameObject);
            return true;
        }
        return false;
    }
    public void ProgressBarUpdating()
    {
        SetCurrentTime();

        if (_currentTime - timestamp <= (long)(delay * TimeSpan.TicksPerSecond))
        {
            Image[] list = gameObject.GetComponentsInChildren<Image>();

            // Only the second Image in the hierarchy is used, and only when it is named
            // ProgressBar. Its fill is the elapsed fraction, so 30 of 60 seconds gives 0.5.
            if(list[1].name == "ProgressBar")
            {
                _progressBar = list[1];
                _progressBar.fillAmount = (_currentTime - timestamp) / (delay * TimeSpan.TicksPerSecond);
            }
            
        }
    }
    string GetStringTime()
    {
        int i;
        // Remaining time in whole seconds, truncated, and shown in the largest unit that fits:
        // 7,200 seconds reads 2 Hours and 90 reads 1 min. Because the day and minute checks are
        // strict, exactly 86,400 seconds reads 24 Hours and exactly 60 reads 60 sec.
        long l = (long)(delay*TimeSpan.TicksPerSecond) - _currentTime + timestamp;
        l = l / TimeSpan.TicksPerSecond;
        string text = string.Empty;
        if (l > 24 * 60 * 60)
        {
            i = (int)(l / (24 * 60 * 60));
            text += i;
            text += " Days";
            return text;
        }
        if (l >= 60 * 60)
        {
            i = (int)(l / (60 * 60));
            text += i;
            text += " Hours";
            return text;
        }
        if (l > 60)
        {
            i = (int)(l / 60);
            text += i;
            text += " min";
            return text;
        }

        i = (int)l;
        text += i;
        text += " sec";
        
        
        return text;
    }
    void SetCurrentTime()
    {
        _currentTime = TimeProvider.GetServersNow().Ticks;
    }
    public void TextTimeRemaining()
    {
        SetCurrentTime();
        if (_currentTime -timestamp <= (long)(delay * TimeSpan.TicksPerSecond))
        {
            _timeText = gameObject.GetComponentInChildren<Text>();
            _timeText.text = GetStringTime();
        }
    }
	// Use this for initialization
	void Start ()
    {
        // Moves the second and third RectTransforms in the hierarchy 1 and 2 units further along
        // z.
        RectTransform[] a = gameObject.GetComponentsInChildren<RectTransform>();
        a[2].transform.position += new Vector3(0, 0, 2);
        a[1].transform.position += new Vector3(0, 0, 1);
    }
	
	// Update is called once per frame
	public void Update ()
    {
         TextTimeRemaining();
         ProgressBarUpdating();
         if(DelayOut())
             return;


    }


}
