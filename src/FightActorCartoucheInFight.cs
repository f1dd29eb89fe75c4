/*
 * Extends the card for use during a fight: tapping it selects it as the player's current weapon or
 * power and enlarges its images. Each frame it reads the player's cooldown for this definition,
 * fills a progress image and shows the time remaining. When the remaining cooldown falls under
 * 0.1, the text is cleared and, if none exists yet, a frame object is loaded from the asset
 * bundle. The frame's animator is switched only when the shown text changes.
 * SetFightEntityDefinition must run before Update, because the cooldown reads use Definition.
 */
using BrareLix.Controller;
using BrareLix.Core;
using BrareLix.Model;
using UnityEngine;
using UnityEngine.UI;

public class FightActorCartoucheInFight : FightActorCartouche
{
    public Image CooldownProgress;
    public Text CooldownText;
    public Image GlassBorders;
    public GameObject Cadre;
    /// <summary>
    /// Last cooldown text passed to animCadre, so the animator is touched only when the text
    /// changes.
    /// </summary>
    string _time = string.Empty;
    protected override void Awake()
    {
        base.Awake();

        if (CooldownProgress != null)
        {
            CooldownProgress.fillAmount = 0.0f;
        }

        CooldownText.text = string.Empty;
    }

    protected virtual void Update()
    {
        cooldownProgressUpdate();
        cooldownProgressText();
    }

    protected void onButtonPressed()
    {
        FightContext lContext = SingletonMonoBehaviour<FightView>.Instance.Context;

        // Selection is always allowed in a BoomizFightContext; in other contexts the player must
        // permit it.
        if (lContext is BoomizFightContext || lContext.Player.CanSelectFightEntityCartouche)
        {
            // Returns the previous card to normal size; only in-fight cards have cooldown and
            // border images to reset.
            if (Current != null && Current != this)
            {
                Current.Thumbnail.transform.localScale = Vector3.one;
                if (Current is FightActorCartoucheInFight)
                {
                    FightActorCartoucheInFight lCurrent = (FightActorCartoucheInFight)Current;
                    lCurrent.CooldownProgress.transform.localScale = Vector3.one;
                    lCurrent.GlassBorders.transform.localScale = Vector3.one;
                }
            }

            Thumbnail.transform.localScale = 1.1f * Vector3.one;
            CooldownProgress.transform.localScale = 1.1f * Vector3.one;
            GlassBorders.transform.localScale = 1.1f * Vector3.one;

            // Setting Current moves the shared selection frame to this card before the player is
            // told of the new entity.
            Current = this;
            lContext.Player.UpdateCurrentFightEntity(Definition);
        }
    }

    protected void animCadre(string pColdownText)
    {
        // An empty text means the cooldown has almost run out, so the frame is activated and put
        // in its ready state.
        if (pColdownText != _time)
        {
            _time = pColdownText;
            if (_time == string.Empty)
            {
                Animator lanim = Cadre.GetComponent<Animator>();
                lanim.gameObject.SetActive(true);
                lanim.SetBool("ready", true);
            }
            else if (Cadre != null)
            {
                Animator lanim = Cadre.GetComponent<Animator>();
                lanim.SetBool("ready",false);
            }
        }
        
    }
    void cooldownProgressText()
    {
        if (CooldownText == null)
        {
            return;
        }

        FightContext lFight = SingletonMonoBehaviour<FightView>.Instance.Context;
        if (lFight.Player.IsFightEntityInCooldown(Definition.id))
        {
            float lCooldownFilled = lFight.Player.GetFightEntityCurrentCooldown(Definition.id);
            // Below 0.1 the one-decimal text would read 0.0, so the text is cleared instead and
            // the card counts as ready.
            if (lCooldownFilled < 0.1f)
            {
                CooldownText.text = string.Empty;
                if (Cadre == null) 
                {
                    GameObject assetInBundle = Singleton<GameController>.Instance.AssetBundleController.GetAssetInBundle<GameObject>("screens", string.Format("Cadre{0}Up", Definition.Type.ToString()));
                    if (assetInBundle != null) 
                    {
                        Cadre = Instantiate(assetInBundle);
                        Cadre.transform.SetParent(this.transform);
                    }
                }
            }
            else 
            {
                // The n1 format gives one decimal place, so a remaining 3.27 shows as 3.3.
                CooldownText.text = lCooldownFilled.ToString("n1");
            }
            // Called only during a cooldown, so a card that never enters cooldown keeps its
            // initial empty text.
            animCadre(CooldownText.text);
        }
    }

    protected virtual void cooldownProgressUpdate()
    {
        if (CooldownProgress == null || !SingletonMonoBehaviour<FightView>.IsInstantiated)
        {
            return;
        }

        FightContext lFight = SingletonMonoBehaviour<FightView>.Instance.Context;
        if(lFight == null)
        {
            return;
        }

        if (lFight.Player.IsFightEntityInCooldown(Definition.id))
        {
            float lCooldownFilled = lFight.Player.GetFightEntityCurrentCooldown(Definition.id);
            float lCooldown = lFight.Player.GetFightEntityMaxCooldown(Definition.id);
            // The fill is the ratio of current to maximum cooldown; for example, 1.5 of 3 seconds
            // gives 0.5.
            float lFinalValue = lCooldownFilled / lCooldown;
            CooldownProgress.fillAmount = lFinalValue;
        }
    }

    public override void SetFightEntityDefinition(FightEntityDefinition pDefinition)
    {
        base.SetFightEntityDefinition(pDefinition);

        // The first card to be set up becomes the selected card automatically.
        if (Current == null)
        {
            onButtonPressed();
        }

        button.onClick.AddListener(onButtonPressed);
    }
}
