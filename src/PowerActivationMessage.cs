/*
 * Banner shown when the selected power is activated, with its text taken from localization.
 * SetPosition turns it toward the defending or the attacking side, and Show and Hide switch the
 * whole object on and off.
 */
using BrareLix.Controller;
using BrareLix.Lang;
using UnityEngine;
using UnityEngine.UI;

public class PowerActivationMessage : MonoBehaviour
{
    public GameObject Background;
    public GameObject Text;
    public Animator animator;
    
    private Text TextComponent = null;
    
    private void Awake()
    {
        if(Text != null)
        {
            // Cached once. When no Text is assigned, Show leaves the text unchanged.
            TextComponent = Text.GetComponent<Text>();
        }
    }
    
    public void SetPosition(bool isDefending)
    {
        if(isDefending)
        {
            this.gameObject.transform.rotation = Quaternion.Euler(new Vector3(0, 0, 0));
            Text.gameObject.transform.rotation = Quaternion.Euler(new Vector3(0, 0, 0));
            Background.gameObject.transform.rotation = Quaternion.Euler(new Vector3(0, 0, 180));
        }
        else
        {
            this.gameObject.transform.rotation = Quaternion.Euler(new Vector3(0, 0, 180));
            Text.gameObject.transform.rotation = Quaternion.Euler(new Vector3(0, 0, 0));
            Background.gameObject.transform.rotation = Quaternion.Euler(new Vector3(0, 0, 0));
        }
    }

    public void Show()
    {
        var definition = FightView.Instance.Context.Player.GetSelectedDefinition() as BrareLix.Model.PowerDefinition;
       
        if(TextComponent != null && definition != null)
        {
            // The key is built from the selected power's id. When the selection is not a
            // PowerDefinition, the previous text stays.
            TextComponent.text = LocalizationManager.ToLocalized($"${definition.id}_activation_description");
        }

        this.gameObject.SetActive(true);
    }

    public void Hide()
    {
        this.gameObject.SetActive(false);
    }
}
