/*
 * Fills a dictionary of mission states from a JSON object whose field names are mission keys.
 */
using System.Collections.Generic;
using WyrmTale;
using System;

namespace Shell
{
	public abstract class MissionStateUtility
	{
		/// <summary>
		/// Does nothing if either argument is null, and then the output keeps its old contents.
		/// Otherwise the output is cleared first, so only entries from this json remain. A field is
		/// skipped without error when its value is null or when Enum.IsDefined does not accept it
		/// as a MissionState.
		/// </summary>
		public static void ParseMissionStates(JSON json, Dictionary<string, MissionState> missionStatesOut)
		{
			if (json != null && missionStatesOut != null)
			{
				missionStatesOut.Clear();

				foreach (var e in json.fields)
				{
					if (e.Value != null && Enum.IsDefined(typeof (MissionState), e.Value))
					{
						// The state is parsed from the field's string form. Enum.Parse without
						// ignoreCase is case-sensitive.
						var parsed = (MissionState)Enum.Parse(typeof (MissionState), json.ToString(e.Key));
						missionStatesOut[e.Key] = parsed;
					}
				}
			}
		}
	}
}
