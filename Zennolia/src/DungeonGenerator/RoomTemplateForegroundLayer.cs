/*
 * Stores a room template's foreground mask as an RLE string under the key foreground, and takes
 * its storage, rotation and clone copying from the adjustment layer.
 */
using WyrmTale;

namespace DungeonGenerator {
    /// <summary>
    /// The tiles that get foreground deco above the floor, a mask like the geometry layer's,
    /// stored under "foreground".
    /// </summary>
    public class RoomTemplateForegroundLayer : RoomTemplateAdjustmentLayer {
        public RoomTemplateForegroundLayer() { }

        protected RoomTemplateForegroundLayer(RoomTemplateForegroundLayer rhs, RoomTemplate roomTemplate) : base(rhs, roomTemplate) {
        }

        public override string tabLabel { get { return "Foreground"; } }
        /// <summary>
        /// Hides the base Clone, so RoomTemplate.Rotated gets a foreground layer, not an adjustment
        /// one.
        /// </summary>
        public new RoomTemplateForegroundLayer Clone(RoomTemplate roomTemplate) { return new RoomTemplateForegroundLayer(this, roomTemplate); }

        public override void Serialize(JSON json) {
            string foregroundRLE = RLE.Encode(_rawData);
            // A null or empty encoding writes no key, and reading such JSON back leaves the layer
            // unmodified.
            if (!string.IsNullOrEmpty(foregroundRLE)) {
                json["foreground"] = foregroundRLE;
            }
        }

        public override void Deserialize(JSON json) {
            string foregroundRLE = json.ToString("foreground", string.Empty);
            if (!string.IsNullOrEmpty(foregroundRLE)) {
                _rawData = RLE.DecodeBools(foregroundRLE);
                Rotate(0.0f);
                _hasModifications = true;
            }
        }
    }
}
