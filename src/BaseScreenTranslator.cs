/*
 * Replaces each assigned Text's content with its localized form once, on Awake; Refresh does
 * nothing unless a subclass overrides it.
 */
using BrareLix.Lang;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BaseScreenTranslator : MonoBehaviour {

    public List<Text> ToLocalized;
    // Use this for initialization
    void Awake() {
        ToLocalized.ForEach(t => {
            if (t != null) {
                t.text = LocalizationManager.ToLocalized(t.text);
            }
        });
    }

    public virtual void Refresh() {
    }
}
