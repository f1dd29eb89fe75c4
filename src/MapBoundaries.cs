/*
 * Grid geometry for the battle map: the two axis vectors divided by the cell counts give one
 * cell's step along i and j, which PassageMatrix uses to turn grid coordinates into local
 * positions and back. Typed rectangles of cells in SpecialZones are what IsOnSpecialZone tests
 * footprints against.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class MapBoundaries
{
	#region Structure

	[System.Serializable]
	public class ZoneDefinition
	{
		[System.Flags]
		public enum ZoneType
		{
			Forbidden = 1 << 0,
			ActiveDefense = 1 << 1,
			PassiveDefense = 1 << 2,
			/// <summary>
			/// Everything combines all three flags (1|2|4), so it matches any zone.
			/// </summary>
			Everything = 0x7
		}

		public int Width;
		public int Height;
		public Vector2 startPosition;
		public ZoneType Type = ZoneType.Everything;

		public bool IsOnZone(int pPosX, int pPosY)
		{
			// Half-open bounds: a zone at x 2 with width 3 covers cells 2, 3 and 4.
			return (pPosX >= startPosition.x) && (pPosX < (startPosition.x + Width)) && (pPosY >= startPosition.y) && (pPosY < (startPosition.y + Height));
		}

		public bool IsSquareOnZone(int pLeft, int pRight, int pBottom, int pUp)
		{
			// Overlap test with inclusive right and top edges, so touching a zone's last cell
			// counts.
			return pLeft < (startPosition.x + Width) && pRight >= startPosition.x && pBottom < (startPosition.y + Height) && pUp >= startPosition.y;
		}
	}

	#endregion

	#region Public Variables

	public Vector3 OriginPosition;
	public Vector3 AxisLengthI;
	public Vector3 AxisLengthJ;
	public int NumberOfCaseI;
	public int NumberOfCaseJ;
	public List<ZoneDefinition> SpecialZones;

	#endregion

	#region Properties

	public float HorizontalSize
	{
		get
		{
			if (NumberOfCaseJ == 0 || NumberOfCaseI == 0)
				return 0;

			// E.g. AxisLengthI (100, 50) and AxisLengthJ (-100, 50) over 10 cells each give steps
			// (10, 5) and (-10, 5): width 20, height 10. Zero counts return 0 before dividing.
			Vector3 vecI = AxisLengthI / NumberOfCaseI;
			Vector3 vecJ = AxisLengthJ / NumberOfCaseJ;

			float size = Mathf.Abs(Vector2.Dot(vecI, Vector2.right)) + Mathf.Abs(Vector2.Dot(vecJ, Vector2.right));

			return size;
		}
	}

	public float VerticalSize
	{
		get
		{
			if (NumberOfCaseJ == 0 || NumberOfCaseI == 0)
				return 0;

			Vector3 vecI = AxisLengthI / NumberOfCaseI;
			Vector3 vecJ = AxisLengthJ / NumberOfCaseJ;
			
			float size = Mathf.Abs(Vector2.Dot(vecI, Vector2.up)) + Mathf.Abs(Vector2.Dot(vecJ, Vector2.up));
			
			return size;
		}
	}

	public Matrix4x4 PassageMatrix
	{
		get
		{
			Matrix4x4 matrix = new Matrix4x4();

			matrix.SetColumn(0, AxisLengthI / NumberOfCaseI);
			matrix.SetColumn(1, AxisLengthJ / NumberOfCaseJ);
			matrix.SetColumn(2, new Vector3(0, 0, 1));
			matrix.SetColumn(3, new Vector4(0, 0, 0, 1));

			return matrix;
		}
	}

	#endregion

	public bool IsOnSpecialZone(int pPosX, int pPosY, int pWidth, int pHeight, ZoneDefinition.ZoneType pType = ZoneDefinition.ZoneType.Everything)
	{
		if (SpecialZones == null)
			return false;

		foreach (ZoneDefinition zoneDef in SpecialZones)
		{
			// The footprint spans from the corner, e.g. (4, 0) with width 2 covers x 4 to 5; a
			// zone counts only if its Type shares a flag with pType.
			if ((zoneDef.Type & pType) != 0 && zoneDef.IsSquareOnZone(pPosX, pPosX + pWidth - 1, pPosY, pPosY + pHeight - 1))
				return true;
		}

		return false;
	}

	#region Functions

	public Vector3 MapCoordToLocalPosition(BrareLix.Model.int2 coord)
	{
		Vector3 localPosition = new Vector3(coord.i, coord.j, -1);
		Vector3 prettyLocalPosition = PassageMatrix.MultiplyPoint(localPosition) + OriginPosition;

		// Replaces z: a larger i*(1+j) gives a more negative z, e.g. (2, 3) gives -1 - 8/1640.
		prettyLocalPosition.z = -1 -(coord.i * (1 + coord.j)) / (40.0f * 41.0f);

		return prettyLocalPosition;
	}

	public BrareLix.Model.int2 LocalPositionToMapCoordinates(Vector3 pLocalPosition)
	{
		Vector3 mapCoordinates = PassageMatrix.inverse.MultiplyPoint(pLocalPosition - OriginPosition);

		BrareLix.Model.int2 result = new BrareLix.Model.int2();
		result.i = Mathf.RoundToInt(mapCoordinates.x);
		result.j = Mathf.RoundToInt(mapCoordinates.y);

		return result;
	}
	#endregion
}
