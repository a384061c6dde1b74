/*
 * Holds one proposed add, cancel or modify change to a vendor booking, with its score, cost,
 * timing and event data. Fields are set only by the two constructors and read through getters, so
 * each instance keeps its constructor values. Two orderings exist: CompareTo sorts ascending by
 * score, while VendorChangeSort sorts descending.
 */
using System;
using System.Collections;

namespace vendorOrdersUI
{
    public enum ChangeType { add, cancel, modify };

    /// <summary>
    /// Comparer that puts the highest Score first by comparing b against a; scores 3.0 and 5.0 sort
    /// as 5.0 then 3.0.
    /// </summary>
    public class VendorChangeSort : IComparer
    {
        public int Compare(Object x, Object y)
        {
            // Either argument being a non-VendorChange object makes the cast throw
            // InvalidCastException.
            VendorChange a = (VendorChange)x;
            VendorChange b = (VendorChange)y;
            return b.Score.CompareTo(a.Score);
        }
    }
    public class VendorChange : IComparable
    {
        private ChangeType type;
        private string vendor;
        /// <summary>
        /// Stays null unless the two-vendor constructor is used.
        /// </summary>
        private string vendor2;
        private string room;
        private string item;
        private int change;
        private int cost;
        private double score;
        private string startDate;
        private long startTime;
        private long endTime;
        private int duration;
        private string eventId;
        private string url;

        public ChangeType Type { get { return this.type; } }
        public string Vendor { get { return this.vendor; } }
        public string Vendor2 { get { return this.vendor2; } }
        public string Room { get { return this.room; } }
        public string Item { get { return this.item; } }
        public int Change { get { return this.change; } }
        public int Cost { get { return this.cost; } }
        public double Score { get { return this.score; } }
        public string StartDate { get { return this.startDate; } }
        public long StartTime { get { return this.startTime; } }
        public long EndTime { get { return this.endTime; } }
        public int Duration { get { return this.duration; } }
        public string EventID { get { return this.eventId; } }
        public string URL { get { return this.url; } }
        /// <summary>
        /// Natural order is ascending by score, the reverse of VendorChangeSort.
        /// </summary>
        public int CompareTo(object o)
        {
            if (o is VendorChange)
            {
                VendorChange vc = (VendorChange)o;
                return score.CompareTo(vc.score);
            }
            // A null or non-VendorChange argument counts as equal rather than throwing.
            return 0;
        }


        /* create a single-vendor change */
        public VendorChange(ChangeType ct, string v, string r, string i, int c, int co, double sc, string sd,
                            long st, int d, string ei, string u)
        {
            this.type = ct;
            this.vendor = v;
            this.room = r;
            this.item = i;
            this.change = c;
            this.cost = co;
            this.score = sc;
            this.startDate = sd;
            this.startTime = st;
            this.duration = d;
            // End time is derived, not passed in: start 600 with duration 90 gives 690, so start
            // and duration must share units.
            this.endTime = st + d;
            this.eventId = ei;
            this.url = u;
        }

        /* create a two-vendor change */
        public VendorChange(ChangeType ct, string v, string v2, string r, string i, int c, int co, double sc, string sd,
                            long st, int d, string ei, string u)
        {
            this.type = ct;
            this.vendor = v;
            // The only difference from the single-vendor constructor is that vendor2 is set.
            this.vendor2 = v2;
            this.room = r;
            this.item = i;
            this.change = c;
            this.cost = co;
            this.score = sc;
            this.startDate = sd;
            this.startTime = st;
            this.duration = d;
            this.endTime = st + d;
            this.eventId = ei;
            this.url = u;
        }
    }
}
