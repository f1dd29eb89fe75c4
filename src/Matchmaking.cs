/*
 * Finds the opponent of an online fight through Photon. StartMatchmaking connects, then either joins a
 * ranked room of a near rank (room properties C2 rank, C3 side, C5 "0" for ranked) or creates one, or,
 * for a friendly duel, creates (challenger) or joins (challenged) the room named after both players.
 * When a second player is in the room, his PlayFab id (his Photon name) gives his data: Opponent is
 * loaded and IsReady set. Past the configured delay without an opponent, ShouldAbord is set. As a state
 * of the fight graph it runs the same search and ends with output 0 (opponent found) or 1 (given up).
 */
using BrareLix.Controller;
using BrareLix.FSM;
using BrareLix.Model;
using ExitGames.Client.Photon;
using UnityEngine;

[OutputValue(0, "FOUND")]
[OutputValue(1, "ABORTED")]

public class Matchmaking : MonoBehaviour, IFSMState
{
	private const string RANKED_ROOM = "0";
	private const string DUEL_ROOM = "1";

	public MatchmakingType SelectedMatchmakingType { get; set; }
	public bool IsChallenging { get; set; }
	public string OpponentPlayfabId { get; set; }
	public PlayerData Opponent { get; private set; }

	public bool IsReady { get; private set; }
	public bool ShouldAbord { get; private set; }
	public bool IsLookingForParty { get; private set; }
	public float TimeOut { get; private set; }

	private bool _isSearching;
	private bool _isLoadingOpponent;

	StateCompletionInfo _comp = new StateCompletionInfo();
	public StateCompletionInfo Progress { get { return _comp; } }

	public void Reset()
	{
		IsReady = false;
		ShouldAbord = false;
		IsLookingForParty = false;
		TimeOut = 0f;
		Opponent = null;
		_isSearching = false;
		_isLoadingOpponent = false;
	}

	public void StartMatchmaking()
	{
		Reset();
		_isSearching = true;

		if (!PhotonNetwork.connected)
		{
			PhotonNetwork.playerName = GameController.Instance.NetworkController.PlayFabId;
			PhotonNetwork.ConnectUsingSettings("1.0");
		}
	}

	public void CancelMatchmaking()
	{
		_isSearching = false;
		IsLookingForParty = false;

		if (PhotonNetwork.inRoom)
		{
			PhotonNetwork.LeaveRoom();
		}
	}

	void Update()
	{
		// As a state of the fight graph, done once the search has ended either way
		if (_comp.IsRunning && (IsReady || ShouldAbord))
		{
			_comp.IsRunning = false;
			_comp.IsDone = true;
			_comp.Completion = 1;
		}

		if (!_isSearching || IsReady || ShouldAbord)
		{
			return;
		}

		TimeOut += Time.deltaTime;
		float delay = SelectedMatchmakingType == MatchmakingType.FriendlyDuel
			? GameController.CustomConfig.TimeOutDelayFriendlyFight
			: GameController.CustomConfig.TimeOutDelayFightScene;
		if (TimeOut > delay && !_isLoadingOpponent)
		{
			ShouldAbord = true;
			CancelMatchmaking();
			return;
		}

		if (!PhotonNetwork.connected)
		{
			return;
		}

		if (!PhotonNetwork.inRoom)
		{
			if (!IsLookingForParty)
			{
				IsLookingForParty = true;
				joinOrCreateRoom();
			}
			return;
		}

		PhotonPlayer[] others = PhotonNetwork.otherPlayers;
		if (others.Length > 0 && !_isLoadingOpponent)
		{
			_isLoadingOpponent = true;
			OpponentPlayfabId = others[0].name;
			GameController.Instance.NetworkController.GetUserData(OpponentPlayfabId, (data) =>
			{
				PlayerData opponent = new PlayerData();
				opponent.SetData(data);
				Opponent = opponent;
				IsReady = true;
			});
		}
	}

	private void joinOrCreateRoom()
	{
		string myId = GameController.Instance.NetworkController.PlayFabId;

		if (SelectedMatchmakingType == MatchmakingType.FriendlyDuel)
		{
			string roomName = IsChallenging ? myId + "_" + OpponentPlayfabId : OpponentPlayfabId + "_" + myId;
			if (IsChallenging)
			{
				PhotonNetwork.CreateRoom(roomName, createRoomOptions(DUEL_ROOM, 0), null);
			}
			else
			{
				PhotonNetwork.JoinRoom(roomName);
			}
			return;
		}

		// A room of a near rank, e.g. rank 30 accepts the ranks 27 to 33
		int rank = GameController.Instance.DataController.GetRankFromStars(GameController.Instance.PlayerData.PlayerStats.RANK);
		int minRank = rank - rank / 5 / 2 - 1;
		int maxRank = rank + rank / 5 / 2 + 1;

		foreach (RoomInfo room in PhotonNetwork.GetRoomList())
		{
			int roomRank;
			if (room.playerCount < room.maxPlayers
				&& room.customProperties["C5"] != null && room.customProperties["C5"].ToString() == RANKED_ROOM
				&& room.customProperties["C2"] != null && int.TryParse(room.customProperties["C2"].ToString(), out roomRank)
				&& roomRank > minRank && roomRank < maxRank)
			{
				PhotonNetwork.JoinRoom(room.name);
				return;
			}
		}

		PhotonNetwork.CreateRoom(null, createRoomOptions(RANKED_ROOM, rank), null);
	}

	private RoomOptions createRoomOptions(string pRoomType, int pRank)
	{
		RoomOptions options = new RoomOptions();
		options.MaxPlayers = 2;
		options.CustomRoomProperties = new Hashtable();
		options.CustomRoomProperties["C2"] = pRank;
		options.CustomRoomProperties["C3"] = Random.Range(0, 2);
		options.CustomRoomProperties["C5"] = pRoomType;
		options.CustomRoomPropertiesForLobby = new string[] { "C2", "C5" };
		return options;
	}

	#region IFSMState
	public void Init(ref FSMContext pContext)
	{
		_comp = new StateCompletionInfo();
		_comp.Information1 = "Looking for an opponent";
		Reset();
	}

	public void Run()
	{
		_comp.IsRunning = true;
		StartMatchmaking();
	}

	public void Stop()
	{
		_comp.IsRunning = false;
		_comp.IsDone = false;
		_comp.Completion = 0;
	}

	public int GetOutputValue()
	{
		return IsReady ? 0 : 1;
	}
	#endregion
}
