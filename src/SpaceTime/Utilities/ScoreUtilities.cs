namespace SpaceTime.Utilities
{
	/// <summary>
	/// Summary description for ScoreUtilities.
	/// </summary>
	public class ScoreUtilities
	{
		/// <summary>
		/// Linear map from 0..1 to -5..1, e.g. 0.5 gives -2.
		/// </summary>
		public static double iet2stm(double ietScore)
		{
			return -5.0+(6.0)*(ietScore);
		}
	}
}
