/*
 * Holds a distribution as an array of Items, each a weighted Low/High range or a nominal label,
 * and derives summaries from it. Numeric summaries parse the bounds as floats and fall back to 0
 * or an empty string when any bound fails. MultiplyBy returns a scaled copy and leaves this
 * instance unchanged.
 */
using System;
using System.Collections;

namespace SpaceTime.DataModel {
    /// <summary>
    /// This is an UncertaintyDistibutionData to hold any nominal values, <c>Nominal</c> property in <c>Item</c> class.
    /// Nominal values can be used for constraining possible choices provided by users, e.g. rain, snow, sun, etc.
    /// UncertaintyDistributionData para will be used as an auxiliary data entity later during some actions such as User Preference
    /// for scheduling Tasks
    /// </summary>
    [Serializable]
    public class UncertaintyDistributionDataImpl : UncertaintyDistributionData {
        public UncertaintyDistributionDataImpl() {}

        /// <summary>
        /// Keeps list order; an element that is not an Item makes the cast throw.
        /// </summary>
        public UncertaintyDistributionDataImpl(ArrayList items) {
            m__items = new Item[items.Count];
            for (int i = 0; i < items.Count; i++) m__items[i] = (Item) items[i];
        }

        /// <summary>
        /// One item with uncertainty 1, Low and High both set to the value and no nominal, so for a
        /// non-null value IsSingular is true.
        /// </summary>
        public UncertaintyDistributionDataImpl(String value) {
            m__items = new Item[1];
            m__items[0] = new ItemImpl(1, value, value, null);
        }

        /// <summary>
        /// Compares bounds as text, so Low "5" with High "5.0" is not singular.
        /// </summary>
        public override bool IsSingular() {
            if (Size() == 1) {
                Item item = GetItem(0);
                if (item.High.Equals(item.Low) && (item.Uncertainty == 1)) return true;
            }
            return false;
        }

        public override int Size() {
            return m__items.Length;
        }

        public override Item GetItem(int index) {
            return m__items[index];
        }

        public override String GetRangeString() {
            if (m__items.Length == 0) return "";

            float max = 0.0f, min = 0.0f;

            // Only the first item decides the mode: if it lacks Low or High, every item is read as
            // nominal.
            if (m__items[0].Low == null || m__items[0].High == null) {
                string strNominalValues = "";
                foreach (Item item in m__items) {
                    if (item.Nominal != null) strNominalValues += (item.Nominal + ", ");
                }
                // Each nominal adds a trailing ", ", so a length above 1 means at least one was
                // found; otherwise the result is "uncertain".
                if (strNominalValues.Length > 1) {
                    return strNominalValues.Substring(0, strNominalValues.Length - 2); // cut off trailing ", "
                }
                else {
                    return "uncertain";
                }
            }
            else {
                // numerical case
                try {
                    if (m__items.Length > 0) {
                        // Seeded from the first item and truncated by the int casts, so items
                        // 3-7.6 and 5-9.9 give "3 - 9"; any unparsable bound gives an empty
                        // string.
                        max = float.Parse(m__items[0].High);
                        min = float.Parse(m__items[0].Low);
                    }
                    foreach (Item item in m__items) {
                        max = System.Math.Max(float.Parse(item.High), max);
                        min = System.Math.Min(float.Parse(item.Low), min);
                    }

                    return "" + (int) min + " - " + (int) max;
                }
                catch (Exception) {
                    return "";
                }
            }
        }

        public override float GetAverage() {
            if (m__items.Length == 0) return 0.0f;
            // Any unparsable or null bound makes the whole result 0.
            try {
                float sum = 0.0f;

                foreach (Item item in m__items) {
                    float max = 0.0f;
                    float min = 0.0f;

                    max = float.Parse(item.High);
                    min = float.Parse(item.Low);

                    // Sums uncertainty-weighted midpoints without dividing by the total weight;
                    // items 0-10 and 20-30 at 0.5 each give 15.
                    sum += item.Uncertainty * ((min + max) / 2);
                }
                return sum;
            }
            catch (Exception) {
                return 0.0f;
            }
        }

        /// <summary>
        /// GetMin and GetMax seed from the first item, so all-positive bounds are not pulled to 0;
        /// both return 0 for an empty array or any parse failure.
        /// </summary>
        public override float GetMin() {
            if (m__items.Length == 0) return 0.0f;

            float min = 0.0f;
            try {
                min = float.Parse(m__items[0].Low);
                foreach (Item item in m__items) {
                    min = System.Math.Min(min, float.Parse(item.Low));
                }
            }
            catch (Exception) {
                return 0.0f;
            }
            return min;
        }

        public override float GetMax() {
            if (m__items.Length == 0) return 0.0f;

            float max = 0.0f;
            try {
                max = float.Parse(m__items[0].High);
                foreach (Item item in m__items) {
                    max = System.Math.Max(max, float.Parse(item.High));
                }
            }
            catch (Exception) {
                return 0.0f;
            }
            return max;
        }

        public UncertaintyDistributionData MultiplyBy(double val) {
            ArrayList items = new ArrayList();
            if (m__items != null) {
                for (int c = 0; c<m__items.Length; c++) {
                    string low = m__items[c].Low;
                    string high = m__items[c].High;
                    float uncertainty = m__items[c].Uncertainty;
                    string nominal = m__items[c].Nominal;
                    try {
                        // Unparsable bounds, such as null ones on nominal items, keep their text;
                        // parsed ones are scaled and re-formatted, so "4" times 1.5 becomes "6".
                        high = (double.Parse(m__items[c].High) * val) +"";
                    }
                    catch(Exception ) {
                        // no high value; let it be, don't care about it
                    }

                    try {
                        low = (double.Parse(m__items[c].Low) * val) + "";
                    }
                    catch (Exception) {
                        // no low value; let it be, don't care about it
                    }
                    items.Add(new ItemImpl(uncertainty, low, high, nominal));
                }
            }
            // A null item array yields an empty distribution, not null.
            return new UncertaintyDistributionDataImpl(items);
        }
    } // end of UncertaintyDistributionDataImpl class
}
