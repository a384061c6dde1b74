/*
 * Times wall-clock milliseconds between paired tick and tock calls, keeping per-instance totals
 * plus a grandTotal shared by all instances.
 */
using System;

namespace SpaceTimeMain.DefaultRuleApp
{
	public class TickTock
	{
		public static int grandTotal=0;

		public DateTime intervalStart;
		private string label=null;
		private double p=0;
		private Random r=new Random();

		public int total=0;
		public int ticks=0;

		public TickTock(string label)
		{
			this.label=label;
		}
		
		public TickTock(string label, double p)
		{
			this.label=label;
			this.p=p;
		}

		public void tick()
		{
			intervalStart=DateTime.Now;	
		}

		public void tock()
		{
			DateTime dt=DateTime.Now;
			int diff=(int)(dt-intervalStart).TotalMilliseconds;
			total+=diff;
			grandTotal+=diff;
			ticks++;
			// With p of 0.05, about one tock in twenty prints its interval and a summary to
			// standard error; p of 0 never prints.
			if ((p > 0.0)&&(r.NextDouble()<p)) {
				Console.Error.WriteLine(diff+" :: "+label);
				dump();
			}
		}

		public void dump()
		{
			// Before any tock, ticks is 0 and the double division gives NaN.
			double avg=((double)total)/((double)ticks);
			Console.Error.WriteLine(label+": "+total+" / "+ticks+" = "+avg);
			Console.Error.WriteLine("TOTAL: "+grandTotal);
		}
	}
}
