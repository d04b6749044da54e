using System;

namespace Shell
{
	public class SoundEventUtility
	{
		/// <summary>
		/// Attempts parsing a string value to a sound event.
		/// Leaves the value unchanged and returns false if the name is empty or can't be parsed.
		/// </summary>
		public static bool TryParse(string soundEventName, ref SoundEvent soundEvent)
		{
			// Enum.Parse is case-sensitive. It also accepts numeric text, so a number with no
			// matching member still returns true.
			if (!string.IsNullOrEmpty(soundEventName))
			{
				try
				{
					soundEvent = (SoundEvent)Enum.Parse(typeof(SoundEvent), soundEventName);
					return true;
				}
				catch
				{
				}
			}
			return false;
		}
	}
}
