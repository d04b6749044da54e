/// <summary>
/// Keys of the localized texts (LocalizationData entries) that the code names.
/// </summary>
public static class LocalizationKey
{
	/// <summary>
	/// Each value is looked up in LocalizationData by LanguageManager.GetTextValue, and a value
	/// with no entry there is shown to the player as the key itself, underscores and all.
	/// </summary>
	public const string Label_Abilities = "_LABEL_ABILITIES_";
	public const string Label_Analyze = "_LABEL_ANALYZE_";
	public const string Label_Analyzed = "_LABEL_ANALYZED_";
	public const string Label_Analyzing = "_LABEL_ANALYZING_";
	public const string Label_BodyArmor = "_LABEL_BODY_ARMOR_";
	/// <summary>
	/// Every value here follows one pattern: a LABEL, MSG or TITLE prefix and the constant's words
	/// in upper case, joined and wrapped by underscores, so a new key should keep to it to match
	/// its entry.
	/// </summary>
	public const string Label_BodyEngine = "_LABEL_BODY_ENGINE_";
	public const string Label_BodyPaint = "_LABEL_BODY_PAINT_";
	public const string Label_BodyShield = "_LABEL_BODY_SHIELD_";
	public const string Label_BoltOn = "_LABEL_BOLT_ON_";
	public const string Label_Boost = "_LABEL_BOOST_";
	public const string Label_Bug = "_LABEL_BUG_";
	public const string Label_Buy = "_LABEL_BUY_";
	public const string Label_Claim = "_LABEL_CLAIM_";
	public const string Label_Completed = "_LABEL_COMPLETED_";
	public const string Label_Continue = "_LABEL_CONTINUE_";
	public const string Label_CrashCoins = "_LABEL_CRASH_COINS_";
	public const string Label_DecryptedRelic = "_LABEL_DECRYPTED_RELIC_";
	public const string Label_Droid = "_LABEL_DROID_";
	public const string Label_DroidParts = "_LABEL_DROID_PARTS_";
	public const string Label_DroidPerks = "_LABEL_DROID_PERKS_";
	public const string Label_Equipped = "_LABEL_EQUIPPED_";
	/// <summary>
	/// When an entry's jp text is empty, its English text is shown instead, so a key may carry
	/// English text only.
	/// </summary>
	public const string Label_Error = "_LABEL_ERROR_";
	public const string Label_Expedite = "_LABEL_EXPEDITE_";
	/// <summary>
	/// One key serves both languages, and GetTextValue picks the jp or en text of its entry by
	/// LanguageManager.language.
	/// </summary>
	public const string Label_Fighter = "_LABEL_FIGHTER_";
	public const string Label_FighterLaserAmmo = "_LABEL_FIGHTER_LASER_AMMO_";
	public const string Label_FighterLaserAttachment = "_LABEL_FIGHTER_LASER_ATTACHMENT_";
	public const string Label_FighterLaserCannon = "_LABEL_FIGHTER_LASER_CANNON_";
	public const string Label_FighterMissileLauncher = "_LABEL_FIGHTER_MISSILE_LAUNCHER_";
	public const string Label_FighterMissilePayload = "_LABEL_FIGHTER_MISSILE_PAYLOAD_";
	public const string Label_FighterWeapon = "_LABEL_FIGHTER_WEAPON_";
	public const string Label_Incomplete = "_LABEL_INCOMPLETE_";
	public const string Label_LabDroid = "_LABEL_LAB_DROID_";
	public const string Label_LastPlayed = "_LABEL_LAST_PLAYED_";
	public const string Label_Mech = "_LABEL_MECH_";
	public const string Label_MechGrappleArm = "_LABEL_MECH_GRAPPLE_ARM_";
	public const string Label_MechGrappleThrow = "_LABEL_MECH_GRAPPLE_THROW_";
	public const string Label_MechShield = "_LABEL_MECH_SHIELD_";
	public const string Label_MechSwordBlade = "_LABEL_MECH_SWORD_BLADE_";
	public const string Label_MechSwordCharger = "_LABEL_MECH_SWORD_CHARGER_";
	public const string Label_MechWeapon = "_LABEL_MECH_WEAPON_";
	public const string Label_Owned = "_LABEL_OWNED_";
	public const string Label_PastTimeFormat = "_LABEL_PAST_TIME_FORMAT_";
	public const string Label_Ready = "_LABEL_READY_";
	public const string Label_Repairing = "_LABEL_REPAIRING_";
	public const string Label_Salvage = "_LABEL_SALVAGE_";
	public const string Label_Sector = "_LABEL_SECTOR_";
	public const string Label_ShipBody = "_LABEL_SHIP_BODY_";
	public const string Label_TierFormat = "_LABEL_TIER_FORMAT_";
	public const string Label_Upgrade = "_LABEL_UPGRADE_";
	/// <summary>
	/// Msg and Title keys sit among the labels rather than grouped by prefix, but lookup goes by
	/// value, so the order of these constants has no effect.
	/// </summary>
	public const string Msg_PurchaseError = "_MSG_PURCHASE_ERROR_";
	public const string Title_BuyBoltOn = "_TITLE_BUY_BOLT_ON_";
	public const string Title_BuyBoost = "_TITLE_BUY_BOOST_";
	public const string Title_BuySalvage = "_TITLE_BUY_SALVAGE_";
	public const string Title_NotEnoughCrashCoins = "_TITLE_NOT_ENOUGH_CRASH_COINS_";
	public const string Title_NotEnoughSalvage = "_TITLE_NOT_ENOUGH_SALVAGE_";
	public const string Title_NoDroidSlots = "_TITLE_NO_DROID_SLOTS_";
	/// <summary>
	/// LanguageManager keeps the texts in a Dictionary with the default string comparer, so a value
	/// must match its JSON key's case exactly.
	/// </summary>
	public const string Msg_GoToShop = "_MSG_GO_TO_SHOP_";
}
