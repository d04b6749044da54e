/*
 * Converts user, platform and social records to and from WyrmTale.JSON objects through conversion
 * operators, so callers can cast between these classes and JSON directly. UserData nests its
 * PlatformData under the "platform" key. Reading it back goes through PlatformData's explicit
 * cast, which builds the object from three string keys. The Array helpers turn a JSON array into a
 * typed array one element at a time, keeping order and length. SocialAuthData only converts to
 * JSON, while SocialData converts both ways.
 */
using System.Collections.Generic;

namespace Shell
{
    public class UserData
    {
        public UserData()
        {

        }

        /// <summary>
        /// Social is left unset, so it stays null until assigned.
        /// </summary>
        public UserData(PlatformData platformData)
        {
            Platform = platformData;
        }

        public PlatformData Platform { get; set; }
        public SocialData Social { get; set; }

        /// <summary>
        /// Only Platform is written. Social is neither written nor read.
        /// </summary>
        public static implicit operator WyrmTale.JSON(UserData userData)
        {
            return new WyrmTale.JSON()
            {
                ["platform"] = (WyrmTale.JSON)userData.Platform
            };
        }

        public static explicit operator UserData(WyrmTale.JSON value)
        {
            var platformData = value.ToJSON("platform");
            // A null platform object yields a UserData whose Platform is null.
            var userData = new UserData((PlatformData)platformData);

            return userData;
        }

        /// <summary>
        /// A null array throws on array.Length, and an empty array gives an empty result.
        /// </summary>
        public static UserData[] Array(WyrmTale.JSON[] array)
        {
            List<UserData> userDataList = new List<UserData>();
            for (int i = 0; i < array.Length; i++)
            {
                userDataList.Add((UserData)array[i]);
            }
            return userDataList.ToArray();
        }
    }

    public class PlatformData
    {
        public PlatformData(string deviceId, string deviceType, string clientVersion)
        {
            DeviceId = deviceId;
            DeviceType = deviceType;
            ClientVersion = clientVersion;
        }

        /// <summary>
        /// This overload always records the device type as "Android".
        /// </summary>
        public PlatformData(string deviceId, string clientVersion)
        {
            DeviceId = deviceId;
            DeviceType = "Android";
            ClientVersion = clientVersion;
        }

        public string DeviceId { get; set; }
        public string DeviceType { get; set; }
        public string ClientVersion { get; set; }

        public static implicit operator WyrmTale.JSON(PlatformData platform)
        {
            return new WyrmTale.JSON()
            {
                ["deviceId"] = platform.DeviceId,
                ["deviceType"] = platform.DeviceType,
                ["clientVersion"] = platform.ClientVersion
            };
        }

        public static explicit operator PlatformData(WyrmTale.JSON value)
        {
            // Returning null here, instead of building an object with empty fields, is what lets a
            // missing platform pass through UserData's cast unchanged.
            if(value == null)
            {
                return null;
            }
            // Uses the three-argument constructor, so deviceType is kept as read from the JSON
            // rather than forced to the value the two-argument overload sets.
            var platformData = new PlatformData(value.ToString("deviceId"), value.ToString("deviceType"), value.ToString("clientVersion"));

            return platformData;
        }

        /// <summary>
        /// Null elements become null entries, through the null check in the cast above.
        /// </summary>
        public static PlatformData[] Array(WyrmTale.JSON[] array)
        {
            List<PlatformData> platformDataList = new List<PlatformData>();
            for (int i = 0; i < array.Length; i++)
            {
                platformDataList.Add((PlatformData)array[i]);
            }
            return platformDataList.ToArray();
        }
    }

    public class SocialAuthData
    {
        /// <summary>
        /// The auth code is optional and AccessToken is set separately. Both keys are written even
        /// when null.
        /// </summary>
        public SocialAuthData(string authCode = null)
        {
            GoogleAuthCode = authCode;
        }

        public string AccessToken { get; set; }
        public string GoogleAuthCode { get; set; }

        public static implicit operator WyrmTale.JSON(SocialAuthData requestData)
        {
            return new WyrmTale.JSON()
            {
                ["authCode"] = requestData.GoogleAuthCode,
                ["accessToken"] = requestData.AccessToken
            };
        }
    }

    public class SocialData
    {
        public SocialData(SocialType type, string id)
        {
            SocialNetwork = type;
            SocialId = id;
        }

		/// <summary>
		/// The explicit JSON cast below uses this constructor and then fills both properties.
		/// </summary>
		public SocialData()
		{
		}
        public SocialType   SocialNetwork { get; set; }
        public string       SocialId { get; set; }

        public static explicit operator SocialData(WyrmTale.JSON value)
        {
            var socialData = new SocialData();
            socialData.SocialId = value.ToString("socialId");
            // Parsed case-insensitively. A missing or unknown network name makes Enum.Parse throw.
            socialData.SocialNetwork = (SocialType)System.Enum.Parse(typeof(SocialType), value.ToString("socialNetwork"), true);

            return socialData;
        }

        /// <summary>
        /// Writes the same two keys that the explicit cast above reads.
        /// </summary>
        public static implicit operator WyrmTale.JSON(SocialData platform)
        {
            return new WyrmTale.JSON()
            {
                ["socialId"] = platform.SocialId,
                ["socialNetwork"] = platform.SocialNetwork
            };
        }
    }
}
