using System;
using System.Collections;
using System.Xml;

namespace DynamicLearning {
  /// <summary>
  /// A distribution over integers: pieces [low, high] (inclusive), each with a probability, plus
  /// the probability that the value is absent.
  /// </summary>
  public abstract class PUD {
    internal ArrayList lows = new ArrayList();
    internal ArrayList highs = new ArrayList();
    internal ArrayList probs = new ArrayList();
    internal double absentProb = 0;

    /// <summary>
    /// The present and absent mass as a distribution. An absent share at or below lower counts as
    /// none, at or above upper as all; with no mass at all the value is unknown.
    /// </summary>
    public PUD conform(double lower, double upper) {
      double present = 0;
      foreach(double p in probs) present += Math.Max(p, 0);
      double absent = Math.Max(absentProb, 0);
      if(present + absent <= 0) return UnknownPUD.Instance;
      double absentShare = absent / (present + absent);
      if(absentShare >= upper) return AbsentPUD.Instance;
      if(absentShare <= lower) absentShare = 0;
      ArrayPUD result = new ArrayPUD(probs.Count);
      for(int i=0; i<probs.Count; i++) {
        double p = Math.Max((double)probs[i], 0);
        if(p > 0) result.addPiece((int)lows[i], (int)highs[i], (float)(p / present * (1 - absentShare)));
      }
      result.absentProb = absentShare;
      return result;
    }

    public XmlNode toXml() {
      return toXml(true);
    }

    /// <summary>
    /// &lt;pud&gt;&lt;piece prob low high/&gt;...&lt;/pud&gt; (an absent share as a piece with
    /// nominal="absent"); unless pudOnly, inside a &lt;value&gt; element as the rule files hold it.
    /// </summary>
    public XmlNode toXml(bool pudOnly) {
      XmlDocument doc = new XmlDocument();
      XmlElement pud = doc.CreateElement("pud");
      for(int i=0; i<probs.Count; i++) {
        XmlElement piece = doc.CreateElement("piece");
        piece.SetAttribute("prob", ((double)probs[i]).ToString());
        piece.SetAttribute("low", lows[i].ToString());
        piece.SetAttribute("high", highs[i].ToString());
        pud.AppendChild(piece);
      }
      if(absentProb > 0) {
        XmlElement piece = doc.CreateElement("piece");
        piece.SetAttribute("prob", absentProb.ToString());
        piece.SetAttribute("nominal", "absent");
        pud.AppendChild(piece);
      }
      if(pudOnly) return pud;
      XmlElement value = doc.CreateElement("value");
      value.AppendChild(pud);
      return value;
    }
  }

  public class ArrayPUD : PUD {
    public ArrayPUD(int pieceCount) {
      lows.Capacity = pieceCount; highs.Capacity = pieceCount; probs.Capacity = pieceCount;
    }

    public void addPiece(int low, int high, float prob) {
      lows.Add(low); highs.Add(high); probs.Add((double)prob);
    }

    public static ArrayPUD createDeltaFunction(int value) {
      ArrayPUD d = new ArrayPUD(1);
      d.addPiece(value, value, 1);
      return d;
    }

    /// <summary>
    /// Smallest low of the pieces; int.MaxValue with no pieces.
    /// </summary>
    public int LowerBound {
      get {
        int b = int.MaxValue;
        foreach(int low in lows) b = Math.Min(b, low);
        return b;
      }
    }

    public int UpperBound {
      get {
        int b = int.MinValue;
        foreach(int high in highs) b = Math.Max(b, high);
        return b;
      }
    }

    /// <summary>
    /// Spreads each piece evenly over its integers [low, high] and gives every bin of
    /// createFixedCountBins(lower, upper, count) the part that falls into it; what lies outside
    /// the grid goes to the nearest end bin. The absent mass is kept.
    /// </summary>
    public BinnedPUD binFixedCountBins(int lower, int upper, int count) {
      BinnedPUD b = BinnedPUD.createFixedCountBins(lower, upper, count);
      b.absentProb = absentProb;
      if(count <= 0) return b;
      for(int i=0; i<probs.Count; i++) {
        double low = (int)lows[i], high = (int)highs[i] + 1.0, prob = (double)probs[i];
        for(int bin=0; bin<count; bin++) {
          double binLow = bin == 0 ? double.MinValue : b.Edge(bin);
          double binHigh = bin == count-1 ? double.MaxValue : b.Edge(bin+1);
          double overlap = Math.Min(high, binHigh) - Math.Max(low, binLow);
          if(overlap > 0) b.incrementBinProb(bin, prob * overlap / (high - low));
        }
      }
      return b;
    }
  }

  /// <summary>
  /// A histogram on a fixed grid: count bins splitting the integers lower..upper evenly, holding
  /// weights that updates add to and subtract from, and an absent weight.
  /// </summary>
  public class BinnedPUD : ArrayPUD {
    public static int defaultBinCount = 10;

    private int lower, upper, count;

    private BinnedPUD(int lower, int upper, int count) : base(count) {
      this.lower = lower; this.upper = upper; this.count = count;
      for(int i=0; i<count; i++) addPiece(Edge(i), Edge(i+1) - 1, 0);
    }

    /// <summary>
    /// First integer of bin i, e.g. 1..10 in 3 bins starts bins at 1, 4, 8.
    /// </summary>
    internal int Edge(int bin) {
      return lower + (int)Math.Round((double)bin * (upper - lower + 1) / count);
    }

    public static BinnedPUD createFixedCountBins(int lower, int upper, int count) {
      return new BinnedPUD(lower, upper, Math.Max(count, 0));
    }

    public void incrementAbsentProb(double delta) {
      absentProb += delta;
    }

    public void incrementBinProb(int bin, double delta) {
      probs[bin] = (double)probs[bin] + delta;
    }
  }

  /// <summary>
  /// The bins of a BinnedPUD that hold weight, as (bin number, weight) pairs, and its absent weight.
  /// </summary>
  public class SparseArrayPUD {
    private ArrayList binNums = new ArrayList();
    private ArrayList binProbs = new ArrayList();
    private double absent;

    public SparseArrayPUD(BinnedPUD b) {
      absent = b.absentProb;
      for(int i=0; i<b.probs.Count; i++) {
        if((double)b.probs[i] != 0) { binNums.Add(i); binProbs.Add(b.probs[i]); }
      }
    }

    public double AbsentProb {get{return absent;}}
    public int PieceCount {get{return binNums.Count;}}
    public int getBinNum(int i) { return (int)binNums[i]; }
    public double getProb(int i) { return (double)binProbs[i]; }
  }

  /// <summary>
  /// The value "unknown": no mass at all.
  /// </summary>
  public class UnknownPUD : ArrayPUD {
    public static readonly UnknownPUD Instance = new UnknownPUD();
    private UnknownPUD() : base(0) {}
  }

  /// <summary>
  /// The value "absent": all mass absent.
  /// </summary>
  public class AbsentPUD : ArrayPUD {
    public static readonly AbsentPUD Instance = new AbsentPUD();
    private AbsentPUD() : base(0) { absentProb = 1; }
  }

  public class AbsentPUDException : Exception {}
  public class UnknownPUDException : Exception {}

  public abstract class Smoother {
    public abstract PUD smooth(PUD pud, int smoothingConstant);
  }

  /// <summary>
  /// Leaves the distribution as it is.
  /// </summary>
  public class TrivialSmoother : Smoother {
    public override PUD smooth(PUD pud, int smoothingConstant) {
      return pud;
    }
  }

  public interface LearnedValueListener {
    void learnedPropertyValue(Node n, String propName);
  }
}
