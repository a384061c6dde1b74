using System;
using System.Collections;
using System.Globalization;
using Ch.Elca.Iiop.Idl;

namespace SpaceTime.DataModel
{
    /// <summary>
    /// YUncertainPlfImpl is an implementation of the YUncertainPlf interface
    /// defined in SpaceTimeDataModel.idl 
    /// </summary>
    [Serializable]
    public class YUncertainPlfImpl : YUncertainPlf
    {
        /// <summary>
        /// With null points, Size, GetX and GetY throw until the data is set.
        /// </summary>
        public YUncertainPlfImpl()
            : base()
        {
            // default constructor
            m__xPoints=null;
            m__yPuds=null;
        }

        /// <summary>
        /// xPoints must hold doubles and yPuds UncertaintyDistributionData at the same indices, or
        /// the casts throw.
        /// </summary>
        public YUncertainPlfImpl(ArrayList xPoints, ArrayList yPuds)
        {
            // the construktor expects two equal sized ArrayLists of
            // Doubles and UncertaintyDistributionDatas as its arguments
            // (the elements inside the ArrayLists can't be specified)
            // store import x data
	    if(xPoints.Count!=yPuds.Count
	       || xPoints.Count == 0)
            {
                m__xPoints=null;
                m__yPuds=null;
		throw new ArgumentException
		    ("Wrong arument passed to YUncertainPlfImpl constructor");
            }
            // The counts were checked above, so the loop reads within both lists.
            m__xPoints = new double[xPoints.Count];
            m__yPuds=new UncertaintyDistributionData[xPoints.Count];
            for(int i=0; i<xPoints.Count; i++)
            {
                m__xPoints[i]=(double)xPoints[i];
                m__yPuds[i]=(UncertaintyDistributionData)yPuds[i];
            }
        }

        // implemented interface methods
        // -----------------------------
        public override int Size()
        {
            return m__xPoints.Length;
        }
            
	public override double GetX(int index)
	{
	    return m__xPoints[index];
	}
        
	public override UncertaintyDistributionData GetY(int index)
	{
	    return m__yPuds[index];
	}

	/// <summary>
	/// True only when every y distribution is singular; true for an empty list.
	/// </summary>
	public bool isCertain()
	{
	    foreach (UncertaintyDistributionData uddData in m__yPuds)
		if (!uddData.IsSingular())
		    return false;

	    return true;
	}

	/// <summary>
	/// Returns null unless the function is certain. Each y value is parsed from the Low string of
	/// its first item, and control points alternate x and y, e.g. (0,5),(10,7) gives [0,5,10,7].
	/// </summary>
	public CertainPlf ConvertToCertainPlf()
	{
	    if (!isCertain())
		return null;

	    ArrayList ctrlPts = new ArrayList();
	    for (int i=0; i<Size(); i++)
	    {
		double xVal = GetX(i);
		// Double.Parse reads a dot as the decimal separator whatever the current culture, and
		// throws on text that is not a number.
		double yVal = Double.Parse(GetY(i).GetItem(0).Low, CultureInfo.InvariantCulture);
		ctrlPts.Add(xVal);
		ctrlPts.Add(yVal);
	    }

	    CertainPlf retCertainPlf = new CertainPlfImpl(ctrlPts);

	    return retCertainPlf;
	}
    }
}
