namespace SpaceTime.DataModel {
    /// <summary>
    /// This is an Item implementation, found here for quick reference, see remote interface CORBA definition
    /// for more detailed information.
    /// </summary>
    [System.Serializable]
    public class ItemImpl : Item {
        public ItemImpl() {}

        /// <summary>
        /// Bounds are kept as strings so that nominal items can leave them null; readers parse them
        /// with float.Parse.
        /// </summary>
        public ItemImpl(float uncertainty, string low, string high, string nominal) {
            m__uncertainty = uncertainty;
            m__low = low;
            m__high = high;
            m__nominal = nominal;
        }

        public override float Uncertainty {
            get {
                return m__uncertainty;
            }
        }

        public override string Low {
            get {
                return m__low;
            }
        }

        /// <summary>
        /// These are the only mutators, and they are internal, so only this assembly can change the
        /// bounds after construction.
        /// </summary>
        internal void SetLow(string value) {
            m__low = value;
        }

        public override string High {
            get {
                return m__high;
            }
        }

        internal void SetHigh(string value) {
            m__high = value;
        }

        public override string Nominal {
            get {
                return m__nominal;
            }
        }
    } // end of ItemImpl class
}
