/*
 * Holds one time slot's two costs, probability and start value behind read-only overrides; only
 * Room can change after construction, and only from inside this assembly.
 */
namespace SpaceTime.DataModel {
    /// <summary>
    /// The parameterised constructor leaves Room at its default value.
    /// </summary>
    [System.Serializable]
    public class TimeSlotImpl : TimeSlot {
        public TimeSlotImpl() {
            m__sCost = 0;
            m__fCost = 0;
            m__prob = 0;
            m__start = 0;
            m__room = null;
        }

        public TimeSlotImpl(int sCost, int fCost, double prob, long start) {
            m__sCost = sCost;
            m__fCost = fCost;
            m__prob = prob;
            m__start = start;
        }

        public override int sCost {
            get {
                return m__sCost;
            }
        }

        public override int fCost {
            get {
                return m__fCost;
            }
        }

        public override double Probability {
            get {
                return m__prob;
            }
        }

        public override long Start {
            get {
                return m__start;
            }
        }

        /// <summary>
        /// Room is internal and has no constructor parameter, so code in this assembly must set it
        /// after building the slot.
        /// </summary>
        internal string Room {
            get {
                return m__room;
            }
            set {
                m__room = value;
            }
        }
    } // end of TimeSlotImpl class
}
