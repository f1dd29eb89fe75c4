/*
 * Shows an error text for Duration seconds: StartDisplay activates the object and starts the
 * countdown, and Update hides it when the countdown runs out.
 */
using UnityEngine;
using UnityEngine.UI;

public class ErrorTextScript : MonoBehaviour
{
    public Text ErrorText;
    public float Duration = 3;

    private float _timer;

    public void StartDisplay()
    {
        this.gameObject.SetActive(true);
        this._timer = this.Duration;
    }

    // Use this for initialization
    private void Start()
    {
        // Start runs before the first Update, so a StartDisplay call made before Start is undone
        // here.
        this._timer = 0;
        this.gameObject.SetActive(false);
    }

    // Update is called once per frame
    private void Update()
    {
        if (this._timer > 0)
        {
            this._timer -= Time.deltaTime;
            if (this._timer <= 0)
            {
                this.gameObject.SetActive(false);
            }
        }
    }
}
