using System;
using BrareLix.Controller;
using BrareLix.Core;
using BrareLix.Lang;
using BrareLix.Model;
using BrareLix.Tools;
using UnityEngine;
using UnityEngine.UI;

public class TimeLeftBarScript : MonoBehaviour
{
    public Text TimeLeft;
    public Image BarImg;
    public Image Logo;

    private long _timestampBegin;
    private long _timestampEnd;
    private bool _isInit;

    public void Initialise(long pTimestampBegin, long pTimestampEnd)
    {
        _timestampBegin = pTimestampBegin;
        _timestampEnd = pTimestampEnd;
        _isInit = true;
    }

	// Update is called once per frame
	void Update()
	{
        if (!_isInit)
        {
            return;
        }

        long timestampNow = TimeProvider.GetServersNow().Ticks;
        if (timestampNow >= _timestampEnd)
        {
            destroyBar();
        }

        float barFill = (float) (timestampNow - _timestampBegin) / (_timestampEnd - _timestampBegin);
        BarImg.fillAmount = barFill;
        TimeLeft.text = LocalizationManager.ToLocalized(Utils.RemainingTimeToString(_timestampEnd - timestampNow, DateDisplay.Days | DateDisplay.Hours | DateDisplay.Minutes | DateDisplay.Seconds));
	}

    private void destroyBar()
    {
        Destroy(gameObject);
    }

    /// <summary>
    /// Creates a new TimeLeftBar instance.
    /// </summary>
    /// <param name="pTimestampBegin">First Timestamp.</param>
    /// <param name="pTimestampEnd">Second Timestamp.</param>
    /// <param name="pAssetBundle">Asset bundle name (don't add extension).</param>
    /// <param name="pPrefabName">Name of the prefab in asset bundle (without .prefab extension).</param>
    /// <returns>Returns a new instance of <see cref="TimeLeftBarScript"/> if it succeeds.</returns>
    /// <exception cref="Exception">if the prefab could not be loaded.</exception>
    public static TimeLeftBarScript Create(long pTimestampBegin, long pTimestampEnd, string pAssetBundle, string pPrefabName)
    {
        GameObject prefab = GameController.Instance.AssetBundleController.GetAssetInBundle<GameObject>(pAssetBundle, pPrefabName);
        if (prefab == null)
        {
            throw new Exception("[TimeLeftBar.Create] " + pPrefabName + " doesn't exist in " + pAssetBundle + " bundle");
        }

        GameObject go = Instantiate(prefab);
        TimeLeftBarScript timeLeftBar = go.GetComponent<TimeLeftBarScript>();
        if (timeLeftBar != null)
        {
            timeLeftBar.Initialise(pTimestampBegin, pTimestampEnd);
        }
        return timeLeftBar;
    }
}
