/*
 * Turns a VendorsInfo model into an XML question document and writes the filled-in answers back
 * into the model. getQuestions ranks services by their largest cost penalty and adds questions for
 * each service, then asks about missing vendors, then asks per-vendor availability and price
 * questions, and finally trims the document to the requested count. Every question goes through
 * addQuestion, which groups questions by priority level between level-marker processing
 * instructions. Because of this grouping, trimming from the end drops the lowest priority first.
 * interpretAnswers tells question kinds apart by item_id and vendor_id spans and by each answer's
 * answerTypeRef.
 */
using System;
using System.Collections;
using System.Xml;
using OrderElicitation;

#pragma warning disable 1591

namespace OrderElicitation
{
	/// <summary>
	/// Generates vendor questions as an XML document and interprets the
	/// answers given to them.
	/// </summary>
	public class VendorElicitor : OrderElicitor
	{
		/// <summary>
		/// Shared by every instance: tic sets it, and toc reads it and then resets it.
		/// </summary>
		private static DateTime intervalStart;
		
		#region XML->model methods.
		/// <summary>
		/// Interprets the answers embedded in the XML document, updating
		/// the given model VendorsInfo.
		/// </summary>
		public void interpretAnswers(XmlDocument d,
			VendorsInfo vi)
		{
			XmlNodeList questionElements = d.DocumentElement.GetElementsByTagName("q");
			
			foreach (XmlElement question in questionElements)
			{
				XmlElement questionText = (XmlElement)question.GetElementsByTagName("questionText").Item(0);
				XmlNodeList spans = questionText.GetElementsByTagName("span");

				XmlNodeList answers = question.GetElementsByTagName("a");
				XmlElement firstAnswer = (XmlElement)answers.Item(0);
				// Only the first answer's type is checked; a question with no "a" elements (an
				// availability question) has nothing to interpret.
				if (firstAnswer == null || firstAnswer.GetAttribute("answerTypeRef").Equals("nonleafService"))
					continue;
				
				// Every item_id span is kept in document order; for vendor_id only the value of
				// the last matching span remains.
				ArrayList itemIds = new ArrayList();
				string vendorId = "";
				foreach (XmlElement span in spans)
				{
					if (span.GetAttribute("class").Equals("item_id"))
						itemIds.Add(span.GetAttribute("value"));

					if (span.GetAttribute("class").Equals(
						"vendor_id"))
						vendorId = span.GetAttribute("value");
				}
				
				string question_type = "";

				// A question text with no spans, such as the missing-vendors question, is read as
				// new vendor names, one per non-empty answer.
				if (spans.Count == 0)
				{
					question_type = "new vendor only";
					foreach (XmlElement answer in answers)
					{
						string vendor_answer = answer.InnerText.Trim();
						if (vendor_answer.Equals(""))
							continue;
						vi.addVendor(vendor_answer);
					}
				}
				
				// A question that names no item has nothing further to record.
				if (!(itemIds.Count > 0))
					continue;
				
				// The question specified the item ids to look for.
				if (vendorId.Equals(""))
				{
					question_type = "new vendor, known item";

					// Counts every cost answer, blank ones included, so the kth cost answer pairs
					// with the kth item_id span. generateNewVendorQuestion emits a fixedItem, a
					// freetext and a cost answer for each item, in that order.
					int ixItemAnswer = 0;
					
					// Remember this vendor-name if you see it.
					string vendorAnswer = "";
					
					VendorInfo lastv = null;
					foreach (XmlElement answer in answers)
					{
						if (answer.GetAttribute("answerTypeRef").Equals(
							"fixedItem"))
							continue;
						
						if (answer.GetAttribute("answerTypeRef").Equals(
							"freetext"))
						{
							// The vendor name typed just before a cost applies to that cost; a
							// blank name leaves the cost unrecorded.
							vendorAnswer = answer.InnerText.Trim();
							continue;
						}
						
						if (!answer.GetAttribute("answerTypeRef").Equals(
							"cost"))
							continue;   // Ignore.

						string ans = answer.InnerText.Trim();
						if ((!ans.Equals("")) &&
							(vendorAnswer != "")) {
							lastv =
								vi.getVendor(vendorAnswer);
							// A vendor name not seen before is added to the model first, so the
							// item and cost can be attached to it.
							if (lastv == null)
							{
								vi.addVendor(vendorAnswer);
								lastv = vi.getVendor(vendorAnswer);
							}
							
							string itemId ;
							try
							{
								itemId = (string)itemIds[ixItemAnswer];
								lastv.addItem(vi.getResourceItem(itemId), ans);
								vi.setCost(vendorAnswer, itemId, ans);
							}
							catch (NullReferenceException e) {
								Console.Error.WriteLine(e);
							}
						}
						ixItemAnswer++;
					}
					continue;
				}
				
				// vendorId was not empty.
				
				question_type = "known vendor, known item";
				// With a single item, the first answer holds its cost.
				if (itemIds.Count == 1) {
					XmlNode curNode = answers.Item(0);
					string costAnswer = curNode.InnerText.Trim();

					if (!costAnswer.Equals("")) {
						vi.setCost(vendorId,
							(string)itemIds[0],
							costAnswer);
					}
				}
				else {   // Multiple itemIds.
					for (int i = 0; i < itemIds.Count; i++)
					{
						string singleItemId = (string)itemIds[i];
						
						// Answers come as fixedItem/cost pairs, so the cost for item i sits at
						// index 1+2i. For two items the costs are at indexes 1 and 3.
						XmlElement costElement =
							(XmlElement)answers.Item(1 + 2 * i);
						string costAnswer = costElement.InnerText.Trim();
						if (!costAnswer.Equals(""))
							vi.setCost(vendorId,
								singleItemId,
								costAnswer);
					}
				}
			}
		}
		#endregion
		
		#region Problem1 -> Question List.

		/// <summary>
		/// Builds the question document for the given model, keeping at
		/// most questionCount questions.
		/// </summary>
		public XmlDocument getQuestions(VendorsInfo vi, int questionCount)
		{
			XmlDocument questions = OrderElicitationUtils.initialDocument();
			ArrayList levels = new ArrayList();
			
			Hashtable allSvcFns = VendorsInfoUtils.getAllServices(vi);

			// Leaves exactly one resource function per service; see unifyServices.
			Hashtable unifiedFns =
				VendorsInfoUtils.unifyServices(allSvcFns);

			SortedList svcScores = new SortedList();

			ICollection fno = unifiedFns.Keys;
			foreach (string svc in fno)
			{
				ResourceFunctionInfo rf = (ResourceFunctionInfo)
					unifiedFns[svc];
				CertainPlfInfo costFn = rf.CostPlf;
				CertainPlfInfo scoreFn = rf.ScorePlf;
				// A service without a score function is not ranked and gets no service questions
				// here.
				if (scoreFn == null) {
					continue;
				}
				double maxPenalty = double.MinValue;

				// The last X should be the greatest.
				int maxQty = (int)scoreFn.getX(scoreFn.Size-1);

				// The penalty is sampled at integer quantities 0 to maxQty-1. With no cost
				// function, or a maxQty of 0 or less, maxPenalty stays double.MinValue. Its key,
				// -MinValue, is then double.MaxValue, which puts the service last.
				if (costFn != null)
				for (int aqtyAdded = 0; aqtyAdded < maxQty; aqtyAdded++)
				{
					double score = scoreFn.getYatX(aqtyAdded);
					double extraCost = costFn.getYatX(aqtyAdded);
					double penalty = VendorsInfoUtils.getCostPenalty(vi,
						extraCost);
					if (penalty > maxPenalty) {
						maxPenalty = penalty;
					}
				}

				// sort with lowest cost first == highest penalty first.
				ArrayList svcList = (ArrayList)svcScores[-maxPenalty];
				// Services with equal penalties share one list and keep the Hashtable's
				// enumeration order.
				if (svcList == null) {
					svcList = new ArrayList();
					svcScores[-maxPenalty] = svcList;
				}
				svcList.Add(svc);

			}

			// Keys ascend, so the service with the highest penalty comes first; the key is negated
			// again to give the service score.
			foreach (double svcScore in svcScores.Keys)
			{
				ArrayList svcArray = (ArrayList)svcScores[svcScore];
				foreach (string svcName in svcArray)
				{
					addServiceQuestions(svcName, -svcScore, vi,
						questions, levels); 
				}
			}

			// If the vendor list is not complete,
			// ask about vendors that are not yet known.
			if (!vi.hasCompleteVendorList()) {
				double newVendorScore = 0;
				XmlElement missingVendorQuestion =
					generateMissingVendorsQuestion(
					vi,
					newVendorScore,
					questions);
				// Level -1 puts this question in the highest level created so far, after the
				// service questions.
				addQuestion(missingVendorQuestion, -1, questions, levels);
			}
			
			// Now, ask "specific" questions:
			string[] iids = vi.getResourceItemIds();
			string[] venids = vi.getVendorIds();

			// Sorting the ids makes the order of questions repeatable for the same model.
			Array.Sort(iids);
			Array.Sort(venids);
			
			foreach (string vid in venids) {
				ArrayList indefiniteItems = new ArrayList();
				ArrayList unknownItems = new ArrayList();

				foreach (string iid in iids) {
					// Costs are compared in lower case here. Indefinite items are collected
					// whatever their services. Unknown items are kept only if one of their
					// services is a key of unifiedFns.
					if (vi.getCost(vid, iid).ToLower() ==
						"indefinite")
						indefiniteItems.Add(vi.getResourceItem(iid));
					if (vi.getCost(vid, iid).ToLower() ==
						"unknown") {
						// Ask about it if that item is interesting, though.
						ResourceItemInfo iri =
							vi.getResourceItem(iid);
						int svcCount = iri.ServicesCount;

						for (int i = 0; i<svcCount; i++) {
							if (unifiedFns.ContainsKey(
								iri.serviceAt(i))) {
								unknownItems.Add(
									vi.getResourceItem(iid));
								break;
							}
						}
					}
				}
				// Items are split into pages by getBatchSize. Availability questions go to level 3
				// and price questions to level 4, after all earlier levels.
				if (indefiniteItems.Count > 0) {
					double indefScore = 0;
					int offset = 0;
					int pageLength = getBatchSize(indefiniteItems.Count);

					while (offset < indefiniteItems.Count ) {
						XmlElement indefQuestion = generateUnknownAvailabilityQuestion(vi.getVendor(vid),
							indefiniteItems,
							indefScore,
							questions, offset, pageLength);
						addQuestion(indefQuestion, 3, questions, levels);
						offset += pageLength;
					}
				}

				if (unknownItems.Count > 0) {
					double unknownPriceScore = 0;
					int offset = 0;
					int pageLength = getBatchSize(unknownItems.Count);

					while (offset < unknownItems.Count) {
						XmlElement unknownQuestion =
							generateUnknownPriceQuestion(
							vi.getVendor(vid),
							unknownItems,
							unknownPriceScore,
							questions, offset, pageLength);
						addQuestion(unknownQuestion, 4, questions, levels);
						offset += pageLength;
					}
				}
			}
			
			XmlNodeList questionElements =
				questions.DocumentElement.GetElementsByTagName("q");
			
			 // The q list is fetched again after every removal, and the last q in document order
			 // is removed until questionCount remain. A questionCount of 0 or less removes every
			 // question.
			 for (; questionElements.Count > questionCount;
				 questionElements =
				 questions.DocumentElement.GetElementsByTagName("q")) {
				 // Remove the last question.
				 questions.DocumentElement.RemoveChild(questionElements.Item(
					 pruneIndex(questionElements.Count)));
			 }
			
			return questions;
		}
        /// <summary>
        /// Upper limit on the number of items listed in one paged question.
        /// </summary>
        public static int maxItemListLength = 20;

		/// <summary>
		/// Uses the fewest pages of at most maxItemListLength items and evens out the page sizes.
		/// For example, 45 items give 3 pages of 15, and 21 items give pages of 11 and 10. Callers
		/// pass only a positive count; a count of 0 would yield a page length of 0.
		/// </summary>
		private int getBatchSize(int itemCount) {
			int pageCount = 1 + (itemCount - 1) / maxItemListLength;
			int pageLength = 1 + (itemCount - 1) / pageCount;
			return pageLength;
		}

		///<summary>
		/// Get the index to be pruned.  This scans from the back;
		/// but this function subtracts one since the function is 0-based.
		/// </summary>
		private int pruneIndex(int i) {
			return i - 1;
		}



		private void addServiceQuestions(
			string serviceName,
			double serviceScore,
			VendorsInfo vi,
			XmlDocument doc, ArrayList levels) {
			// Used for creation of new vendor questions.
			double serviceCost = VendorsInfoUtils.getServiceCost(vi,
				serviceName);
			// 1 iff unknown or indefinite questions are added.
			int hasUnk = 0;
			
			// serviceCost is the lowest cost at quantity 1 across the service's functions, or
			// positive infinity when none has a cost function. Only a cost of 0 or below skips the
			// service.
			if (serviceCost > 0) {
				// Examine all possible questions.
				string[] itemIds = vi.getItemsForService(serviceName);
				string[] vendorIds = vi.getVendorIds();

				Array.Sort(itemIds);
				Array.Sort(vendorIds);

				foreach (string itemId in itemIds)
				{
	                ResourceItemInfo r = vi.getResourceItem(itemId);
					foreach (string vendorId in vendorIds)
					{
						VendorInfo v = vi.getVendor(vendorId);
						string ansText = vi.getCost(vendorId, itemId);
						// Each unknown vendor/item cost becomes its own level-0 question. The text
						// is matched exactly, in lower case.
						if (ansText == "unknown")
						{
							XmlElement question =
							  generateUnknownQuestion(r,
							     v,
							     serviceScore, doc);
							addQuestion(question, 0, doc,
								levels);
							hasUnk = 1;
						}
					}
				}

				foreach (string vendorId in vendorIds)
				{
					ArrayList indefiniteItems = new ArrayList();
					// Ask the indef questions.
 
					VendorInfo v = vi.getVendor(vendorId);
					foreach (string itemId in itemIds)
					{
						ResourceItemInfo r = vi.getResourceItem(itemId);
						string ansText = vi.getCost(vendorId, itemId);
						if (ansText == "indefinite")
							indefiniteItems.Add(r);
					}
					// generateIndefiniteQuestion returns null for maxSentenceList (4) items or
					// more, so only vendors with one to three indefinite items get a question.
					if (indefiniteItems.Count > 0) {
						XmlElement question = generateIndefiniteQuestion(
							indefiniteItems,
							v,
							serviceScore,
							doc);
						if (question != null) {
							addQuestion(question, 0, doc,
								levels);
							hasUnk = 1;
						}
					}
				}
				
				if (!vi.hasCompleteVendorList()) {
					if (itemIds.Length > 0) {
						// For a given offset, add a question about the
						// batchSize # of items from offset to offset+batchSize.

						int offset = 0;
						// Each page receives the whole itemIds array plus its offset. The question
						// lists only its own page but takes its price threshold from all items.
						int pageLength = getBatchSize(itemIds.Length);
						while(offset<itemIds.Length) {
							XmlElement question =
								generateNewVendorQuestion(itemIds,
								serviceCost,
								serviceScore,
								vi,
								doc, offset, pageLength);
							// hasUnk is 1 when this service already produced unknown or indefinite
							// questions. That pushes its new-vendor questions to level 1, after
							// those level-0 questions.
							addQuestion(question, hasUnk, doc,
								levels);
							offset += pageLength;
						}
					}
				}
			}
		}

		#endregion
		
		#region question-generators.
		
		private static void tic() {
			intervalStart = DateTime.Now;
		}
		
		/// <summary>
		/// Returns the time elapsed since the last tic and
		/// restarts the interval.
		/// </summary>
		private static string toc() {
			DateTime now = DateTime.Now;
			// The elapsed time uses TimeSpan's default string form.
			string res = (now - intervalStart).ToString();
			intervalStart = now;
			return res;
		}
		
		private XmlElement generateUnknownQuestion(
			ResourceItemInfo item,
			VendorInfo vendor,
			double score,
			XmlDocument doc)
		{
			XmlElement q = OrderElicitationUtils.initialQuestionElement(doc);
			XmlElement qtext = OrderElicitationUtils.getQuestionText(q);
			qtext.AppendChild(doc.CreateTextNode(
				"Find out the cost of ordering "));
			OrderElicitationUtils.appendItemDisplay(item, qtext, doc);
			qtext.AppendChild(doc.CreateTextNode(
				" from "));
			OrderElicitationUtils.appendVendorDisplay(vendor, qtext, doc);
			qtext.AppendChild(doc.CreateTextNode(
				"."));

			/*
			 * The 'a' element - PCDATA is blank and will soon be
			 * replaced.
			 */
			XmlElement a = doc.CreateElement("a");
			// This is the question's only answer, so interpretAnswers reads the cost from the
			// first answer when one item is named.
			a.SetAttribute("answerTypeRef", "cost");
			
			// It's a plugable interface point.
			if (OrderElicitationUtils.questionAnswerer != null)
				OrderElicitationUtils.questionAnswerer.answerCostQuestion(
					vendor.Label,
					item.Id, a);
			
			q.AppendChild(a);

			// double.ToString formats the score with the current culture's number format.
			q.SetAttribute("score",
				score.ToString());
			return q;
		}
		
		private XmlElement generateIndefiniteQuestion(
			ArrayList indefiniteItems,
			VendorInfo vendor,
			double score,
			XmlDocument doc)
		{
			XmlElement q = OrderElicitationUtils.initialQuestionElement(doc);
			XmlElement qtext = OrderElicitationUtils.getQuestionText(q);
			// Callers pass a non-empty list, because the first item is read before the loop. Lists
			// of maxSentenceList items or more yield null, and no question is added.
			if (indefiniteItems.Count < maxSentenceList) {
				qtext.AppendChild(doc.CreateTextNode(
					"Find out if"));
				OrderElicitationUtils.appendVendorDisplay(
					vendor, qtext, doc);
				qtext.AppendChild(doc.CreateTextNode(
					"offers these item(s)."));
				OrderElicitationUtils.appendItemDisplay(
					(ResourceItemInfo)indefiniteItems[0],
					qtext, doc);
				
				for (int i=1; i<indefiniteItems.Count; i++)
				{
					ResourceItemInfo item = (ResourceItemInfo)indefiniteItems[i];
					OrderElicitationUtils.appendItemDisplay(item, qtext, doc);
				}
				qtext.AppendChild(doc.CreateTextNode("."));
				
				/*
				 * Score should reflect the generic score for this type of question.
				 */
				q.SetAttribute("score", score.ToString());
				// The question carries no answer element, so interpretAnswers passes over it.
				return q;
			}
			else
				return null;
		}
		
		private XmlElement generateMissingVendorsQuestion(
			VendorsInfo vi,
			double score,
			XmlDocument doc)
		{
			XmlElement q = OrderElicitationUtils.initialQuestionElement(doc);
			XmlElement qtext = OrderElicitationUtils.getQuestionText(q);
			// Only a text node is added here, so the question text carries no span;
			// interpretAnswers reads such questions as new vendor names.
			qtext.AppendChild(doc.CreateTextNode(
				"Find out whether any available vendors are not yet in the system; if you find such vendors, please enter their names."));
			
			/*
			 * The 'a' element - PCDATA is blank and will soon be replaced.
			 */
			XmlElement a = doc.CreateElement("a");
			// The single free-text answer collects the vendor names.
			a.SetAttribute("answerTypeRef", "freetext");
			a.SetAttribute("label", "Vendor Name");

			// It's a plugable interface point.
			if (OrderElicitationUtils.questionAnswerer != null)
				OrderElicitationUtils.questionAnswerer.answerMissingVendorQuestion(
					vi,
					a);
			
			q.AppendChild(a);

			q.SetAttribute("score",
				score.ToString());
			return q;
		}
		
		/// <summary>
		/// Lists items from itemOffset, at most itemLength of them, stopping at the list end, each
		/// with a cost answer.
		/// </summary>
		private XmlElement generateUnknownAvailabilityQuestion(
			VendorInfo vendor,
			ArrayList indefiniteItems,
			double score,
			XmlDocument doc,
			int itemOffset, int itemLength)
		{
			XmlElement q = OrderElicitationUtils.initialQuestionElement(doc);
			XmlElement qtext = OrderElicitationUtils.getQuestionText(q);
			qtext.AppendChild(doc.CreateTextNode(
				"Find out whether"));
			OrderElicitationUtils.appendVendorDisplay(vendor,
				qtext, doc);
			qtext.AppendChild(doc.CreateTextNode(
				"offers at least one of the products in the following list."));
			qtext.AppendChild(doc.CreateTextNode(
				"If found, please enter the price."));

			// Each item <a> value
			for(int plci=0; (plci < itemLength) &&
				((plci + itemOffset) < indefiniteItems.Count) ; plci++ ) {
				ResourceItemInfo item = (ResourceItemInfo)indefiniteItems[plci +
					itemOffset];
				OrderElicitationUtils.appendItemDisplay(item, qtext, doc);

				// With several items, each cost answer follows a fixedItem naming it, the pairing
				// interpretAnswers reads; a single item has its cost answer alone.
				XmlElement a;
				// The page size is the smaller of itemLength and the number of items left after
				// itemOffset. E.g. 45 items in pages of 15 at offset 30 give 15.
				if (Math.Min(itemLength, indefiniteItems.Count - itemOffset) > 1) {
					a = doc.CreateElement("a");
					a.SetAttribute("answerTypeRef", "fixedItem");
					a.SetAttribute("label", "Item Name");
					a.AppendChild(doc.CreateTextNode(item.Name));
					q.AppendChild(a);
				}
				a = doc.CreateElement("a");
				a.SetAttribute("answerTypeRef", "cost");
				q.AppendChild(a);
			}

			q.SetAttribute("score", score.ToString());

			return q;
		}

		private XmlElement generateUnknownPriceQuestion(
			VendorInfo vendor,
			ArrayList items,
			double score,
			XmlDocument doc,
			int itemOffset, int itemLength)
		{
			// A page of one item (also the last page of a longer list) uses the single-cost form,
			// so interpretAnswers sees no item spans pattern of name and cost pairs.
			if (Math.Min(itemLength, items.Count - itemOffset) == 1) {
				// The single remaining item is read at itemOffset itself.
				ResourceItemInfo item = (ResourceItemInfo)items[itemOffset];
				return generateUnknownQuestion(item,
					vendor,
					score,
					doc);
			}
			
			#region new item/free text question.
			
			XmlElement q = OrderElicitationUtils.initialQuestionElement(doc);
			XmlElement qtext = OrderElicitationUtils.getQuestionText(q);
			
			// The 'a' element - PCDATA is blank and will soon be replaced.
			XmlElement a = doc.CreateElement("a");
			a.SetAttribute("label", "Item Name");
			
			XmlElement answerTypeFreeTextString = doc.CreateElement("answerType");
			answerTypeFreeTextString.SetAttribute("base", "string");
			
			qtext.AppendChild(doc.CreateTextNode(
				"Find out the price of "));
			qtext.AppendChild(doc.CreateTextNode(
				"at least one of the items below from "));
			
			OrderElicitationUtils.appendVendorDisplay(vendor, qtext, doc);
			
			qtext.AppendChild(doc.CreateTextNode(
				". "));
			qtext.AppendChild(doc.CreateTextNode(
				"If found, please enter the price."));

			OrderElicitationUtils.appendNewLine(qtext);
			
			// Each item adds a fixedItem answer carrying its name and then a cost answer. This
			// puts the costs at answer indexes 1, 3, 5 and so on.
			for (int plci=0; (plci < itemLength) &&
				((plci + itemOffset) < items.Count) ; plci++ ) {
				ResourceItemInfo item = (ResourceItemInfo)items[plci + itemOffset];
				OrderElicitationUtils.appendNewLine(qtext);	
				OrderElicitationUtils.appendBullet(qtext);

				OrderElicitationUtils.appendItemDisplay(item, qtext, doc);
				
				{
					XmlElement multipleChoiceElement =
						doc.CreateElement("a");
					multipleChoiceElement.SetAttribute("answerTypeRef",
						"fixedItem");
					multipleChoiceElement.SetAttribute("label",
						"Item Name");
					multipleChoiceElement.AppendChild(
						doc.CreateTextNode(item.Name));
					
					q.AppendChild(multipleChoiceElement);
				}
				{
					XmlElement freeTextQuestion =
						doc.CreateElement("a");
					freeTextQuestion.SetAttribute("answerTypeRef",
						"cost");
					// The optional answerer may fill in each item's cost answer before it is
					// attached.
					if (OrderElicitationUtils.questionAnswerer != null)
						OrderElicitationUtils.questionAnswerer.answerCostQuestion(
							vendor.Label,
							item.Id,
							freeTextQuestion);
					q.AppendChild(freeTextQuestion);
				}
			}
			q.SetAttribute("score", score.ToString());
			
			return q;
			
			#endregion
		}
		
		// maximum number of items to list in a sentence.
		private int maxSentenceList = 4;
		
		private XmlElement generateNewVendorQuestion(
			string[] items,
			double cost,
			double score,
			VendorsInfo vi,
			XmlDocument doc,
			int itemOffset, int itemLength)
		{
			XmlElement q = OrderElicitationUtils.initialQuestionElement(doc);
			XmlElement qtext = OrderElicitationUtils.getQuestionText(q);

			bool firstItem = false;
			double lowCost = double.PositiveInfinity;
			
			qtext.AppendChild(doc.CreateTextNode(
				"Find out whether any vendor, "));
			qtext.AppendChild(doc.CreateTextNode(
				"who is not already in the vendor optimizer's database, "));
			qtext.AppendChild(doc.CreateTextNode(
				"offers the following items"));
			
			string extraInfo = "hour";
			// Scans every item, not only this page. lowCost becomes the smallest lowest cost,
			// skipping NaN results. The unit text comes from the last item whose CostType is 0
			// ("unit per hour") or 1 ("unit"); otherwise it stays "hour".
			for (int plci=0; plci < items.Length; plci++ )
			{
				ResourceItemInfo r = vi.getResourceItem(items[plci]);
				double lc = vi.getLowestCost(items[plci]);
				if (!double.IsNaN(lc))
					lowCost = Math.Min(lowCost, lc);
				firstItem = true;
				if (r.CostType == 0)
				{
					extraInfo = "unit per hour";
				} else
				if (r.CostType == 1)
				{
					extraInfo = "unit";
				} 
			}
			
			// The lowest cost is divided by 100 for display. A text with one digit after the point
			// gains a trailing zero: 12.5 shows as 12.50, while 12 and 12.25 stay as they are.
			double convCost = lowCost/100.0;
			string convCostText = convCost.ToString();
			if( convCostText.IndexOf(".") != -1 &&
				convCostText[convCostText.Length - 2] == '.')
				convCostText += "0";

			// When no item has a known cost, lowCost stays positive infinity and the price clause
			// is left out.
			if (!double.IsNaN(convCost) && convCost <
				double.PositiveInfinity) {
				qtext.AppendChild(doc.CreateTextNode(
					" at a price below "));
				qtext.AppendChild(OrderElicitationUtils.createSpan(
					"$", "dollarsign", doc));
				qtext.AppendChild(OrderElicitationUtils.createSpan(
					convCostText, "cost_dollars", doc));
				qtext.AppendChild(doc.CreateTextNode(
					" per "));
				qtext.AppendChild(OrderElicitationUtils.createSpan(
					extraInfo, "per", doc));
			}

			qtext.AppendChild(doc.CreateTextNode(
				". "));
			qtext.AppendChild(doc.CreateTextNode(
				"If such a vendor is found, "));
			qtext.AppendChild(doc.CreateTextNode(
				"please enter the vendor's name "));
			qtext.AppendChild(doc.CreateTextNode(
				"and their prices for the item(s)."));
			OrderElicitationUtils.appendNewLine(qtext);

			// Lists only this page: from itemOffset, at most itemLength items.
			for (int plci=0; (plci + itemOffset) < items.Length &&
				plci < itemLength; plci++ )
			{
				ResourceItemInfo r = vi.getResourceItem(
					items[plci +  itemOffset]);
			
				OrderElicitationUtils.appendNewLine(qtext);
				OrderElicitationUtils.appendBullet(qtext);
				OrderElicitationUtils.appendItemDisplay(r, qtext, doc);

				// Used to track order of services in the answer.
				XmlNode pi = doc.CreateProcessingInstruction("i",
					plci.ToString());
				qtext.AppendChild(pi);
				pi = doc.CreateProcessingInstruction("io",
					(plci +  itemOffset).ToString());
				qtext.AppendChild(pi);

				/*
				 * The 'a' element - PCDATA is blank and will soon be replaced.
				 */
				XmlElement a = doc.CreateElement("a");
				a.SetAttribute("answerTypeRef", "fixedItem");
				a.SetAttribute("label", "Item Name");
				a.AppendChild(doc.CreateTextNode(r.Name));
				q.AppendChild(a);

				// Each item gets fixedItem, freetext vendor-name and cost answers in this order.
				// interpretAnswers walks this triple when a question names items but no vendor.
				XmlElement vendorNameAnswer = doc.CreateElement("a");
				vendorNameAnswer.SetAttribute("answerTypeRef", "freetext");
				vendorNameAnswer.SetAttribute("label", "Vendor Name");
				q.AppendChild(vendorNameAnswer);

				XmlElement costAnswer = doc.CreateElement("a");
				costAnswer.SetAttribute("answerTypeRef", "cost");
				q.AppendChild(costAnswer);

				// The answerer receives lowCost, computed over all items rather than this page.
				if (OrderElicitationUtils.questionAnswerer != null)
					OrderElicitationUtils.questionAnswerer.addNewVendorItem(
						r.Id,
						lowCost,
						vendorNameAnswer,
						costAnswer);
			}
			
			
			// Called once, after every item of the page has been added.
			if (OrderElicitationUtils.questionAnswerer != null)
				OrderElicitationUtils.questionAnswerer.answerNewVendorQuestion();
			
			q.SetAttribute("score", score.ToString());
			return q;
		}
		
		#endregion
		
		
		#region import/export code
		private void addQuestion(XmlElement q,
			int level,
			XmlDocument doc,
			ArrayList levels)
		{
			XmlNode LMo = null;
			// levels holds one level-marker processing instruction per level, in document order.
			// The first call appends marker 0 at the end of the document element.
			if (levels.Count==0) {
				XmlNode LM = doc.CreateProcessingInstruction(
					"level-marker", "0");
				doc.DocumentElement.AppendChild(LM);
				levels.Add(LM);
			}
			// -1 means the highest level created so far.
			if (level == -1) {
				level = levels.Count - 1;
			}
			
			LMo = (XmlNode)levels[levels.Count - 1];
			
			// create level-marker nodes
			while (levels.Count <= level) {
				// Missing markers up to the requested level are created in order after the last
				// one. E.g. from [q0, m0], adding at level 3 gives [q0, m0, m1, m2, q3, m3].
				int LMi = levels.Count;
				XmlNode LM = doc.CreateProcessingInstruction("level-marker",
					LMi.ToString());
				doc.DocumentElement.InsertAfter(LM, LMo);
				levels.Add(LM);
				LMo = LM;
			}
			
			// Insert the question, putting it before the level marker.
			XmlNode question_lm = (XmlNode)levels[level];
			// Inserting before its level's marker places the question after earlier questions of
			// that level and before every higher level.
			doc.DocumentElement.InsertBefore(q, question_lm);

			// The "N" instruction records the document element's child count just after this
			// insertion.
			q.AppendChild(doc.CreateProcessingInstruction("N",
				doc.DocumentElement.ChildNodes.Count.ToString()));
		}

		/// <summary>
		/// An empty entry point.
		/// </summary>
		public static void Main(string[] args) {
		}
		#endregion
	}
}
