/*
 * Fires the animator's Start trigger on each activation; SetText writes the countdown label.
 */
using BrareLix.Controller;
using BrareLix.Model;
using UnityEngine;
using UnityEngine.UI;

public class CountDownAnimationCallbacks : MonoBehaviour
{
  public Text Countdown;

  // Use this for initialization
  void Start()
  {

  }

  // Update is called once per frame
  void Update()
  {

  }

  private void OnEnable()
  {
    GetComponent<Animator>().SetTrigger("Start");
  }

  public void SetText(string pText)
  {
    Countdown.text = pText;
  }
}
