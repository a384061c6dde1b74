/*
 * Builds questions that ask whether an item type supports a service, and reads the answers back.
 * getQuestions scores each pairing of a service with the item type whose support is still Maybe,
 * merges pairings that yield the same question text, and returns the top questionCount questions
 * in one document, best scores first. interpretAnswers walks the answered questions, takes the
 * item type and service from the span elements, and records the parsed answer through
 * supportsService. Both methods cast the VendorsInfo argument to ItemTypeInfo, so callers must
 * pass that subtype.
 */
using System.Xml;
using System.Collections;

namespace OrderElicitation
{
	public class ServiceTypeElicitor : OrderElicitor
	{
		private ArrayList serviceTypes = new ArrayList();
		
		/// <summary>
		/// interpretAnswers finds the item type and service by these span class values;
		/// generateServiceQuestion writes the item type span with ITEM_TYPE_CLASS.
		/// </summary>
		public static string ITEM_TYPE_CLASS = "item_type";
		public static string SERVICE_CLASS = "service";
		
		public ServiceTypeElicitor()
		{
		}
		
		public void interpretAnswers(XmlDocument d, VendorsInfo vi)
		{
			// The cast throws InvalidCastException if vi is not an ItemTypeInfo.
			ItemTypeInfo myII = (ItemTypeInfo) vi;
			XmlNodeList questions = d.DocumentElement.GetElementsByTagName("q");;
			XmlElement question;
			XmlElement answer;
			XmlNodeList spans;
			string itemName;
			string serviceName;
			YesNoMaybeSometimesUnknown type;
			
			foreach (XmlElement q in questions)
			{
				// A q element without an a element (an availability question) is skipped.
				answer = (XmlElement) q.GetElementsByTagName("a").Item(0);
				if (answer == null) continue;
				// If question was person wants ot order servic, then ...
				if (answer.GetAttribute("answerTypeRef").Equals("nonleafService") || answer.GetAttribute("answerTypeRef").Equals("leafService"))
				{
					spans = q.GetElementsByTagName("span");
					itemName = "";
					serviceName = "";
					// A span class that is missing leaves its name as an empty string, and if a
					// class repeats, the last span wins.
					foreach (XmlElement span in spans)
					{
						if (span.GetAttribute("class").Equals(ITEM_TYPE_CLASS))
							itemName = span.InnerText;
						if (span.GetAttribute("class").Equals(SERVICE_CLASS))
							serviceName = span.InnerText;
					}
					// If the user answere the question, then ...
					if (!answer.InnerText.Equals(""))
					{
						// Parsing ignores case, so "maybe" matches Maybe; text that names no
						// member of the enum makes Enum.Parse throw ArgumentException.
						type = (YesNoMaybeSometimesUnknown) System.Enum.Parse(typeof(YesNoMaybeSometimesUnknown), answer.InnerText, true);
						myII.supportsService(itemName, serviceName, type);
					}
				}
			}
		}
		
		public XmlDocument getQuestions(VendorsInfo vi, int questionCount)
		{
			
			XmlDocument rval = OrderElicitationUtils.initialDocument();
			
			ArrayList qualifiedItems = new ArrayList();
			ItemTypeInfo myII = (ItemTypeInfo) vi;
			
			// For each service, get the highest p^* and store the pair in a map.
			
			Hashtable allServices = VendorsInfoUtils.getAllServices(vi);
			Hashtable unifyServicesMap = VendorsInfoUtils.unifyServices(allServices);
			System.Collections.ICollection namesOfAtomicServicesOrBundles = unifyServicesMap.Keys;
			string[] resourceItems = vi.getResourceItemIds();
			
			Hashtable serviceQuestions = new Hashtable();
			Hashtable scoreTable = new Hashtable();
			foreach (string name in namesOfAtomicServicesOrBundles)
			{
				ResourceFunctionInfo newOrderConstraints = (ResourceFunctionInfo) unifyServicesMap[name];
				
				// Find the maximum value for the score.
				CertainPlfInfo costPlf = newOrderConstraints.CostPlf;
				CertainPlfInfo scorePlf = newOrderConstraints.ScorePlf;
				
				double maximumScore = double.NegativeInfinity;
				int quantityIndex = -1;
				// Scans the integer quantities from 1 to the last x of the score function and
				// keeps the first quantity with the highest score; for scores 5, 8, 8 at
				// quantities 1, 2, 3, quantityIndex becomes 2.
				for (int index = 1; index <= ((int) scorePlf.getX(scorePlf.Size-1)); index++)
				{
					double valueAtIndex = scorePlf.getYatX(index);
					if (valueAtIndex > maximumScore)
					{
						maximumScore = valueAtIndex;
						quantityIndex = index;
					}
				}
				double frontierPoint = scorePlf.getYatX(quantityIndex);
				
				// When no item is listed for the name, it is treated as a bundle and scored
				// against buying nothing.
				if (vi.getItemsForService(name).Length == 0) // service is a service bundle
				{
					SortedList sortedRegDifs = new SortedList();
					foreach (string resourceItem in resourceItems)
					{
						double pStarForResource = vi.getLowestCost(resourceItem);
						string indItemType = resourceItem;
						string actualItemType = myII.getParentType(resourceItem);
						// Climbs the parent chain while the parent is also Maybe, stopping before
						// the root, so the question targets the most general Maybe ancestor; with
						// leaf, mid and root where mid is Maybe, the question is about mid.
						while (!(actualItemType).Equals(myII.RootItemType) && myII.supportsService(actualItemType, name) == YesNoMaybeSometimesUnknown.Maybe)
						{
							indItemType = actualItemType;
							actualItemType = myII.getParentType(indItemType);
						}
						if (myII.supportsService(indItemType, name) == YesNoMaybeSometimesUnknown.Maybe)
						{
							// Generate the question.
							XmlElement xq = generateServiceQuestion(name, indItemType, rval);
							// Questions are keyed by their text, so several resources that reach
							// the same ancestor share one element; the duplicate just built is
							// dropped, and the element keeps the highest score any resource gives
							// it.
							if (serviceQuestions.Contains(xq.InnerText))
							{
							}
							else
							{
								serviceQuestions.Add(xq.InnerText, xq);
								scoreTable[xq] = double.NegativeInfinity;
							}
							xq = (XmlElement) serviceQuestions[xq.InnerText];
							double currentScore = (double) scoreTable[xq];
							// compute the value for this service reservation: the cost of buying
							// this resource's quantity against buying none, as no item offers the
							// bundle yet.
							double firstQuantity = (quantityIndex * pStarForResource);
							double valueAtFirstQuantity = vi.CostFunction.getYatX(firstQuantity);
							double secondQuantity = 0;
							double thirdQuantity = frontierPoint;
							double valueAtSecondQuantity = vi.CostFunction.getYatX(secondQuantity);
							// The bundle value is the cost at quantityIndex times this resource's
							// lowest cost, minus the cost at zero.
							double valueForThisService = valueAtFirstQuantity - valueAtSecondQuantity;
							scoreTable[xq] = System.Math.Max(currentScore, valueForThisService);
						}
					}
					
				}
				else
				{
					// Compute the minimum cost item _for this service_
					
					double minPstarForService = double.PositiveInfinity;
					string[] itemsForService = vi.getItemsForService(name);
					foreach (string item in itemsForService)
					{
						double pStarForItem = vi.getLowestCost(item);
						minPstarForService = System.Math.Min(minPstarForService, pStarForItem);
					}
					// vertex is the cost at quantityIndex times the cheapest lowest cost among the
					// items already listed for the service.
					double firstScoreQuantity = quantityIndex * minPstarForService;
					double vertex = vi.CostFunction.getYatX(firstScoreQuantity);
					// Consider all of the items in the resource space
					foreach (string resourceItem in resourceItems)
					{
						YesNoMaybeSometimesUnknown typeForItem = myII.supportsService(resourceItem, name);
						// If it the item has type MAYBE ...
						if (typeForItem == YesNoMaybeSometimesUnknown.Maybe)
						{
							double pStarForResource = vi.getLowestCost(resourceItem);
							string itemType = resourceItem;
							string parentType = myII.getParentType(resourceItem);
							while (!(parentType).Equals(myII.RootItemType) && myII.supportsService(parentType, name) == YesNoMaybeSometimesUnknown.Maybe)
							{
								itemType = parentType;
								parentType = myII.getParentType(itemType);
							}
							// Generate the question.
							if (myII.supportsService(itemType, name) == YesNoMaybeSometimesUnknown.Maybe)
							{
								XmlElement xq;
								xq = generateServiceQuestion(name, itemType, rval);
								if (serviceQuestions.Contains(xq.InnerText))
								{
								}
								else
								{
									serviceQuestions.Add(xq.InnerText, xq);
									scoreTable[xq] = double.NegativeInfinity;
								}
								xq = (XmlElement) serviceQuestions[xq.InnerText];
								double currentScore = (double) scoreTable[xq];
								// compute the value and store it in the table under its question.
								double firstQuantity = quantityIndex * pStarForResource;
								double thirdQuantity = frontierPoint;
								double valueAtFirstQuantity = vi.CostFunction.getYatX(firstQuantity);
								// With quantityIndex 2, a cheapest item cost of 3 and a resource
								// cost of 5, the value is cost(6) minus cost(10).
								double valueForThisService = vertex - valueAtFirstQuantity;
								
								scoreTable[xq] = System.Math.Max(currentScore, valueForThisService);
							}
							
						}
					}
				
				}
			}
						
			// Sorted by score in ascending order, with questions that share a score grouped in one
			// list; a score of negative infinity sorts first.
			SortedList questionsByScore = new SortedList();
						
			// Hashtable key order is unspecified, so the order of questions inside one score group
			// depends on hashing.
			System.Collections.IEnumerator xqe = ((System.Collections.IEnumerable) scoreTable.Keys).GetEnumerator();
			for (int i = 0; i < scoreTable.Count; i++)
			{
				xqe.MoveNext();
				XmlElement xq = (XmlElement) xqe.Current;
				double score = (double) scoreTable[xq];
				ArrayList xqs = (ArrayList) questionsByScore[score];
				if (xqs == null)
				{
					xqs = new System.Collections.ArrayList();
					questionsByScore[score] = xqs;
				}
				xqs.Add(xq);
			}
			// Now, take the highest scoring questions off this list, up to questionCount.
			
			
			int currentQuestionCount = 0;
			// Walks from the highest score down and stops once questionCount questions have been
			// taken.
			for (int i = questionsByScore.Count - 1; i >= 0 && currentQuestionCount < questionCount; i--)
			{
				double d = (double) questionsByScore.GetKey(i);
				ArrayList list = (ArrayList) questionsByScore[d];
				// Prune the list if necessary.
				while (currentQuestionCount + list.Count > questionCount)
				{
					int index = pruneIndex(list.Count);
					list.RemoveAt(index);
				}
							
				foreach (XmlElement xq in list)
				{
					// The score is written with the current culture's number format.
					xq.SetAttribute("score", d.ToString());
					// The elements were created from rval, so they are appended without an import.
					rval.DocumentElement.AppendChild(xq);
					currentQuestionCount++;
				}
			}
			return rval;
		}
				
		/// <summary>
		/// Builds a question reading "Does &lt;item type&gt; support service &lt;service&gt;?"
		/// whose answer type is "nonleafService", a value interpretAnswers accepts. If a
		/// questionAnswerer is set, it is handed the answer element before the element is attached.
		/// </summary>
		private XmlElement generateServiceQuestion(string serviceName, string itemTypeName, XmlDocument doc)
		{
			// Create question element.
			XmlElement q = OrderElicitationUtils.initialQuestionElement(doc);
			// Create and add question text.
			XmlElement qt = OrderElicitationUtils.getQuestionText(q);
			qt.AppendChild(doc.CreateTextNode("Does "));
			qt.AppendChild(OrderElicitationUtils.createSpan(itemTypeName, ITEM_TYPE_CLASS, doc));
			qt.AppendChild(doc.CreateTextNode(" support service "));
			OrderElicitationUtils.appendServiceDisplay(serviceName, qt, doc);
			qt.AppendChild(doc.CreateTextNode("?"));
			
			
			// Create and add answer element.
			XmlElement a = doc.CreateElement("a");
			a.SetAttribute("answerTypeRef", "nonleafService");
			a.SetAttribute("label", "");
			if (OrderElicitationUtils.questionAnswerer != null)
				OrderElicitationUtils.questionAnswerer.answerServiceQuestion(itemTypeName, serviceName, a);
			q.AppendChild(a);
			return q;
		}
		
		/// <summary>
		/// Returns the last index, so pruning always removes a group's most recently added
		/// question.
		/// </summary>
		private int pruneIndex(int i)
		{
			return (i-1);
		}
	}
}
