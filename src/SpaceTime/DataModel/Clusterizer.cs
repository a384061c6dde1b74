using System.Collections;

namespace SpaceTime.DataModel
{
	/// <summary>
	/// Clustering algorithm.
	/// </summary>
	public class Clusterizer
	{
        public Clusterizer()
        {
        }

        /// <summary>
        /// This static method performs clustering.
        /// ATTENTION: Algorythm is not perfect!
        /// </summary>
        /// <param name="objects">List of objects for clustering. Each item should be ClusterElement</param>
        /// <returns>List of lists. Each internal list is a cluster. Objects in each list are ClusterElements</returns>
        public static ArrayList Cluster(ArrayList objects)
        {
            if (objects == null)
                return null;

            // Used elements are marked in a copy, so the caller's list stays as it was.
            objects = new ArrayList(objects);
            ArrayList result = new ArrayList();
            int n = objects.Count;

            // A last element left unclaimed forms a cluster of its own.
            for (int i = 0; i < n; i++)
            {
                if (objects[i] != null)
                {
                    // Every non-null item must be a ClusterElement or the cast throws.
                    ClusterElement e1 = (ClusterElement)objects[i];
                    ArrayList cluster = new ArrayList();
                    cluster.Add(e1);
                    objects[i] = null; // Mark this element as used
                    for (int j = i + 1; j < n; j++)
                    {
                        if (objects[j] != null)
                        {
                            ClusterElement e2 = (ClusterElement)objects[j];
                            // Only distance exactly 0 joins a cluster. Each cluster is seeded by
                            // the first unused element in list order.
                            double d = e1.DistanceTo(e2);
                            // Yes, it's a bug. We should not have direct comparison of real numbers.
                            // But this bug is intentional. Usually this function will be called to cluster rooms by simple, discrete parameters
                            // For example, it may be room type, has projector, has internet and so on.
                            // In such situation discrete parameters will give Euclid metric = 0
                            if (d == 0)
                            {
                                cluster.Add(e2);
                                objects[j] = null;
                            }
                        }
                    }
                    result.Add(cluster);
                }
            }
            return result;

        }
	}
}
