/*
 * While IsLoading is set, appends a dot every Delay seconds to the text captured on enable,
 * cycling from zero to NbDot dots, and restores that text on disable.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingTextScript : MonoBehaviour {

    public Text Text;
    public float Delay;
    public int NbDot;
    public bool IsLoading;

    private float _timer;
    private string _dots;
    private string _originalText;

	// Use this for initialization
	void Awake () {
        _dots = string.Empty;
        _timer = 0f;
	}

    void OnEnable()
    {
        // Takes the current text as the base the dots are added to.
        _originalText = Text.text;
    }

    void OnDisable()
    {
        Text.text = _originalText;
    }

	// Update is called once per frame
	void Update () {
        if (IsLoading)
        {
            _timer += Time.deltaTime;
            if (_timer > Delay)
            {
                _timer = 0f;
                _dots += ".";
                // Past NbDot the dots restart empty: with NbDot 3 the cycle is ".", "..", "...",
                // "".
                if (_dots.Length > NbDot)
                {
                    _dots = string.Empty;
                }
                Text.text = _originalText + _dots;
            }
        }
	}

}
