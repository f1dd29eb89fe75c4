/*
 * Drives dragging a map entity to a new cell. When MapView starts architect mode, onArchitectBegin
 * stores the entity, its definition and map type, raises its object, puts this gesture object
 * under it, places the arrow markers and starts a bounce. While the TransformGesture runs,
 * OnTransform snaps both objects to the hovered cell and tints the entity by availability, and
 * OnTransformCompleted commits an available cell through MapController. OnArchitectEnd resets the
 * tint, snaps back a rejected drop, plays a sound and hides this object.
 */
using UnityEngine;
using TouchScript.Gestures;
using BrareLix.Model;
using BrareLix.Controller;

[RequireComponent(typeof(TransformGesture))]
public class ArchitectTranslationListener : MonoBehaviour
{
	/// <summary>
	/// Bounce applied to the selected object from onArchitectBegin until OnArchitectEnd stops it.
	/// </summary>
	public BounceAnimation.BounceDescription defaultClickAnimationDescription;

	/// <summary>
	/// Arrow markers are optional; positionCanMoveArrows skips any left null.
	/// </summary>
	public GameObject arrowBottomLeft;
	
	public GameObject arrowBottomRight;
	
	public GameObject arrowTopLeft;
	
	public GameObject arrowTopRight;

	/// <summary>
	/// Tint used while the hovered cell is unavailable; white restores the normal look.
	/// </summary>
	readonly UnityEngine.Color WRONG_COLOR = new UnityEngine.Color(1f, 0.35f, 0.18f, 1f);
	
	private GameObject _currentSelectedGameObject;
	
	/// <summary>
	/// Map type from the entity's definition, used in every coordinate conversion and availability
	/// check.
	/// </summary>
	private MapType _currentMapType;

	private PlayerEntity _currentSelectedEntity;

	/// <summary>
	/// Cleared when a drag starts and set when a completed drag lands on an available cell;
	/// OnArchitectEnd snaps the object back when it is false.
	/// </summary>
	private bool _isCoordinateValid;
	
	private TransformGesture _tranformGesture;
	
	private TapGesture _tapGesture;
	
	private EntityDefinitionModel _currentEntityModel;

	/// <summary>
	/// Starts at the entity's coordinates and then follows the last cell OnTransform hovered.
	/// </summary>
	private int2 _previousCoord;

	/// <summary>
	/// Set once the drag enters a cell other than the start; it selects the success sound at the
	/// end.
	/// </summary>
	private bool _hasCoordChanged;

	private BounceAnimation _selectedBuildingAnimation;

	void Awake () 
	{
		
	}

	void Start()
	{
		// These subscriptions are removed in OnDestroy, and the MapView ones only if MapView still
		// exists.
		SingletonMonoBehaviour<MapView>.Instance.OnArchitectModeBegin += new System.Action<PlayerEntity>(onArchitectBegin);
		SingletonMonoBehaviour<MapView>.Instance.OnArchitectModeDone += new System.Action(OnArchitectEnd);

		_tranformGesture = GetComponent<TransformGesture>();
		_tranformGesture.TransformStarted += OnTransformStarted;
		_tranformGesture.Transformed += OnTransform;
		_tranformGesture.TransformCompleted += OnTransformCompleted;

		// Each created entity arms OnTapped, which unsubscribes itself after handling a tap.
		BrareLix.Controller.Singleton<BrareLix.Controller.GameController>.Instance.MapController.OnEntityCreated += OnActivateTappedToValidate;
		
		// The attribute only requires TransformGesture, so this may be null; the tap handlers then
		// do nothing.
		_tapGesture = GetComponent<TapGesture>();
	
		_selectedBuildingAnimation = gameObject.AddComponent<BounceAnimation>();

	}

	void OnDestroy()
	{
		if(SingletonMonoBehaviour<MapView>.IsInstantiated)
		{
			SingletonMonoBehaviour<MapView>.Instance.OnArchitectModeBegin -= onArchitectBegin;
			SingletonMonoBehaviour<MapView>.Instance.OnArchitectModeDone -= OnArchitectEnd;
		}

		BrareLix.Controller.Singleton<BrareLix.Controller.GameController>.Instance.MapController.OnEntityCreated -= OnActivateTappedToValidate;
	}

	//event tapped to validate the ! in defensive building
	private void OnTapped(object pSender, System.EventArgs pE)
	{
		// Passes the current selection, which is null once OnArchitectEnd has run.
		SingletonMonoBehaviour<MapView>.Instance.OnBuildingClick(_currentSelectedEntity);
	
		if(_tapGesture != null)
		{
			_tapGesture.Tapped -= OnTapped;
		}

	}

	private void OnActivateTappedToValidate(PlayerEntity pPlayerEntityCreated, MapType pTargetedMap)
	{
		if(_tapGesture != null)
		{
			_tapGesture.Tapped += OnTapped;
		}
	}

	private void OnArchitectEnd()
	{	

		GameObject tGameObject = null;
		// With no selection this only hides the object.
		if(_currentSelectedEntity != null)
		{

			tGameObject = _currentSelectedGameObject;
			MeshRenderer meshRenderer = tGameObject.GetComponent<MeshRenderer>();
			meshRenderer.material.SetColor("_Color", Color.white);
			
			// A rejected or unfinished drag returns the object to the entity's stored coordinates,
			// the last accepted cell. The wrong sound plays only if the last hovered cell differs
			// from them.
			if(_isCoordinateValid == false)
			{
				tGameObject.transform.position = SingletonMonoBehaviour<MapView>.Instance.MapCoordToWorldPosition(_currentSelectedEntity.coordonates, _currentMapType);
				if(_currentSelectedEntity.coordonates.i != _previousCoord.i || _currentSelectedEntity.coordonates.j != _previousCoord.j)
					SingletonMonoBehaviour<SoundController>.Instance.Play("wrong", "Notification");
			}
			else if(_hasCoordChanged)
			{
				SingletonMonoBehaviour<SoundController>.Instance.Play("house_move_ok", "Fx");

			}
			_selectedBuildingAnimation.StopAnimation (true);
			_currentSelectedEntity = null;
			_currentSelectedGameObject = null;
		}
		// Reactivated by the next onArchitectBegin.
		this.gameObject.SetActive(false);
	}

	private void onArchitectBegin(PlayerEntity pTargetEntity)
	{
		_hasCoordChanged = false;

		//show

		this.gameObject.SetActive(true);

		// Starting cell for the change checks; no move sound plays until the drag leaves it.
		_previousCoord = pTargetEntity.coordonates;

		_currentEntityModel = Singleton<GameController>.Instance.EntityDefinitionController.GetGameDefinition(pTargetEntity.gameDefinitionId);

		_currentMapType = _currentEntityModel.mapType;
		
		_currentSelectedGameObject = SingletonMonoBehaviour<MapView>.Instance.GetEntityGameObject(pTargetEntity);
		_currentSelectedEntity = pTargetEntity;

		// The selected object goes to z -4, and this object one unit further along z at -3.
		// OnTransformCompleted restores the same two depths after a drop.
		Vector3 position = _currentSelectedGameObject.transform.position;
		position.z = -4f;
		_currentSelectedGameObject.transform.position = position;

		transform.rotation = Quaternion.identity;
		transform.position = _currentSelectedGameObject.transform.position + Vector3.forward;

		positionCanMoveArrows();


		_selectedBuildingAnimation.AddAnimation (this.defaultClickAnimationDescription.Create(_currentSelectedGameObject));
		_selectedBuildingAnimation.StartAnimation ();

	}
	
	/// <summary>
	/// Places the arrows around the footprint of size sizeOnMap centred on the entity's coordinates
	/// (i, j).
	/// </summary>
	private void positionCanMoveArrows()
	{
		// Half the size rounded down: 4 gives 2, 3 gives 1.
		int sizeOnMap = _currentEntityModel.sizeOnMap/2;

		// Even size puts each arrow on one cell. With size 4 they land at (i, j+2), (i+2, j),
		// (i-2, j) and (i, j-2).
		if (_currentEntityModel.sizeOnMap % 2 == 0) {

			if(arrowBottomLeft != null)
				arrowBottomLeft.transform.position = SingletonMonoBehaviour<MapView>.Instance.MapCoordToWorldPosition (new int2{ i = _currentSelectedEntity.coordonates.i, j = _currentSelectedEntity.coordonates.j + sizeOnMap }, _currentMapType);
			
			if(arrowBottomRight != null)
				arrowBottomRight.transform.position = SingletonMonoBehaviour<MapView>.Instance.MapCoordToWorldPosition (new int2{ i = _currentSelectedEntity.coordonates.i + sizeOnMap, j = _currentSelectedEntity.coordonates.j }, _currentMapType);
			
			if(arrowTopLeft != null)
				arrowTopLeft.transform.position = SingletonMonoBehaviour<MapView>.Instance.MapCoordToWorldPosition (new int2{ i = _currentSelectedEntity.coordonates.i - sizeOnMap, j = _currentSelectedEntity.coordonates.j }, _currentMapType);
			
			if(arrowTopRight != null)
				arrowTopRight.transform.position = SingletonMonoBehaviour<MapView>.Instance.MapCoordToWorldPosition (new int2{ i = _currentSelectedEntity.coordonates.i, j = _currentSelectedEntity.coordonates.j - sizeOnMap }, _currentMapType);

		}
		else {
			
			// Odd size puts each arrow halfway between two neighbouring cells, since interm + (p -
			// interm) * 0.5 is their midpoint. With size 3 the top-left arrow lies between (i-1,
			// j) and (i-1, j+1).
			Vector3 interm = new Vector3();
			
			if(arrowTopLeft != null)
			{				
				arrowTopLeft.transform.position = SingletonMonoBehaviour<MapView>.Instance.MapCoordToWorldPosition (new int2{ i = _currentSelectedEntity.coordonates.i - sizeOnMap, j = _currentSelectedEntity.coordonates.j }, _currentMapType);
				interm = SingletonMonoBehaviour<MapView>.Instance.MapCoordToWorldPosition(new int2{ i = _currentSelectedEntity.coordonates.i - sizeOnMap, j = _currentSelectedEntity.coordonates.j + 1 }, _currentMapType);				
				arrowTopLeft.transform.position = interm + (arrowTopLeft.transform.position-interm)*0.5f;
			}
			if(arrowTopRight != null)
			{				
				arrowTopRight.transform.position = SingletonMonoBehaviour<MapView>.Instance.MapCoordToWorldPosition(new int2{ i = _currentSelectedEntity.coordonates.i + 1, j = _currentSelectedEntity.coordonates.j - sizeOnMap }, _currentMapType);
				interm = SingletonMonoBehaviour<MapView>.Instance.MapCoordToWorldPosition (new int2{ i = _currentSelectedEntity.coordonates.i, j = _currentSelectedEntity.coordonates.j - sizeOnMap }, _currentMapType);
				arrowTopRight.transform.position = interm + (arrowTopRight.transform.position-interm)*0.5f;

			}
			
			// The bottom arrows use half plus one. With size 3 the bottom-right arrow lies between
			// (i+2, j) and (i+2, j+1).
			sizeOnMap++;
			
			if(arrowBottomLeft != null)
			{				
				arrowBottomLeft.transform.position = SingletonMonoBehaviour<MapView>.Instance.MapCoordToWorldPosition(new int2{ i = _currentSelectedEntity.coordonates.i, j = _currentSelectedEntity.coordonates.j + sizeOnMap }, _currentMapType);				
				interm = SingletonMonoBehaviour<MapView>.Instance.MapCoordToWorldPosition(new int2{ i = _currentSelectedEntity.coordonates.i + 1, j = _currentSelectedEntity.coordonates.j + sizeOnMap }, _currentMapType);				
				arrowBottomLeft.transform.position = interm + (arrowBottomLeft.transform.position-interm)*0.5f;
			}
			
			if(arrowBottomRight != null)
			{				
				arrowBottomRight.transform.position = SingletonMonoBehaviour<MapView>.Instance.MapCoordToWorldPosition (new int2{ i = _currentSelectedEntity.coordonates.i + sizeOnMap, j = _currentSelectedEntity.coordonates.j }, _currentMapType);
				interm = SingletonMonoBehaviour<MapView>.Instance.MapCoordToWorldPosition (new int2{ i = _currentSelectedEntity.coordonates.i + sizeOnMap, j = _currentSelectedEntity.coordonates.j + 1 }, _currentMapType);
				arrowBottomRight.transform.position = interm + (arrowBottomRight.transform.position-interm)*0.5f;
			}
			
		}



	}

	/// <summary>
	/// A new drag invalidates the last drop until OnTransformCompleted accepts a cell again.
	/// </summary>
	void OnTransformStarted(object sender, System.EventArgs e)
	{
		_isCoordinateValid = false;
	}
	
	void OnTransformCompleted(object sender, System.EventArgs e)
	{
		// Reads this object's position, which OnTransform has already snapped to the last hovered
		// cell.
		int2 mapCoord = SingletonMonoBehaviour<MapView>.Instance.WorldPositionToMapCoordinates(transform.position, _currentMapType);
		
		// On an unavailable cell nothing is committed, so _isCoordinateValid stays false and
		// OnArchitectEnd snaps the object back.
		if (Singleton<GameController>.Instance.MapController.AreCoordonateAvailable(mapCoord, _currentEntityModel.sizeOnMap, _currentMapType, _currentSelectedEntity))
		{
			if(_currentMapType == MapType.Defense)
			{
				// The zone test covers the square whose corner is the cell minus half the size.
				// For example, size 3 at (10, 10) tests 3 by 3 cells from (9, 9).
				int offset = _currentEntityModel.sizeOnMap/2;
				_currentSelectedEntity.IsActiveDefenseEntity = SingletonMonoBehaviour<MapView>.Instance.DefenseMap.IsOnSpecialZone(mapCoord.i - offset, mapCoord.j -offset, _currentEntityModel.sizeOnMap, _currentEntityModel.sizeOnMap, MapBoundaries.ZoneDefinition.ZoneType.ActiveDefense);
			}
			// This class changes the entity's coordinates only through this call. Both objects are
			// then placed from the stored result.
			BrareLix.Controller.Singleton<BrareLix.Controller.GameController>.Instance.MapController.UpdateCoordinateOfEntity(_currentSelectedEntity , mapCoord);
							
			Vector3 worldPos = SingletonMonoBehaviour<MapView>.Instance.MapCoordToWorldPosition(_currentSelectedEntity.coordonates, _currentMapType);
			worldPos.z = -4f;
			_currentSelectedGameObject.transform.position = worldPos;

			worldPos.z = -3f;
			transform.position = worldPos;
			
			_isCoordinateValid = true;
		}
	}

	private void OnTransform(object sender, System.EventArgs e)
	{		
		// The touch point goes to world space, then to a map cell and back. Both objects therefore
		// jump from cell to cell instead of following the finger, and each keeps its own z.
		Vector3 worldPoint = Camera.main.ScreenToWorldPoint((Vector3)_tranformGesture.ScreenPosition);

		//Convert mouse position to map position
		int2 mapCoord = SingletonMonoBehaviour<MapView>.Instance.WorldPositionToMapCoordinates(worldPoint, _currentMapType);
		
		Vector3 newPos = SingletonMonoBehaviour<MapView>.Instance.MapCoordToWorldPosition(mapCoord, _currentMapType);
		newPos.z = transform.position.z;
		transform.position = newPos;
		
		newPos.z = _currentSelectedGameObject.transform.position.z;
		_currentSelectedGameObject.transform.position = newPos;
		
		// Availability here only sets the tint; the move is committed only in
		// OnTransformCompleted.
		bool availableCoord = Singleton<GameController>.Instance.MapController.AreCoordonateAvailable(mapCoord, _currentEntityModel.sizeOnMap, _currentMapType, _currentSelectedEntity);
		
		//change couleur de l'objet
		if(availableCoord)
		{
			MeshRenderer meshRenderer = _currentSelectedGameObject.GetComponent<MeshRenderer>();
			meshRenderer.material.SetColor("_Color", Color.white);
		}
		else
		{
			MeshRenderer meshRenderer = _currentSelectedGameObject.GetComponent<MeshRenderer>();
			meshRenderer.material.SetColor("_Color", WRONG_COLOR);
		}

		// The sound and the change flag react only when a new cell is entered, not on every move
		// event.
		if(mapCoord.i != _previousCoord.i || mapCoord.j != _previousCoord.j)
		{
			_hasCoordChanged = true;
			_previousCoord = mapCoord;
			SingletonMonoBehaviour<SoundController>.Instance.Play("house_move", "Fx");
		}
	}
}
