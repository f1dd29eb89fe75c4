/*
 * Converts an amount of a resource, or of some other currency code, into a whole number using
 * piecewise linear equations read from the "Conversion_ressources" CSV. The parser groups rows
 * into ConversionRessources blocks keyed by a name and a buildings/missiles label. Each numeric
 * row closes one segment, whose coefficients and lower bound come from the previous row.
 * ConvertResource finds the block for the currency and label and picks the segment that contains
 * the reference amount. It computes floor(x / (coeff·x + intercept)), then rescales that by amount
 * / reference. LoadConversionRessources must run before ConvertResource.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using BrareLix.Tools;
using UnityEngine;
using BrareLix.Controller;

namespace BrareLix.Model
{
	public class ConvertLinearEquation {

		private List<ConversionRessources> _conversionList;
		/// <summary>
		/// This field is shared state. While parsing, it holds the block being built;
		/// ConvertResource later overwrites it with the block found by the latest lookup.
		/// </summary>
		private ConversionRessources _conversionEquation;
		private LinearEquation _linear;

		public ConvertLinearEquation()
		{
		}

		public void LoadConversionRessources()
		{
			TextAsset ConversionRessourcesCSV = GameController.Instance.AssetBundleController.GetAssetInBundle<TextAsset>("gamedata", "Conversion_ressources");
			fillConverionResource(ConversionRessourcesCSV);

		}

		/// <summary>
		/// The amount is passed as its own reference, so the proportional rescale factor is 1.
		/// </summary>
		public int ConvertResource(float pAmountToConvert, string pCurrencyCode, string pMissileVsBuildings)
		{
			return ConvertResource(pAmountToConvert, pCurrencyCode, pMissileVsBuildings, pAmountToConvert);
		}

		public int ConvertResource(float pAmountToConvert, string pCurrencyCode, string pMissileVsBuildings, float pReferenceAmountToConvert)
		{

			int convertedValue = 0;
			// Codes other than RB, NS and BF are divided by 60 before the equation is applied. The
			// three resource codes use the amount unscaled.
			int unitToConvert = 60;

			if (pCurrencyCode == "RB" || pCurrencyCode == "NS" || pCurrencyCode == "BF")
			{
				unitToConvert = 1;
			}
			List<ConversionRessources> conversionListfiltred = new List<ConversionRessources>();
			// Matching is exact and case-sensitive. If several blocks share a name and label, the
			// first one found wins.
			conversionListfiltred = _conversionList.FindAll(lst => lst.Name == pCurrencyCode);
			_conversionEquation = conversionListfiltred.Find(lst => lst.BuildingVsMissile == pMissileVsBuildings);
			if (_conversionEquation == null)
			{
				// A missing block yields 0, whereas every evaluated path returns at least 1.
				return 0;
			}

			LinearEquation firstEquation = _conversionEquation.allEquation[0];
			// When the first segment starts at or below zero, any reference below its upper bound
			// returns 1 without evaluating an equation.
			if (firstEquation.minValue <= 0 && pReferenceAmountToConvert < firstEquation.maxValue)
			{
				return 1;
			}

			LinearEquation lastEquation = _conversionEquation.allEquation[_conversionEquation.allEquation.Count - 1];
			// A reference at or above the last segment's upper bound extends that segment's
			// equation beyond its range.
			if (lastEquation.maxValue <= pReferenceAmountToConvert)
			{
				float lastCoeffOfEquation = lastEquation.coeff;
				float lastYIntercertOfEquation = lastEquation.yIntercept;
				// For example, with RB, reference 1000, coeff 0.001 and intercept 1, the result is
				// 1000 / (1 + 1) = 500. Converting an amount of 500 against that reference then
				// rescales this to 250.
				convertedValue =  (int) Mathf.Floor(pReferenceAmountToConvert / unitToConvert / ((lastCoeffOfEquation * pReferenceAmountToConvert / unitToConvert) + lastYIntercertOfEquation));
				convertedValue = Mathf.RoundToInt(convertedValue * pAmountToConvert / pReferenceAmountToConvert);
				convertedValue = Mathf.Max(1, convertedValue);
				return convertedValue;
			}

			int count = _conversionEquation.allEquation.Count;
			// Segments are half-open [min, max). A reference that falls in a gap between segments
			// matches nothing and ends with 0.
			for (int index = 0; index < count; index++ )
			{
				LinearEquation currentEquation = _conversionEquation.allEquation[index];
				if (pReferenceAmountToConvert >= currentEquation.minValue
				    && pReferenceAmountToConvert < currentEquation.maxValue)
				{
					convertedValue =  (int) Mathf.Floor(pReferenceAmountToConvert / unitToConvert / ((currentEquation.coeff * pReferenceAmountToConvert / unitToConvert) + currentEquation.yIntercept));
					convertedValue = Mathf.RoundToInt(convertedValue * pAmountToConvert / pReferenceAmountToConvert);
					convertedValue = Mathf.Max(1, convertedValue);
					return convertedValue;

				}
			}
			return convertedValue;
		}

		/// <summary>
		/// Only rows with exactly three cells are interpreted. A row such as "Name-Label,," opens a
		/// block and sets the counter to 2, which lets the following numeric rows add segments. A
		/// row with a numeric first cell and two blank cells adds a final segment, stores the block
		/// and resets the counter. previousLine advances on every line longer than one character,
		/// including lines with other cell counts.
		/// </summary>
		private void fillConverionResource(TextAsset pCSV)
		{
			_conversionList = new List<ConversionRessources>();
			string pContent = pCSV.text; 
			string[] pSplitLines = pContent.Split(new char[] {'\r', '\n'});
			string previousLine = null;
			int numberOfString = 0;


			foreach (string line in pSplitLines) 
			{
				if (line.Length > 1) {

						string[] currentLine = line.Split (new char[]{ ',' });
					if(currentLine.Length == 3)
					{
						string[] nameOfRessourcesAndType = currentLine [0].Split (new char[]{ '-' } );

							double parsedInput;

						// The counter must exceed 1, meaning both name and label are set, before
						// numeric rows count as segments.
						if (double.TryParse (currentLine [0], out parsedInput) && numberOfString > 1 &&
							double.TryParse(currentLine[1], out parsedInput))
						{
						_linear = getLinearEquationFromParsing (previousLine, line, out parsedInput);
						_conversionEquation.allEquation.Add (_linear);
						}

						// A row of the form "max,," closes the block. Its segment takes coeff and
						// intercept from the previous row and its upper bound from this row.
						if (currentLine [1].Trim () == string.Empty && currentLine [2].Trim () == string.Empty
							&& double.TryParse (currentLine[0], out parsedInput))
						{
							numberOfString = 0;
							_linear = getLinearEquationFromParsing (previousLine, line, out parsedInput);
							_conversionEquation.allEquation.Add (_linear);
							_conversionList.Add (_conversionEquation);
						}
						// A first cell with exactly one dash is read as name-dash-label. Each part
						// is set only in counter order: name at 0, label at 1.
						if (nameOfRessourcesAndType.Length == 2) 
						{
							if (nameOfRessourcesAndType [0].Trim ()
								!= string.Empty && numberOfString == 0) 
							{
								_conversionEquation = new ConversionRessources ();
								_conversionEquation.Name = nameOfRessourcesAndType [0].Trim ();
								numberOfString++;
							}
							if (nameOfRessourcesAndType [1].Trim () != string.Empty && numberOfString == 1) 
							{
								_conversionEquation.BuildingVsMissile = nameOfRessourcesAndType [1].Trim ();
								numberOfString++;
							}
						}
						// An alternative header is one listed word without a dash. R1, R2 and R3
						// map to the RB, NS and BF codes.
						if (isTheStringAuthorized (currentLine [0].Trim()) && !(nameOfRessourcesAndType.Length == 2)) 
						{

							_conversionEquation = new ConversionRessources ();
							if (isRessource (currentLine [0]) != null) {
								_conversionEquation.Name = isRessource (currentLine [0]);
								// The label comes from the previous line's first cell when that
								// cell reads Buildings or Missiles in any case; otherwise it
								// defaults to "Buildings".
								if (isBuildingOrMissile (previousLine.Split (new char[]{ ',' }) [0]) != null) {
									_conversionEquation.BuildingVsMissile = isBuildingOrMissile (previousLine.Split (new char[]{ ',' }) [0]);	
								}
								else 
								{
									_conversionEquation.BuildingVsMissile = "Buildings";
								}
								numberOfString = 2;



							}


						}

						}
						previousLine = line;

				}
			}
		}

		/// <summary>
		/// When the previous row has three cells and a numeric first cell, that row supplies
		/// minValue, coeff and intercept. Otherwise minValue is 0 and the coefficients come from
		/// the current row. The current row's first cell always supplies maxValue. For example, a
		/// previous row "100,0.3,1" followed by "500,," gives the segment [100, 500) with coeff 0.3
		/// and intercept 1.
		/// </summary>
		private LinearEquation getLinearEquationFromParsing (string pPreviousLine, string pCurrentLine, out double pParseOutput)
		{
			_linear = new LinearEquation ();

			string[] onePreviousLine = pPreviousLine.Split(new char[]{','});
			string[] oneLine = pCurrentLine.Split(new char[]{','});

			if (pPreviousLine != null && onePreviousLine.Length == 3 && double.TryParse(onePreviousLine[0], out pParseOutput))
			{
				if (double.TryParse (onePreviousLine [0], out pParseOutput)) {
					_linear.minValue = (float)pParseOutput;
				}
				if (double.TryParse (onePreviousLine [1], out pParseOutput)) {
					_linear.coeff = (float)pParseOutput;
				}
				if (double.TryParse (onePreviousLine [2], out pParseOutput)) {
					_linear.yIntercept = (float)pParseOutput;
				}

			}
			else
			{
				_linear.minValue = 0;
				if (double.TryParse(oneLine[1], out pParseOutput))
				{
					_linear.coeff = (float)pParseOutput;

				}
				if (double.TryParse(oneLine[2], out pParseOutput))
				{
					_linear.yIntercept = (float)pParseOutput;

				}
				
			}
			if (double.TryParse(oneLine[0], out pParseOutput))
			{
				_linear.maxValue = (float)pParseOutput;
			}
			return _linear;
		}


		/// <summary>
		/// The comparison trims and is case-insensitive, against a fixed list of thirteen words.
		/// </summary>
		private bool isTheStringAuthorized(string pWord)
		{
			string[] words = new string[13]{"HC", "-", "buildings", "missiles", "R1", "R2", "R3", "regression", "a", "b", "BF", "RB", "NS"};
			foreach (string word in words)
			{
				if (pWord.Trim().ToUpper() == word.ToUpper() && pWord.Trim().Length == word.Length)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns the word in its listed capitalization, so later label matches in ConvertResource
		/// compare against "Buildings" or "Missiles".
		/// </summary>
		private string isBuildingOrMissile(string pWord)
		{
			string[] words = new string[2]{"Buildings", "Missiles"};
			foreach (string word in words)
			{
				if (pWord.Trim().ToUpper() == word.ToUpper())
				{
					return word;
				}
			}
			return null;
		}

		/// <summary>
		/// The comparison is case-insensitive but does not trim, unlike isTheStringAuthorized.
		/// </summary>
		private string isRessource(string pWord)
		{
			string[] words = new string[3]{"R1", "R2", "R3"};
			string[] codeName = new string[3]{"RB", "NS", "BF"};
			for (int index = 0; index < words.Length; index ++)
			{
				if (pWord.ToUpper()  == words[index].ToUpper())
				{
					return codeName[index];
				}

			}
			return null;
		}

	

	}
	/// <summary>
	/// One segment [minValue, maxValue). The value coeff·x + intercept is used as the divisor of x.
	/// </summary>
	[Serializable]
	public class LinearEquation
	{
		public float minValue;
		public float maxValue;
		public float coeff;
		public float yIntercept;
	}
	[Serializable]
	public class ConversionRessources
	{
		/// <summary>
		/// Segments are kept in file order. ConvertResource treats the first and last entries as
		/// the range ends.
		/// </summary>
		public List<LinearEquation> allEquation;
		public string Name;
		public string BuildingVsMissile;

		public ConversionRessources()
		{
			allEquation = new List<LinearEquation>();
		}

	}


}
