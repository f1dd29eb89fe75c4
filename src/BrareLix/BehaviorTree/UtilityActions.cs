/*
 * Provides general behaviour-tree actions that keep their state in the shared context. They cover
 * timers for waiting and throttling, plus arithmetic or text edits on named context fields, with
 * each edit described by ComparisonData. Wait and Throttle each store a timestamp under a fixed
 * key, so every Wait node sharing a context shares one timer, and the same holds for Throttle.
 */
using System;
using BrareLix.Core;
using BrareLix.Model;
using UnityEngine;

namespace BrareLix.BehaviorTree {
    [System.Serializable]
    public class ComparisonData {
        public string FieldName = string.Empty;
        public bool isFloat;
        public string TextValue = string.Empty;
        public float Value;
        public bool stringify;
        public string pOperator = "=";

        public ComparisonData() {
            this.FieldName = string.Empty;
            this.isFloat = false;
            this.TextValue = string.Empty;
            this.Value = 0f;
            stringify = false;
            pOperator = "=";
        }

        /// <summary>
        /// Copies all six fields from another instance.
        /// </summary>
        public ComparisonData(ComparisonData pComparisonData) {
            this.FieldName = pComparisonData.FieldName;
            this.isFloat = pComparisonData.isFloat;
            this.TextValue = pComparisonData.TextValue;
            this.Value = pComparisonData.Value;
            this.stringify = pComparisonData.stringify;
            this.pOperator = pComparisonData.pOperator;
        }
    }

    public class UtilityActions : ActionLibrary
    {
        /// <summary>
        /// The operator symbols that SetFieldValue handles for numeric fields and for text fields.
        /// </summary>
        public static string[] floatOperators = { "=", "+", "-", "*", "/" };
        public static string[] stringOperators = { "=", "+"};

        /// <summary>
        /// The context key under which Wait keeps its start time.
        /// </summary>
        public static string TIMEWAITED = "TimeStart";
        public static string GAMEOBJECT = "GameObject";

        public UtilityActions() { }

        [Action]
        public ActionLibrary.Status ReturnSuccess()
        {
            return ActionLibrary.Status.Success;
        }

        [Action]
        public ActionLibrary.Status Wait(float seconds)
        {
            if (!context.ContainsKey(TIMEWAITED))
            {
                context.Set(TIMEWAITED, -1f);
            }

            float time_started = context.GetFloat(TIMEWAITED);

            // -1 means no wait is running, so the current time becomes the start.
            if (time_started == -1)
            {
                time_started = UnityEngine.Time.time;
                context.Set(TIMEWAITED, time_started);
            }

            // Succeeds once the elapsed time reaches seconds, with Mathf.Approximately absorbing
            // float rounding. Started at 12.0 with seconds 2, the action returns Running until
            // Time.time is about 14.0. It then resets the key to -1 so the next call begins a new
            // wait.
            if ((time_started + seconds < UnityEngine.Time.time) || UnityEngine.Mathf.Approximately(time_started + seconds, UnityEngine.Time.time))
            {
                context.Set(TIMEWAITED, -1f);
                return ActionLibrary.Status.Success;
            }
            else
            {
                return ActionLibrary.Status.Running;
            }
        }

        [Action]
        public ActionLibrary.Status Throttle(float seconds)
        {
            string entryName = "throttleLap";

            if (!context.ContainsKey(entryName))
            {
                // The last lap is seeded seconds in the past so the first call succeeds at once.
                // At time 5 with seconds 2, the stored value is 3, and 5 - 3 = 2 passes the check.
                // The lap becomes 5, and calls return Running until time 7.
                context.Set(entryName, UnityEngine.Time.time - seconds);
            }

            float time_started = context.GetFloat(entryName);

            if (UnityEngine.Time.time - time_started >= seconds)
            {
                context.Set(entryName, UnityEngine.Time.time);
                return ActionLibrary.Status.Success;
            }
            else
            {
                return ActionLibrary.Status.Running;
            }
        }

        [Action]
        public ActionLibrary.Status SetFieldValue(ComparisonData ComparisonData)
        {
            string fieldName = ComparisonData.FieldName;
            bool isFloat = ComparisonData.isFloat;
            string textValue = ComparisonData.TextValue;
            float fValue = ComparisonData.Value;
            bool stringify = ComparisonData.stringify;
            string pOperator = ComparisonData.pOperator;

            // A missing field is first created with a default for its kind: "0" or 0 for numeric
            // fields, and an empty string for text.
            if (!context.ContainsKey(fieldName))
            {
                if (isFloat)
                {
                    if (stringify)
                    {
                        context.Set(fieldName, "0");
                    }
                    else context.Set(fieldName, 0f);
                }
                else context.Set(fieldName, string.Empty);
            }

            switch (pOperator)
            {
                case ("="):
                    if (isFloat)
                    {
                        if (stringify)
                        {
                            context.Set(fieldName, fValue.ToString());
                        }
                        else context.Set(fieldName, fValue);
                    }
                    else context.Set(fieldName, textValue);
                    
                    break;
                // "+" adds numbers or joins text; for example, a field holding "ab" with TextValue
                // "c" becomes "abc".
                case ("+"):
                    if (isFloat)
                    {
                        if (stringify)
                        {
                            context.Set(fieldName, (context.GetFloat(fieldName) + fValue).ToString());
                        }
                        else context.Set(fieldName, context.GetFloat(fieldName) + fValue);
                    }
                    else context.Set(fieldName, context.GetString(fieldName) + textValue);
                    break;
                // The remaining operators read the field as a float whatever isFloat says, and
                // stringify decides whether the result is stored as a string or a float.
                case ("*"):
                        if (stringify)
                        {
                            context.Set(fieldName, (context.GetFloat(fieldName) * fValue).ToString());
                        }
                        else context.Set(fieldName, context.GetFloat(fieldName) * fValue);
                    break;
                case ("-"):
                        if (stringify)
                        {
                            context.Set(fieldName, (context.GetFloat(fieldName) - fValue).ToString());
                        }
                        else context.Set(fieldName, context.GetFloat(fieldName) - fValue);
                    break;
                // Float division by a zero Value gives infinity or NaN rather than throwing.
                case ("/"):
                        if (stringify)
                        {
                            context.Set(fieldName, (context.GetFloat(fieldName) / fValue).ToString());
                        }
                        else context.Set(fieldName, context.GetFloat(fieldName) / fValue);
                    break;
                // An unknown operator leaves the field as it was, including a default created just
                // above.
                default: break;
            }

            // Failure only if the field is absent after the writes above.
            if (context.ContainsKey(fieldName))
            {
                return ActionLibrary.Status.Success;
            }

            return ActionLibrary.Status.Failure;
        }

        [Action]
        public ActionLibrary.Status UnsetField(string FieldName)
        {
            // Success once the field is gone, including when it never existed.
            context.Unset(FieldName);
            if (!context.ContainsKey(FieldName))
            {
                return ActionLibrary.Status.Success;
            }

            return ActionLibrary.Status.Failure;
        }
    }
}
