/*
 * Intersects two piecewise-linear curves into a 0/1 step function. Points from both inputs become
 * tagged change points and are sorted by x. A sweep then toggles one flag per input and emits a
 * vertical step wherever both flags turn on together or stop being on together.
 */
using System;
using System.Collections;

namespace SpaceTime.DataModel
{
  public class PlfUtils
  {
    /** Inner class used for sorting when doing intersection
    */
    public class Point : IComparable {
      public double x;
      public int type;
      public double value;

      public Point(double x, double value, int type) {
	this.x = x;
	this.value = value;
	this.type = type;
      }

      /// <summary>
      /// A failed cast, from an argument that is not a Point, is caught and compares as equal.
      /// </summary>
      public int CompareTo(object o) {
	try {
	  Point l = (Point) o;
	  if (l.x > x) return -1;
	  if (l.x == x) {
            if ((l.value == 1) == (value == 1)) return 0;
            if (l.value == 1) return -1;
	    return 1;
	  }
          return 1;
	}
	catch (Exception) {
	  return 0;
	}
      }
    }


    public static CertainPlf IntersectAvailabilities(CertainPlf avail, CertainPlf pref) {
      ArrayList resPoints = new ArrayList();
      ArrayList changePoints = new ArrayList();
      int i;
      double x, y;

      // Each pair of avail points adds one type-0 toggle at the pair's first x, carrying the
      // second point's y; integer division skips an odd last point.
      for (i = 0; i < avail.Size() / 2; i++) {
	x = avail.GetX(2 * i);
	y = avail.GetY(2 * i + 1);
	changePoints.Add(new Point(x, y, 0));
      }

      int j;
      double x1, y1, x2, y2;

      for (j = 0; j < pref.Size() - 1; j++) {
	x1 = pref.GetX(j);
	y1 = pref.GetY(j);
	x2 = pref.GetX(j+1);
	y2 = pref.GetY(j+1);
	// Only pref segments flat at 1 count; each adds an opening and a closing toggle of type 1.
	if ((y1 == 1) && (y2 == 1)) {
	  changePoints.Add(new Point(x1, 1, 1));
	  changePoints.Add(new Point(x2, 0, 1));
	}
      }
      
      // Sorted by x; on ties CompareTo puts a point with value 1 (an opening) after the others,
      // so where one curve's interval ends and the other's begins no zero-width window appears.
      changePoints.Sort();

      bool[] types = new bool[2];
      types[0] = types[1] = false;

      // Example: pref (0,1),(10,1) and one avail pair at x 2 sort to 0, 2, 10; the result steps
      // from 0 to 1 at 2 and back to 0 at 10.
      for (i = 0; i < changePoints.Count; i++) {
	bool state1 = types[0] && types[1];
	Point p = (Point) changePoints[i];
        types[p.type] = !types[p.type];
	bool state2 = types[0] && types[1];

	if (state1 != state2) {
	  if (state2) {
	    resPoints.Add(p.x);
	    resPoints.Add(0.0);
	    resPoints.Add(p.x);
	    resPoints.Add(1.0);
	  }
	  else {
	    resPoints.Add(p.x);
	    resPoints.Add(1.0);
	    resPoints.Add(p.x);
	    resPoints.Add(0.0);
	  }
	}
      } 

      return new CertainPlfImpl(resPoints);
    }
  }
}
