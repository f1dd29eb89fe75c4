/*
 * Gathers static helpers used across the game: a localized remaining-time formatter, a text format
 * for dictionaries with matching serialize and parse methods, and extension methods for reward
 * lists, vectors, line intersection, list shuffling and UI rect overlap, pivot and size. The time
 * formatter takes its unit lengths from TimeProvider's constants. It keeps its translated unit
 * labels in static fields shared by all callers and translates them again whenever
 * LocalizationManager.Language differs from the language recorded in cachedFor. Text written by
 * SerializeDictionary is meant to be read back by DeserializeDictionary, and TitleData serializes
 * its cache infos with it. The geometry and RectTransform helpers keep no state and work only on
 * their arguments.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using BrareLix.Model;
using BrareLix.Lang;
using BrareLix.Tools;
using BrareLix.Core;

/// <summary>
/// This class is for function and data that can be use anywhere.
/// </summary>
/// 
namespace BrareLix.Tools
{
    public static class Utils
    {
        //For message displaying
        /// <summary>
        /// Return how much time left based on ticks
        /// </summary>
        /// <param name="pTicks">Value in ticks</param>
        /// <param name="pDateFlag">Which units (years, months, weeks, days, hours, minutes, seconds, milliseconds) to show</param>
        public static string RemainingTimeToString(long pTicks , DateDisplay pDateFlag) {
            // The unit labels are translated once per language, and cachedFor records which
            // language they belong to, so later calls in the same language skip the lookups.
            if (!cachedFor.Equals(LocalizationManager.Language))
            {
                year = LocalizationManager.ToLocalized("$year");
                month = LocalizationManager.ToLocalized("$month");
                week = LocalizationManager.ToLocalized("$week");
                day = LocalizationManager.ToLocalized("$day");
                hour = LocalizationManager.ToLocalized("$hr");
                minute = LocalizationManager.ToLocalized("$min");
                second = LocalizationManager.ToLocalized("$sec");
                milisecond = LocalizationManager.ToLocalized("$millisec");
                cachedFor = LocalizationManager.Language;
            }
            // Units are taken from largest to smallest, and each selected unit consumes its share
            // of the ticks, so unselected units roll into the next smaller selected one. Example:
            // 90061 seconds with Days, Hours, Minutes and Seconds gives 1 day, 1 hour, 1 minute
            // and 1 second (86400 + 3600 + 60 + 1), while with only Hours it gives 25 hours.
            long lRemainingTime = pTicks;
            string lResult = "";
            if ((pDateFlag & DateDisplay.Years) != 0)
            {
                // A year is a fixed 365 days and a month a fixed 30 days, not calendar lengths.
                lResult += assignDateFlag(TimeProvider.TICKS_PER_DAY * TimeProvider.DAY_PER_YEAR, "{0}"+year+" ", ref lRemainingTime);
            }
            if ((pDateFlag & DateDisplay.Month) != 0)
            {
                lResult += assignDateFlag(TimeProvider.TICKS_PER_DAY * TimeProvider.DAY_PER_MONTH, "{0}" + month + " ", ref lRemainingTime);
            }
            if ((pDateFlag & DateDisplay.Weeks) != 0)
            {
                lResult += assignDateFlag(TimeProvider.TICKS_PER_DAY * TimeProvider.DAY_PER_WEEK, "{0}" + week + " ", ref lRemainingTime);
            }
            if ((pDateFlag & DateDisplay.Days) != 0)
            {
                lResult += assignDateFlag(TimeProvider.TICKS_PER_DAY, "{0}" + day + " ", ref lRemainingTime);
            }
            if ((pDateFlag & DateDisplay.Hours) != 0)
            {
                lResult += assignDateFlag(TimeProvider.TICKS_IN_SECOND * TimeProvider.SECONDS_IN_MINUTE * TimeProvider.MINUTES_IN_HOUR, "{0}" + hour + " ", ref lRemainingTime);
            }
            if ((pDateFlag & DateDisplay.Minutes) != 0)
            {
                lResult += assignDateFlag(TimeProvider.TICKS_IN_SECOND * TimeProvider.SECONDS_IN_MINUTE, "{0}" + minute + " ", ref lRemainingTime);
            }
            if ((pDateFlag & DateDisplay.Seconds) != 0)
            {
                lResult += assignDateFlag(TimeProvider.TICKS_IN_SECOND, "{0}" + second + " ", ref lRemainingTime);
            }
            if ((pDateFlag & DateDisplay.MilliSeconds) != 0)
            {
                // One millisecond is 10,000 ticks (10,000,000 / 1000).
                lResult += assignDateFlag(TimeProvider.TICKS_IN_SECOND / TimeProvider.MILISECONDS_IN_SECOND, "{0}" + milisecond + " ", ref lRemainingTime);
            }
            // Each part ends with a space, so a non-empty result has a trailing space. Zero counts
            // are omitted, and zero or negative ticks, ticks below the smallest selected unit, or
            // an empty flag set give "".
            return lResult;
        }

        /// <summary>
        /// Language the unit labels below were last translated for; the empty start value makes the
        /// first call translate them.
        /// </summary>
        public static string cachedFor = "";

        /// <summary>
        /// Unit labels appended after each count; they start as localization keys and
        /// RemainingTimeToString replaces them by those keys' translation in the current language.
        /// </summary>
        public static string year     = "$year";
        public static string month    = "$month";
        public static string week     = "$week";
        public static string day      = "$day";
        public static string hour     = "$hr";
        public static string minute   = "$min";
        public static string second   = "$sec";
        public static string milisecond="$millisec";

        /// <summary>
        /// Divides the remaining ticks by one unit's length, formats the whole count into
        /// infoToAdd's {0} and subtracts the consumed ticks from remainingTicks. A count of zero or
        /// less appends nothing and leaves remainingTicks unchanged.
        /// </summary>
        static string assignDateFlag(long pTickConversionValue, string infoToAdd, ref long remainingTicks)
        {
            string lResult = "";
            long lNumberOfDateType = remainingTicks / pTickConversionValue;
            if (lNumberOfDateType > 0)
            {
                lResult = string.Format(infoToAdd, lNumberOfDateType.ToString());
                remainingTicks = remainingTicks - lNumberOfDateType * pTickConversionValue;
                lNumberOfDateType = 0;
            }
            return lResult;
        }

        /// <summary>
        /// Converters used by the dictionary methods to turn each value to and from text.
        /// </summary>
        public delegate T ParsingMethod<T> (string str);
        public delegate string ToStringMethod<T> (T pObject);

        /// <summary>
        /// Reads text of the form "key@value,key@value". Each non-empty pair must contain '@',
        /// because the part after it is always parsed, and the split stops at the first '@', so
        /// values may contain more of them. Duplicate keys make Dictionary.Add throw, and the
        /// parser runs even for pairs whose key is empty.
        /// </summary>
        public static Dictionary<string,T> DeserializeDictionary<T>(string pSerializedData, ParsingMethod<T> pParser)
        {
            Dictionary<string, T> lNewDictionary = new Dictionary<string, T>();

            string[] keyValuePairs = pSerializedData.Split(',');
            foreach (string keyValuePair in keyValuePairs)
            {
                // Empty entries from doubled or trailing commas are skipped before the '@' split.
                if (string.IsNullOrEmpty(keyValuePair))
                {
                    continue;
                }
                string[] lSplitedValues = keyValuePair.Split("@".ToCharArray(), 2);
                T lElement = pParser(lSplitedValues[1]);
                if(!string.IsNullOrEmpty(lSplitedValues[0]))lNewDictionary.Add (lSplitedValues[0], lElement);
            }

            return lNewDictionary;
        }

        /// <summary>
        /// String-valued variant of the parser above. Empty input splits into one empty entry whose
        /// key is empty, so it yields an empty dictionary without reading a value; any other pair
        /// must contain '@'.
        /// </summary>
        public static Dictionary<string, string> DeserializeDictionary(string pSerializedData)
        {
            Dictionary<string, string> lNewDictionary = new Dictionary<string, string>();
            string[] keyValuePairs = pSerializedData.Split(',');
            foreach (string keyValuePair in keyValuePairs)
            {
                string[] lSplitedValues = keyValuePair.Split("@".ToCharArray(), 2);
                if (!string.IsNullOrEmpty(lSplitedValues[0])) lNewDictionary.Add(lSplitedValues[0], lSplitedValues[1]);
            }

            return lNewDictionary;
        }


        /// <summary>
        /// Writes "key@value" pairs separated by commas, in the dictionary's enumeration order;
        /// e.g. {a:1, b:2} gives "a@1,b@2". Keys must not contain ',' or '@', and values must not
        /// contain ',', for DeserializeDictionary to read the text back.
        /// </summary>
        public static string SerializeDictionary<TKey , TValue> (Dictionary<TKey, TValue> dictionary, ToStringMethod<TValue> pToString)
        {
            string lResult = "";
            int i = 0;
            foreach (KeyValuePair<TKey, TValue> keyValuePair  in dictionary)
            {
                // Comparing i with Count - 1 leaves out the comma after the last pair only.
                lResult += $"{keyValuePair.Key.ToString()}@{pToString(keyValuePair.Value)}{(i == dictionary.Count - 1 ? "" : ",")}";
                ++i;
            }
            return lResult;
        }

        /// <summary>
        /// Same format as above, using each value's own ToString; a null reference value throws.
        /// </summary>
        public static string SerializeDictionary<TKey, TValue>(Dictionary<TKey, TValue> dictionary)
        {
            string lResult = "";
            int i = 0;
            foreach (KeyValuePair<TKey, TValue> keyValuePair in dictionary)
            {
                lResult += $"{keyValuePair.Key.ToString()}@{keyValuePair.Value.ToString()}{(i == dictionary.Count - 1 ? "" : ",")}";
                ++i;
            }
            return lResult;
        }

        #region CostAndReward
        /// <summary>
        /// Convert a single CR to a List.
        /// </summary>
        /// <returns>A list containing only pCost.</returns>
        /// <param name="pCost">A CR to convert to a list.</param>
        public static List<CostAndReward> ToList(this CostAndReward pCost)
        {
            List<CostAndReward> lResult = new List<CostAndReward>();
            lResult.Add(pCost);
            return lResult;
        }
        #endregion CostAndReward

        #region Vector
        /// <summary>
        /// Converts a list of Vector2 to an float array with the Vector2 values.
        /// x values of the vector will have an even index, y values will have an odd index.
        /// </summary>
        /// <returns>The float array containing all the values of the vector.</returns>
        /// <param name="pListVector2">List of the vector you want to convert.</param>
        public static float[] ToFloatArray(this List<Vector2> pListVector2)
        {
            // Values are interleaved, so [(1,2),(3,4)] becomes [1,2,3,4], and the array is always
            // twice the list length.
            float[] resultArray = new float[pListVector2.Count * 2];

            for(int i = 0; i < pListVector2.Count; i++)
            {
                resultArray[i * 2] = pListVector2[i].x;
                resultArray[i * 2 + 1] = pListVector2[i].y;
            }

            return resultArray;
        }
        #endregion Vector

        #region Position
        /// <summary>
        /// Returns the distance between two position.
        /// 
        /// If you want to calculate the distance between two object put an object position as pPositionOne and the other as pPositionTwo or the opposition, the result will be the same.
        /// </summary>
        /// <returns>The distance between the position.</returns>
        /// <param name="pPositionOne">Position one.</param>
        /// <param name="pPositionTwo">Position two.</param>
        public static float DistanceBetweenTwoPosition(float pPositionOne, float pPositionTwo)
        {
            return Math.Abs(pPositionOne - pPositionTwo);
        }
        #endregion Position

        #region Line_and_intersections
        /// <summary>
        /// Give the intersection point to eu pIntersectionPoint between two d'intersection between pStartPoinyPoint1 -> pEndPoint1 and pStartPoint2 -> pEndPoint2 . retourna false si les droites sont paralleles.
        /// </summary>
        public static bool TryToFindIntersectionPointBetweenLines(Vector3 pStartPoint1, Vector3 pEndPoint1 , Vector3 pStartPoint2 , Vector3 pEndPoint2, ref Vector3 pIntersectionPoint)
        {
            // The points define infinite lines, not segments, so the result can lie outside either
            // pair of points.
            Vector3 direction1 = pEndPoint1 - pStartPoint1;
            Vector3 direction2 = pEndPoint2 - pStartPoint2;

            float coef = Mathf.Infinity;

            // The lines are solved in the XY plane first, then XZ, then YZ. The first projection
            // whose determinant is non-zero supplies the coefficient, and false is returned only
            // when all three give zero, leaving pIntersectionPoint unchanged.
            if (
                !tryGetCoefToFindIntersectionPointBetweenLines(direction1.x, direction1.y, direction2.x, direction2.y, pStartPoint1.x, pStartPoint1.y, pStartPoint2.x, pStartPoint2.y, ref coef)
                &&
                !tryGetCoefToFindIntersectionPointBetweenLines(direction1.x, direction1.z, direction2.x, direction2.z, pStartPoint1.x, pStartPoint1.z, pStartPoint2.x, pStartPoint2.z, ref coef)
                &&
                !tryGetCoefToFindIntersectionPointBetweenLines(direction1.y, direction1.z, direction2.y, direction2.z, pStartPoint1.y, pStartPoint1.z, pStartPoint2.y, pStartPoint2.z, ref coef)
            ) return false;
            // The coefficient is a position along the first line: 0 is pStartPoint1 and 1 is
            // pEndPoint1.
            pIntersectionPoint = pStartPoint1 + coef * direction1;
            return true;
        }

        static bool tryGetCoefToFindIntersectionPointBetweenLines(float pDirection1x, float pDirection1y, float pDirection2x, float pDirection2y , float pPoint1x , float pPoint1y , float pPoint2x , float pPoint2y , ref float pCoef )
        {
            float determinist = pDirection1x * pDirection2y - pDirection1y * pDirection2x;
            if (determinist == 0) {
                return false;
            } else {
                pCoef = (pPoint2x - pPoint1x) * pDirection2y;
                pCoef = pCoef - ((pPoint2y - pPoint1y) * pDirection2x);
                pCoef = pCoef / determinist;
                return true;
            }
        }
        #endregion Line_and_intersections

        /// <summary>
        /// Shuffles a List using the Fisher–Yates algorithm.
        /// </summary>
        /// <typeparam name="T">Value type of the List.</typeparam>
        /// <param name="pList">List to shuffle.</param>
        public static void Shuffle<T>(this IList<T> pList)
        {
            System.Random rng = new System.Random();

            int n = pList.Count;
            // Walks n down from the end to 1, swapping slot n with a random slot k in [0, n]. The
            // list is shuffled in place, and lists of 0 or 1 items are left as they are.
            while (n > 1)
            {
                n--;
                int k = rng.Next(n + 1);
                T value = pList[k];
                pList[k] = pList[n];
                pList[n] = value;
            }
        }
        /// <summary>
        /// To have the same orthogonal vector to <paramref name="pVec"/>, giving the orthogonal axis based in a clock wize circle.
        /// </summary>
        /// <returns>The new <see cref="Vector2"/></returns>
        /// <param name="pVec"></param>
        public static Vector2 PerpendicularClockwise(Vector2 pVec)
        {
            // Swaps the components and negates the new x; e.g. (1, 0) gives (0, 1).
            return new Vector2(-pVec.y, pVec.x);
        }
        /// <summary>
        /// To have the same orthogonal vector to <paramref name="pVec"/>, giving the orthogonal axis based in a counter clock wize circle.
        /// Cf. <see cref="PerpendicularClockwise"/>
        /// </summary>
        /// <returns>The new <see cref="Vector2"/></returns>
        /// <param name="pVec"></param>
        public static Vector2 PerpendicularCounterClockwise(Vector2 pVec)
        {
            // Negates the new y instead; e.g. (1, 0) gives (0, -1), the opposite of
            // PerpendicularClockwise.
            return new Vector2(pVec.y, -pVec.x);
        }

        /// <summary>
        /// Tell if a <see cref="RectTransform"/> overlaps an other (taking the lossyScale into account)
        /// </summary>
        /// <returns><c>true</c>, if two <see cref="RectTransform"/> overlap , <c>false</c> two <see cref="RectTransform"/> don't overlap.</returns>
        public static bool DoOverlap(this RectTransform pThis, RectTransform pOther)
        {
            // Both axes must overlap; if either test fails, the rects are apart.
            return pThis.DoOverlapHorizontally(pOther) && pThis.DoOverlapVertically(pOther);
        }

        /// <summary>
        /// Like <see cref="DoOverlap(RectTransform,RectTransform)"/> on the Y axis only.
        /// </summary>
        public static bool DoOverlapVertically(this RectTransform pThis, RectTransform pOther)
        {
            // Each position is taken as the rect's center, and the half heights are scaled by
            // lossyScale. The rects overlap when their centers are closer than the sum of the half
            // heights, and Mathf.Approximately makes edges that just touch count as overlapping.
            // Example: heights 100 and 50 at scale 1 overlap while the centers are at most 75
            // apart.
            float lApartVertically = Mathf.Abs(pThis.position.y - pOther.position.y);
            float lNotOverlapDistance = pThis.rect.height * pThis.lossyScale.y * 0.5f + pOther.rect.height * pOther.lossyScale.y * 0.5f;

            return lApartVertically < lNotOverlapDistance || Mathf.Approximately(lApartVertically, lNotOverlapDistance);
        }

        /// <summary>
        /// Like <see cref="DoOverlap(RectTransform,RectTransform)"/> on the X axis only.
        /// </summary>
        public static bool DoOverlapHorizontally(this RectTransform pThis, RectTransform pOther)
        {
            // Same test as the vertical one, on X with the widths.
            float lApartHorizontally = Mathf.Abs(pThis.position.x - pOther.position.x);
            float lNotOverlapDistance = pThis.rect.width * pThis.lossyScale.x * 0.5f + pOther.rect.width * pOther.lossyScale.x * 0.5f;

            return lApartHorizontally < lNotOverlapDistance || Mathf.Approximately(lApartHorizontally, lNotOverlapDistance);
        }

        /// <summary>
        /// Allow you to change the pivot of <paramref name="pThis"/> without modifying the pivot on the scene.
        /// It will move the element according to the arguments.
        /// </summary>
        /// <param name="pThis"></param>
        /// <param name="pNewPivot">The new pivot</param>
        public static void SetPivotWithoutChangingPosition(this RectTransform pThis, Vector2 pNewPivot)
        {
            // A null transform is ignored.
            if (pThis == null) return;
            Vector2 size = pThis.rect.size;
            // Example: a 100 by 50 rect moved from pivot (0.5, 0.5) to (0, 0) gives a delta of
            // (0.5, 0.5), so localPosition is reduced by (50, 25) to make up for the pivot shift.
            Vector2 deltaPivot = pThis.pivot - pNewPivot;
            Vector3 deltaPosition = new Vector3(deltaPivot.x * size.x , deltaPivot.y * size.y );
            pThis.pivot = pNewPivot;
            pThis.localPosition -= deltaPosition;
        }
        /// <summary>
        /// Returns the size of the <paramref name="pThis"/> once on screen, the value is not related to the <see cref="CanvasScaler"/>
        /// </summary>
        public static Vector2 GetSizeOnScreen(this RectTransform pThis)
        {
            // MultiplyVector applies the matrix's rotation and scale but not its translation, so
            // the size is the rect's extent in world units.
            Matrix4x4 lMatrix = pThis.localToWorldMatrix;
            return lMatrix.MultiplyVector(pThis.rect.size);
        }
    }
}
