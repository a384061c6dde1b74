/*
 * Piecewise-linear function kept as x-to-y points in a SortedList in ascending x order. getYatX
 * returns the stored y at a known x, holds the end values flat outside the points, and
 * interpolates linearly between neighbours.
 */
using System.Collections;

namespace OrderElicitation
{
	#region code to create transienct data
	public class TransientCertainPlf : CertainPlfInfo
	{
		public static CertainPlfInfo constantZero = null;
		
		private SortedList vals = new SortedList();
		
		public double getX(int ix) {
			return (double)vals.GetKey(ix);
		}
		public double getY(int ix) {
			return (double)vals.GetValueList()[ix];
		}
		public double getYatX(double x) {
			if (vals.ContainsKey(x))
				return (double)vals[x];
			else {
				if (vals.Count == 1) {
					return getY(0);
				} else
					
				// constant functions.
				if (x <= getX(0))
					return getY(0);
				else
				if (x >= getX(vals.Count-1))
					return getY(vals.Count-1);
				else {
					
				// search for the neighbors of x.
					int ix = 1;
					// Stops at the first stored x that is not below x; the end checks above make
					// sure one exists. E.g. points (0,0) and (10,5) with x=4 give slope 0.5 and
					// the result 2.
					while (getX(ix) < x) {
						ix++;
					}
					int ix1 = ix - 1;
					
					double x1, x2, y1, y2;
					x1 = getX(ix1);
					x2 = getX(ix);
					y1 = getY(ix1);
					y2 = getY(ix);
					
				// y = mx + b.
					double m = (y2 - y1)/(x2 - x1);
					double b = y1 - m * x1;
					
					return m * x + b;
				}
			}
		}

		public int Size {
			get { return vals.Count; }
		}
		
		/// <summary>
		/// Adding a point at an x that is already stored overwrites its y.
		/// </summary>
		public void addPoint(double x, double y) {
			vals[x] = y;
		}

		/// <summary>
		/// Built on first use as the single point (0,0), so getYatX returns 0 everywhere.
		/// </summary>
		public static CertainPlfInfo ConstantZero {
			get {
				if (constantZero == null) {
					TransientCertainPlf tcp = new TransientCertainPlf();
					tcp.addPoint(0, 0);
					constantZero = tcp;
				}
				return constantZero;
			}
		}
	}
	#endregion
}
