/*
 * Fills one leaderboard row from a PlayFab entry: its position, a rank icon and overflow count
 * derived from the stat value, and a trimmed display name. Awake caches the data and asset bundle
 * controllers, so SetData relies on Awake having run.
 */
using UnityEngine;
using System.Text;
using UnityEngine.UI;
using BrareLix.Model;
using BrareLix.Tools;
using BrareLix.Error;
using BrareLix.Controller;

public class PlayerCartouchLeaderBord : MonoBehaviour {
	#region PublicVariables
	public Text LeaderBoardPosition;
	public Image RankIcon;
	public Image RankOverflowIcon;
	public Text RankOverflowText;
	public Text PlayerName;
	#endregion

	#region Public methods
	public void SetData(PlayFab.ClientModels.PlayerLeaderboardEntry pPlayerLeaderBoardData){
		_playerDataLeaderBoard = pPlayerLeaderBoardData;
		// Position is zero-based, so the first entry shows as 1.
		LeaderBoardPosition.text = (_playerDataLeaderBoard.Position+1).ToString();

		// The stat value is turned into a rank, whose data names the icon looked up in the "hud"
		// bundle.
		int rank = _dataController.GetRankFromStars(_playerDataLeaderBoard.StatValue);
		RankedDataModel rankedData = _dataController.GetCurrentDataRank(rank);
		RankIcon.sprite = _assetBundleController.GetAssetInBundle<Sprite>("hud",rankedData.Icon);
		if(RankIcon.sprite == null){
			CustomDebug.LogError("[PlayerCartoucheLeaderBoard] Couldn't find a rank icon to display.");
		}

		int rankOverflow = _dataController.GetRankOverflow(_playerDataLeaderBoard.StatValue);
		// With an overflow of zero or less both the overflow icon and text are hidden.
		if (rankOverflow > 0) {
			RankOverflowText.text = rankOverflow.ToString();
		} else {
			RankOverflowIcon.gameObject.SetActive(false);
			RankOverflowText.gameObject.SetActive(false);
		}
		if(!string.IsNullOrEmpty(_playerDataLeaderBoard.DisplayName)){
			// All pieces except the last are joined without '#', dropping the final '#' part:
			// "Sam#1234" gives "Sam", "A#B#9" gives "AB", and a name with no '#' gives an empty
			// string; a null or empty name leaves the text unchanged.
			string[] splitDisplayName = _playerDataLeaderBoard.DisplayName.Split ('#');
			StringBuilder displayName = new StringBuilder ();
			for(int i = 0, j = splitDisplayName.Length - 1 ; i < j ; i++){
				displayName.Append(splitDisplayName [i]);
			}
			PlayerName.text = displayName.ToString();
		}
	}
	#endregion

	#region Private and protedted
	private AssetBundleController _assetBundleController;
	private DataController _dataController;
	private PlayFab.ClientModels.PlayerLeaderboardEntry _playerDataLeaderBoard;
	#endregion

	#region MB override
	private void Awake () {
		_assetBundleController = Singleton<GameController>.Instance.AssetBundleController;
		_dataController = Singleton<GameController>.Instance.DataController;
	}
	#endregion
}
