using System.Collections.Generic;
using Shell;

namespace Zennolia
{
	/// <summary>
	/// Data of PopupType.EnemyUnitDetails: a unit and the stat modifiers to show with it; a droid's
	/// unit also shows its class's modifier.
	/// </summary>
	public class EnemyUnitDetailsContent
	{
		public UnitTemplate unitTemplate { get; protected set; }
		public List<EntityStatModifier> modifiers { get; protected set; }
		public bool showDroidModifier { get; protected set; }
		public DroidClass droidClass { get; protected set; }

		public EnemyUnitDetailsContent(UnitTemplate unitTemplate, List<EntityStatModifier> modifiers, bool showDroidModifier = false, DroidClass droidClass = DroidClass.None)
		{
			this.unitTemplate = unitTemplate;
			this.modifiers = modifiers;
			this.showDroidModifier = showDroidModifier;
			this.droidClass = droidClass;
		}
	}
}
