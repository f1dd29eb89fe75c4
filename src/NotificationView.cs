/*
 * A single notification card that counts its remaining lifetime down each frame, shows it as
 * minutes and seconds, and fires its Animator's Destroy trigger once the time runs out.
 */
using System;
using UnityEngine;
using BrareLix.Controller;
using UnityEngine.UI;

public class NotificationView : MonoBehaviour {
    public Text Title;
	public Text Description;
    public Text Timer;
    public float LifeTime { get; internal set; }

    public BaseNotificationController.Notification Notification;

    private void Update()
    {
        LifeTime -= Time.deltaTime;

        var time = TimeSpan.FromSeconds(LifeTime);
        // Minutes are total minutes, so 75.4 seconds shows as 01:15.
        Timer.text = string.Format("{0:D2}:{1:D2}", (int)time.TotalMinutes, time.Seconds);
        if (LifeTime <= 0)
        {
            DestroyNotif();
        }
    }

    public void Init(BaseNotificationController.Notification pNotification)
    {
        Notification = pNotification;
        Title.text = pNotification.id;
		Description.text = pNotification.message;
        LifeTime = pNotification.timerDisplay;
    }

    public void DestroyNotif()
    {
        // Zeroing LifeTime makes manual dismissal and timeout end in the same state.
        LifeTime = 0;
        GetComponent<Animator>().SetTrigger("Destroy");
    }
}
