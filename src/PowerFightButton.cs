/*
 * Button for one power in the fight that shows its energy as two fill images and a highlight when
 * the power can be used. SetFightEntityDefinition sets interactivity, the thumbnail and the
 * starting fill, and subscribes SetPowerAmount to the player's energy changes. Each change starts
 * a short coroutine that animates the fill toward the new amount. Every frame, Update enlarges the
 * button while it is the current cartouche and toggles the highlight against the energy cost.
 * EnergyProgressUpdate shows or hides the activation banner for the selected power.
 */
using BrareLix.Controller;
using BrareLix.Core;
using BrareLix.Model;
using System.Collections;
using TouchScript.Gestures;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class PowerFightButton : FightActorCartoucheInFight
{
    public Image EnergyFillProgress;
    public Image ThumbnailProgress;
    public GameObject CanBeUsedHighlight;

    /// <summary>
    /// Energy shown right now. During an animation it holds the in-between value, not the player's
    /// real energy.
    /// </summary>
    private float _currentPowerAmount;
    /// <summary>
    /// Seconds that one fill animation lasts.
    /// </summary>
    private float TimeAnimation = .2f;
    /// <summary>
    /// Divisor for the fill amounts. It starts at 1 and becomes the power's EnergyCost once a
    /// definition is set.
    /// </summary>
    private float _maxPowerValue = 1;

    protected override void Awake()
    {
        base.Awake();
        
        if(EnergyFillProgress != null)
        {
            // The bar starts empty until a definition gives the real energy.
            EnergyFillProgress.fillAmount = 0;
        }
    }

    protected override void Update()
    {
        base.Update();
        EnergyProgressUpdate();

        if (FightActorCartouche.Current == this)
        {
            // Scale 1.1 marks the current cartouche. All other buttons are reset to scale 1 each
            // frame.
            EnergyFillProgress.transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);
            GlassBorders.transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);
            CanBeUsedHighlight.transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);
        }
        else
        {
            EnergyFillProgress.transform.localScale = Vector3.one;
            GlassBorders.transform.localScale = Vector3.one;
            CanBeUsedHighlight.transform.localScale = Vector3.one;
        }

        if (CanBeUsedHighlight != null)
        {
            PowerDefinition definition = Definition as PowerDefinition;
            bool canActivated = SingletonMonoBehaviour<FightView>.Instance.Context.Player.GetCurrentEnergy(Definition.id) >= definition.EnergyCost;
            // SetActive is only called when the state actually changes.
            if (!CanBeUsedHighlight.activeInHierarchy && canActivated)
            {
                CanBeUsedHighlight.SetActive(true);
            }
            else if( CanBeUsedHighlight.activeInHierarchy && !canActivated)
            {
                CanBeUsedHighlight.SetActive(false);
            }
        }
    }

    public void EnergyProgressUpdate()
    {
        FightContext context = SingletonMonoBehaviour<FightView>.Instance.Context;
        PowerDefinition runningPowerDefinition = context.Player.GetSelectedDefinition() as PowerDefinition;
        // The banner only follows this button when its power is the selected one. It shows while
        // the power has its energy cost and is out of cooldown, and hides otherwise.
        if (context.Player.HasEnergyCost(Definition.id) && !context.Player.IsFightEntityInCooldown(Definition.id))
        {
            if (runningPowerDefinition != null && runningPowerDefinition.id == Definition.id && SingletonMonoBehaviour<FightView>.Instance.PowerActivationMessage != null)
            {   
                SingletonMonoBehaviour<FightView>.Instance.PowerActivationMessage.Show();
            }
        }
        else
        {
            if (runningPowerDefinition != null && runningPowerDefinition.id == Definition.id && SingletonMonoBehaviour<FightView>.Instance.PowerActivationMessage != null)
            {
                SingletonMonoBehaviour<FightView>.Instance.PowerActivationMessage.Hide();
            }
        }
    }

    public override void SetFightEntityDefinition(FightEntityDefinition pDefinition)
    {
        base.SetFightEntityDefinition(pDefinition);
        PowerDefinition definition = pDefinition as PowerDefinition;

        if (definition.Activation == PowerActivation.Active)
        {
            button.interactable = true;
        }
        else
        {
            button.interactable = false;
            // Passive powers lose their click listener as well as their interactivity.
            button.onClick.RemoveListener(onButtonPressed);
        }

        Sprite iconSprite = GameController.Instance.AssetBundleController.GetAssetInBundle<Sprite>("thumbnails", $"{Definition.id}_Description_Fight");
        ThumbnailProgress.GetComponent<Image>().sprite = iconSprite;

        FightContext context = SingletonMonoBehaviour<FightView>.Instance.Context;
        // The fill starts at the current energy. For example, 3 out of a cost of 6 gives 0.5 on
        // both images.
        _currentPowerAmount = context.Player.GetCurrentEnergy(Definition.id);
        
        _maxPowerValue = definition.EnergyCost;
        EnergyFillProgress.fillAmount = _currentPowerAmount / _maxPowerValue;
        ThumbnailProgress.fillAmount = _currentPowerAmount / _maxPowerValue;

        // From here on, energy changes drive the fill through SetPowerAmount.
        context.Player.OnEnergyChange += SetPowerAmount;
    }

    public void SetPowerAmount(string pPowerId, float pAmount)
    {
        // Other powers are ignored, and so is an amount equal to the one shown, so a repeated
        // value does not restart the animation.
        if (pPowerId == Definition.id && pAmount != _currentPowerAmount)
        {
            // A new change stops any running animation, and the new one starts from the partly
            // filled value.
            StopAllCoroutines();
            StartCoroutine(fillBar_Coroutine(pAmount));
        }
    }

    private IEnumerator fillBar_Coroutine(float pCurrentEnergy)
    {
        float startValue = _currentPowerAmount;
        float target = pCurrentEnergy;

        float t = 0;

        // t goes from 0 to 1 over TimeAnimation seconds. For example, with 0.05 s per frame and
        // 0.2 s in all, t rises by 0.25 per frame, which is about four frames.
        while (t < 1)
        {
            _currentPowerAmount = Mathf.Lerp(startValue, target, t);
            EnergyFillProgress.fillAmount = _currentPowerAmount / _maxPowerValue;
            ThumbnailProgress.fillAmount = _currentPowerAmount / _maxPowerValue;

            t += Time.deltaTime / TimeAnimation;
            yield return null;
        }

        // The loop stops before t reaches exactly 1, so the target is set here.
        _currentPowerAmount = target;
        EnergyFillProgress.fillAmount = _currentPowerAmount / _maxPowerValue;
        ThumbnailProgress.fillAmount = _currentPowerAmount / _maxPowerValue;

        // animCadre is called only when the energy lands exactly on the cost and the power is not
        // in cooldown.
        if(_currentPowerAmount == _maxPowerValue && !SingletonMonoBehaviour<FightView>.Instance.Context.Player.IsFightEntityInCooldown(Definition.id))
        {
            animCadre(string.Empty);
        }
    }
}
