using System.Threading;
using QuoteService;
using SpaceTime.DataModel;
using SpaceTime.DataModel.VendorOrders;
using Xunit;

namespace SpaceTime.Tests
{
	public class AutomatedOrderingTests
	{
		[Fact]
		public void OrderChangesGoToQuoteServiceHighestUtilityFirstAndMailConfirms()
		{
			// The world's save/ holds the scheduling engine's pending orders for the placement and the
			// modification; it is loaded with automated ordering on (App.config: the proxy).
			string world = WorldFolder.Copy();
			WorldFolder.Edit(world + "/db/params.txt", "autoOrdering,none", "autoOrdering,web");
			// the scheduler also asks for ExecComm's lunch (30 in save/bestOrders.ord), at the lowest utility
			WorldFolder.Edit(world + "/save/orderChanges.ord", "</placements>",
				"<placement utility=\"0.5\"><eventID>ExecComm</eventID><service>catering</service></placement></placements>");
			QuoteServer quotes = new QuoteServer(28080);
			try
			{
				SpaceTimeDataAdapterImpl auto = WorldFolder.Load(world);
				Assert.True(WorldFolder.WaitFor(() => quotes.Calls.Count == 6));
				// placement 2.5 (security: quote id read from the page and confirmed), modification
				// 1.5 (cancel, then place), cancellation 0.8, placement 0.5
				Assert.Matches("^TestHarnessServlet\\?requestType=security&.*eventTitle=Panel\\+A1&eventLocation=Parlor\\+D.*numberSecurityStaff=2&securityClothing=Uniformed.* -> security1$", (string)quotes.Calls[0]);
				Assert.Matches("^QuoteAcceptedServlet\\?.*eventSource=SecurityAcceptQuote.jsp&vendorID=security&quoteID=security1&uniqueID=1$", (string)quotes.Calls[1]);
				Assert.Matches("^QuoteCancelServlet\\?.*eventSource=CMUAVAcceptQuote.jsp&vendorID=AV1&quoteID=audioVisual1005&uniqueID=1005$", (string)quotes.Calls[2]);
				Assert.Matches("^TestHarnessServlet\\?requestType=audioVisual&.*AV1=Yes.*compProj=Yes&quantCompProj=2.* -> audioVisual2$", (string)quotes.Calls[3]);
				Assert.Matches("^QuoteCancelServlet\\?.*vendorID=security&quoteID=security1008&", (string)quotes.Calls[4]);
				Assert.Matches("^TestHarnessServlet\\?requestType=catering&.*&quantMeals=30&", (string)quotes.Calls[5]);

				// the mail system hands on the vendors' mails with the links that confirm audioVisual2
				// and catering3; the notice comes once nothing is left unconfirmed
				auto.AutomatedOrdering.EnableConfirming();
				auto.AutomatedOrdering.EmailArrived("<mail>Please confirm: http://quotes.example:8080/myapp/webForms/AV/CMUAVQuote.jsp?eventSource=CMUAVAcceptQuote.jsp&amp;uniqueID=2</mail>");
				Assert.True(WorldFolder.WaitFor(() => quotes.Calls.Count == 7));
				Assert.Matches("^QuoteAcceptedServlet\\?.*vendorID=AV1&quoteID=audioVisual2&uniqueID=2$", (string)quotes.Calls[6]);
				auto.AutomatedOrdering.EmailArrived("<mail>Please confirm: http://quotes.example:8080/myapp/webForms/Catering/MaximalQuote.jsp?eventSource=MaximalAcceptQuote.jsp&amp;uniqueID=3</mail>");
				Assert.True(WorldFolder.WaitFor(() => quotes.Calls.Count == 8));
				Assert.Matches("^QuoteAcceptedServlet\\?.*vendorID=catering1&quoteID=catering3&uniqueID=3$", (string)quotes.Calls[7]);
				Assert.True(WorldFolder.WaitFor(() => auto.VendorOrdersConfirmed));
			}
			finally
			{
				quotes.Stop();
			}
		}

		[Fact]
		public void RequestFailingOnTheNetworkGoesOutLater()
		{
			// the world's automated ordering is off; this one sends while the quote service is down
			SpaceTimeDataAdapterImpl da = WorldFolder.Load(WorldFolder.Copy());
			AutomatedOrdering ordering = new AutomatedOrdering(da, 200);
			ordering.CancelOrder("security1008", "security");
			Thread.Sleep(1000);
			Assert.False(da.VendorOrdersConfirmed);
			QuoteServer quotes = new QuoteServer(28080);
			try
			{
				Assert.True(WorldFolder.WaitFor(() => quotes.Calls.Count == 1));
				Assert.Matches("^QuoteCancelServlet\\?.*quoteID=security1008&", (string)quotes.Calls[0]);
				Assert.True(WorldFolder.WaitFor(() => da.VendorOrdersConfirmed));
			}
			finally
			{
				quotes.Stop();
			}
		}
	}
}
