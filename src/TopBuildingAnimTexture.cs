/*
 * Computes the pivot of a top sprite from the map footprint and unit lengths, with both axes
 * scaled by the sprite height.
 */
using UnityEngine;

[RequireComponent(typeof(Renderer))]
public class TopBuildingAnimTexture : BuildingAnimTexture
{
    public override void SetValueForPivotCalculation(float pHorizontalUnitLength, float pVerticalUnitLength, int pSizeOnMap)
    {
        sizeOnMap = pSizeOnMap;
        verticalUnitLength = pVerticalUnitLength;
        horizontalUnitLength = pHorizontalUnitLength;
    }

    protected override void calculatePivot(float pSpriteHeight)
    {
        // Size 4 gives Ceil(4/3) = 2, so pivot.x is two horizontal unit lengths over the sprite
        // height.
        pivot.x = Mathf.Ceil(sizeOnMap/3.0f) * horizontalUnitLength / pSpriteHeight;
        pivot.y = Mathf.Ceil(sizeOnMap/3.0f) * verticalUnitLength / pSpriteHeight;
    }
}
