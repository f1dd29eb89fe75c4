/*
 * Draws a random integer fight reward for a player level and a resource code. LoadNormalizeData
 * reads a per-level reward table and a standard normal table. Each reward row is split into three
 * blocks of four integers (mean, dispersion coefficient, min, max), one each for RB, NS and BF.
 * GiveFightReward takes the block for the requested level and samples a normal-like value by
 * inverse lookup in the cumulative table. It scales that value by the dispersion, adds the mean
 * and clamps the result to the level's min and max. LoadNormalizeData must run first, or the
 * dispersion fields and the table are null.
 */
using System.Collections.Generic;
using System;
using BrareLix.Tools;
using UnityEngine;
using BrareLix.Controller;


namespace BrareLix.Model 
{
	public class CalculateFightReward {
		
		private ProbabilityDipersion	_rbDipersion;
		private ProbabilityDipersion 	_nsDipersion;
		private ProbabilityDipersion	_bfDipersion;

		private List<StandardNormalDistribution> _normalDistribution;

		/// <summary>
		/// A single Random instance lives with the object, so successive draws come from one
		/// sequence instead of being re-seeded on each call.
		/// </summary>
		private System.Random _random = new System.Random();

		public CalculateFightReward()
		{
		}

		public void LoadNormalizeData()
		{
			TextAsset pCSVFile = GameController.Instance.AssetBundleController.GetAssetInBundle<TextAsset>("gamedata", "Rewards_Fight_Boomiz");
			fillProbabilityDipersion(pCSVFile);
			pCSVFile = GameController.Instance.AssetBundleController.GetAssetInBundle<TextAsset>("gamedata", "StandardNormalDistribution");
			_normalDistribution = CSVSerialization.Deserialize<StandardNormalDistribution>(pCSVFile.text);

		}

		private void fillProbabilityDipersion(TextAsset pCSV)
		{ 
			initResourceDispersion ();
			string pContent = pCSV.text; 
			// Splitting on both '\r' and '\n' leaves an empty string between each CRLF pair; the
			// length check below drops those entries and any one-character line.
			string[] pSplitLines = pContent.Split(new char[] {'\r', '\n'});
			foreach (string line in pSplitLines) 
			{
				if (line.Length > 1) {
					string[] columns = line.Split (new char[] {','});
					// The header row, whose first cell is "Lvl", is skipped. Every other row
					// appends one entry to each of the three lists, so list position follows row
					// order.
					if (columns [0] != "Lvl") {
						// The column offsets 2, 6 and 10 place RB in columns 2–5, NS in 6–9 and BF
						// in 10–13. A row with fewer than 14 cells throws here.
						_rbDipersion.GaussianFunction.Add (fillGaussianFunction (2, columns));
						_nsDipersion.GaussianFunction.Add ( fillGaussianFunction (6, columns));
						_bfDipersion.GaussianFunction.Add (fillGaussianFunction (10, columns));
					}
				}
			}
		}

		private void initResourceDispersion()
		{
			_rbDipersion = new ProbabilityDipersion {ResourceName = "RB"};
			_nsDipersion = new ProbabilityDipersion{ ResourceName = "NS"};
			_bfDipersion = new ProbabilityDipersion{ ResourceName = "BF"};
		}

		/// <summary>
		/// Any cell that fails to parse as an int, such as a blank cell or "1.5", leaves that field
		/// at 0.
		/// </summary>
		private GaussianFunction fillGaussianFunction(int pStartIndex, string[] pColumns)
		{
			GaussianFunction gaussian = new GaussianFunction();
			int parsedValue;
				if (int.TryParse (pColumns [pStartIndex], out parsedValue)) {
					gaussian.MeanReward = parsedValue;
				}
				if (int.TryParse (pColumns [pStartIndex + 1], out parsedValue)) {
					gaussian.DispersionCoefReward = parsedValue;
				}
				if (int.TryParse (pColumns [pStartIndex + 2], out parsedValue)) {
					gaussian.MinReward = parsedValue;
				}
				if (int.TryParse (pColumns [pStartIndex + 3], out parsedValue)) {
					gaussian.MaxReward = parsedValue;
				}
			return gaussian;
		}

		public int GiveFightReward (int pPlayerLevel, string pResourceCode)
		{
			ProbabilityDipersion currentDipersion = getProbabilityDipersion (pResourceCode);
			// Level 1 reads index 0, so level 0 or a level above the number of table rows throws.
			GaussianFunction pPlayerLevelDispersion = currentDipersion.GaussianFunction [pPlayerLevel - 1];
			double mean = pPlayerLevelDispersion.MeanReward;
			double amplitude = pPlayerLevelDispersion.DispersionCoefReward;
			int minProbabilityValue = pPlayerLevelDispersion.MinReward;
			int maxProbabilityValue = pPlayerLevelDispersion.MaxReward;

			// When both mean and dispersion are zero or negative, the method returns the minimum
			// directly and consumes no random number.
			if (mean <= 0 && amplitude <= 0) {
				return minProbabilityValue;
			}

			double biasedValue = getBiasedvalue(pResourceCode);

			// For example, mean 100, dispersion 20 and a sampled value of 1.5 give 130. With a max
			// of 120 the result clamps to 120. The int cast then truncates, so 57.9 becomes 57.
			double value = biasedValue * amplitude + mean;

			if (value > maxProbabilityValue) {
				value = maxProbabilityValue;
			} else if (value < minProbabilityValue) {
				value = minProbabilityValue;
			} 

			return (int)value;
		}

		/// <summary>
		/// The method draws u in [0,1) and walks the table rows, expecting ascending cumulative
		/// probabilities. If u is at or below the first row's cumulative value, it returns that
		/// row's interval as the left tail. At the second-to-last row, if u is at or above its
		/// cumulative value, it returns the last interval as the right tail. Otherwise, the first
		/// row i where u is below row i+1's cumulative value yields a uniform value between the
		/// intervals of rows i and i+1. For rows (-1, 0.16), (0, 0.5), (1, 0.84), a draw of u = 0.3
		/// returns -1 plus a uniform value in [0,1). An empty table returns 0.
		/// </summary>
		private double getBiasedvalue(string pResourceCode)
		{
			double biasedvalue = 0;

			System.Random rnd = _random;
			var randomValue = rnd.NextDouble();

			int currentIndex = 0;
			int maxIndexAt1 = _normalDistribution.Count - 2;
			for (; currentIndex<_normalDistribution.Count; currentIndex++) {
				StandardNormalDistribution stdNormDstrb = _normalDistribution [currentIndex];
				if (currentIndex == 0 && randomValue <= stdNormDstrb.CumulatedProbalility) {
					return stdNormDstrb.Interval;
				} 
				double maxInterval = _normalDistribution [currentIndex + 1].Interval;
				if (currentIndex == (maxIndexAt1) && randomValue >= stdNormDstrb.CumulatedProbalility) {
						return maxInterval;
				}
				// This is the width of the bucket that the second random draw spreads uniformly
				// across.
				double currentInterval = System.Math.Abs (maxInterval - stdNormDstrb.Interval);
				if (randomValue < _normalDistribution [currentIndex + 1].CumulatedProbalility) {
					biasedvalue = rnd.NextDouble () * currentInterval + stdNormDstrb.Interval;
				return biasedvalue;
					}

			}
			return biasedvalue;
		}




		/// <summary>
		/// Any code other than "RB" or "NS", including null or an unknown code, falls through to
		/// the BF table.
		/// </summary>
		private ProbabilityDipersion getProbabilityDipersion (string pResourceCode)
		{
			if (pResourceCode == "RB") {
				return _rbDipersion;
			} else if (pResourceCode == "NS") {
				return _nsDipersion;
			}
			return _bfDipersion;
		}
					


	}
	/// <summary>
	/// Holds one level's reward parameters for one resource. fillGaussianFunction fills it by
	/// column offset within the row.
	/// </summary>
	[System.Serializable]
	[CSVSerializable(true, 1, new char[] { ',' })]
	public class GaussianFunction
	{
		
		[CSVColumnIndex(0)] public int MeanReward;   
		[CSVColumnIndex(1)] public int DispersionCoefReward;

		[CSVColumnIndex(2)] public int MinReward;   
		[CSVColumnIndex(3)] public int MaxReward;

	}
	[System.Serializable]
	public class ProbabilityDipersion
	{
		/// <summary>
		/// Index i holds the parameters for player level i+1.
		/// </summary>
		public List<GaussianFunction> GaussianFunction;
		public string ResourceName;

		public ProbabilityDipersion()
		{
			GaussianFunction = new List<GaussianFunction>();
		}
	
	}

	[System.Serializable]
	[CSVSerializable(true, 1, new char[] { ',' })]
	public class StandardNormalDistribution
	{

		[CSVColumnIndex(0)] public double Interval;   
		[CSVColumnIndex(1)] public double Probability;
		[CSVColumnIndex(2)] public double CumulatedProbalility;


	}

}
