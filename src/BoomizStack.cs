/*
 * Shows a fight entity's thumbnail by loading the texture named after its id from the thumbnails
 * asset bundle into a raw image.
 */
using BrareLix.Controller;
using BrareLix.Model;
using UnityEngine;
using UnityEngine.UI;

public class BoomizStack : MonoBehaviour
{
	public RawImage Thumbnail;

	public GameObject SubIcon;

	public void SetIcon(string pFightEntityId)
	{
		string textureName = pFightEntityId + "_Description_Fight";

		Texture2D tex = GameController.Instance.AssetBundleController.GetAssetInBundle<Texture2D>("thumbnails", textureName);
		Thumbnail.texture = tex;
	}

}
