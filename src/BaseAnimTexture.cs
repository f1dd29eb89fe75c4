/*
 * Plays a sprite-sheet animation on a quad by moving the material's texture offset across a grid
 * of frames. SetSpriteDefinition loads the sheet from the "entities" bundle, scales the texture to
 * one frame, excludes the dead-zone pixels, rebuilds the quad at the frame's aspect ratio, and
 * starts playing when the grid has more than one frame. Update then steps frames at the
 * definition's animationSpeed, left to right and from the top row down, freezing on the last frame
 * or destroying the object when PlayOnce or AutoDestroy is set, and looping otherwise. The mesh
 * and material properties hand out per-object copies in play mode and fresh clones in edit mode.
 */
using UnityEngine;
using BrareLix.Core;
using BrareLix.Controller;
using BrareLix.Model;

[RequireComponent(typeof(Renderer))]
public class BaseAnimTexture : MonoBehaviour
{
	public SpriteDefinition currentSpriteDef;
	public Texture2D texture;
	public bool PlayOnce = true;
	public Vector2 pivot = new Vector2(0.5f, 0.5f);

	/// <summary>
	/// Quad width in local units; the height follows from the frame aspect ratio.
	/// </summary>
	public float spriteWidth = 1;

	/// <summary>
	/// Current frame column and row; y counts down from the top row (j - 1) to 0, and t accumulates
	/// time since the last step.
	/// </summary>
	private int x;
	private int y;
	private float t;

	/// <summary>
	/// Bottom dead-zone height as a fraction of the texture height, added to every vertical offset
	/// so frames skip those pixels.
	/// </summary>
	protected float vertDeadzoneOffset;
    
    public bool AutoDestroy;

    private Renderer _renderer;
    private Material mat;
	private Vector2 textScale;

	/// <summary>
	/// Usable fractions of the texture width and height once the dead zones are removed.
	/// </summary>
	protected float realU = 1;
	protected float realV = 1;

	protected virtual void Start()
	{
        if (_renderer == null)
        {
            _renderer = GetComponent<Renderer>();
        }

        mat  = _renderer.material;
		textScale = mat.mainTextureScale;

        // The definition is reloaded by spriteId, so currentSpriteDef must be set and the game
        // controller initialized for the sprite to show.
        if (GameController.IsInitialized)
        {
            SpriteDefinition sd = GameController.Instance.EntityDefinitionController.GetSpriteDefinition(currentSpriteDef.spriteId);
            SetSpriteDefinition(sd,spriteWidth,PlayOnce);
        }
	}

    public Mesh mesh
    {
        get
        {
            MeshFilter meshFilter = GetComponent<MeshFilter>();
            //get mesh generates a copy of the original mesh
            if (Application.isPlaying)
            {
                return meshFilter.mesh;
            }
            //in editor functions createMesh only once on something instantiate the mesh
            else
            {

                // Each edit-mode read clones the shared mesh again and assigns the clone.
                Mesh sharedMesh = Instantiate(meshFilter.sharedMesh) as Mesh;
                meshFilter.sharedMesh = sharedMesh;
                return meshFilter.sharedMesh;
            }
        }
        set
        {
            MeshFilter meshFilter = GetComponent<MeshFilter>();
            //set mesh generates a copy of the original mesh
            if (Application.isPlaying)
            {
                meshFilter.mesh = value;
            }
            //in editor functions createMesh only once on something instantiate the mesh
            else
            {
                Mesh sharedMesh = Instantiate(value) as Mesh;
                meshFilter.sharedMesh = sharedMesh;
            }
        }
    }

    public Material material
    {
        get
        {
            //when we are in play mode we dont want to continue use create acopy of it as we would do in editor mode
            if (Application.isPlaying)
            {
                return mat;
            }
            else
            {
                // Each edit-mode read creates a new material copy and assigns it.
                Material sharedMat = new Material(_renderer.sharedMaterial); ;
                _renderer.sharedMaterial = sharedMat;
                return _renderer.sharedMaterial;
            }
        }
        set
        {
            if (Application.isPlaying)
            {
                _renderer.material = value;
            }
            else
            {
                Material sharedMat = new Material(value);
                _renderer.sharedMaterial = sharedMat;
            }
        }
    }

    public bool IsPlaying
    {
        get;
        private set;
    }

    private void animTexture()
    {
        if (IsPlaying)
        {
            // A frame step needs more than 1/animationSpeed seconds; animationSpeed 10 steps every
            // 0.1 s.
            if (t > 1.0f/currentSpriteDef.animationSpeed)
            {
                t = 0.0f;
                x++;
                // On a 4×2 grid, starting at x 0, y 1, steps reach x 3 on the top row, then wrap
                // to x 0, y 0, run to x 3 again, and the next wrap makes y -1.
                if (x == currentSpriteDef.animationGrid.i)
                {
                    x = 0;
                }
                if (x == 0)
                {
                    y--;
                }
                // Past the bottom row, a one-shot or auto-destroy animation freezes on the last
                // frame (x = i - 1, y = 0); otherwise it restarts at the top row.
                if (y == -1)
                {
					if(PlayOnce || AutoDestroy)
                    {
                        this.IsPlaying = false;
                        x = currentSpriteDef.animationGrid.i - 1;
                        y = 0;
                        if (AutoDestroy)
                        {
                            Destroy(gameObject);
                        }
                    }
                    else
                        y = currentSpriteDef.animationGrid.j - 1;
                }
            }

            // Offsets are multiples of one frame's scale; on a 4×2 grid with no dead zone, frame x
            // 2, y 1 gives (0.5, 0.5).
            material.mainTextureOffset = new Vector2(x * textScale.x, y * textScale.y + vertDeadzoneOffset);

            // Time comes from TimedGameObject.GetDeltaTime rather than Time.deltaTime.
            t += TimedGameObject.GetDeltaTime();
        }
        else if(AutoDestroy)
        {
            Destroy(gameObject);
        }
	}

    protected void Update()
    {
        if (IsPlaying)
        {
            animTexture();
        }
    }

    public void SetSpriteDefinition(SpriteDefinition pSpriteDefinition,float pMeshWidth, bool pIsPlayOnce = false)
    {
        // PlayOnce is stored even when the definition is null and nothing else changes.
        this.PlayOnce = pIsPlayOnce;

        if (pSpriteDefinition == null)
        {
            return;
        }

        if (_renderer == null)
        {
            _renderer = GetComponent<Renderer>();
        }

        if (mat == null)
        {
            mat = _renderer.material;
        }

        currentSpriteDef = pSpriteDefinition;

        x = 0;
        // Playback restarts from the top-left frame.
        y = pSpriteDefinition.animationGrid.j - 1;
        
        texture = GameController.Instance.AssetBundleController.GetAssetInBundle<Texture2D>("entities", pSpriteDefinition.spriteSheetName);
        if(texture == null)
        {
            return;
        }

        int i = currentSpriteDef.animationGrid.i;
        int j = currentSpriteDef.animationGrid.j;

        // A zero or negative grid size is treated as a single frame for the scale and the mesh
        // size.
        if (i < 1 || j < 1)
        {
            i = 1;
            j = 1;
        }

        // A 512×256 sheet with a 32 by 16 dead zone gives realU 1 - 32/512 = 0.9375 and realV 1 -
        // 16/256 = 0.9375.
        vertDeadzoneOffset = (currentSpriteDef.deadZone.j / (float)texture.height);

        realU = 1.0f - (currentSpriteDef.deadZone.i / (float)texture.width);
        realV = 1.0f - vertDeadzoneOffset;

        material.mainTextureScale = new Vector2(realU / i, realV / j);
        material.mainTexture = texture;

        // textureWidth ends as frame width over frame height: a 512×256 sheet with no dead zone on
        // a 4×2 grid has 128 px frames, 128 * 2 / 256 = 1, so the quad is as tall as it is wide.
        float textureWidth = (texture.width - currentSpriteDef.deadZone.i) / i;
        float textureHeight = texture.height - currentSpriteDef.deadZone.j;
        
        textureWidth = (textureWidth * j) / textureHeight;

        spriteWidth = pMeshWidth;

        float spriteHeight = spriteWidth / textureWidth;
        drawMesh(spriteWidth, spriteHeight);

        // Only multi-frame grids start playback; the material and scale are re-read so animTexture
        // steps by the new frame size.
        if (currentSpriteDef.animationGrid.i > 1 || currentSpriteDef.animationGrid.j > 1)
        {
            if (_renderer == null)
            {
                _renderer = GetComponent<Renderer>();
            }

            mat = _renderer.material;
            textScale = mat.mainTextureScale;
            IsPlaying = true;
        }
    }

    protected virtual void drawMesh(float pSpriteWidth, float pSpriteHeight)
    {
        Mesh m_mesh = mesh;
        if (m_mesh == null)
        {
            m_mesh = new Mesh();
        }

        m_mesh.Clear();
        Vector3[] vertices = new Vector3[4];
        // Vertices run bottom-left, top-left, top-right, bottom-right around the pivot; with pivot
        // (0.5, 0.5), width 2 and height 1 they span (-1, -0.5) to (1, 0.5).
        vertices[0] = new Vector3(-pSpriteWidth * pivot.x, -pSpriteHeight * pivot.y, 0);
        vertices[1] = new Vector3(-pSpriteWidth * pivot.x, pSpriteHeight * (1 - pivot.y), 0);
        vertices[2] = new Vector3(pSpriteWidth * (1 - pivot.x), pSpriteHeight * (1 - pivot.y), 0);
        vertices[3] = new Vector3(pSpriteWidth * (1 - pivot.x), -pSpriteHeight * pivot.y, 0);
        m_mesh.vertices = vertices;

        int[] triangles = new int[6] { 0, 1, 2, 2, 3, 0 };
        m_mesh.triangles = triangles;

        // The UVs cover the whole texture; the material's scale and offset pick the frame.
        Vector2[] uv = new Vector2[4]
        { 
            new Vector2(0f,0f),
            new Vector2(0f,1f),
            new Vector2(1f,1f),
            new Vector2(1f,0f)
        };

        m_mesh.uv = uv;

		// When already playing, the current frame offset is applied at once.
		if (IsPlaying)
		{
			animTexture();
		}
    }

    public void SetSpriteDefinition(SpriteDefinition nextSpriteDef)
    {
        // Keeps the current width, and PlayOnce falls back to the default false.
        SetSpriteDefinition(nextSpriteDef, spriteWidth);
    }
}
