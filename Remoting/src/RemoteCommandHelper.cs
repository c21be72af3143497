using System;
using System.Collections;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;

namespace RemoteCommandHelper
{
	/// <summary>
	/// Makes the objects through which one side calls the other.
	/// </summary>
	public class CProxyFactory
	{
		/// <summary>
		/// One object that casts to each of the interfaces; a call on it goes to the peer of the
		/// connection it is bound to (CInvokeManager.AddConnection).
		/// </summary>
		public static object CreateProxy(Type[] Interfaces)
		{
			return new CRemoteProxy(Interfaces).GetTransparentProxy();
		}
	}

	/// <summary>
	/// Sends each call as one frame: a 4-byte length, then the interface, the method and the
	/// arguments, serialized. Calls are one-way.
	/// </summary>
	internal class CRemoteProxy : RealProxy, IRemotingTypeInfo
	{
		private Type[] m_Interfaces;
		internal CConnection Connection;

		public CRemoteProxy(Type[] Interfaces) : base(Interfaces[0])
		{
			m_Interfaces = Interfaces;
		}

		public string TypeName
		{
			get { return m_Interfaces[0].FullName; }
			set { }
		}

		public bool CanCastTo(Type fromType, object o)
		{
			return Array.IndexOf(m_Interfaces, fromType) >= 0;
		}

		public override IMessage Invoke(IMessage Message)
		{
			IMethodCallMessage Call = (IMethodCallMessage)Message;
			try
			{
				CConnection Target = Connection;
				if (Target == null)
					throw new SocketException((int)SocketError.NotConnected);
				Target.Send(new object[] { Call.MethodBase.DeclaringType.FullName, Call.MethodName, Call.Args });
				return new ReturnMessage(null, null, 0, Call.LogicalCallContext, Call);
			}
			catch (Exception Err)
			{
				return new ReturnMessage(Err, Call);
			}
		}
	}

	/// <summary>
	/// A socket bound to a proxy, and the receivers of the calls that arrive on it.
	/// </summary>
	internal class CConnection
	{
		public Socket Socket;
		public object Proxy;
		public ArrayList Receivers = new ArrayList();

		public void Send(object[] Frame)
		{
			MemoryStream Stream = new MemoryStream();
			Stream.Position = 4;
			new BinaryFormatter().Serialize(Stream, Frame);
			byte[] Data = Stream.ToArray();
			BitConverter.GetBytes(Data.Length - 4).CopyTo(Data, 0);
			lock (this)
				Socket.Send(Data);
		}

		/// <summary>
		/// Reads frames until the socket closes, handing each call to the receivers that implement
		/// the called interface, then tells the IEndPoint receivers, unless this side removed it.
		/// </summary>
		public void Read()
		{
			bool bGraceful = true;
			try
			{
				byte[] Length;
				while ((Length = ReadExact(4)) != null)
				{
					byte[] Data = ReadExact(BitConverter.ToInt32(Length, 0));
					if (Data == null)
						break;
					object[] Frame = (object[])new BinaryFormatter().Deserialize(new MemoryStream(Data));
					Dispatch((string)Frame[0], (string)Frame[1], (object[])Frame[2]);
				}
			}
			catch (Exception)
			{
				bGraceful = false;
			}
			if (CInvokeManager.Forget(this))
			{
				Socket.Close();
				foreach (object Receiver in ReceiversNow())
					if (Receiver is RemotingTypes.IEndPoint)
						((RemotingTypes.IEndPoint)Receiver).Disconnected(Proxy, bGraceful);
			}
		}

		private object[] ReceiversNow()
		{
			lock (Receivers)
				return Receivers.ToArray();
		}

		private void Dispatch(string InterfaceName, string MethodName, object[] Args)
		{
			foreach (object Receiver in ReceiversNow())
			{
				Type Interface = Receiver.GetType().GetInterface(InterfaceName);
				if (Interface == null || CInvokeManager.Find(Proxy) != this)
					continue;
				try
				{
					Interface.GetMethod(MethodName).Invoke(Receiver, Args);
				}
				catch (TargetInvocationException Err)
				{
					Console.Error.WriteLine(Err.InnerException);
				}
			}
		}

		private byte[] ReadExact(int Count)
		{
			byte[] Buffer = new byte[Count];
			for (int Read = 0, N; Read < Count; Read += N)
				if ((N = Socket.Receive(Buffer, Read, Count - Read, SocketFlags.None)) == 0)
					return null;
			return Buffer;
		}
	}

	/// <summary>
	/// Binds proxies to sockets and dispatches the calls that arrive.
	/// </summary>
	public class CInvokeManager
	{
		/// <summary>
		/// Binds Proxy to the connected Socket and starts reading it; each call that arrives goes to
		/// Receiver. With bBlocking the socket is read on the calling thread until it closes.
		/// </summary>
		public static void AddConnection(Socket Socket, object Proxy, object Receiver, bool bBlocking)
		{
			CConnection Connection = new CConnection();
			Connection.Socket = Socket;
			Connection.Proxy = Proxy;
			Connection.Receivers.Add(Receiver);
			ProxyOf(Proxy).Connection = Connection;
			if (bBlocking)
				Connection.Read();
			else
				new Thread(new ThreadStart(Connection.Read)) { IsBackground = true }.Start();
		}

		/// <summary>
		/// Closes and forgets the connection of Proxy; its receivers are not told.
		/// </summary>
		public static void RemoveConnection(object Proxy)
		{
			CConnection Connection = Find(Proxy);
			if (Connection == null || !Forget(Connection))
				return;
			try
			{
				Connection.Socket.Shutdown(SocketShutdown.Both);
			}
			catch (SocketException)
			{
			}
			Connection.Socket.Close();
		}

		public static void AddReceiver(object Proxy, object Receiver)
		{
			CConnection Connection = Find(Proxy);
			if (Connection != null)
				lock (Connection.Receivers)
					Connection.Receivers.Add(Receiver);
		}

		public static void RemoveReceiver(object Proxy, object Receiver)
		{
			CConnection Connection = Find(Proxy);
			if (Connection != null)
				lock (Connection.Receivers)
					Connection.Receivers.Remove(Receiver);
		}

		private static CRemoteProxy ProxyOf(object Proxy)
		{
			return (CRemoteProxy)RemotingServices.GetRealProxy(Proxy);
		}

		internal static CConnection Find(object Proxy)
		{
			return Proxy == null ? null : ProxyOf(Proxy).Connection;
		}

		/// <summary>
		/// Unbinds the connection; false when it was already gone.
		/// </summary>
		internal static bool Forget(CConnection Connection)
		{
			CRemoteProxy Proxy = ProxyOf(Connection.Proxy);
			lock (Proxy)
			{
				if (Proxy.Connection != Connection)
					return false;
				Proxy.Connection = null;
			}
			return true;
		}
	}
}
