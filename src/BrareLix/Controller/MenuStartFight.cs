/*
 * Runs the pre-fight countdown overlay. Start fetches the fight context from the FightView
 * singleton and writes "player V.S. opponent" into the versus panel. Update then reveals one
 * countdown frame per second (3, 2, 1, final) while shrinking the frame on screen, and destroys
 * its own game object one second after the final frame appears. SetPlayerInfo and SetOpponentInfo
 * can be called from outside at any time to fill a panel's Name and Rank texts. _time and
 * _panelTimer are the only state Start hands over to Update.
 */
using UnityEngine;
using UnityEngine.UI;


namespace BrareLix.Controller
{    
    public class MenuStartFight : MonoBehaviour {

        public GameObject Background;
        public GameObject Window;
        public GameObject LocalePlayer;
        public GameObject Opponent;
        public GameObject PanelVersus;
        /// <summary>
        /// Countdown frames. The frame for 3 is never activated here and has to be visible already;
        /// the other three are switched on in order by Update.
        /// </summary>
        public GameObject CadreTimerBeforeFight3;
        public GameObject CadreTimerBeforeFight2;
        public GameObject CadreTimerBeforeFight1;
        public GameObject CadreTimerBeforeFight;
        public GameObject AlarmLeft;
        public GameObject AlarmRight;

        /// <summary>
        /// Nothing else in this class assigns it, so Start always fetches it from the FightView
        /// singleton.
        /// </summary>
        private FightContext _fightController = null;
        /// <summary>
        /// Seconds accumulated since the last countdown step. It is reset to 0 on each step, which
        /// drops any fraction past 1.
        /// </summary>
        private float _time;
        /// <summary>
        /// Digit currently shown, from 3 down to 0. At 0 the next one-second tick destroys the
        /// overlay.
        /// </summary>
        private int _panelTimer;
    
        private void Start() {

            _time = 0;
            _panelTimer = 3;

            if (_fightController == null)
            {
                _fightController = SingletonMonoBehaviour<FightView>.Instance.Context;
            }
            SetNamePlayer(_fightController);
        }

        /// <summary>
        /// Fills every active Text under PanelVersus whose object is named "NamesPlayers". The
        /// parameter hides the field of the same name.
        /// </summary>
        private void SetNamePlayer(FightContext _fightController) {

            if (PanelVersus != null)
            {
                Text[] panelText = PanelVersus.GetComponentsInChildren<Text>();

                if (panelText != null)
                {                                
                    foreach (Text text in panelText)
                    {

                        if (text.gameObject.name == "NamesPlayers")
                        {
                            text.text = GetNamePlayerAndOponent(_fightController);
                        }
                    }
                }
            }
            else
            {
                CustomDebug.Log("Error NamedPlayer aren't set.");
            }
        }

        /// <summary>
        /// Builds the versus line from the local player's profile name and the context's opponent
        /// name; for example, "A" and "B" give "A V.S. B".
        /// </summary>
        private string GetNamePlayerAndOponent(FightContext _fightController)
        {
            if (_fightController == null)
            {
                CustomDebug.LogError("[FightView] : Error ligne 252 fightController equal null");
            }

            BoomizFightingPlayer player = _fightController.Player;

            if (player == null)
            {
                CustomDebug.LogError("[FightView] : Error ligne 255 localplayer equal null");
            }
            string playerName = player.GetPlayerData().PlayerName;
            string opponentName = _fightController.GetOpponentName();
            return playerName + " V.S. " + opponentName;
        }

        /// <summary>
        /// Both public setters go through setInfo and differ only in which panel they target.
        /// </summary>
        public void SetOpponentInfo(string pName, int pRank)
        {
            setInfo(Opponent, pName, pRank);
        }

        public void SetPlayerInfo(string pName, int pRank)
        {
            setInfo(LocalePlayer, pName, pRank);
        }

        // Writes the name and the rank into the texts "Name" and "Rank" of a player's panel
        private void setInfo(GameObject pPanel, string pName, int pRank)
        {
            // A panel left unassigned in the inspector is skipped silently.
            if (pPanel == null)
            {
                return;
            }

            // Matches active children by game object name, so renaming "Name" or "Rank" in the
            // prefab stops the update. Other texts are left untouched, and the rank is written
            // with int.ToString.
            foreach (Text text in pPanel.GetComponentsInChildren<Text>())
            {
                if (text.gameObject.name == "Name")
                {
                    text.text = pName;
                }
                else if (text.gameObject.name == "Rank")
                {
                    text.text = pRank.ToString();
                }
            }
        }

        /// <summary>
        /// Random.Range with int arguments excludes the upper bound, so the index stays within 0 to
        /// Length - 1.
        /// </summary>
        private string SelectNameForIA()
        {
            string[] candidatesName = { "Kevin", "Fred", "Arlette", "Edwin", "Bill", "Ludo", "Marianne", "Albert" };
            int value = UnityEngine.Random.Range(0, candidatesName.Length);
            return candidatesName[value];
        }

        private void Update()
        {
            // Frame-rate independent clock used only for the countdown steps; the shrinking below
            // runs once per rendered frame.
            _time += Time.deltaTime;

            // Once a second: step 3 shows frame 2, step 2 shows frame 1, step 1 shows the final
            // frame, and step 0 destroys the overlay, so it lives about four seconds. If the frame
            // for the next step is unassigned, the step does not advance and the timer simply
            // restarts.
            if (_time >= 1)
            {            
                if (_panelTimer == 3 && CadreTimerBeforeFight2 != null)
                {
                    CadreTimerBeforeFight2.SetActive(true);
                    _panelTimer = 2;
                }
                else if (_panelTimer == 2 && CadreTimerBeforeFight1 != null)
                {
                    CadreTimerBeforeFight1.SetActive(true);
                    _panelTimer = 1;
                }
                else if (_panelTimer == 1 && CadreTimerBeforeFight != null)
                {                    
                    CadreTimerBeforeFight.SetActive(true);
                    _panelTimer = 0;
                }
                else if (_panelTimer == 0)
                {
                    Destroy(this.gameObject);
                }
                _time = 0;
            }
            else
            {                
                // Between steps, the frame matching the current digit shrinks by 0.01 on every
                // axis each rendered frame while its x scale is at least 1. For example, a frame
                // starting at 1.2 takes about 21 frames to drop below 1, so the speed follows the
                // frame rate. Frames already below 1 are left alone.
                if (_panelTimer == 3)
                {
                    if (CadreTimerBeforeFight3.transform.localScale.x >= 1f)
                    {
                        CadreTimerBeforeFight3.transform.localScale = new Vector3(CadreTimerBeforeFight3.transform.localScale.x - 0.01f,
                                                                                  CadreTimerBeforeFight3.transform.localScale.y - 0.01f,
                                                                                  CadreTimerBeforeFight3.transform.localScale.z - 0.01f);
                    }
                }
                if (_panelTimer == 2)
                {
                    if (CadreTimerBeforeFight2.transform.localScale.x >= 1f)
                    {
                        CadreTimerBeforeFight2.transform.localScale = new Vector3(CadreTimerBeforeFight2.transform.localScale.x - 0.01f,
                                                                                  CadreTimerBeforeFight2.transform.localScale.y - 0.01f,
                                                                                  CadreTimerBeforeFight2.transform.localScale.z - 0.01f);
                    }
                }
                if (_panelTimer == 1)
                {
                    if (CadreTimerBeforeFight1.transform.localScale.x >= 1f)
                    {
                        CadreTimerBeforeFight1.transform.localScale = new Vector3(CadreTimerBeforeFight1.transform.localScale.x - 0.01f,
                                                                                  CadreTimerBeforeFight1.transform.localScale.y - 0.01f,
                                                                                  CadreTimerBeforeFight1.transform.localScale.z - 0.01f);
                    }
                }
                // At 0 the final frame keeps shrinking until the next tick destroys the object.
                if (_panelTimer == 0)
                {
                    if (CadreTimerBeforeFight.transform.localScale.x >= 1f)
                    {
                        CadreTimerBeforeFight.transform.localScale = new Vector3(CadreTimerBeforeFight.transform.localScale.x - 0.01f,
                                                                                 CadreTimerBeforeFight.transform.localScale.y - 0.01f,
                                                                                 CadreTimerBeforeFight.transform.localScale.z - 0.01f);
                    }
                }
            }
        }
    }
}
