// Stand-in for the wrapped numeric library's intervals (IntervalW), which no package registry
// serves: the real interval that MathObjectConverter builds a distribution's pieces from.
namespace IntervalW
{
	public class RealIntervalW
	{
		public double Low;
		public double High;

		public RealIntervalW(double low, double high, bool open)
		{
			Low = low;
			High = high;
		}
	}
}
