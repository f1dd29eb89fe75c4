/*
 * Drives the map's architect-mode grid overlays and default-mode taps. On architect begin, the
 * grid for the target entity's map type fades in while that map's other renderers fade toward
 * targetColor. On architect done, HideGrid reverses the fades for the same _targetedMap. Taps look
 * up an entity on each map type and report either a building click or an empty-slot click.
 * AllowInteractionOnlyOn can restrict taps to one entity.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using TouchScript.Gestures;
using BrareLix.Controller;
using BrareLix.Model;

	public class GestureListener : MonoBehaviour
	{
		public Color targetColor = new Color(1, 1, 1, 0.5f);

		MapView mapView { get; set; }
		MapController mapController { get; set; }
		
		private MapType _targetedMap;

		//Those grids must be setted in the Editor, each of them having a specific map grid (city, defense, entity...) set as a child like the current GestureListener.
		public MeshRenderer[] toFadeToTargetWhenArchitectBeginOnCity;
		public MeshRenderer cityGrid;

		public MeshRenderer[] toFadeToTargetWhenArchitectBeginOnDefense;
		public MeshRenderer passivDefenseGrid;
		public MeshRenderer activeDefenseGrid;

		public MeshRenderer[] toFadeToTargetWhenArchitectBeginOnWhales;
		public MeshRenderer whaleGrid;

		public MeshRenderer[] toFadeToTargetWhenArchitectBeginOnMines;
		public MeshRenderer minesGrid;

		public MeshRenderer[] toFadeToTargetWhenArchitectBeginOnRayManta;
		public MeshRenderer rayMantaGrid;

		/// <summary>
		/// Duration in seconds of every fade coroutine.
		/// </summary>
		private const float FADE_DELAY = 0.5f; //Delay from the fade in/fall

		private PlayerEntity _authorizedEntity = null;

		/// <summary>
		/// Fully transparent white. Grids start at this color and end at it when hidden.
		/// </summary>
		private readonly Color whiteTransparent = new Color(1, 1, 1, 0f);

		/// <summary>
		/// Tracks whether the handlers are subscribed, so AllowInteractionOnlyOn does not subscribe
		/// them a second time.
		/// </summary>
		private bool _isActivated;

		void Start()
		{
			//At start, we moved all grids with an alpha of 1 toward an alpha of 0. Then they will be setted active = true only when architect mode will start.
			if (cityGrid != null)
			{
				cityGrid.gameObject.SetActive(false);
				cityGrid.material.SetColor("_Color", whiteTransparent);
			}
			if (passivDefenseGrid != null)
			{
				passivDefenseGrid.gameObject.SetActive(false);
				passivDefenseGrid.material.SetColor("_Color", whiteTransparent);
			}
			if (activeDefenseGrid != null)
			{
				activeDefenseGrid.gameObject.SetActive(false);
				activeDefenseGrid.material.SetColor("_Color", whiteTransparent);
			}
			if (minesGrid != null)
			{
				minesGrid.gameObject.SetActive(false);
				minesGrid.material.SetColor("_Color", whiteTransparent);
			}
			if (whaleGrid != null)
			{
				whaleGrid.gameObject.SetActive(false);
				whaleGrid.material.SetColor("_Color", whiteTransparent);
			}
			if (rayMantaGrid != null)
			{
				rayMantaGrid.gameObject.SetActive(false);
				rayMantaGrid.material.SetColor("_Color", whiteTransparent);
			}

			// Cached here because ActivateInteraction and the tap handler use mapView and
			// mapController.
			mapController = GameController.Instance.MapController;
			mapView = MapView.Instance;


			ActivateInteraction();
		}

		public void ActivateInteraction()
		{
			GetComponent<TapGesture>().Tapped += onDefaultModeTapped;
			mapView.OnArchitectModeBegin += displayGridEntity; //In order for the UI to appear, and for the texture to appear too.
			mapView.OnArchitectModeDone += HideGrid; // In order to remove everything when architect mode exit

			_isActivated = true;
		}

		public void DeactivateInteraction()
		{
			_isActivated = false;
			GetComponent<TapGesture>().Tapped -= onDefaultModeTapped;
			mapView.OnArchitectModeBegin -= displayGridEntity; //In order for the UI to appear, and for the texture to appear too.;
			mapView.OnArchitectModeDone -= HideGrid; // In order to remove everything when architect mode exit
		}

		public void AllowInteractionOnlyOn(PlayerEntity entity)
		{
			if (!_isActivated)
			{
				ActivateInteraction();
			}

			_authorizedEntity = entity;
		}

		/// <summary>
		/// Entities with no definition are ignored, and the current grid state is left as it is.
		/// </summary>
		private void displayGridEntity(PlayerEntity pTargetEntity) //Determine what grid should be displayed using the id of the targeted entity.
		{
			EntityDefinitionModel entityInformation = GameController.Instance.EntityDefinitionController.GetGameDefinition(pTargetEntity.gameDefinitionId);

			if (entityInformation != null) DisplayGrid(entityInformation);
		}

		private void DisplayGrid(EntityDefinitionModel pModelToBuild) //Give the information about which single map should be parse.
		{
			// Retargeting the same map stops the running fades so two coroutines do not write the
			// same material at once. Fades for a different map are left running.
			if (_targetedMap == pModelToBuild.mapType)
			{
				StopAllCoroutines();
			}
			_targetedMap = pModelToBuild.mapType;
			switch (_targetedMap)
			{
				case MapType.City:
					StartCoroutine(FadeOut(toFadeToTargetWhenArchitectBeginOnCity));
					StartCoroutine(FadeIn(cityGrid));
					break;
				case MapType.Defense:
					StartCoroutine(FadeOut(toFadeToTargetWhenArchitectBeginOnDefense));
					StartCoroutine(FadeIn(passivDefenseGrid));
					StartCoroutine(FadeIn(activeDefenseGrid));
					break;
				case MapType.Mine:
					StartCoroutine(FadeOut(toFadeToTargetWhenArchitectBeginOnMines));
					StartCoroutine(FadeIn(minesGrid));
					break;
				case MapType.Whale:
					StartCoroutine(FadeOut(toFadeToTargetWhenArchitectBeginOnWhales));
					StartCoroutine(FadeIn(whaleGrid));
					break;
				case MapType.Manta:
					StartCoroutine(FadeOut(toFadeToTargetWhenArchitectBeginOnRayManta));
					StartCoroutine(FadeIn(rayMantaGrid));
					break;
				// Any other map type only updates _targetedMap and starts no fade.
				default:
					break;
			}
		}

		#region Coroutines
		/// <summary>
		/// Dims a group toward targetColor, which is half-transparent white by default, without
		/// deactivating it. The starting color is read from the first renderer only, and all
		/// renderers then get the same color each frame.
		/// </summary>
		private IEnumerator FadeOut(MeshRenderer[] pToFade)
		{
			if (pToFade == null || pToFade.Length == 0) yield break;

			Color initColor = pToFade[0].material.GetColor("_Color");
			float t = 0;
			yield return new WaitForEndOfFrame();
			while (t < FADE_DELAY)
			{
				t += Time.deltaTime;
				// t / FADE_DELAY can exceed 1 on the last step; Color.Lerp clamps it to the
				// target.
				Color toSet = Color.Lerp(initColor, targetColor, t / FADE_DELAY);
				foreach (MeshRenderer element in pToFade) element.material.SetColor("_Color", toSet);
				yield return new WaitForEndOfFrame();
			}
			foreach (MeshRenderer element in pToFade) element.material.SetColor("_Color", targetColor); //This is done so the end frame will always be what we want, to avoid any problems raised by float/double precision.
		}
		/// <summary>
		/// Fades a single grid to fully transparent and then deactivates it. This is the inverse of
		/// the single-renderer FadeIn.
		/// </summary>
		private IEnumerator FadeOut(MeshRenderer pToFade)
		{
			if (pToFade == null) yield break;

			Color initColor = pToFade.material.GetColor("_Color");
			float t = 0;
			yield return new WaitForEndOfFrame();
			while (t < FADE_DELAY)
			{
				t += Time.deltaTime;
				Color toSet = Color.Lerp(initColor, whiteTransparent, t / FADE_DELAY);
				pToFade.material.SetColor("_Color", toSet);
				yield return new WaitForEndOfFrame();
			}
			pToFade.material.SetColor("_Color", whiteTransparent);
			pToFade.gameObject.SetActive(false);
		}

		/// <summary>
		/// Restores a dimmed group to opaque white. Unlike the other fades, it changes color on the
		/// first frame without waiting a frame first.
		/// </summary>
		private IEnumerator FadeIn(MeshRenderer[] pToFade)
		{
			if (pToFade == null || pToFade.Length == 0) yield break;

			Color initColor = pToFade[0].material.GetColor("_Color");
			float t = 0;
			while (t < FADE_DELAY)
			{
				t += Time.deltaTime;
				Color toSet = Color.Lerp(initColor, Color.white, t / FADE_DELAY);
				foreach (MeshRenderer element in pToFade) element.material.SetColor("_Color", toSet);
				yield return new WaitForEndOfFrame();
			}
			foreach (MeshRenderer element in pToFade) element.material.SetColor("_Color", Color.white);
		}

		private IEnumerator FadeIn(MeshRenderer pToFade)
		{
			if (pToFade == null) yield break;

			// The grid is activated before fading because Start leaves every grid inactive.
			pToFade.gameObject.SetActive(true);
			Color initColor = pToFade.material.GetColor("_Color");
			float t = 0;
			yield return new WaitForEndOfFrame();
			while (t < FADE_DELAY)
			{
				t += Time.deltaTime;
				Color toSet = Color.Lerp(initColor, Color.white, t / FADE_DELAY);
				pToFade.material.SetColor("_Color", toSet);
				yield return new WaitForEndOfFrame();
			}
			pToFade.material.SetColor("_Color", Color.white);
		}
		#endregion

		/// <summary>
		/// Uses the last _targetedMap to choose which grid to hide and which group to restore. It
		/// stops every running fade first so they cannot overwrite the reverse fade.
		/// </summary>
		private void HideGrid()
		{
			StopAllCoroutines();
			switch (_targetedMap)
			{
				case MapType.City:
					StartCoroutine(FadeIn(toFadeToTargetWhenArchitectBeginOnCity));
					StartCoroutine(FadeOut(cityGrid));
					break;
				case MapType.Defense:
					StartCoroutine(FadeIn(toFadeToTargetWhenArchitectBeginOnDefense));
					StartCoroutine(FadeOut(passivDefenseGrid));
					StartCoroutine(FadeOut(activeDefenseGrid));
					break;
				case MapType.Manta:
					StartCoroutine(FadeIn(toFadeToTargetWhenArchitectBeginOnRayManta));
					StartCoroutine(FadeOut(rayMantaGrid));
					break;
				case MapType.Mine:
					StartCoroutine(FadeIn(toFadeToTargetWhenArchitectBeginOnMines));
					StartCoroutine(FadeOut(minesGrid));
					break;
				case MapType.Whale:
					StartCoroutine(FadeIn(toFadeToTargetWhenArchitectBeginOnWhales));
					StartCoroutine(FadeOut(whaleGrid));
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Any tap first closes the open gauge info panel.
		/// </summary>
		private void onDefaultModeTapped(object sender, EventArgs e)
		{
			Gauge.CurrentInfoDisplayed = null;

			// Tries MapType values 0 to 4 in order and acts on the first match.
			for (int i = 0; i < 5; ++i)
			{
				MapType mapType = (MapType)i;
				Vector3 touchScreenPosition = GetComponent<TapGesture>().ScreenPosition;
				Vector3 touchWorldPosition = Camera.main.ScreenToWorldPoint(touchScreenPosition);
				int2 worldPositionToMapCoordinates = mapView.WorldPositionToMapCoordinates(touchWorldPosition, mapType);

				PlayerEntity entityAt = mapController.GetEntityAt(worldPositionToMapCoordinates, mapType);

				// This reads as (found && no restriction) || (restriction && found == authorized).
				// With no restriction, the first entity on any map wins. With a restriction, only
				// the authorized entity triggers a click.
				if (entityAt != null && _authorizedEntity == null || (_authorizedEntity != null && entityAt == _authorizedEntity))
				{
					mapView.OnBuildingClick(entityAt);
					return;
				}
			}

			// An empty-slot click is reported only when taps are not restricted. A restricted tap
			// that misses does nothing.
			if (_authorizedEntity == null)
			{
				mapView.OnEmptySlotClick();
			}
		}

	}
