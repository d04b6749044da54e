/*
 * Wraps another IPlayerDataSettings and forwards each call to it unchanged, adding only the
 * preferenceKey it was created with. The wrapped settings can be replaced through the public
 * setter.
 */
namespace Shell {
    public class PlayerDataSettingsChange : IPlayerDataSettings {
        public PlayerDataSettingsChange(PlayerDataConstants.Settings.PreferenceKey preferenceKey, IPlayerDataSettings settings) {
            this.preferenceKey = preferenceKey;
            this.settings = settings;
        }

        public PlayerDataConstants.Settings.PreferenceKey preferenceKey { get; protected set; }
        public IPlayerDataSettings settings { get; set; }

        /// <summary>
        /// The parameter shadows the preferenceKey property, so lookups use the argument passed in,
        /// not the stored key. Every forwarding call needs settings to be non-null.
        /// </summary>
        public float GetPreferenceFloat(PlayerDataConstants.Settings.PreferenceKey preferenceKey, float defaultValue = 0f) {
            return settings.GetPreferenceFloat(preferenceKey, defaultValue);
        }

        public int GetPreferenceInt(PlayerDataConstants.Settings.PreferenceKey preferenceKey, int defaultValue = 0) {
            return settings.GetPreferenceInt(preferenceKey, defaultValue);
        }

        public string GetPreferenceString(PlayerDataConstants.Settings.PreferenceKey preferenceKey, string defaultValue = "") {
            return settings.GetPreferenceString(preferenceKey, defaultValue);
        }

        public void SetFlag(string key, bool value) {
            settings.SetFlag(key, value);
        }
        
        public bool GetFlag(string key) {
            return settings.GetFlag(key);
        }
    }
}
