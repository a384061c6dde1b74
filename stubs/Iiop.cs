// Stand-in for IIOP.NET (Ch.Elca.Iiop), which no package registry serves: only the types and
// namespaces this program uses. The channels carry real remote calls for iiop://host:port/name
// URLs over the TCP remoting channel (binary formatter) instead of IIOP.
using System;
using System.Collections;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Serialization.Formatters;

namespace Ch.Elca.Iiop.Idl
{
	/// <summary>Marks a type that is part of the remote interface.</summary>
	public interface IIdlEntity
	{
	}
}

namespace Ch.Elca.Iiop.Marshalling
{
}

namespace omg.org.CORBA
{
}

namespace Ch.Elca.Iiop
{
	/// <summary>Sends calls for iiop:// (and tcp://) URLs over a TCP client channel.</summary>
	public class IiopClientChannel : IChannelSender
	{
		private readonly TcpClientChannel _inner;

		public IiopClientChannel()
		{
			Hashtable props = new Hashtable();
			props["name"] = "";
			_inner = new TcpClientChannel(props, new BinaryClientFormatterSinkProvider());
		}

		public string ChannelName { get { return ""; } }
		public int ChannelPriority { get { return _inner.ChannelPriority; } }

		public string Parse(string url, out string objectURI)
		{
			return _inner.Parse(IiopUrl.ToTcp(url), out objectURI);
		}

		public IMessageSink CreateMessageSink(string url, object remoteChannelData, out string objectURI)
		{
			IMessageSink sink = _inner.CreateMessageSink(IiopUrl.ToTcp(url), remoteChannelData, out objectURI);
			return sink == null ? null : new IiopUrl(sink);
		}
	}

	/// <summary>Receives calls on a port; objects it hands out are reached through IiopClientChannel.</summary>
	public class IiopChannel : IChannelReceiver, IChannelSender
	{
		private readonly TcpChannel _inner;

		public IiopChannel(int port)
		{
			Hashtable props = new Hashtable();
			props["name"] = "iiop";
			props["port"] = port;
			BinaryServerFormatterSinkProvider server = new BinaryServerFormatterSinkProvider();
			server.TypeFilterLevel = TypeFilterLevel.Full;
			_inner = new TcpChannel(props, new BinaryClientFormatterSinkProvider(), server);
		}

		public string ChannelName { get { return _inner.ChannelName; } }
		public int ChannelPriority { get { return _inner.ChannelPriority; } }
		public object ChannelData { get { return _inner.ChannelData; } }

		public string Parse(string url, out string objectURI)
		{
			return _inner.Parse(IiopUrl.ToTcp(url), out objectURI);
		}

		public string[] GetUrlsForUri(string objectURI) { return _inner.GetUrlsForUri(objectURI); }
		public void StartListening(object data) { _inner.StartListening(data); }
		public void StopListening(object data) { _inner.StopListening(data); }

		public IMessageSink CreateMessageSink(string url, object remoteChannelData, out string objectURI)
		{
			IMessageSink sink = _inner.CreateMessageSink(IiopUrl.ToTcp(url), remoteChannelData, out objectURI);
			return sink == null ? null : new IiopUrl(sink);
		}
	}

	/// <summary>Rewrites iiop:// to tcp:// in URLs and in each message's target URI.</summary>
	internal class IiopUrl : IMessageSink
	{
		private readonly IMessageSink _next;

		internal IiopUrl(IMessageSink next) { _next = next; }

		internal static string ToTcp(string url)
		{
			if (url != null && url.StartsWith("iiop://"))
				return "tcp://" + url.Substring("iiop://".Length);
			return url;
		}

		public IMessageSink NextSink { get { return _next; } }

		private static IMessage Rewrite(IMessage msg)
		{
			object uri = msg.Properties["__Uri"];
			if (uri is string)
				msg.Properties["__Uri"] = ToTcp((string)uri);
			return msg;
		}

		public IMessage SyncProcessMessage(IMessage msg)
		{
			return _next.SyncProcessMessage(Rewrite(msg));
		}

		public IMessageCtrl AsyncProcessMessage(IMessage msg, IMessageSink replySink)
		{
			return _next.AsyncProcessMessage(Rewrite(msg), replySink);
		}
	}
}
