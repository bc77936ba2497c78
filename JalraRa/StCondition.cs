using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;

namespace JalraRa
{
    /// <summary>
    /// Condition for the enable state, bound to one JSON item.
    /// <see cref="IsMet"/> compares a value of the influencing JSON item with the
    /// <see cref="InfluenceValues"/> specified with <see cref="Type"/>.
    /// </summary>
    public class StCondition
    {
        /// <summary>
        /// Possible attributes the condition can set at the bound item's control
        /// - readonly: the control is disabled, no user interaction
        /// - hidden: the control and its label are hidden, no user interaction
        /// - value: the control's value is set to <see cref="ThisValue"/>, editable unless readonly
        /// Applied in order of this list, the last active condition wins.
        /// </summary>
        public static readonly string[] Attrs = { "readonly", "hidden", "value" };

        // keys recognized by this condition (the "on" keys are handled by StJsonItem)
        internal static readonly string[] Keys = { "influenceVar", "conditionType", "influenceValues", "thisAttr", "thisValue" };

        /// <summary>
        /// The influencing var the condition monitors
        /// </summary>
        public string InfluenceVar;

        /// <summary>
        /// How the influencing var's value and the <see cref="InfluenceValues"/> are compared
        /// </summary>
        public StConditionType Type;

        /// <summary>
        /// The attribute applied at the bound item's control when the condition is active.
        /// One of <see cref="Attrs"/> or null: the item's value can be set with <see cref="ThisValue"/>
        /// while the control stays editable.
        /// </summary>
        public string ThisAttr;

        /// <summary>
        /// The values the influencing var's value is compared to.
        /// In the JSON always a list, lists with less than 9 items are shown as comma-separated string.
        /// Every value is coerced like the JSON input of the bound item.
        /// </summary>
        public List<object> InfluenceValues;

        /// <summary>
        /// The value of the bound item the control's <see cref="ThisAttr"/> is set to while
        /// the condition is active, e.g. "2" makes the control "value": 2 while ThisAttr is "value"
        /// </summary>
        public object ThisValue;

        /// <summary>
        /// True while the condition is met, false if not met or not active on the enable "Line" key
        /// </summary>
        public bool Active = false;

        /// <summary>
        /// The unconverted JSON values of InfluenceValues and ThisValue, re-set onto the
        /// underlying JSON element when the condition gets activated
        /// (the element can be a new full JSON, e.g. tmpJson, while Active is true)
        /// </summary>
        internal JsonElement RawValues;
        internal JsonElement RawThisValue;

        /// <summary>
        /// Checks if the actual value of the influencing var fulfills the condition
        /// </summary>
        /// <param name="actValue">Actual value of the influencing var</param>
        /// <returns>True, if the condition is met</returns>
        public bool IsMet(object actValue)
        {
            if(actValue is null || InfluenceValues is null)
                return false;

            // Bit conditions compare integers; all other types use ordered comparison over the
            // list.
            if(Type != StConditionType.hasOneOfBit && Type != StConditionType.hasNotBits)
            {
                Comparer comparer = new Comparer(CultureInfo.InvariantCulture);
                bool res = false;
                foreach(object value in InfluenceValues)
                {
                    // Comparer throws if the two values are of types that cannot be compared.
                    int curRes = comparer.Compare(actValue, value);
                    if(curRes == 0 && Type == StConditionType.equalOneOf) // there is a special rule "The one value is enough" 
                        return true;

                    switch(Type)
                    {
                        // For all types except equalOneOf, every list value must pass; one failure
                        // returns false.
                        case StConditionType.equal: if(curRes != 0) return false; break;
                        case StConditionType.notEqual: if(curRes == 0) return false; break;
                        case StConditionType.equalOneOf: continue; // no match yet, the next value may match
                        case StConditionType.lessOrEqual: if(curRes > 0) return false; break;
                        case StConditionType.less: if(curRes >= 0) return false; break;
                        case StConditionType.greater: if(curRes <= 0) return false; break;
                        case StConditionType.greaterOrEqual: if(curRes < 0) return false; break;
                    }
                    res = true;
                }
                // An empty InfluenceValues list leaves res false, so the condition is never met.
                return res;
            }

            // Bit conditions need values convertible to Int32; Convert throws otherwise.
            int actVal = Convert.ToInt32(actValue, CultureInfo.InvariantCulture);
            if(Type == StConditionType.hasNotBits)
            {
                foreach(object value in InfluenceValues) // all bits must be not set
                {
                    if((actVal & Convert.ToInt32(value, CultureInfo.InvariantCulture)) != 0)
                        return false;
                }
                return true;
            }

            foreach(object value in InfluenceValues) // every bit that is set fulfills it
            {
                int val = Convert.ToInt32(value, CultureInfo.InvariantCulture);
                // hasOneOfBit needs all bits of one list value set; e.g. actVal 6 with value 4 is met,
                // with value 5 is not.
                if((actVal & val) == val)
                    return true;
            }
            return false;
        } // IsMet()
    }
}
