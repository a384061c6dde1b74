using System;
using System.Collections;

namespace SpaceTime.DataModel {
    /// <summary>
    /// This is an uncertain PLF implementation, found here for quick reference, see remote interface CORBA definition
    /// for more detailed information.
    /// </summary>
    [Serializable]
    public class UncertainPlfImpl : UncertainPlf {
        /// <summary>
        /// Initializes an instance with empty members.
        /// </summary>
        public UncertainPlfImpl() {
            m__probs = null;
            m__plfs = null;
        }

        /// <summary>
        /// Initializes an instance with the corresponding parameters.
        /// </summary>
        /// <param name="probs">The Probabilistic Uncertainty Distribution.</param>
        /// <param name="plfs">The different YUncertainPlf's.</param>
        public UncertainPlfImpl(ArrayList probs, ArrayList plfs) {
            // A mismatch or an empty input is refused.
            if (probs.Count != plfs.Count || probs.Count == 0) {
                m__probs = null;
                m__plfs = null;
                throw new ArgumentException("Wrong arument passed to UncertainPlfImpl constructor");
            }

            // The probability at index i belongs to the PLF at index i, so the two arrays must
            // keep the same order and length.
            m__probs = new float[probs.Count];
            m__plfs = new YUncertainPlf[probs.Count];

            for (int i = 0; i < probs.Count; i++) {
                // Each probability must be boxed as a float; a boxed double fails this cast.
                m__probs[i] = (float) probs[i];
                m__plfs[i] = (YUncertainPlf) plfs[i];
            }
        }

        /// <summary>
        /// Internal array size.
        /// </summary>
        /// <returns>The m__probs size.</returns>
        public override int Size() {
            return m__probs.Length;
        }

        /// <summary>
        /// REMARK: caller should manage array boundaries.
        /// </summary>
        /// <remarks> 
        /// <b>REMARK</b>: caller should manage array boundaries.
        /// </remarks>
        /// <param name="index">Position in the array.</param>
        /// <returns>The YUncertainPlf in the given position.</returns>
        public override YUncertainPlf GetItem(int index) {
            return m__plfs[index];
        }

        /// <summary>
        /// Returns the probability of a given YUncertainPlf
        /// </summary>
        /// <remarks> 
        /// <b>REMARK</b>: caller should manage array boundaries.
        /// </remarks>
        /// <param name="index">Position in the array.</param>
        /// <returns>The probability for the YUncertainPlf in the given position.</returns>
        public override float GetItemProb(int index) {
            return m__probs[index];
        }
    } // end of UncertainPlfImpl class
}
