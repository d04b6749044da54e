using WyrmTale;

namespace Shell
{
	/// <summary>
	/// The cross-device server's answer: {"code": n, "message": text}.
	/// </summary>
	public class CrossDeviceResponse
	{
		public int Code { get; set; }
		public string Message { get; set; }

		public static explicit operator CrossDeviceResponse(JSON json)
		{
			return new CrossDeviceResponse
			{
				Code = json.ToInt("code", -1),
				Message = json.ToString("message", string.Empty)
			};
		}
	}
}
