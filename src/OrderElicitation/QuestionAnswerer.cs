using System;
using System.Collections;
using System.Xml;
using STEGUI;

namespace OrderElicitation
{
    /// <summary>
    /// This class is supposed to answer questions without
    /// the need for a human user.  It is highly abstract, since
    /// the subclass must know where to find the answers
    /// to questions.  This is an abstract superclass for
    /// answer strategies such as an optimal strategy.
    /// </summary>
    public abstract class QuestionAnswerer
    {
        /// <summary>
        /// The answer methods write into the given slot node and set Answered when they supply a
        /// value. If no value is written, the question stays for the user.
        /// </summary>
        public abstract void answerServiceQuestion(String itemTypeName, string serviceName, XmlNode slot);
        public abstract void answerCostQuestion(String vendorId, string itemId, XmlNode slot);
        public abstract void answerMissingVendorQuestion(VendorsInfo vi, XmlNode slot);
        public abstract void addNewVendorItem(String itemId, double minCost, XmlNode slot1, XmlNode slot2);
        public abstract void answerNewVendorQuestion();

        /// <summary>
        /// A question answerer must know where the information to
        /// answer questions is stored.  In Spacewar, this means it
        /// either uses the vendor information [OptimalAnswerer] or
        /// some number of woalc files [XMLAnswerer].
        /// </summary>
        public VendorsInfo Source
        {
            get { return src; }
        }

        /// <summary>
        /// When a QuestionAnswerer answers a question, it sets this property
        /// true.  When no answers are provided, this means we should stop
        /// the recursive process of asking questions.
        /// </summary>
        public bool Answered
        {
            get { return answered; }
            set { this.answered = value; }
        }
        private bool answered = false;
        private VendorsInfo src;

        /// <summary>
        /// If true, we do not bring up a GUI (at least for woalcs).
        /// This makes automated testing possible.
        /// </summary>
        public bool suppressGUI = false;

        /// <summary>
        /// Constructor for subclasses, which may use additional arguments.
        /// The subclass will know how to use the VendorsInfo to 
        /// get information for interpreting questions.
        /// </summary>
        /// <param name="vi"></param>
        public QuestionAnswerer(VendorsInfo vi)
        {
            src = vi;
            // Any non-empty value suppresses the GUI. An empty or unset variable leaves it
            // enabled.
            var s = Environment.GetEnvironmentVariable("STE_WARGAME_NOGUI");
            if (s != null)
                if (!s.Equals(""))
                    suppressGUI = true;
        }
    }

    /// <summary>
    /// An optimal answerer uses the vendor information of its source
    /// to generate answers.
    /// </summary>
    public class OptimalAnswerer : QuestionAnswerer
    {
        public double newVendorLowestCost = double.PositiveInfinity;
        public String lowestCostVendorId;
        public XmlNode newVendorSlot1, newVendorSlot2;

        public OptimalAnswerer(VendorsInfo vi) : base(vi) { }

        /// <summary>
        /// This answerer never names missing vendors.
        /// </summary>
        public override void answerMissingVendorQuestion(VendorsInfo vi, XmlNode slot)
        {
        }

        public override void answerServiceQuestion(string itemTypeName, string serviceName, XmlNode slot)
        {
            var itemTypes = (ItemTypeInfo)Source;
            var answer = itemTypes.supportsService(itemTypeName, serviceName);

            // Maybe is left unanswered, so it does not set Answered and does not keep the
            // recursion going.
            if (answer != YesNoMaybeSometimesUnknown.Maybe)
            {
                slot.AppendChild(slot.OwnerDocument.CreateTextNode(answer.ToString().ToUpper()));
                Answered = true;
            }
        }

        /// <summary>
        /// Always stores the provided answer and informs the XML file.
        /// </summary>
        public override void answerCostQuestion(String vendorName, string itemId, XmlNode slot)
        {
            var optCost = Source.getCost(vendorName, itemId);

            /* If we don't know the cost, ignore it */
            if (optCost.Equals("unknown")) return;
            // Writes the cost string as stored, for example "absent" as well as numbers. Only
            // "unknown" is skipped.
            slot.AppendChild(slot.OwnerDocument.CreateTextNode(optCost));
            Answered = true;
        }

        /// <summary>
        /// Must be called before answerNewVendorQuestion.
        /// </summary>
        public override void addNewVendorItem(string itemId, double minCost,
                XmlNode slot1, XmlNode slot2)
        {
            /* optimal solution... check prior information to find
             * cheapest cost for this item from a known vendor */
            /* the vendor list in the prior is not relevant */
            double cost = Source.getLowestCost(itemId);
            System.Console.Error.WriteLine("ANSWER for " + itemId);
            // A NaN minCost means no known cost, so any reference cost qualifies. A NaN reference
            // cost never passes the second test.
            if (double.IsNaN(minCost) || cost < minCost)
            {
                // If we can correctly determine which vendor supplies this item, use it.
                string vendorName = null;
                // The vendor is matched by comparing its cost string with the formatted lowest
                // cost, so "12.0" and 12 do not match. If several match, the last one wins.
                foreach (string vendorId in Source.getVendorIds())
                {
                    var cost2 = Source.getCost(vendorId, itemId);
                    if (cost2.Equals("unknown") || cost2.Equals("absent"))
                        continue;
                    else if (cost2.Equals(cost.ToString()))
                        vendorName = Source.getVendor(vendorId).Label;
                }

                if (vendorName != null)
                {
                    // Keeps only the cheapest candidate seen across calls. answerNewVendorQuestion
                    // then writes it once.
                    if (cost < newVendorLowestCost)
                    {
                        newVendorLowestCost = cost;
                        lowestCostVendorId = vendorName;
                        newVendorSlot1 = slot1;
                        newVendorSlot2 = slot2;
                    }
                }
            }
        }

        public override void answerNewVendorQuestion()
        {
            if (newVendorLowestCost < double.PositiveInfinity)
            {
                newVendorSlot1.AppendChild(newVendorSlot1.OwnerDocument.CreateTextNode(lowestCostVendorId));
                newVendorSlot2.AppendChild(newVendorSlot2.OwnerDocument.CreateTextNode(newVendorLowestCost.ToString()));
                this.Answered = true;
            }
            // Reset on every call, so the next round starts with no candidate even when nothing
            // was written.
            newVendorLowestCost = double.PositiveInfinity;
        }

    } /* class OptimalAnswerer */

    /// <summary>
    /// A "complete answerer" does not answer questions using cost
    /// information.  Instead, it completely specifies the vendor list.
    /// The set of actual vendors is those in the WOALC file.
    /// The intended value of this lies in the elicitation of mandatory
    /// questions about service support.
    /// The class is questionable due to the lack of code reuse.
    /// It must be present since only QuestionAnswerer objects are
    /// allowed in the question answering process, and there is no
    /// way to describe an BruteAnswerer object as opposed to an
    /// optimal one.
    /// </summary>
    public class CompleteAnswerer : OptimalAnswerer
    {
        public CompleteAnswerer(VendorsInfo vi) : base(vi) { }

        /// <summary>
        /// Names the first reference vendor, by label, that is absent from the current list. One
        /// vendor is added per round until the labels match.
        /// </summary>
        public override void answerMissingVendorQuestion(VendorsInfo vi, XmlNode slot)
        {
            var allVendors = new ArrayList();
            foreach (string id in Source.getVendorIds())
            {
                VendorInfo v = Source.getVendor(id);
                allVendors.Add(v.Label);
            }

            foreach (string id in vi.getVendorIds())
            {
                VendorInfo v = vi.getVendor(id);
                allVendors.Remove(v.Label);
            }

            /* If we aren't done, answer the question */
            if (allVendors.Count > 0)
            {
                var vendorName = (string)allVendors[0];
                slot.AppendChild(slot.OwnerDocument.CreateTextNode(vendorName));
                Answered = true;
            }
        }

        /// <summary>
        /// Cannot exist; attempts to add a new vendor must
        /// be ignored because the Woalc file defines the correct
        /// vendor list.
        /// </summary>
        public override void answerNewVendorQuestion() { }

        /// <summary>
        /// Unlike the parent, each qualifying item is answered at once, and the candidate state is
        /// reset right after.
        /// </summary>
        public override void addNewVendorItem(string itemId, double minCost,
        XmlNode slot1, XmlNode slot2)
        {
            /* optimal solution... check prior information to find
             * cheapest cost for this item from a known vendor */
            /* the vendor list in the prior is not relevant */
            double cost = Source.getLowestCost(itemId);
            if (double.IsNaN(minCost) || cost < minCost)
            {
                string vendorName = null;
                foreach (string vendorId in Source.getVendorIds())
                {
                    var cost2 = Source.getCost(vendorId, itemId);
                    if (cost2.Equals("unknown") || cost2.Equals("absent"))
                        continue;
                    else if (cost2.Equals(cost.ToString()))
                        vendorName = Source.getVendor(vendorId).Label;
                }

                if (vendorName != null)
                {
                    newVendorLowestCost = cost;
                    lowestCostVendorId = vendorName;
                    newVendorSlot1 = slot1;
                    newVendorSlot2 = slot2;
                    base.answerNewVendorQuestion();
                }
            }
        }
    }
}
