// Stand-in for the vendors' quote web service on quotes.example:8080 that AutomatedOrdering sends
// its GET requests to: /myapp/TestHarnessServlet (a quote form, answered with a page carrying a new
// quote id), /myapp/QuoteAcceptedServlet and /myapp/QuoteCancelServlet. Every call is recorded and
// printed. A proxy setting points quotes.example at it (README, "Stand-ins").
using System;
using System.Collections;
using System.Net;
using System.Text;
using System.Threading;

namespace QuoteService
{
	public class QuoteServer
	{
		private HttpListener _listener = new HttpListener();
		private int _lastQuote;

		/// <summary>Each call as "Servlet?query" (a quote form adds " -> quoteID"), in the order they came.</summary>
		public ArrayList Calls = ArrayList.Synchronized(new ArrayList());

		public QuoteServer(int port)
		{
			_listener.Prefixes.Add("http://*:" + port + "/myapp/");
			_listener.Start();
			_listener.BeginGetContext(Answer, null);
		}

		/// <summary>
		/// A quote form gets a quote id made of its requestType and a running number (security1,
		/// audioVisual2, ...), set into the page's form as the vendors' pages do.
		/// </summary>
		private void Answer(IAsyncResult ar)
		{
			HttpListenerContext c;
			try
			{
				c = _listener.EndGetContext(ar);
			}
			catch (ObjectDisposedException)
			{
				return;
			}
			_listener.BeginGetContext(Answer, null);
			string servlet = c.Request.Url.AbsolutePath.Substring("/myapp/".Length);
			string call = servlet + c.Request.Url.Query;
			string page = "<html><body>" + servlet + ": " + c.Request.QueryString["quoteID"] + "</body></html>";
			if (servlet == "TestHarnessServlet")
			{
				string quoteID = c.Request.QueryString["requestType"] + Interlocked.Increment(ref _lastQuote);
				page = "<html><body><form name=\"formName\" action=\"QuoteAcceptedServlet\"><input type=\"hidden\" name=\"quoteID\"/></form>"
					+ "<script>formName.quoteID.value = \"" + quoteID + "\";</script></body></html>";
				call += " -> " + quoteID;
			}
			Calls.Add(call);
			Console.WriteLine(call);
			byte[] body = Encoding.UTF8.GetBytes(page);
			c.Response.ContentType = "text/html";
			c.Response.OutputStream.Write(body, 0, body.Length);
			c.Response.Close();
		}

		public void Stop()
		{
			_listener.Close();
		}

		/// <summary>QuoteService PORT: serves until killed.</summary>
		public static void Main(string[] args)
		{
			new QuoteServer(int.Parse(args[0]));
			Console.WriteLine("quote service on port " + args[0]);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
