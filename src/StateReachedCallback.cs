using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Classe pour déclarer un callback sur l'état attend par un character SM
/// </summary>
public class StateReachedCallback : MonoBehaviour {

	/// <summary>
	/// L'état et son callback
	/// </summary>
	public List<StateReachedCallbackElement> Callbacks;
	
	/// <summary>
	/// Cette fonction va être appelé à la fin de l'état et calera le callback
	/// </summary>
	/// <param name="pStateName">Descriptif de l'état</param>
	public void StateReached(string pStateName) {
		if (Callbacks == null)
			return;

		var element = Callbacks.Find(c => c.StateName == pStateName);
		if (element != null)
			element.Events.Invoke();
	}

	/// <summary>
	/// Ajoute un callback sur un état de l'AnimatorController. Le callback sera jouer a la fin de l'état.
	/// </summary>
	/// <param name="pStateName">Descriptif de l'état</param>
	/// <param name="pAction">Le callback a jouer</param>
	public void AddElement(string pStateName, UnityAction pAction) {
		var element = Callbacks.Find(c => c.StateName == pStateName);
		if (element == null) {
			element = new StateReachedCallbackElement();
			element.StateName = pStateName;
			element.Events = new UnityEvent();
			Callbacks.Add(element);
		}

		element.Events.AddListener(pAction);
	}

}

/// <summary>
/// Element d'un liste StateReachedCallback
/// </summary>
[Serializable]
public class StateReachedCallbackElement {
	/// <summary>
	/// Descriptif de l'état
	/// </summary>
	public string StateName;

	/// <summary>
	/// liste des callbacks à jouer
	/// </summary>
	public UnityEvent Events;
}
