/*
 * Shows a rank as an icon, a localized name and a row of star images built at runtime under
 * StarPanel. Stars are reused between calls: the first activeStar are gold and the rest grey. Past
 * MaxRank the row is cleared and the surplus count is shown instead.
 */
using System;
using System.Collections.Generic;
using BrareLix.Controller;
using BrareLix.Model;
using BrareLix.Lang;
using UnityEngine;
using UnityEngine.UI;

public class RankCartouche : MonoBehaviour
{
    public Image Icon;
    public Text RankName;
    public RectTransform StarPanel;
    public Text RankOverMax;
    /// <summary>
    /// Star images created by this component, in display order.
    /// </summary>
    private List<Image> _stars = new List<Image>();

    public void SetRank(int pStarTotal)
    {
        DataController dataController = GameController.Instance.DataController;
        AssetBundleController assetBundleController = GameController.Instance.AssetBundleController;
        int activeStar = dataController.GetStarActive(pStarTotal);
        RankedDataModel rankData = dataController.GetDataRankFromStars(pStarTotal);
        if (rankData == null)
        {
            // An unknown star total leaves the cartouche as it was.
            return;
        }
        Icon.sprite = assetBundleController.GetAssetInBundle<Sprite>("hud", rankData.Icon);
        RankName.text = LocalizationManager.ToLocalized(rankData.Name);

        // Snapshot taken because the loops below shrink _stars.
        int currentStars = _stars.Count;
        if (pStarTotal > dataController.MaxRank)
        {
            for (int i = 0; i < currentStars; i++)
            {
                // Taking index 0 each pass empties the list after currentStars passes.
                Image star = _stars[0];
                _stars.Remove(star);
                Destroy(star.gameObject);
            }
            RankOverMax.transform.parent.gameObject.SetActive(true);
            int rankOver = pStarTotal - dataController.MaxRank;
            RankOverMax.text = rankOver.ToString();
        }
        else
        {
            RankOverMax.transform.parent.gameObject.SetActive(false);
            // Runs to the larger of needed and existing stars: reuse, create, or delete surplus.
            for (int i = 0; i < Mathf.Max(rankData.Stars, currentStars); i++)
            {
                Image star = null;
                if (i < rankData.Stars)
                {
                    if (i < currentStars)
                    {
                        star = _stars[i];
                    }
                    else
                    {
                        // CanvasRenderer is attached up front, and SetParent with false keeps
                        // local layout values.
                        GameObject gameObjectImg = new GameObject("star_" + i, new Type[] { typeof(CanvasRenderer) });
                        gameObjectImg.transform.SetParent(StarPanel, false);
                        star = gameObjectImg.AddComponent<Image>();
                        _stars.Add(star);
                    }
                    if (i < activeStar)
                    {
                        star.sprite = assetBundleController.GetAssetInBundle<Sprite>("hud", "Star_Gold");
                    }
                    else
                    {
                        star.sprite = assetBundleController.GetAssetInBundle<Sprite>("hud", "Star_Grey");
                    }
                }
                else
                {
                    // Each removal shifts the next surplus star into index rankData.Stars: with 5
                    // existing and 3 needed, passes 3 and 4 both remove _stars[3].
                    star = _stars[rankData.Stars];
                    _stars.Remove(star);
                    Destroy(star.gameObject);
                }
            }
        }
    }
}
