using UnityEngine;

/// <summary>
/// Anim texture who can change its pivot depending on sprite width, height and number of hexagon occupation
/// </summary>
[RequireComponent(typeof(Renderer))]
public class BuildingAnimTexture : BaseAnimTexture
{
    // Used for pivot calculation
    protected float horizontalUnitLength;
    protected float verticalUnitLength;
    protected int sizeOnMap;

    virtual public void SetValueForPivotCalculation(float pHorizontalUnitLength, float pVerticalUnitLength, int pSizeOnMap)
    {
        sizeOnMap = pSizeOnMap;
        verticalUnitLength = pVerticalUnitLength;
        horizontalUnitLength = pHorizontalUnitLength;
    }

    public int GetSizeOnMap()
    {
        return sizeOnMap;
    }

    protected override void drawMesh (float pSpriteWidth, float pSpriteHeight)
	{
		calculatePivot (pSpriteHeight);
		base.drawMesh (pSpriteWidth, pSpriteHeight);
	}

    /// <summary>
    /// Fix sprite pivot
    /// </summary>
    protected virtual void calculatePivot(float pSpriteHeight)
    {
        pivot.x = 0.5f;
        pivot.y = Mathf.Ceil(sizeOnMap / (float)2) * verticalUnitLength / pSpriteHeight;
    }
}
