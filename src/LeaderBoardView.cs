/*
 * Asks the network controller for the 50 top "Rank" entries. When its success event fires, builds
 * one row per entry in PlayerData.LeaderBoardList, stacked downward, and sizes the scroll content
 * to fit.
 */
using UnityEngine;
using BrareLix.Error;
using BrareLix.Model;
using BrareLix.Controller;
using UnityEngine.UI;
using PlayFab.ClientModels;

public class LeaderBoardView : MonoBehaviour
{
    private const float CARTOUCHE_HEIGHT = 90;

    public RectTransform TransformAchievement;
    public GameObject    LeaderBoardPanel;

    private GameObject _playerLeaderBoardCartoucheModel;
    private PlayerData _playerData;

    private void Start()
    {
		_playerLeaderBoardCartoucheModel = GameController.Instance.AssetBundleController.GetAssetInBundle<GameObject>("screens", "PlayerLeaderBoardCartouche");
        // A missing row prefab stops the screen with a game logic exception.
        if (_playerLeaderBoardCartoucheModel == null)
            throw new BoomizGameLogicException("[LeaderBoardView] Couldn't get the player leader board cartouche's prefab.");
        _playerData = GameController.Instance.PlayerData;
        GameController.Instance.NetworkController.GetLeaderBoard("Rank", 50, 0);
        GameController.Instance.NetworkController.OnGetLeaderBoardSuccess += setLeaderBoardPanel;
      
    }

    private void createPlayerLeaderBoardCartouche(int pIndex, PlayerLeaderboardEntry pPlayerLeaderBoardData)
    {
        GameObject leaderBoardCartouche = GameObject.Instantiate(_playerLeaderBoardCartoucheModel);
        if (leaderBoardCartouche == null)
            throw new BoomizGameLogicException("[LeaderBoardView] Couldn't instanciate a player leader board cartouche.");
        PlayerCartouchLeaderBord cartouche = leaderBoardCartouche.GetComponent<PlayerCartouchLeaderBord>();
        cartouche.SetData(pPlayerLeaderBoardData);
        leaderBoardCartouche.transform.SetParent(LeaderBoardPanel.transform);
        // Row i sits at y = -90 × i; the third row, index 2, is at -180.
        leaderBoardCartouche.transform.localPosition = new Vector3(0, pIndex * -CARTOUCHE_HEIGHT);
        leaderBoardCartouche.transform.localScale = Vector3.one;
        // Even rows hide their background image, so the rows form alternating stripes.
        if (pIndex % 2 == 0)
            leaderBoardCartouche.GetComponent<Image>().enabled = false;
    }
   
    private void OnDestroy()
    {
        GameController.Instance.NetworkController.OnGetLeaderBoardSuccess -= setLeaderBoardPanel;
    }

    private void setLeaderBoardPanel()
    {
        for (int i = 0; i < _playerData.LeaderBoardList.Count; i++)
        {
            createPlayerLeaderBoardCartouche(i, _playerData.LeaderBoardList[i]);
        }

        // The content is 680 wide and 90 high per entry; 50 entries give 4500.
        TransformAchievement.sizeDelta = new Vector2(680, CARTOUCHE_HEIGHT * _playerData.LeaderBoardList.Count);
    }
}
