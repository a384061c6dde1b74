/*
 * Helpers over the VendorsInfo model. getAllServices groups resource functions by service, and
 * unifyServices merges each group into a single function. getCostPenalty and getServiceCost read
 * costs used for ranking and wording questions. unifyServices relies on the private helpers for
 * running-maximum scores, greedy merging and dropping collinear points.
 */
using System;
using System.Collections;

namespace OrderElicitation
{
	#region generic Vendor Optimizer utils.

	/// <summary>
	/// Utility functions over the vendor data model that are not
	/// part of the data model classes themselves.
	/// </summary>
	public class VendorsInfoUtils
	{
		public static void dumpPlf(CertainPlfInfo plf) {
			for (int i = 0; i < plf.Size; i++) {
				// Writes one line per point, as index:(x,y), to standard error.
				Console.Error.WriteLine(i + ":: (" + plf.getX(i) + "," + plf.getY(i) + ")");
			}
		}

		/// <summary>
		/// Combines the resource functions of each service into a single
		/// function.  Where a service has several functions, a new score
		/// function is built from the greatest score increments of each.
		/// </summary>
		public static Hashtable unifyServices(Hashtable allFunctions)
		{
			Hashtable rt = new Hashtable(allFunctions.Count);

			ICollection fno = allFunctions.Keys;

			foreach (string svc in fno)
			{
				ArrayList rfcs = (ArrayList)allFunctions[svc];
				switch (rfcs.Count) {
					// A service with no functions gets a constant-zero score, no cost function and
					// an empty event id.
					case 0:
						ResourceFunctionInfo newRfci = new TransientResourceFunction(
							"", svc,
							TransientCertainPlf.ConstantZero, null);
						rt.Add(svc, newRfci);
						break;
					case 1:
						rt.Add(svc, rfcs[0]);
						break;
					default:
						ArrayList scoreSegs = new ArrayList();
						ArrayList scoreLens = new ArrayList();
						// Each score is sampled at integers 0 up to its last X, and only new
						// running maxima are kept. Scores 0, 2, 2, 5 at x 0 to 3 become the points
						// (0,0), (1,2), (3,5).
						for (int i = 0; i < rfcs.Count; i++) {
							ResourceFunctionInfo rfi = (ResourceFunctionInfo)rfcs[i];
							CertainPlfInfo score = rfi.ScorePlf;
							TransientCertainPlf increasingScore = new TransientCertainPlf();
							double scoreVal = double.MinValue;
							int scoreLen = (int)score.getX(score.Size-1);
							scoreLens.Insert(i, scoreLen);
							for (int j = 0; j <= scoreLen; j++) {
								double next = score.getYatX(j);
								if (scoreVal<next) {
									scoreVal = next;
									increasingScore.addPoint(j, next);
								}
							}
							scoreSegs.Add(replaceScoreFn(rfi, increasingScore));
						}
						
						bool fil = false;
						ArrayList segs = new ArrayList(scoreSegs.Count);
						fillWithZeros(segs);
						TransientCertainPlf segsValue = new TransientCertainPlf();
						double lastX = 0;
						// segs holds each function's current integer position, starting at 0. Each
						// round advances the function whose next unit step gains the most, with
						// ties going to the lower index. The running total, capped at 1, is
						// appended at x = 1, 2 and so on. Steps of 0.5 then 0.1 in one function
						// and 0.3 in another give 0.5, 0.8, 0.9.
						while (!fil) {
							int maxFnIx = -1;
							double maxDelta = -1;
							double prevSegApproxValue = double.MinValue;
							int ixInSeg = -1;
							fil = true;
							for(int i = 0; i<scoreSegs.Count; i++) {
								CertainPlfInfo c = ((ResourceFunctionInfo)
									scoreSegs[i]).ScorePlf;
								int ix = (int)segs[i];
								if(ix >= (int)scoreLens[i]) continue;
								fil = false;
								double delta = c.getYatX(ix + 1) -
									c.getYatX(ix);
								if(delta > prevSegApproxValue) {
									prevSegApproxValue = delta;
									ixInSeg = i;
									maxFnIx = ix+1;
									if(segsValue.Size == 0)
										maxDelta = c.getYatX(ix) + delta;
									else
										maxDelta = segsValue.getY(
											segsValue.Size - 1) + delta;
									
								}
							}
							// ixInSeg stays -1 only once every function has reached its last X.
							if (ixInSeg == -1) {
								fil = true;
								continue;
							}
							segs[ixInSeg] = maxFnIx;
							
							lastX++;

							// bound maxDelta.
							maxDelta = Math.Min(1, maxDelta);

							segsValue.addPoint(lastX, maxDelta);
						}
							
						CertainPlfInfo unSegs = unifySegments(segsValue);
							
						// The merged function keeps the first function's event id, service and
						// cost function.
						rt.Add(svc, replaceScoreFn((ResourceFunctionInfo)rfcs[0], unSegs));
						break;
				}
			}
			return rt;
		}
		
		// Drops the points at which the slope does not change. A curve of fewer than two points has
		// no slope; an empty one scores zero, as a service without functions does.
		private static CertainPlfInfo unifySegments(CertainPlfInfo inputFn) {
			if (inputFn.Size < 2)
				return inputFn.Size == 0 ? TransientCertainPlf.ConstantZero : inputFn;
			TransientCertainPlf t = new TransientCertainPlf();
			t.addPoint(inputFn.getX(0), inputFn.getY(0));
			double diffxy1 = inputFn.getY(1) - inputFn.getY(0);
			int dxy1ix = (int)inputFn.getX(0);
			// Keeps the first and last points and each point where the y step to the next point
			// changes, with exact equality. For y values 1, 2, 3, 5 this keeps points 0, 2 and 3.
			for (int i = 0; i < inputFn.Size - 1; i++) {
				double dxy2 = inputFn.getY(i+1) - inputFn.getY(i);
				if (dxy2 != diffxy1) {
					t.addPoint(inputFn.getX(i), inputFn.getY(i));
					diffxy1 = dxy2;
				}
			}
			t.addPoint(inputFn.getX(inputFn.Size - 1),
				inputFn.getY(inputFn.Size - 1));
			return t;
		}
		
		private static ResourceFunctionInfo replaceScoreFn(
			ResourceFunctionInfo oldRFn, CertainPlfInfo newScore) {
			ResourceFunctionInfo rt = new TransientResourceFunction(
				oldRFn.EventId, oldRFn.Service, newScore, oldRFn.CostPlf);
			return rt;
		}

		private static void fillWithZeros(ArrayList al) {
			// Fills up to Capacity, not Count, so a list created with capacity n ends up holding n
			// zeros.
			for (int i = 0; i<al.Capacity; i++) {
				if (al.Count <= i || al[i] == null)
					al.Insert(i, 0);
				else
					al[i] = 0;
			}
		}

		public static double getCostPenalty(
			VendorsInfo vi, double increment)
		{
			CertainPlfInfo costFunction = vi.CostFunction;
			double costFunctionWeightD = vi.CostFunctionWeight;

			// TotalInitialCost is a string read with double.Parse, which throws on text it cannot
			// parse. The penalty is the weighted rise of the cost function from this base to base
			// plus increment. Weight 2 with a slope of 0.01 and an increment of 50 gives 1.
			double minCost = double.Parse(vi.TotalInitialCost);

			double val = costFunctionWeightD *
				costFunction.getYatX(increment + minCost);
				 
			double baseCostVal = costFunctionWeightD *
				costFunction.getYatX(minCost);
				
			return val - baseCostVal;
		}

		public static double getServiceCost(VendorsInfo vi, string serviceName)
		{
			// Stays positive infinity when no function of the service has a cost function;
			// otherwise it becomes the least cost at quantity 1.
			double a = double.PositiveInfinity;
			foreach (ResourceFunctionInfo rfi in vi.ResourceFunctions) {
				if (rfi.CostPlf == null)
					continue;
				string sn = rfi.Service;
				if (sn.Equals(serviceName))
					a = Math.Min(a, rfi.CostPlf.getYatX(1));
			}
			
 			return a;
		}

		public static Hashtable getAllServices(VendorsInfo vi)
		{
			Hashtable newServiceFns = new Hashtable();
			
			// Listed services start with empty lists, so services without functions still reach
			// unifyServices. A function naming an unlisted service gets a list of its own.
			foreach(string s in vi.Services) {
				newServiceFns[s] = new ArrayList();
			}
			
			foreach( ResourceFunctionInfo rfi in vi.ResourceFunctions) {
				string s = rfi.Service;
				ArrayList al = (ArrayList) newServiceFns[s];
				if (al == null)
				{
					al = new ArrayList();
					newServiceFns[s] = al;
				}
				al.Add(rfi);
			}
			return newServiceFns;
		}
	}
	#endregion
}
