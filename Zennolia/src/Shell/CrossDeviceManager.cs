using System;
using UnityEngine;
using WebSocketSharp;
using WyrmTale;

namespace Shell
{
	/**
	 * Manages connections, disconnections and messaging to the websocket server.
	 * 
	 * IMPORTANT: This class is a singleton since the websocket is a shared resource.
	 * Add this class as a component of a GameObject that would avoid destruction between
	 * scene changes, and call its init at application startup.
	 * 
	 * Be sure to do Init before calling Open/Close/SendJSONMessage;
	 * 
	 * Use Open() to connect to the websocket server before using SendJSONMessage -
	 * you also need to provide a callback to get results from the send
	 * 
	 * Events:
	 * 1. OnOpen
	 * Dispatched as soon as the connection to the server is opened.
	 * Sends a CrossDeviceRequest to the server with registration informations as soon as the connection is open.
	 * 
	 * 2. OnError
	 * Dispatched when WebSocketError occurs; the connection is dropped and reopened.
	 * 
	 * 3. OnMessage
	 * Will receive the following response:
	 * ```
	 * {
	 *    "code": (String),
	 *    "message":(String)
	 * }
	 * ```
	 * 
	 * 	Codes:
	 *  0: Code for successful logging to Websocket server.
	 *  1000 is blocked code from Websocket server, 
	 *     and the player UUID has currently started the same game on another device.
	 *  1001-1003 are Error codes indicating there are Error's with the request argments;
	 *     the connection is dropped and reopened.
	 * 
	 * 4. OnClosed
	 * Dispatched when connections to server is closed; the connection is reopened.
	 * 
	 */
	public class CrossDeviceManager : MonoBehaviour
	{
		private WebSocket ws;
		private string host;
		private int port;
		private string _token;
		private string _deviceId;
		private ThreadSafeQueue<CrossDeviceEvent> _eventQueue = new ThreadSafeQueue<CrossDeviceEvent>();

		private class CrossDeviceEvent
		{
			public CrossDeviceEvent(System.Object sender, EventArgs arg)
			{
				this.Sender = sender;
				this.EventArg = arg;
			}

			public CrossDeviceEvent(System.Object sender, ErrorEventArgs arg)
			{
				this.Sender = sender;
				this.ErrorEventArg = arg;
			}

			public CrossDeviceEvent(System.Object sender, MessageEventArgs arg)
			{
				this.Sender = sender;
				this.MessageEventArg = arg;
			}

			public CrossDeviceEvent(System.Object sender, CloseEventArgs arg)
			{
				this.Sender = sender;
				this.CloseEventArg = arg;
			}

			public EventArgs EventArg { get; set; }

			public ErrorEventArgs ErrorEventArg { get; set; }

			public MessageEventArgs MessageEventArg { get; set; }

			public CloseEventArgs CloseEventArg { get; set; }

			public System.Object Sender { get; set; }
		}

		public const int RESPONSE_CODE_OK = 0;
		public const int RESPONSE_CODE_NG = 1000;
		public const int RESPONSE_CODE_PLAYER_ID_EMPTY = 1001;
		public const int RESPONSE_CODE_DEVICE_ID_EMPTY = 1002;
		public const int RESPONSE_CODE_GAME_ID_EMPTY = 1003;

		public event Action OnOk;

		public event Action OnBlocked;

		private static CrossDeviceManager _Instance = null;

		public static CrossDeviceManager Instance
		{
			get
			{
				if (null == _Instance)
				{
					_Instance = FindObjectOfType<CrossDeviceManager>();
					if (null == _Instance)
					{
						var gameObject = new GameObject("CrossDeviceManager");
						_Instance = gameObject.AddComponent<CrossDeviceManager>();
					}
				}
				return _Instance;
			}
		}

		void Update()
		{
			CrossDeviceEvent cde = this._eventQueue.Pop();
			if (cde != null)
			{
				if (cde.EventArg != null)
				{
					HandleOnOpen(cde.Sender, cde.EventArg);
					return;
				}
				else if (cde.ErrorEventArg != null)
				{
					HandleOnError(cde.Sender, cde.ErrorEventArg);
					return;
				}
				else if (cde.MessageEventArg != null)
				{
					HandleOnMessageReceived(cde.Sender, cde.MessageEventArg);
					return;
				}
				HandleOnClosed(cde.Sender, cde.CloseEventArg);
			}
		}

		/**
		 * Once connection to server is ready, send a CrossDeviceRequest instance.
		 */
		private void HandleOnOpen(System.Object sender, EventArgs arg)
		{
			CrossDeviceRequest request = new CrossDeviceRequest();
			request.PlayerUUID = this._token;
			request.DeviceId = this._deviceId;
			request.GameId = "GZ";

			string json = ((JSON)request).serialized;
			Debug.Log("sending cross device registration request");
			this.SendJSONMessage(json, (result) =>
			{
				if (result)
				{
					Debug.Log("sent json message to the websocket server");
				}
			});
		}

		private void HandleOnError(System.Object sender, ErrorEventArgs arg)
		{
			this.Disconnect();
			this.ReconnectAsync();
		}

		/**
		 * Handle OnMessage received.
		 */
		private void HandleOnMessageReceived(System.Object sender, MessageEventArgs arg)
		{
			var json = new JSON(arg.Data);
			CrossDeviceResponse response = (CrossDeviceResponse)json;
			switch (response.Code)
			{
				case RESPONSE_CODE_NG:
					if (this.OnBlocked != null)
					{
						this.OnBlocked();
					}
					break;
				case RESPONSE_CODE_OK:
					if (this.OnOk != null)
					{
						this.OnOk();
					}
					break;
				case RESPONSE_CODE_PLAYER_ID_EMPTY:
				case RESPONSE_CODE_DEVICE_ID_EMPTY:
				case RESPONSE_CODE_GAME_ID_EMPTY:
					this.Disconnect();
					this.ReconnectAsync();
					break;
				default: 
					break;
			}
		}

		private void HandleOnClosed(System.Object sender, CloseEventArgs arg)
		{
			// the connection has closed, try to reconnect with the same params
			if (sender != this.ws)
			{
				// a socket that was already replaced or closed on purpose
				return;
			}
			this.Disconnect();
			this.ReconnectAsync();
		}

		private void Disconnect()
		{
			if (this.ws != null)
			{
				this.ws.Close();
			}
			this.ws = null;
		}

		public void Init()
		{
			Debug.Log("WebSocketManager Init called");

			// do not destroy this GameObject and child's on loading of the next scene
			DontDestroyOnLoad(gameObject);
		}

		public void Open(string host, int port, string token, string deviceId)
		{
			Debug.Log("WebSocketManager Initialize with host " + host + " and port " + port);

			// store these params in a field, so we can reconnect with them
			this.host = host;
			this.port = port;
			this._token = token;
			this._deviceId = deviceId;

			this.ReconnectAsync();
		}

		public void Close()
		{
			// close the websocket connection to the server
			this.host = null;
			this.Disconnect();
		}

		protected void ReconnectAsync()
		{
			Debug.Log("[WebSocketManager] ReconnectAsync");

			if (this.ws == null)
			{
				// create a websocket, if it was null, or set at null (it was closed, or errored)
				Debug.Log("WS is null, create new websocket with host " + host + " and port " + port);
				this.ws = new WebSocket("wss://" + this.host + ":" + this.port + "/cross-device");
				// the session token travels over TLS, to a server whose certificate checks out
				this.ws.SslConfiguration.EnabledSslProtocols = System.Security.Authentication.SslProtocols.Tls12;
				this.ws.SslConfiguration.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => errors == System.Net.Security.SslPolicyErrors.None;

				// assign callbacks that push to our internal queue for processing on the main thread
                this.ws.OnOpen += (sender, e) =>
                    {
                        UnityEngine.Debug.Log("connected to the websocket server");
                        this._eventQueue.Push(new CrossDeviceEvent(sender, e));
                    };
                this.ws.OnError += (sender, e) =>
                    {
                        UnityEngine.Debug.Log("errors happened:" + e.Message);
                        this._eventQueue.Push(new CrossDeviceEvent(sender, e));
                    };
                this.ws.OnMessage += (sender, e) =>
                    {
                        UnityEngine.Debug.Log("got a message from the server: " + e.Data);
                        this._eventQueue.Push(new CrossDeviceEvent(sender, e));
                    };
                this.ws.OnClose += (sender, e) =>
                    {
                        UnityEngine.Debug.Log("the connection closed:" + e.Reason);
                        this._eventQueue.Push(new CrossDeviceEvent(sender, e));
                    };
			}

			// start async reconnect
			System.Threading.Tasks.Task.Run(this.ws.Connect);
		}

		/**
		 * Send a JSON message JSON String to the Cross Device websocket server.
		 * Please be sure to open() the connection first.
		 */
		public void SendJSONMessage(String jsonMessage, Action<bool> completedHandler)
		{
			System.Threading.Tasks.Task.Run(() => this.ws.Send(jsonMessage)).ContinueWith(task => completedHandler(!task.IsFaulted));
		}

		private void PingWebsocket()
		{
		}

		/**
		 * For Keeping-alive web-socket.
		 */
		public void SendPing(String jsonMessage, Action<bool> completedHandler)
		{
			Debug.Log("Send ping " + jsonMessage + " handler " + completedHandler);
			Debug.Log("[CrossDeviceManager] ws is " + this.ws);
			if (this.ws == null)
			{
				Debug.Log("WEBSOCKET IS NULL **********************************************");
			}
			else
			{
				System.Threading.Tasks.Task.Run(() => this.ws.Send(jsonMessage)).ContinueWith(task => completedHandler(!task.IsFaulted));
			}
		}

		private void OnApplicationQuit()
		{
			UnityEngine.Debug.Log("the application quit");
			this.Disconnect();
		}

		private void OnApplicationPause(bool paused)
		{
			UnityEngine.Debug.Log("OnApplicationPaused the value of paused:" + paused);
			// Close connection to the web-socket when the application is paused.
			if (paused)
			{
				this.Disconnect();
			}
			else if (this.host != null && this.ws == null)
			{
				this.ReconnectAsync();
			}
		}
	}

	/// <summary>
	/// This class is cross device request instance.
	/// You need pass gameId, playerUUID and deviceId as JSON String for open a connection to websocket server.
	/// </summary>
	/// <example>
	/// Set the game id.
	/// ```
	/// request.GameId = "GZ";
	/// ```
	/// Set the Player UUID or player id used on normal API.
	/// ```
	/// request.PlayerUUID = sessionToken;
	/// ```
	/// Set the device id (iDFA(Probably deprecated), Android Id, etc.).
	/// ```
	/// request.DeviceId = deviceId;
	/// ```
	/// </example>
	public class CrossDeviceRequest
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="CrossDeviceRequest"/> class.
		/// </summary>
		public CrossDeviceRequest()
		{
		}

		/// <summary>
		/// Gets or sets a game id (UPPER case).
		/// Use "GZ" for GUNSTAR Z.
		/// </summary>
		/// <value>A game id.</value>
		public string GameId { get; set; }

		/// <summary>
		/// Gets or sets a player UUID.
		/// </summary>
		/// <value>A player UUID.</value>
		public string PlayerUUID { get; set; }

		/// <summary>
		/// Gets or sets a player device id.
		/// </summary>
		/// <value>A player device id.</value>
		public string DeviceId { get; set; }

		/// <summary>
		/// Implicit type conversion by CrossDeviceRequest into WyrmTale JSON.
		/// </summary>
		/// <param name="request">Full filled CrossDeviceRequest instance.</param>
		public static implicit operator JSON(CrossDeviceRequest request)
		{
			// Convert to a JSON from this object.
			var result = new JSON();
			result["gameId"] = request.GameId;
			result["playerUUID"] = request.PlayerUUID;
			result["deviceId"] = request.DeviceId;
			return result;
		}
	}

}
