using System.Xml;

namespace OrderElicitation {
	/** There exists an OrderElicitor for each subject of
    interest over which we wish to maintain an order over possible values. Each OrderElicitor will
    attempt to fashion a consistent ordering in a different "language" (EG, to talk about scenario
    outcomes, about resource functions, etc). Thus we wish each OrderElicitor to create a consistent
    order over responses received in text messages that specify values in its language. Further, we
    shall wish such an order over a large number of values, to check that we have an efficient
    method of finding resource allocations that are minimal with respect to that order. Each
    OrderElicitor will accept loosely structured input (eg, from a graphical or textual user
    interface, or in some other more-or-less high-level language) as a statement that an overall
    scenario schedule is prefered to another such schedule. Upon receipt of that statement, it will
    attempt to find (by elicitation from that ur client) the resource functions or type information
    (etc) that are responsible for that preference, and then will also express a resource function
    value preference to a ResourceFunctionOrderElicitor. */
	public interface OrderElicitor {
	    /**
    This should return an object that encapsulates each of the possible questions that might be asked.
     */
	    XmlDocument getQuestions(VendorsInfo vi, int questionCount);
	    /// <summary>
	    /// Takes the answered question document and updates its order from it.
	    /// </summary>
	    void interpretAnswers(XmlDocument d, VendorsInfo vi);
	}
}
