using System.Collections.Generic;
using UnityEngine;
using WyrmTale;

namespace DungeonGenerator {
    /// <summary>
    /// Every room template, read from Resources "DungeonGeneration/RoomTemplates" (a top-level
    /// "data" array) and kept under its key in four turns: "T1", "T1_90", "T1_180" and "T1_270".
    /// </summary>
    public static class RoomTemplateLibrary {
        public static readonly string kResourcePath = "DungeonGeneration/RoomTemplates";

        /// <summary>
        /// Preview textures are only needed by the template editor.
        /// </summary>
        public static bool kInitializeTextureData = false;

        public static Dictionary<string, RoomTemplate> templates = new Dictionary<string, RoomTemplate>();

        /// <summary>
        /// Reads the templates once; a later call keeps what is loaded.
        /// </summary>
        public static void LoadTemplates() {
            if (templates.Count > 0) {
                return;
            }
            TextAsset textAsset = Resources.Load<TextAsset>(kResourcePath);
            if (textAsset == null || string.IsNullOrEmpty(textAsset.text)) {
                return;
            }
            JSON json = new JSON();
            json.serialized = textAsset.text;
            foreach (JSON entry in json.ToArray<JSON>("data")) {
                RoomTemplate template = new RoomTemplate();
                template.Deserialize(entry);
                for (int angle = 0; angle < 360; angle += 90) {
                    RoomTemplate rotated = template.Rotated(angle);
                    templates[rotated.key] = rotated;
                }
            }
        }
    }
}
