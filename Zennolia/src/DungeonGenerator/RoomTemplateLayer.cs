using UnityEngine;
using WyrmTale;

namespace DungeonGenerator {
    /// <summary>
    /// One layer of a room template: a grid of values painted in the template editor, stored in
    /// the template's JSON and applied to a cell when the dungeon is built.
    /// </summary>
    public abstract class RoomTemplateLayer {
        protected RoomTemplate srcTemplate;
        protected Texture2D texture;
        protected bool _hasModifications;

        protected virtual Color onColor { get { return Color.white; } }
        protected virtual Color offColor { get { return Color.clear; } }

        public virtual Color tabColor { get { return Color.white; } }
        public virtual string tabLabel { get { return GetType().Name; } }

        public virtual int width { get { return srcTemplate.width; } }
        public virtual int height { get { return srcTemplate.height; } }

        public bool hasModifications { get { return _hasModifications; } }

        public virtual void Initialize(RoomTemplate template) {
            Initialize(template, null);
        }

        /// <summary>
        /// The preview texture is only made where RoomTemplateLibrary asks for texture data (the
        /// editor).
        /// </summary>
        public virtual void Initialize(RoomTemplate template, RoomTemplateLayer rhs = null) {
            srcTemplate = template;
            if (RoomTemplateLibrary.kInitializeTextureData) {
                texture = new Texture2D(width, height);
            }
        }

        public abstract void SetPixel(int x, int y, object obj);
        public abstract bool HasValueAt(int x, int y);
        public abstract object GetValueAt(int x, int y);
        public abstract void Render();
        public abstract void RenderPreview(Texture2D target, bool clear = false);

        /// <summary>
        /// Editor drawing of the layer's preview in rect.
        /// </summary>
        public virtual void Draw(Rect rect) {
            GLDraw.BeginGroup(rect);
            GLDraw.DrawBox(Vector2.zero, new Vector2(rect.width, rect.height), tabColor);
            GLDraw.EndGroup();
        }

        public virtual void OnGUIFocus() { }

        public virtual void Clear() {
            _hasModifications = true;
        }

        public virtual void Serialize(JSON json) { }
        public virtual void Deserialize(JSON json) { }

        public virtual void Prepare(DungeonCellBuildState buildState) { }

        public virtual void Apply(DungeonCellBuildState buildState) {
            Prepare(buildState);
        }

        /// <summary>
        /// Maps the centre of layer pixel p to the world: turned clockwise by the template's
        /// rotation about the room centre, scaled to the cell and placed at the cell's corner.
        /// </summary>
        protected void TransformPoint(DungeonCellBuildState buildState, Vector2 p, out float x, out float y, out float z) {
            float angleRad = buildState.cell.template.rotAngle * Mathf.Deg2Rad;
            float cosAngle = Mathf.Cos(angleRad);
            float sinAngle = Mathf.Sin(angleRad);
            float xRelative = p.x + 0.5f - width * 0.5f;
            float yRelative = p.y + 0.5f - height * 0.5f;
            float pixelScale = buildState.scaledWidth / width;
            x = buildState.position.x + (xRelative * cosAngle + yRelative * sinAngle + width * 0.5f) * pixelScale;
            y = buildState.position.y;
            z = buildState.position.z + (yRelative * cosAngle - xRelative * sinAngle + height * 0.5f) * pixelScale;
        }
    }
}
