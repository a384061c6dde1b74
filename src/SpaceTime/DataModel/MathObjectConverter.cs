/*
 * Translates between this data model's uncertainty distributions and piecewise-linear functions
 * and the wrapper types of the Numeric_PUDW, IntervalW and PLFunctionW libraries. Each Convert
 * overload handles one direction for one type, picked by the argument type. The nested types are
 * built by calling the overloads for their parts: an uncertain function is a weighted set of
 * y-uncertain functions whose y values are distributions. Some wrapper-to-model directions go
 * through XML and the adapter's loaders instead of copying field by field.
 */
using System;
using System.Collections;
using System.Xml;

using Numeric_PUDW;
using IntervalW;
using PLFunctionW;


namespace SpaceTime.DataModel
{
	/// <summary>
	/// Summary description for MathObjectConverter.
	/// </summary>
    public class MathObjectConverter
    {
         // Converts C# UncertaintyDistributionData to Java PUD
        public static RealPUDW Convert(UncertaintyDistributionData pud) 
        {
            ArrayList al = new ArrayList();
            for(int i=0; i < pud.Size(); i++) 
            {
                Item it = pud.GetItem(i);
                // Bounds are parsed with the current culture, unlike the invariant-culture parsing
                // in CertainPlfImpl.
                RealIntervalW interval = new RealIntervalW(double.Parse(it.Low), double.Parse(it.High), false);
                RealPUDW._PUD item = new RealPUDW._PUD();

                item.ri = interval;
                item.prob = it.Uncertainty;
                al.Add(item);
            }

            return new RealPUDW(al, false);
        }

		// Converts Java PUD to C# UncertaintyDistributionData
		public static UncertaintyDistributionData Convert(RealPUDW pud) 
		{
			ArrayList al = new ArrayList();
			for(int i=0; i < pud.Size(); i++) {
                // Bounds are turned into text with the current culture, and probabilities are
                // narrowed to float.
                Item it = new ItemImpl((float)pud.GetProb(i), pud.GetLowerBound(i).ToString(), pud.GetUpperBound(i).ToString(), null);
				al.Add(it);

				}
			return new UncertaintyDistributionDataImpl(al);
        }


        public static CertainPlf Convert(CertainPLFunctionW plf) 
        {
            // Reads the function from the first child of the wrapper's XML form.
            return  SpaceTimeDataAdapterImpl.LoadCertainPlf(((XmlNode)plf.toXml()).FirstChild);
        }
        // Converts C# CertainPLF to Java CertainPL function
        public static CertainPLFunctionW Convert(CertainPlf plf) {
            CertainPLFunctionW cplf = new CertainPLFunctionW();
            for(int j=0; j<plf.Size(); j++) {
                double xj = plf.GetX(j);
                double yj = plf.GetY(j);
                // Points are appended in index order, so the wrapper gets them in the same x order
                // as the source.
                cplf.addPoint(plf.GetX(j), plf.GetY(j));
                }
            return cplf;
        }

        public static YUncertainPlf Convert(yUncertainPLFunctionW plf) 
        {
            return SpaceTimeDataAdapterImpl.LoadYUncertainPlf(plf.toXml());
        }
        public static yUncertainPLFunctionW Convert(YUncertainPlf plf) 
        {
            yUncertainPLFunctionW yupc = new yUncertainPLFunctionW();
            for(int j=0; j<plf.Size(); j++) {
                // Each y value is a distribution, converted by the first overload.
                yupc.addPoint(plf.GetX(j), Convert(plf.GetY(j)));
            }
            return yupc;
        }

        // Converts Java UncertainPLF to C# UncertainPLF
        public static UncertainPlf Convert(UncertainPLFunctionW plf) {
            ArrayList probs = new ArrayList();
            ArrayList plfs = new ArrayList();

            // Probabilities and functions are collected in parallel lists, so index i in one
            // matches index i in the other.
            for(int i = 0; i < plf.Size(); i++)
            {
                probs.Add((float)plf.GetProbAt(i));
                plfs.Add(Convert(plf.GetFunctionAt(i)));
            }
            return new UncertainPlfImpl(probs, plfs);
        }

        public static UncertainPLFunctionW Convert(UncertainPlf plf)
        {
            UncertainPLFunctionW upc = new UncertainPLFunctionW();
            for(int i = 0; i < plf.Size(); i++)
            {
                YUncertainPlf yPlf = plf.GetItem(i);
                yUncertainPLFunctionW cplf = MathObjectConverter.Convert(yPlf);
                double prob = plf.GetItemProb(i);
                // Each item is converted with the y-uncertain overload and added with its own
                // probability.
                upc.AddPLF(cplf, prob);
            }
            return upc;
        }
    }
}
