/*
 * Arithmetic helpers for rule expressions. Every argument arrives as a string and becomes a number
 * through Int32.Parse, Double.Parse or MathUtilities sum, min and max. Bounds are scaled by 1.1,
 * 0.9091 or 0.9 and rounded up with Math.Ceiling. Time offsets are multiplied by 60. Score helpers
 * pass a ratio through ScoreUtilities.iet2stm.
 */
namespace SpaceTimeMain {
  using System;

  /// <summary>
  /// Java-C# functions from the xml rule code
  /// </summary>
  public class RuleFunctions {
    /// <summary>
    /// Int32.Parse throws FormatException on text that is not an integer. For example, "7" gives
    /// 7.7, which rounds up to 8, and capValFour then gives 7.
    /// </summary>
    public static int capValThree(string a) {
      int i = System.Int32.Parse(a);
      return (int)System.Math.Ceiling(i*1.1);
    }

    public static int capValFour(string a) {
      int i = System.Int32.Parse(a);
      return (int)System.Math.Ceiling(i*1.1) - 1;
    }

    /// <summary>
    /// For example, "7" gives 6.3637, which rounds up to 7, and capValSix gives 6.
    /// </summary>
    public static int capValFive(string a) {
      int i = System.Int32.Parse(a);
      return (int)System.Math.Ceiling(i*0.9091);
    }

    public static int capValSix(string a) {
      int i = System.Int32.Parse(a);
      return (int)System.Math.Ceiling(i*0.9091) - 1;
    }

    /// <summary>
    /// For example, "7" has a capValFour of 7, so 7/7 - 0.1 = 0.9 and 6*0.9 - 5 = 0.4. Min caps the
    /// ratio at 1, so the score never exceeds 1.
    /// </summary>
    public static double capScoreFour(string a) {
      int i = System.Int32.Parse(a);
      return 6*System.Math.Min(Convert.ToDouble(capValFour(a))/i-0.1,1)-5;
    }

    public static double capScoreFive(string a) {
      int i = System.Int32.Parse(a);
      return 6*System.Math.Min(Convert.ToDouble(capValFive(a))/i-0.1,1)-5;
    }

    public static int div11Minus1(string a) {
      return div11(a)-1;
    }

    /// <summary>
    /// For example, 7/1.1 = 6.36, which rounds up to 7, and div11Minus1 gives 6.
    /// </summary>
    public static int div11(string a) {
      int i = System.Int32.Parse(a);
      return (int)System.Math.Ceiling(i/1.1);
    }

    /// <summary>
    /// For example, "7" has a div11 of 7, so z = 7/7 - 0.1 = 0.9 before conversion.
    /// </summary>
    public static double capScoreAtDiv11(string a) {
      double x = div11(a);
      double y = System.Int32.Parse(a);
      double z = -0.1 + x/y;
      return SpaceTime.Utilities.ScoreUtilities.iet2stm(z);
    }

    /// <summary>
    /// For example, 7/0.9 = 7.78, which rounds up to 8.
    /// </summary>
    public static int div09(string a) {
      int i = System.Int32.Parse(a);
      return (int)System.Math.Ceiling(i/0.9);
    }

    public static int prod2(string a) {
      int i = System.Int32.Parse(a);
      return 2*i;
    }

    public static int prod2Plus1(string a) {
      return 1 + prod2(a);
    }

    /// <summary>
    /// The result is 0 or negative. A sum of 30 gives 60*(30 - 45) = -900, and any sum of 45 or
    /// more gives 0.
    /// </summary>
    public static int leftmostDurPoint(string d) {
      return 60*System.Math.Min(SpaceTime.Utilities.MathUtilities.sum(new string[] {d}) - 45,0);
    }

    /// <summary>
    /// For example, a sum of 60 gives 60*30 = 1800. The sibling helpers shift by 15, 30 or 45 in
    /// the same way.
    /// </summary>
    public static int minus30Min(string d) {
      return 60*(SpaceTime.Utilities.MathUtilities.sum(new string[] {d}) - 30);
    }

    /// <summary>
    /// The score is x = 0.4*(rr - 30)/rr, so rr = 60 gives 0.2. When rr is exactly 30 the formula
    /// is skipped and x stays 0.
    /// </summary>
    public static double durScoreAtRMinus30(string r) {
      int rr = SpaceTime.Utilities.MathUtilities.sum(new string[] {r});
      double x = 0;
      if (rr != 30)
        x = 0.4/rr*(rr - 30);

      return SpaceTime.Utilities.ScoreUtilities.iet2stm(x);
    }

    public static int minus15Min(string d) {
      return 60*(SpaceTime.Utilities.MathUtilities.sum(new string[] {d}) - 15);
    }

    public static int sum15Min(string d) {
      return 60*(SpaceTime.Utilities.MathUtilities.sum(new string[] {d}) + 15);
    }

    public static int sum30Min(string d) {
      return 60*(SpaceTime.Utilities.MathUtilities.sum(new string[] {d}) + 30);
    }

    public static int sum45Min(string d) {
      return 60*(SpaceTime.Utilities.MathUtilities.sum(new string[] {d}) + 45);
    }

    /// <summary>
    /// For example, rr = 60 gives 0.4*60/90, about 0.267.
    /// </summary>
    public static double durScoreAtRPlus30(string r) {
      int rr = SpaceTime.Utilities.MathUtilities.sum(new string[] {r});
      double x = 0.4*rr/(rr + 30);

      return SpaceTime.Utilities.ScoreUtilities.iet2stm(x);
    }

    public static int max7(string s1, string s2, string s3, string s4, string s5, string s6, string s7) {
      return SpaceTime.Utilities.MathUtilities.max(new string[] {s1,s2,s3,s4,s5,s6,s7});
    }

    public static int sum2(string s1, string s2) {
      return SpaceTime.Utilities.MathUtilities.sum(new string[] {s1,s2});
    }

    public static int sum4(string s1, string s2, string s3, string s4) {
      return SpaceTime.Utilities.MathUtilities.sum(new string[] {s1,s2,s3,s4});
    }

    public static int min2(string s1, string s2) {
      return SpaceTime.Utilities.MathUtilities.min(new string[] {s1,s2});
    }

    public static int max2(string s1, string s2) {
      return SpaceTime.Utilities.MathUtilities.max(new string[] {s1,s2});
    }

    public static int dotProduct(string a1, string x1, string b1, string y1) {
      int a = SpaceTime.Utilities.MathUtilities.sum(new string[] {a1});
      int x = SpaceTime.Utilities.MathUtilities.sum(new string[] {x1});
      int b = SpaceTime.Utilities.MathUtilities.sum(new string[] {b1});
      int y = SpaceTime.Utilities.MathUtilities.sum(new string[] {y1});

      return a*x + b*y;
    }

    /// <summary>
    /// a and b are parsed as doubles and x and y go through sum, then the total is rounded up. For
    /// example, 0.5*3 + 1.5*1 = 3.0 gives 3.
    /// </summary>
    public static int dotProductDouble(string a1, string x1, string b1, string y1) {
      double a = System.Double.Parse(a1);
      int x = SpaceTime.Utilities.MathUtilities.sum(new string[] {x1});
      double b = System.Double.Parse(b1);
      int y = SpaceTime.Utilities.MathUtilities.sum(new string[] {y1});

      return (int)System.Math.Ceiling(a*x + b*y);
    }

    public static int sum3800000(string s1) {
      return SpaceTime.Utilities.MathUtilities.sum(new string[] {s1,"3800000"});
    }

    public static int booleanIndicator(string s) {
      return SpaceTime.Utilities.MathUtilities.booleanIndicator(s);
    }

    /// <summary>
    /// Attendance minus the sum of m1 to m4, multiplied by the indicator for cateringRequested and
    /// floored at 0. Attendance 50 with 20 meals and an indicator of 1 gives 30, while an indicator
    /// of 0 gives 0.
    /// </summary>
    public static int regularMeals(string cateringRequested, string attendance, string m1, string m2, string m3, string m4) {
      int b = SpaceTime.Utilities.MathUtilities.booleanIndicator(cateringRequested);
      int mealsServed = SpaceTime.Utilities.MathUtilities.sum(new string[] {m1,m2,m3,m4});
      return System.Math.Max(b*(System.Int32.Parse(attendance) - mealsServed),0);
    }

  }
}
