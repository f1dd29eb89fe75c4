namespace BrareLix.Controller
{
	#region Using

	using BrareLix;
	using BrareLix.Core;
	using BrareLix.Error;
	using BrareLix.Lang;
	using BrareLix.Model;
	using BrareLix.Tools;

	using System;
	using System.Collections.Generic;
	using System.Linq;

	using UnityEngine;

	#endregion
	
	public class QuestsController : IDisposable
	{
		#region Events & Delegates

		public event Action OnQuestsChanged
		{
			add { OnQuestsChanged_Internal += value; }
			remove { OnQuestsChanged_Internal -= value; }
		}

		public event Action OnAchievementsChanged
		{
			add { OnAchievementsChanged_Internal += value; }
			remove { OnAchievementsChanged_Internal -= value; }
		}

		public event Action<CostAndRewardType, int, Vector3> OnQuestRecolt
		{
			add { onQuestRecolt_Internal += value; }
			remove { onQuestRecolt_Internal -= value; }
		}

		#endregion

		#region Constants & Read-Only

		public const int MAX_QUEST_COUNT = 3;

		#endregion

		#region Fields & Properties

		public Dictionary<string, int> RequestFight;

		public Dictionary<string, Mission> AllMissions;

		#endregion

		#region Private Fields

		private NetworkController _networkController;
		private PlayerData _playerData;

		private static QuestsController _instance;

		private AssetBundleController _assetBundleController;

		#endregion

		#region Events & Delegates

		private event Action OnQuestsChanged_Internal;
		private event Action OnAchievementsChanged_Internal;

		private event Action<CostAndRewardType, int, Vector3> onQuestRecolt_Internal;

		#endregion

		#region Constructors

		public QuestsController(NetworkController networkController, PlayerData playerData, AssetBundleController pAssetBundleController)
		{
			_networkController = networkController;
			_playerData = playerData;
			_instance = this;
			_assetBundleController = pAssetBundleController;
			RequestFight = new Dictionary<string, int>();
			if (pAssetBundleController == null)
			{
				throw new BrarelixCustomException("[QuestDefinitionController] AssetBundleController instance is null!");
			}
			if (Singleton<GameController>.IsInitialized)
			{
				InitializeContoller();
			}
			else
			{
				Singleton<GameController>.Instance.OnGameReady += InitializeContoller;
			}
		}

		private void InitializeContoller()
		{
			Singleton<GameController>.Instance.OnGameReady -= InitializeContoller;

			LoadDefinitions(_assetBundleController);
			checkForNewData();

			if (checkForNewQuest())
			{
				_networkController.UpdateMissions(pMissionStatus: true, pMissionUpdate: true);
			}
		}

		#endregion
		
		#region Private Methods

		private void LoadDefinitions(AssetBundleController pAssetBundleController)
		{
			// Deserialize the csv
			TextAsset csv = pAssetBundleController.GetAssetInBundle<TextAsset>("gamedata", "Mission");
			List<Mission> missions = new List<Mission>();
			if (csv)
			{
				missions = CSVSerialization.Deserialize<Mission>(csv.text);
			}
			else
			{
				throw new BrarelixCustomException("[MissionController] : LoadDefinitions -> Fail to import Bundle Mission");
			}
			// Fill the dictionnary with id / entry
			AllMissions = new Dictionary<string, Mission>();
			missions.ForEach((m) =>
			{
				AllMissions.Add(m.MissionId, m);
			});
		}

		private static Objective DeserializeObjective(string amount, MissionType MissionT, string Description, string target)
		{
			Objective obj = new Objective();
			int resultAmount;
			if (!Int32.TryParse(amount, out resultAmount))
			{
				resultAmount = 0;
			}
			obj.Amount = resultAmount;
			obj.EntityName = target;
			obj.MissionT = MissionT;
			obj.TypeArgument = Description;
			return obj;
		}

		private static CostAndReward DeserializeReward(string pRewardAmount, string pRewardType)
		{
			int resultAmount;
			if (!Int32.TryParse(pRewardAmount, out resultAmount))
			{
				resultAmount = 0;
			}

			CostAndReward cost = new CostAndReward
			{
				amount = resultAmount,
				id = String.Empty,
				type = CostAndReward.GetCodeVirtualCurToEnum(pRewardType)
			};

			return cost;
		}

		private void checkForNewData()
		{
			bool needUpdatePlayfab = false;

			foreach (Mission missionDef in AllMissions.Values)
			{
				MissionInProgress mip = _playerData.MissionsInProgress.PlayerMissions.Find(m => m.Id == missionDef.MissionId);
				// On cree la mission qui n'existe pas pour le joueur
				if (mip == null)
				{
					// mais uniquement s'il s'agit d'un succes, les quetes sont redistribues apres (dans ce cas, on entre salment dans le if)
					if (missionDef.IsAchievement)
					{
						MissionInProgress newMIP = CreateMissionInProgressWith(missionDef);
						_playerData.MissionsInProgress.Add(newMIP);
						newMIP.objectives[0].Status = MissionProgressStatus.InProgress;
						needUpdatePlayfab = true;
					}
				}
				else
				{
					for (int i = 0; i < missionDef.Objectives.Count && i < mip.objectives.Count; i++)
					{
						if (mip.objectives[i].Status == MissionProgressStatus.Completed && missionDef.IsAchievement &&
							OnAchievementsChanged_Internal != null)
						{
							OnAchievementsChanged_Internal();
						}

						if (!missionDef.IsAchievement && OnQuestsChanged_Internal != null)
						{
							OnQuestsChanged_Internal();
						}
					}
				}
			}
			if (needUpdatePlayfab)
			{
				_networkController.UpdateMissions(pMissionStatus: true, pMissionUpdate: false);
			}
		}

		/// <summary>
		/// Vérifie les quetes dates des quetes
		/// </summary>
		/// <returns><c>true</c>, si une quete a été done, <c>false</c> otherwise.</returns>
		private bool checkForNewQuest()
		{
			// On recupère la date d'aujourd'hui
			long nowDay = TimeProvider.GetServerDay();
			bool newQuestCreated = false;
			// Si on a une date inferieure a la date d'aujourd'hui
			if (_playerData.DayCreatQuest < nowDay)
			{

				// On recupere les quetes quotidiennes en cours dans MIP
				var quests = _playerData.MissionsInProgress.PlayerMissions.FindAll(
					m => AllMissions.ContainsKey(m.Id) && !AllMissions[m.Id].IsAchievement);

				// Si on a moins que max quete / j'en veux / déjà le max de quotidienne
				var questCount = quests.Count;
				while (_playerData.DayCreatQuest < nowDay && questCount < MAX_QUEST_COUNT)
				{
					createRandomNewMissionInProgress();
					questCount++;

					_playerData.DayCreatQuest++;
					newQuestCreated = true;
				}

				if (newQuestCreated)
				{
					_playerData.DayCreatQuest = nowDay;
				}
			}
			return newQuestCreated;
		}

		public void CreateRandomNewMissionCheat()
		{
		}

		#region Mission

		public MissionInProgress CreateMissionInProgressWith(Mission pMission)
		{
			MissionInProgress mip = new MissionInProgress();

			mip.Id = pMission.MissionId;
			for (int i = 0; i < pMission.Objectives.Count; i++)
			{
				ObjectiveInProgress o = new ObjectiveInProgress();
				o.Amount = 0;
				o.Status = MissionProgressStatus.Unavailable;
				mip.objectives.Add(o);
			}

			return mip;
		}

		#endregion

		private void createRandomNewMissionInProgress(string pBlackListedMissions = "")
		{
			List<MissionInProgress> mips = GetPlayerMissionsInProgress();

			List<Mission> missions = AllMissions.Values.ToList().FindAll(
				(m) => !m.IsAchievement && m.MissionId != pBlackListedMissions && mips.Find((mip) => mip.Id == m.MissionId) == null);

			if (mips.Count > MAX_QUEST_COUNT)
			{
				removeQuestUntilMaxQuestCount();
			}
			else if (mips.Count == MAX_QUEST_COUNT)
			{
				return;
			}
			else
			{
				int randomIndice = UnityEngine.Random.Range(0, missions.Count);
				MissionInProgress mip = CreateMissionInProgressWith(missions[randomIndice]);
				mip.objectives[0].Status = MissionProgressStatus.InProgress;
				_playerData.MissionsInProgress.Add(mip);
			}
		}

		public List<MissionInProgress> GetPlayerMissionsInProgress()
		{
			return _playerData.MissionsInProgress.PlayerMissions.FindAll(
				mip => AllMissions.ContainsKey(mip.Id) && !AllMissions[mip.Id].IsAchievement);
		}

		public List<MissionInProgress> GetPlayerAchievement()
		{
			return _playerData.MissionsInProgress.PlayerMissions.FindAll(
				mip => AllMissions.ContainsKey(mip.Id) && AllMissions[mip.Id].IsAchievement);
		}

		private void removeQuestUntilMaxQuestCount()
		{
			var quests = GetPlayerMissionsInProgress();
			if (quests.Count <= MAX_QUEST_COUNT)
			{
				return;
			}

			while (quests.Count > MAX_QUEST_COUNT)
			{
				var mis = quests.Last();
				_playerData.MissionsInProgress.Remove(mis);
				quests.Remove(mis);
			}
			_networkController.UpdateMissions(pMissionStatus: true, pMissionUpdate: true);
		}

		#endregion

		#region Public Methods

		public bool UserAction(string pType, int pValue, string pTarget, bool pPlayfabUpdate = true)
		{
			bool needUpdatePlayFab = false;

			if (Enum.IsDefined(typeof(MissionType), pType))
			{
				MissionType type = (MissionType)Enum.Parse(typeof(MissionType), pType);

				// On recupère les missions du joueurs
				if (_instance._playerData.MissionsInProgress != null)
				{
					foreach (MissionInProgress missionInProgress in _instance._playerData.MissionsInProgress.PlayerMissions)
					{
						if (!_instance.AllMissions.ContainsKey(missionInProgress.Id))
						{
							continue;
						}

						Mission mis = _instance.AllMissions[missionInProgress.Id];

						// Pour chaque objectif on voit si l'objectif = l'action du joueur
						for (int i = 0; i < missionInProgress.objectives.Count; i++)
						{
							Objective objFromServeur = mis.Objectives[i];
							ObjectiveInProgress objInPlayFab = missionInProgress.objectives[i];

							if (objFromServeur.MissionT == type)
							{
								// cas generale , pas de config custom objectif de la quete du joueur est null ou egale a l'objectif du config.
								if (objFromServeur.EntityName == String.Empty || objFromServeur.EntityName == pTarget)
								{
									// Si on a une mission d'achievement  ou de quete
									if (mis.IsAchievement == false && objInPlayFab.Status != MissionProgressStatus.InProgress)
									{
										continue;
									}

									if (mis.IsAchievement && objInPlayFab.Status >= MissionProgressStatus.Completed)
									{
										continue;
									}
									// si on veut update le playfab.
									if (pPlayfabUpdate)
									{
										needUpdatePlayFab = true;
									}
									objInPlayFab.Amount += pValue;
									if (objInPlayFab.Amount >= objFromServeur.Amount)
									{
										objInPlayFab.Amount = objFromServeur.Amount;
										objInPlayFab.Status = MissionProgressStatus.Completed;
										if (mis.IsAchievement)
										{
											if (_instance.OnAchievementsChanged_Internal != null)
											{
												_instance.OnAchievementsChanged_Internal();
											}
										}
										else
										{
											if (_instance.OnQuestsChanged_Internal != null)
											{
												_instance.OnQuestsChanged_Internal();
											}
										}
									}
								}
							}
						}
					}
				}
			}

			if (needUpdatePlayFab)
			{
				_instance._networkController.UpdateMissions(pMissionStatus: true, pMissionUpdate: false);
			}

			return needUpdatePlayFab;
		}

		public void CancelMission(MissionInProgress pMissionInProgress)
		{
			if (!PlayerData.IsGodMode && _playerData.DayCancelQuest >= TimeProvider.GetServerDay())
			{
				return;
			}

			_playerData.DayCancelQuest = TimeProvider.GetServerDay();
			_playerData.MissionsInProgress.Remove(pMissionInProgress);
			createRandomNewMissionInProgress(pMissionInProgress.Id);

			_networkController.UpdateMissions(pMissionStatus: true, pMissionUpdate: true);
			if (OnQuestsChanged_Internal != null)
			{
				OnQuestsChanged_Internal();
			}
		}

		public void ValidateMission(MissionInProgress pMissionInProgress, Vector3 pPosition)
		{
			List<CostAndReward> CAR = null;
			Mission mis = AllMissions[pMissionInProgress.Id];
			if (mis == null)
			{
				return;
			}

			bool hasCreateQuest = false;

			if (mis.IsAchievement)
			{
				// Trouver l'objectif valide par le joueur
				int index = pMissionInProgress.objectives.FindIndex(o => o.Status == MissionProgressStatus.Completed);

				// Soyons securitaire
				if (index == -1)
				{
					return;
				}
				// On recupere la liste de recompense associé a l'objectif validé
				CAR = mis.rewards[index].ToList();

				// On passe l'objectif a l'etat de validé
				pMissionInProgress.objectives[index].Status = MissionProgressStatus.Validated;

				// Si on a un objectif plus difficile, on le passe en InProgress auto, si il est deja a la bonne valeur on le passe en accomplished
				if (index + 1 < pMissionInProgress.objectives.Count)
				{
					pMissionInProgress.objectives[index + 1].Status = MissionProgressStatus.InProgress;
					if (pMissionInProgress.objectives[index + 1].Amount >= mis.Objectives[index + 1].Amount)
					{
						pMissionInProgress.objectives[index + 1].Status = MissionProgressStatus.Completed;
					}
				}
			} // Cas Quete
			else
			{
				// On recupere la liste de recompense associé a la mission en cours
				CAR = mis.rewards;

				// On retire la quete de la mission en Progess
				if (!_playerData.MissionsInProgress.Remove(pMissionInProgress))
				{
					return;
				}

				// On genere une nouvelle quete si on a pas deja été servi - true si on vient de creer, false sinon
				hasCreateQuest = checkForNewQuest();

				// On active la notification du prochaine quete si on a pas ete servi - on utilise l'ID quest pour l'écraser et empecher d'avoir 3 notif en mm temps
				if (!hasCreateQuest)
				{
					// Le nombre de nouvelle quete dispo dans le jeu
					var freeSlotForQuest = MAX_QUEST_COUNT - _playerData.MissionsInProgress.PlayerMissions.FindAll(
						m => AllMissions.ContainsKey(m.Id) && !AllMissions[m.Id].IsAchievement).Count;


					// on a de la place de dispo dans les quetes
					if (freeSlotForQuest > 0)
					{
						// On change le timer pour la notif.

						long timerNextNotif = (TimeProvider.GetServerDay() + freeSlotForQuest) * TimeSpan.TicksPerDay - TimeProvider.GetServersNow().Ticks;

						Singleton<GameController>.Instance.NotificationController.ScheduleLocalNotification("quest",
							LocalizationManager.ToLocalized("$notification_new_quest_available"), timerNextNotif);
					}
				}
			}

			// Dans les deux cas on recompense
			if (onQuestRecolt_Internal != null)
			{
				onQuestRecolt_Internal(CAR[0].type, CAR[0].amount, pPosition);
			}

			_networkController.CreditRewards(_playerData.CreditRewards(CAR));
			_networkController.UpdateMissions(pMissionStatus: true, pMissionUpdate: hasCreateQuest);

			// Mise a jour UI
			if (!mis.IsAchievement && OnQuestsChanged_Internal != null)
			{
				OnQuestsChanged_Internal();
			}
			if (mis.IsAchievement && OnAchievementsChanged_Internal != null)
			{
				OnAchievementsChanged_Internal();
			}
		}

		public void Dispose()
		{
			OnAchievementsChanged_Internal = null;
			onQuestRecolt_Internal = null;
			OnQuestsChanged_Internal = null;
		}

		#endregion
	}
}
