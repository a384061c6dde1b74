/*
 * Stores a certain piecewise-linear function as one flat array of x,y pairs. It answers point
 * queries by clamping at the ends and interpolating linearly in between, using a binary search
 * over the points. Mean and StDev give the expected value and the standard deviation of the
 * function's y when its x follows a given uncertainty distribution. They walk the function's
 * segments across each interval of the distribution and add exact integrals of linear pieces.
 */
using System;
using System.Collections;
using System.Globalization;

namespace SpaceTime.DataModel
{
	/// <summary>
	/// Summary description for CertainPlfImpl.
	/// </summary>
	[Serializable]
	public class CertainPlfImpl : CertainPlf
	{
        public CertainPlfImpl() 
        {
            // A null array stands for a function with no points; Size reports 0 for it.
            m__data = null;
        }
        public CertainPlfImpl(ArrayList data) 
        {
           // The list must hold boxed doubles in interleaved order x0, y0, x1, y1, and so on;
           // unboxing any other type throws.
           m__data = new double[data.Count];
           for(int i = 0; i < data.Count; i++)
               m__data[i] = (double)data[i];            
        }
        public CertainPlfImpl(CertainPlf plf)
        {
            m__data = null;
            if (plf.Size() != 0)
            {
                // An empty source leaves the array null rather than allocating a zero-length one.
                m__data = new double[2 * plf.Size()];
                for (int i = 0; i < plf.Size(); i++)
                {
                    m__data[2 * i] = plf.GetX(i);
                    m__data[2 * i + 1] = plf.GetY(i);
                }
            }
        }

        public override void AddPoint(double x, double y) {
            // Each call copies the whole array into one two slots longer and appends the point at
            // the end. Points are kept in call order, so callers must add them in ascending x for
            // the searches below to hold.
            int newLength = (m__data != null ? m__data.Length + 2 : 2);
            double[] newArray = new double[newLength];
            if (m__data != null)
                m__data.CopyTo(newArray, 0);
            newArray[newLength - 2] = x;
            newArray[newLength - 1] = y;
            m__data = newArray;
        }

        public override int Size() 
        {
            if (m__data == null)
                return 0;
            // Two doubles per point, so an array of length 6 holds 3 points.
            return m__data.Length / 2;
        }

        public override double GetX(int index) 
        {
            // Point i lives at slots 2i (x) and 2i+1 (y), so index 1 reads slots 2 and 3.
            return m__data[index * 2];
        }
        
        public override double GetY(int index) 
        {
            return m__data[index * 2 + 1];
        }

        /// <summary>
        /// Starts from the first y, so a function below 0 gives its largest y; an empty one gives 0.
        /// </summary>
        public override double GetMaxY()
        {
            double max = Size() > 0 ? GetY(0) : 0;
            for (int i = 0; i < Size(); i++)
                max = System.Math.Max(GetY(i), max);
            return max;
        }

        /// <summary>
        /// Scans from the second point and replaces the candidate only on a strictly larger y, so
        /// on ties the earliest point wins. It needs at least one point, because GetX(0) is read on
        /// a null array otherwise.
        /// </summary>
        public override Tuple GetMax()
        {
            int maxIndex = 0;
            for (int i = 1; i < Size(); i++)
                if (GetY(maxIndex) < GetY(i))
                    maxIndex = i;
            Tuple max = new TupleImpl(GetX(maxIndex), GetY(maxIndex));
            return max;
        }

        public override double GetYatX(double x) 
        {
            // size is the last index. With one point, both branches return its y, so the function
            // is a constant. With no points, GetX(0) reads a null array and throws.
            int size = Size() - 1;
            if (x <= GetX(0))
                return GetY(0);
            else if (x >= GetX(size))
                return GetY(size);
            else
                return GetYatX(x, 0, size);            
        }

        /// <summary>
        /// Binary search that keeps GetX(n1) &lt;= x &lt;= GetX(n2) until the points are adjacent.
        /// For x = 15 with points at x 0, 10, 20 and 30, the range 0..3 goes to 1..3 (x &gt;= 10),
        /// then to 1..2 (x &lt; 20), and interpolation runs between 10 and 20.
        /// </summary>
        private double GetYatX(double x, int n1, int n2) 
        {
            if (n2 == n1 + 1) 
            {
                double x1 = GetX(n1);
                double x2 = GetX(n2);
                double y1 = GetY(n1);
                double y2 = GetY(n2);
                // Linear interpolation: between (10, 100) and (20, 200), x = 15 gives 100 + 5 *
                // 100 / 10 = 150.
                return y1+(x-x1)*(y2-y1)/(x2-x1);
            } 
            else 
            {
                int n = (n2 + n1) / 2;
                double xn = GetX(n);
                if (x < xn) 
                {
                    return GetYatX(x, n1, n);
                } 
                else 
                {
                    return GetYatX(x, n, n2);
                }
            }
        }


        /// <summary>
        /// The standard deviation of y when x is distributed as given. It needs at least one point.
        /// </summary>
        public double StDev(UncertaintyDistributionData distribution) 
        {
             return SubstitutePUD(distribution, true);
        }

        /// <summary>
        /// The expected value of y when x is distributed as given, with each item's probability
        /// spread uniformly over its interval.
        /// </summary>
        public double Mean(UncertaintyDistributionData distribution) 
        {
            return SubstitutePUD(distribution, false);
        }

        // When returnStDev param = true function returns st. deviation
        // When returnStDev param = false function returns Mean
        // This parameter was introduced to avoid code duplication        
        private double SubstitutePUD(UncertaintyDistributionData dist, bool returnStDev) 
        {

            // The domain is widened to cover the whole distribution, so x below the first point
            // sees a flat y of GetY(0), and x above the last point sees a flat y of the last y.
            double domainLowBound = System.Math.Min(GetX(0), (double)dist.GetMin());
            double domainHihBound = System.Math.Max(GetX(Size() - 1), (double)dist.GetMax());

            // The first segment runs from the low bound of the domain to the first point, with the
            // same y at both ends, which gives the flat left extension.
            double X1 = domainLowBound;
            double Y1 = GetY(0);

            // plfIndex is the next point to become the segment's right end; it only increases
            // across all items.
            int plfIndex = 0;
            double X2 = GetX(plfIndex);
            double Y2 = GetY(plfIndex);
            plfIndex++;

            double integralOft2 = 0;
            double integralOft = 0;
            
            // Items must come in ascending order of interval, since the segment cursor only moves
            // forward. Bounds are parsed at float precision, in the invariant culture.
            for (int i = 0; i < dist.Size(); i++)
            {
                // Each item spreads its probability pj uniformly over [aj, bj].
                Item I = dist.GetItem(i);
                double aj = float.Parse(I.Low, CultureInfo.InvariantCulture);
                double bj = float.Parse(I.High, CultureInfo.InvariantCulture);
                double pj = I.Uncertainty;
                bool boolLoop = true;
                // Each pass handles the overlap of the current segment [X1, X2] with the item's
                // interval. It gives the overlap its share of pj in proportion to width and
                // records the y values at the overlap's ends.
                while (boolLoop)
                {
                    double Yaj, Ybj, p;
                    // A point mass takes the interpolated value at aj and its whole probability;
                    // a segment of zero width (a point mass at the first x) gives Y2.
                    if (aj == bj)
                    {
                        if (X1 <= aj && aj <= X2)
                        {
                            Yaj = X2 == X1 ? Y2 : ((Y2 * (aj - X1)) + (Y1 * (X2 - aj))) / (X2 - X1);
                            Ybj = Yaj;
                            p = pj;
                        }
                        else
                        {
                            Yaj = Ybj = p = 0;
                        }
                    }
                    else
                    {
                        // The segment ends at or before the interval starts, so it carries no
                        // probability; the loop moves to the next segment.
                        if (X2 <= aj)
                        {
                            Yaj = Ybj = p = 0;
                        }
                        else 
                        {
                            // The segment ends inside the interval. The overlap is [aj, X2] when
                            // the segment starts before aj, and the whole segment otherwise.
                            if (X2 <= bj)
                            {
                                if (X1 <= aj)
                                {
                                    Yaj = ((Y2 * (aj - X1)) + (Y1 * (X2 - aj))) / (X2 - X1);
                                    Ybj = Y2;
                                    // Share of pj by width: interval [0, 10], segment [-5, 4]
                                    // gives overlap [0, 4] and p = pj * 4 / 10.
                                    p = pj * (X2 - aj) / (bj - aj);
                                }
                                else
                                {
                                    Yaj = Y1;
                                    Ybj = Y2;
                                    p = pj * (X2 - X1) / (bj - aj);
                                }
                            }
                            else
                            {
                                // The segment reaches past bj. The overlap is the whole interval
                                // (p = pj) when the segment also starts before aj; otherwise it is
                                // [X1, bj].
                                if (X1 <= aj)
                                {
                                    Yaj = ((Y2 * (aj - X1)) + (Y1 * (X2 - aj))) / (X2 - X1);
                                    Ybj = ((Y2 * (bj - X1)) + (Y1 * (X2 - bj))) / (X2 - X1);
                                    p = pj;
                                }
                                else
                                {
                                    Yaj = Y1;
                                    Ybj = ((Y2 * (bj - X1)) + (Y1 * (X2 - bj))) / (X2 - X1);
                                    p = pj * (bj - X1) / (bj - aj);
                                }
                            }
                        }
                    }
                    // Both integrals assume y is linear across the overlap, which holds because
                    // the overlap lies within one segment.
                    if (returnStDev) integralOft2 += SquareIntegral(Yaj, Ybj, p);
                    integralOft += LinearIntegral(Yaj, Ybj, p);
                    // The segment cursor is left in place when the interval ends inside it, so the
                    // next item starts from this same segment.
                    if (X2 >= bj)
                    { boolLoop = false; }
                    else
                    {
                        X1 = X2; Y1 = Y2;
                        // Past the last point, the segment extends to the high bound of the
                        // domain. Y2 is left unchanged, which gives the flat right extension.
                        if (plfIndex < Size())
                        {
                            X2 = GetX(plfIndex);
                            Y2 = GetY(plfIndex);
                            plfIndex++;
                        }
                        else
                            X2 = domainHihBound;
                    }
                }
            }

            // Variance is E[y²] minus (E[y])². Both integrals are summed over the same pieces, so
            // the probabilities must add to about 1 for the result to be a true variance.
            if (returnStDev)
                return System.Math.Sqrt(integralOft2 - integralOft * integralOft);
            else
                return integralOft;
        }

        /// <summary>
        /// E[y²] for y linear from a to b under a uniform share p is p(a² + ab + b²)/3. For a = 0,
        /// b = 3 and p = 1, that is 3.
        /// </summary>
        private double SquareIntegral(double a, double b, double p) 
        {
            return p * (a * a + a * b + b * b) / 3;
        }

        /// <summary>
        /// E[y] for y linear from a to b under a uniform share p is p(a + b)/2. For a = 2, b = 4
        /// and p = 0.5, that is 1.5.
        /// </summary>
        private double LinearIntegral(double a, double b, double p) 
        {
            return p * (a + b) / 2;
        }
    }
}
