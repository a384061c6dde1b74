namespace SpaceTime.DataModel
{
	/// <summary>
	/// Represents an object for clustering.
	/// </summary>
	public class ClusterElement
	{

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="obj">An object which will be clustered</param>
        /// <param name="features">Features for object</param>
        public ClusterElement(object obj, FeatureVector features)
        {
            _obj = obj;
            _features = features;
        }

        /// <summary>
        /// This static method computes distance between two cluster elements.
        /// </summary>
        /// <param name="e1">Firsr ClusterElement object</param>
        /// <param name="e2">Second ClusterElement object</param>
        /// <returns>Distance between e1 and e2</returns>
        public static double Distance(ClusterElement e1, ClusterElement e2)
        {
            // Throws when either element was built with null features.
            return e1._features.DistanceTo(e2._features);
        }

        public double DistanceTo(ClusterElement e)
        {
            return _features.DistanceTo(e._features);
        }

        /// <summary>
        /// Returns the wrapped object as given to the constructor.
        /// </summary>
        public object GetObject()
        {
            return _obj;
        }
        /// <summary>
        /// Arbitary object which will be clustered.
        /// </summary>
        private object _obj;

        /// <summary>
        /// Features for cluster element
        /// </summary>
        private FeatureVector _features;
	}
}
