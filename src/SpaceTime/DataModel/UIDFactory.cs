/*
 * Hands out increasing long identifiers from one lazily created shared instance whose counter
 * starts at zero, so the first NewUID call returns 1.
 */
namespace SpaceTime.DataModel {
    internal class UIDFactory {
        private static UIDFactory _instance;

        private long _incrementalCounter;


        private UIDFactory() {
            _incrementalCounter = 0;
        }

        public static UIDFactory GetInstance() {
            if (_instance == null) {
                _instance = new UIDFactory();
            }
            return _instance;
        }

        /// <summary>
        /// Synchronized locks the instance, so concurrent increments and returns do not interleave.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public long NewUID() {
            _incrementalCounter++;
            return _incrementalCounter;
        }
    } // end of UIDFactory class
}
