/*
 * Maps a parallelogram-shaped grid between integer cell coordinates and local positions, and tests
 * cell rectangles against flagged special zones. The constructor stores the origin, the two axis
 * vectors and the cell counts, then BuildMatrix turns them into a passage matrix and its inverse.
 * MapCoordToLocalPosition and LocalPositionToMapCoordinates both rely on those cached matrices.
 * BuildMatrix therefore has to run again whenever the axes or counts change.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace BrareLix.Model
{
	[Serializable]
	public class MapBoundaries
	{
		public Vector3	OriginPosition;
		public Vector3	AxisLengthI;
		public Vector3	AxisLengthJ;

		public int				NumberOfCaseI;
		public int				NumberOfCaseJ;

		public List<ZoneDefinition> SpecialZones;

		private Matrix4x4 matrix;
		private Matrix4x4 inverseMatrix;

		public MapBoundaries(Vector3 pOriginPosition, Vector3 pAxisLengthI, Vector3 pAxisLengthJ, int pNumberOfCaseI, int pNumberOfCaseJ)
		{
			OriginPosition = pOriginPosition;
			AxisLengthI = pAxisLengthI;
			AxisLengthJ = pAxisLengthJ;
			NumberOfCaseI = pNumberOfCaseI;
			NumberOfCaseJ = pNumberOfCaseJ;
			BuildMatrix();
		}
		
		public void BuildMatrix()
		{
			matrix = new Matrix4x4();
			matrix.SetColumn(0, AxisLengthI / NumberOfCaseI);
			matrix.SetColumn(1, AxisLengthJ / NumberOfCaseJ);
			matrix.SetColumn(2, new Vector3(0, 0, 1));
			matrix.SetColumn(3, new Vector4(0, 0, 0, 1));
			inverseMatrix = matrix.inverse;
		}

		/// <summary>
		/// Width of the bounding box of one cell, from the x parts of the two steps. For example,
		/// steps (1,0.5) and (-1,0.5) give 1+1 = 2.
		/// </summary>
		public float HorizontalSize
		{
			get
			{
				if (NumberOfCaseJ == 0 || NumberOfCaseI == 0)
					return 0;
				var VecI = AxisLengthI / NumberOfCaseI;
				var VecJ = AxisLengthJ / NumberOfCaseJ;
				return Mathf.Abs(Vector2.Dot(VecI, Vector2.right)) + Mathf.Abs(Vector2.Dot(VecJ, Vector2.right));
			}
		}
		
		/// <summary>
		/// Height of the same box, from the y parts. The same steps give 0.5+0.5 = 1.
		/// </summary>
		public float VerticalSize
		{
			get
			{
				if (NumberOfCaseJ == 0 || NumberOfCaseI == 0)
					return 0;
				var VecI = AxisLengthI / NumberOfCaseI;
				var VecJ = AxisLengthJ / NumberOfCaseJ;
				return Mathf.Abs(Vector2.Dot(VecI, Vector2.up)) + Mathf.Abs(Vector2.Dot(VecJ, Vector2.up));
			}
		}
		
		public Matrix4x4 PassageMatrixInverse {
			get {
				return inverseMatrix;
			}
		}
		
		public Matrix4x4 PassageMatrix {
			get {
				return matrix;
			}
		}

		/// <summary>
		/// Width and height become inclusive right and top cells. For example, (3,4) sized 2x2
		/// checks columns 3..4 and rows 4..5. A zone counts only if its flags share a bit with
		/// pType. A null zone list means no zone.
		/// </summary>
		public bool IsOnSpecialZone(int pPosX, int pPosY, int pWidth, int pHeight, ZoneDefinition.ZoneType pType = ZoneDefinition.ZoneType.Everything)
		{
			if (SpecialZones != null)
			{
				foreach (var specialZone in SpecialZones)
				{
					if ((specialZone.Type & pType) != 0 && specialZone.IsSquareOnZone(pPosX, pPosX + pWidth - 1, pPosY, pPosY + pHeight - 1))
					{
						return true;
					}
				}
			}
			return false;
		}

		public Vector3 MapCoordToLocalPosition(int2 pCoord)
		{
			Vector3 coords = new Vector3(pCoord.i, pCoord.j, -1);
			Vector3 localPos = PassageMatrix.MultiplyPoint(coords) + OriginPosition;
			// The matrix z is replaced by a depth that grows with i*(1+j). The product is an
			// integer before the float division, so i=4, j=9 gives 40/1640 and z ≈ -1.024.
			localPos.z = -1 - (pCoord.i * (1 + pCoord.j) / 1640f);
			return localPos;
		}

		public int2 LocalPositionToMapCoordinates(Vector3 pLocalPosition)
		{
			Vector3 coords = PassageMatrixInverse.MultiplyPoint(pLocalPosition - OriginPosition);
			// Each axis is rounded to the nearest cell, so a point anywhere near a cell's position
			// maps back to that cell.
			return new int2 {  i = Mathf.RoundToInt(coords.x), j = Mathf.RoundToInt(coords.y) };
		}

		[Serializable]
		public class ZoneDefinition
		{
			[Flags]
			public enum ZoneType
			{
				Forbidden = 1,
				ActiveDefense = 2,
				PassiveDefense = 4,
				Everything = Forbidden + ActiveDefense + PassiveDefense
			}
			public int Width;
			public int Height;
			public Vector2 startPosition;
			public ZoneType Type = ZoneType.Everything;

			public bool IsOnZone(int pPosX, int pPosY)
			{
				// Half-open bounds: x from startPosition.x up to but not including startPosition.x
				// + Width.
				return pPosX >= startPosition.x && pPosX < startPosition.x + Width && pPosY >= startPosition.y && pPosY < startPosition.y + Height;
			}
			public bool IsSquareOnZone(int pLeft, int pRight, int pBottom, int pUp)
			{
				// Overlap test between the zone and a square whose right and top bounds are
				// inclusive.
				return pLeft < (startPosition.x + Width) && pRight >= startPosition.x && (pBottom < startPosition.y + Height) && pUp >= startPosition.y;
			}
		}
	}
}
