// Stand-in for the NamedPipeWrapper library (not served by NuGet), written from the calls that
// MomentumIPC makes: a server that many clients connect to and a client that connects to it,
// each side pushing serialized messages of its type over System.IO.Pipes. A message travels as a
// 4-byte length followed by its BinaryFormatter bytes. A PipeSecurity is applied on Windows only,
// since Mono on Linux refuses one, and WaitForPipeDrain (which throws there) is never called.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;

namespace NamedPipeWrapper
{
	public delegate void ConnectionEventHandler<TRead, TWrite>(NamedPipeConnection<TRead, TWrite> connection)
		where TRead : class where TWrite : class;

	public delegate void ConnectionMessageEventHandler<TRead, TWrite>(NamedPipeConnection<TRead, TWrite> connection, TRead message)
		where TRead : class where TWrite : class;

	public delegate void PipeExceptionEventHandler(Exception exception);

	/// <summary>
	/// One connected pipe: reads messages on its own thread until the other side goes away.
	/// </summary>
	public class NamedPipeConnection<TRead, TWrite> where TRead : class where TWrite : class
	{
		static int _NextId;
		readonly PipeStream _Stream;
		readonly object _WriteLock = new object();
		readonly BinaryFormatter _Formatter = new BinaryFormatter();
		volatile bool _Closed;

		internal NamedPipeConnection(string name, PipeStream stream)
		{
			Id = Interlocked.Increment(ref _NextId);
			Name = name;
			_Stream = stream;
		}

		public int Id { get; private set; }
		public string Name { get; private set; }

		internal event ConnectionEventHandler<TRead, TWrite> Disconnected;
		internal event ConnectionMessageEventHandler<TRead, TWrite> ReceiveMessage;
		internal event PipeExceptionEventHandler Error;

		internal void Open()
		{
			new Thread(ReadLoop) { IsBackground = true, Name = "NamedPipeConnection " + Name }.Start();
		}

		internal void PushMessage(TWrite message)
		{
			var buffer = new MemoryStream();
			_Formatter.Serialize(buffer, message);
			lock (_WriteLock)
			{
				_Stream.Write(BitConverter.GetBytes((int)buffer.Length), 0, 4);
				_Stream.Write(buffer.GetBuffer(), 0, (int)buffer.Length);
				_Stream.Flush();
			}
		}

		internal void Close()
		{
			_Closed = true;
			try { _Stream.Dispose(); } catch (IOException) { } catch (ObjectDisposedException) { }
		}

		void ReadLoop()
		{
			try
			{
				byte[] length;
				while ((length = ReadExactly(4)) != null)
				{
					byte[] body = ReadExactly(BitConverter.ToInt32(length, 0));
					if (body == null)
						break;
					var message = (TRead)_Formatter.Deserialize(new MemoryStream(body));
					ReceiveMessage?.Invoke(this, message);
				}
			}
			catch (Exception e) when (!(_Closed || e is ObjectDisposedException || e is IOException))
			{
				Error?.Invoke(e);
			}
			catch (Exception)
			{
				// The pipe was closed by either side: that is a disconnect, not an error.
			}
			Close();
			Disconnected?.Invoke(this);
		}

		byte[] ReadExactly(int count)
		{
			var data = new byte[count];
			for (int read = 0, n; read < count; read += n)
			{
				n = _Stream.Read(data, read, count - read);
				if (n <= 0)
					return null;
			}
			return data;
		}
	}

	/// <summary>
	/// Accepts any number of clients on one pipe name and sends each pushed message to all of them.
	/// </summary>
	public class NamedPipeServer<T> where T : class
	{
		readonly string _PipeName;
		readonly PipeSecurity _Security;
		readonly List<NamedPipeConnection<T, T>> _Connections = new List<NamedPipeConnection<T, T>>();
		volatile bool _Running;
		NamedPipeServerStream _Waiting;

		public NamedPipeServer(string pipeName, PipeSecurity pipeSecurity)
		{
			_PipeName = pipeName;
			_Security = pipeSecurity;
		}

		public event ConnectionEventHandler<T, T> ClientConnected;
		public event ConnectionEventHandler<T, T> ClientDisconnected;
		public event ConnectionMessageEventHandler<T, T> ClientMessage;
		public event PipeExceptionEventHandler Error;

		public void Start()
		{
			_Running = true;
			new Thread(ListenLoop) { IsBackground = true, Name = "NamedPipeServer " + _PipeName }.Start();
		}

		public void Stop()
		{
			_Running = false;
			lock (_Connections)
			{
				_Waiting?.Dispose();
				foreach (var connection in _Connections)
					connection.Close();
				_Connections.Clear();
			}
		}

		public void PushMessage(T message)
		{
			NamedPipeConnection<T, T>[] connections;
			lock (_Connections)
				connections = _Connections.ToArray();
			foreach (var connection in connections)
				connection.PushMessage(message);
		}

		NamedPipeServerStream CreateStream()
		{
			if (_Security != null && Environment.OSVersion.Platform == PlatformID.Win32NT)
				return new NamedPipeServerStream(_PipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
					PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 0, 0, _Security);
			return new NamedPipeServerStream(_PipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
				PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
		}

		void ListenLoop()
		{
			while (_Running)
			{
				NamedPipeServerStream stream = null;
				try
				{
					lock (_Connections)
					{
						if (!_Running)
							return;
						_Waiting = stream = CreateStream();
					}
					stream.WaitForConnection();
				}
				catch (Exception e)
				{
					stream?.Dispose();
					if (!_Running)
						return;
					Error?.Invoke(e);
					// A pipe that can't be made now (the name is taken, say) is tried again later,
					// not in a tight loop.
					Thread.Sleep(1000);
					continue;
				}
				var connection = new NamedPipeConnection<T, T>(_PipeName, stream);
				connection.ReceiveMessage += (c, m) => ClientMessage?.Invoke(c, m);
				connection.Error += e => Error?.Invoke(e);
				connection.Disconnected += c =>
				{
					lock (_Connections)
						_Connections.Remove(c);
					ClientDisconnected?.Invoke(c);
				};
				lock (_Connections)
				{
					if (!_Running)
					{
						connection.Close();
						return;
					}
					_Connections.Add(connection);
				}
				ClientConnected?.Invoke(connection);
				connection.Open();
			}
		}
	}

	/// <summary>
	/// Connects to a server in the background, and again after each disconnect until stopped.
	/// </summary>
	public class NamedPipeClient<T> where T : class
	{
		readonly string _PipeName;
		volatile bool _Running;
		NamedPipeConnection<T, T> _Connection;
		readonly AutoResetEvent _Lost = new AutoResetEvent(false);

		public NamedPipeClient(string pipeName)
		{
			_PipeName = pipeName;
		}

		public event ConnectionMessageEventHandler<T, T> ServerMessage;
		public event ConnectionEventHandler<T, T> Disconnected;
		public event PipeExceptionEventHandler Error;

		public void Start()
		{
			_Running = true;
			new Thread(ConnectLoop) { IsBackground = true, Name = "NamedPipeClient " + _PipeName }.Start();
		}

		public void Stop()
		{
			_Running = false;
			_Connection?.Close();
			_Lost.Set();
		}

		/// <summary>
		/// Throws while no server is connected: the message has nowhere to go.
		/// </summary>
		public void PushMessage(T message)
		{
			var connection = _Connection;
			if (connection == null)
				throw new InvalidOperationException("Pipe '" + _PipeName + "' is not connected to a server.");
			connection.PushMessage(message);
		}

		void ConnectLoop()
		{
			while (_Running)
			{
				var stream = new NamedPipeClientStream(".", _PipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
				try
				{
					stream.Connect(1000);
				}
				catch (TimeoutException)
				{
					stream.Dispose();
					continue;
				}
				catch (Exception e)
				{
					stream.Dispose();
					Error?.Invoke(e);
					_Lost.WaitOne(1000);
					continue;
				}
				var connection = new NamedPipeConnection<T, T>(_PipeName, stream);
				connection.ReceiveMessage += (c, m) => ServerMessage?.Invoke(c, m);
				connection.Error += e => Error?.Invoke(e);
				connection.Disconnected += c =>
				{
					_Connection = null;
					Disconnected?.Invoke(c);
					_Lost.Set();
				};
				_Connection = connection;
				if (!_Running)
				{
					connection.Close();
					return;
				}
				connection.Open();
				_Lost.WaitOne();
			}
		}
	}
}
