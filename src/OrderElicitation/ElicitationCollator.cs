using System;
using System.Collections;
using System.Xml;

namespace OrderElicitation
{
    /// <summary>
    /// Collates the question answers for several order elictors into
    /// a single master question/answer document.
    /// </summary>
    public class ElicitationCollator : OrderElicitor
    {
        private OrderElicitor[] elicitors;

        /// <summary>
        /// Creates a collator from several elicitors which are asked
        /// to provide questions.
        /// </summary>
        /// <param name="elicitors"></param>
        public ElicitationCollator(OrderElicitor[] elicitors)
        {
            this.elicitors = elicitors;
        }

        /// <summary>
        /// Record the effects of the answers.
        /// </summary>
        /// <param name="d">XML document with answered qs</param>
        public void interpretAnswers(XmlDocument d, VendorsInfo vi)
        {
            // Every elicitor sees the whole collated document and is expected to pick out its own
            // questions.
            foreach (OrderElicitor oc in elicitors) oc.interpretAnswers(d, vi);
        }


        /// <summary>
        /// Ask the subordinate elicitors for questions then combine
        /// using a greedy interleaving strategy.
        /// </summary>
        /// <param name="vi"></param>
        /// <param name="questionCount"></param>
        /// <returns></returns>
        public XmlDocument getQuestions(VendorsInfo vi, int questionCount)
        {
            var questionDocs = new Hashtable();

            foreach (OrderElicitor oc in elicitors)
            {
                XmlDocument doc = oc.getQuestions(vi, questionCount);
                questionDocs[oc] = doc;
            }

            XmlDocument d = OrderElicitationUtils.initialDocument();

            var orderElictorList = new ArrayList();
            var docOrderPairs = new Hashtable();
            var numQuestions = new Hashtable();
            int totalQuestionCount = 0;

            foreach (OrderElicitor oc in elicitors)
            {
                XmlDocument doc = (XmlDocument)questionDocs[oc];

                XmlNodeList qList = doc.DocumentElement.GetElementsByTagName("q");
                if (qList.Count > 0)
                {
                    orderElictorList.Add(oc);
                    docOrderPairs[oc] = qList;
                    numQuestions[oc] = qList.Count;
                    totalQuestionCount += qList.Count;
                }
            }

            // Merges like a sorted merge: each pass takes the top remaining question of whichever
            // elicitor's head scores highest. This relies on each elicitor's list already being in
            // descending score order. A tie goes to the earlier elicitor.
            while (true && totalQuestionCount > 0 && questionCount > 0)
            {
                // Highest value should go in first
                var highestScore = double.NegativeInfinity;
                OrderElicitor highestElicitor = null;

                // Go through each element
                foreach (OrderElicitor elicitor in orderElictorList)
                {
                    // Grab the question's score
                    XmlNodeList docQList = (XmlNodeList)docOrderPairs[elicitor];
                    // numQuestions counts the questions left, so Count minus remaining is the
                    // index of the next unused question. For example, with 5 questions and 3 left,
                    // the index is 2.
                    XmlElement q = (XmlElement)docQList.Item(docQList.Count - (int)numQuestions[elicitor]);
                    // A missing or unparseable score, or NaN, counts as the highest possible, so
                    // unscored questions are taken first.
                    var curScore = double.MaxValue;
                    try
                    {
                        curScore = double.Parse(q.GetAttribute("score"));
                    }
                    catch (Exception)
                    {
                    } // ignore parsing issues

                    if (double.IsNaN(curScore)) curScore = double.MaxValue;
                    if (curScore > highestScore)
                    {
                        highestScore = curScore;
                        highestElicitor = elicitor;
                    }
                } /* Find highest scoring element */

                /* Take the highest scoring elicitor's question and move
                 * it to the collated output document.  Adjust counts
                 * accordingly. */
                XmlNodeList bestQuestionNodes = (XmlNodeList)docOrderPairs[highestElicitor];
                var bestQuestion = (XmlElement)bestQuestionNodes.Item(bestQuestionNodes.Count - (int)numQuestions[highestElicitor]);
                // ImportNode copies the question. The source documents are left unchanged, which
                // keeps the indexes stable.
                d.DocumentElement.AppendChild(d.ImportNode(bestQuestion, true));
                numQuestions[highestElicitor] = (int)numQuestions[highestElicitor] - 1;

                /* remove if empty */
                if ((int)numQuestions[highestElicitor] == 0)
                {
                    docOrderPairs.Remove(highestElicitor);
                    orderElictorList.Remove(highestElicitor);
                }

                totalQuestionCount--;
                questionCount--;
            } /* Deleting entries */

            return d;
        }


    } /* class ElicitationCollator */
}
