using System;
using UnityEngine;
using WyrmTale;

namespace Shell
{
	/// <summary>
	/// The game's connection to its server. Every request carries the player's clientToken and comes
	/// back as (reached the server, reply JSON); the reply's "serverTime" keeps serverDateTime in step.
	/// </summary>
	public class Network
	{
		public class NetworkSettings
		{
			/// <summary>
			/// Levels come from the game's own data, so a mission start does not wait on the
			/// server's answer.
			/// </summary>
			public bool useLocalLevelData;
			/// <summary>
			/// The cross-device server (CrossDeviceManager.Open): this machine, on a port set by
			/// whoever runs it.
			/// </summary>
			public string crossDeviceHost = "127.0.0.1";
			public int crossDevicePort;
		}

		protected static Network _instance;
		protected static TimeSpan _serverTimeOffset;

		protected NetworkSettings _settings = new NetworkSettings();
		protected GameServer _server = new GameServer();

		public static Network Instance
		{
			get { return _instance = _instance ?? new Network(); }
		}

		public static DateTime serverDateTime
		{
			get { return DateTime.UtcNow + _serverTimeOffset; }
		}

		/// <summary>
		/// Leaderboards reset weekly, at the start of Monday server time.
		/// </summary>
		public static DateTime leaderboardResetTime
		{
			get
			{
				DateTime today = serverDateTime.Date;
				return today.AddDays(7 - ((int)today.DayOfWeek + 6) % 7);
			}
		}

		public string clientToken { get; set; }

		public NetworkSettings Settings()
		{
			return _settings;
		}

		public void SaveSettings(PlayerDataSettings settings, Action<bool, JSON> callback)
		{
			Post("settings", new JSON { {"settings", (JSON)settings} }, callback);
		}

		public void Post(string route, JSON body, Action<bool, JSON> callback)
		{
			body["clientToken"] = clientToken;
			JSON response = null;
			try
			{
				response = new JSON(_server.Handle(route, body.serialized));
				_serverTimeOffset = DateTimeOffset.FromUnixTimeSeconds(response.ToLong("serverTime")).UtcDateTime - DateTime.UtcNow;
			}
			catch (Exception e)
			{
				Debug.LogErrorFormat("[Network] {0} failed: {1}", route, e.Message);
			}
			if (callback != null)
			{
				callback(response != null, response);
			}
		}
	}
}
