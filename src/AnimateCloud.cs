using UnityEngine;

public class AnimateCloud : MonoBehaviour {
	//use to assign material take by GetComponent
	private Material _material;

	//use to set X tiling in editor 
	[Range(0.25f, 10f)]
	public float tilingX = 4f;

	//use to set Y tiling in editor 
	[Range(0.25f, 10f)]
	public float tilingY = 4f;

	//vector 2 to set the direction of the animation
	public Vector2 direction = Vector2.one;

	//use to define the speed of the animation
	public float speedAnimation = 25f;


	void Awake()
	{
		//storage material from component in to _material
		MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
		_material = meshRenderer.material ;
	}

	// Use this for initialization
	void Start () 
	{
		//init the tiling X and Y of the cloud
		_material.mainTextureScale = tilingX * Vector2.right + tilingY * Vector2.up;
	}
	
	// Update is called once per frame
	void Update () 
	{
		//we calcul a new offset for the cloud with a direction and a speed defined in unity editor
		Vector2 offset = _material.mainTextureOffset + direction.normalized * speedAnimation * 0.001f * Time.deltaTime;

		//test if offset.x is superior 1 if yes value become minus of 1
		if(offset.x > 1)
			offset.x = offset.x - 1;

		//test if offset.x is inferior -1 if yes value become plus of 1
		if(offset.x < -1)
			offset.x = offset.x + 1;

		//test if offset.y is superior 1 if yes value become minus of 1
		if(offset.y > 1)
			offset.y = offset.y - 1;

		//test if offset.y is inferior -1 if yes value become plus of 1
		if(offset.y < -1)
			offset.y = offset.y + 1;

		//storage new value in material
		_material.mainTextureOffset = offset;
	}
}
