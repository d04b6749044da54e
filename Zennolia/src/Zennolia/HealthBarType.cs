/*
 * Contexts a health bar can be shown in: mission, expert mission and dogfight.
 */
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine;
using TMPro;
using Valrinix;
using Shell;

namespace Zennolia
{
	public enum HealthBarType
	{
		Mission,
		ExpertMission,
		Dogfight,
	}
}
