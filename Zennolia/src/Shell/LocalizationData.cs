/*
 * Builds localized text from JSON, reading the "en" and "jp" keys and defaulting each missing one
 * to an empty string.
 */
namespace Shell
{
	/// <summary>
	/// <see cref="TextData" />
	/// </summary>
	public class LocalizationData : TextData
	{
		public LocalizationData()
		{
		}

		public static explicit operator LocalizationData(WyrmTale.JSON json)
		{
			var result = new LocalizationData();
			result.EN = json.ToString("en", string.Empty);
			result.JP = json.ToString("jp", string.Empty);
			return result;
		}
	}
}
