using System;
using System.Collections;

namespace SpaceTime.DataModel
{
	/// <summary>
	/// This class describes vector in features space.
	/// </summary>
	public class FeatureVector
	{
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="vals">List of double values which define elements of vector</param>
        public FeatureVector(ArrayList vals)
        {
            if ((vals != null) && (vals.Count > 0))
            {
                _vector = new double[vals.Count];
                vals.CopyTo(_vector);
            }

        }

        /// <summary>
        /// This static method calculates distance between two vectors in features space.
        /// </summary>
        /// <param name="v1">First FeatureVector object</param>
        /// <param name="v2">Second FeatureVector object</param>
        /// <returns>Distance between v1 and v2</returns>
        public static double Distance(FeatureVector v1, FeatureVector v2)
        {
            double dist = 0;
            // Both vectors must be at least as long as v1.
            for (int i = 0; i < v1._vector.Length; i++)
            {
                dist += (v1._vector[i] - v2._vector[i]) * (v1._vector[i] - v2._vector[i]);
            }
            // Euclidean distance over the coordinates that are compared.
            return Math.Sqrt(dist);
        }

        public double DistanceTo(FeatureVector v)
        {
            return FeatureVector.Distance(this, v);
        }
        
        /// <summary>
        /// Array of double which defines vector coordinates
        /// </summary>
		private double[] _vector = null;
	}
}
