/*
 * Holds one x,y point in the inherited xVal and yVal. The constructor without arguments gives the
 * origin.
 */
using System;

namespace SpaceTime.DataModel
{
	/// <summary>
	/// Summary description for TupleImpl.
	/// </summary>
	[Serializable]
	public class TupleImpl: Tuple
	{
        public TupleImpl() 
        {
            xVal = 0;
            yVal = 0;
        }

        public TupleImpl(double x, double y) 
        {
            xVal = x;
            yVal = y;
        }
	}
}
