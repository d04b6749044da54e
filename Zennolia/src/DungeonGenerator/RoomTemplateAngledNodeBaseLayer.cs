/*
 * Editor layer that stores one T per grid cell, keyed by cell coordinates, on a grid twice the
 * room template's width and height. Painting an angle stores it through the subclass's SetAngleAt,
 * and painting -1 erases the cell. The layer's texture shows stored cells in onColor, and Draw
 * outlines the selected cell in red.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DungeonGenerator {
	public abstract class RoomTemplateAngledNodeBaseLayer<T> : RoomTemplateLayer, ISelectableLayer {
		public Dictionary<Vector2, T> nodes;
		/// <summary>
		/// (-1, -1) means nothing is selected.
		/// </summary>
		protected Vector2 _selectedNode;

		public abstract void SetAngleAt(int x, int y, float angle);

		protected static Vector2 _scrollPosition = Vector2.zero;

		protected override Color onColor { get { return new Color32(0xFF, 0x00, 0xFF, 200); } }
		protected override Color offColor { get { return Color.clear; } }

		public override Color tabColor { get { return new Color(1.0f, 1.0f, 1.0f); } }
		public override string tabLabel { get { return "UNIMPLEMENTED"; } }

		/// <summary>
		/// Two cells per template tile on each axis.
		/// </summary>
		public override int width { get { return srcTemplate.width * 2; } }
		public override int height { get { return srcTemplate.height * 2; } }

		#region Initialization
		public override void Initialize(RoomTemplate template) {
			base.Initialize(template);
			nodes = new Dictionary<Vector2, T>();
		}
		#endregion

		#region Rendering
		public void SelectNodeAt(int x, int y) {
			Vector2 pos = new Vector2(x, y);

			if (nodes.ContainsKey(pos)) {
				_selectedNode = pos;
			} else {
				_selectedNode = new Vector2(-1, -1);
			}
		}

		public override void SetPixel(int x, int y, object obj) {
			if (nodes == null) {
				Debug.LogWarning("Tried to set a pixel on a null interactables layer");
				return;
			}

			// The painted value must be a boxed float; the angle -1 marks an erase.
			float angle = (float)obj;
			Vector2 key = new Vector2(x, y);

			// Holding Control snaps the angle to 45° steps in radians: 0.9 / 0.785 rounds to 1,
			// giving 0.785. Erases are not snapped.
			if (Event.current.modifiers == EventModifiers.Control && Mathf.Abs(angle + 1) > Mathf.Epsilon) {
				float spin = 45 * Mathf.Deg2Rad;
				angle = Mathf.RoundToInt(angle / spin) * spin;
			}

			bool modified = Mathf.Abs(angle + 1) > Mathf.Epsilon;
			if (modified) {
				SetAngleAt(x, y, angle);
			} else {
				nodes.Remove(key);
			}

			texture.SetPixel(x, y, modified ? onColor : offColor);
			// Apply uploads the texture after every painted pixel.
			texture.Apply();

			_hasModifications = true;
		}

		public override bool HasValueAt(int x, int y) {
			return nodes.ContainsKey(new Vector2(x, y));
		}

		public override object GetValueAt(int x, int y) {
			Vector2 key = new Vector2(x, y);
			if (!nodes.ContainsKey(key)) {
				return null;
			}

			return nodes[key];
		}

		public override void Render() {
			RenderPreview(texture, true);
		}

		public override void RenderPreview(Texture2D target, bool clear = false) {
			if (clear) {
				// When clearing, every pixel is reset to offColor before stored cells are painted
				// over it.
				int numPixels = target.GetPixels().Length;
				Color[] pixels = new Color[numPixels];
				for (int i = 0; i < numPixels; i++) {
					pixels[i] = offColor;
				}
				target.SetPixels(pixels);
			}

			foreach (KeyValuePair<Vector2, T> kvp in nodes) {
				target.SetPixel((int)kvp.Key.x, (int)kvp.Key.y, onColor);
			}

			target.Apply();
		}

		public override void Draw(Rect rect) {
			base.Draw(rect);

			if (nodes.ContainsKey(_selectedNode)) {
				float wFac = rect.width / width;
				float hFac = rect.height / height;
				float x = _selectedNode.x;
				// The row is flipped because texture y grows upward while GUI y grows downward.
				float y = height - _selectedNode.y;

				Vector2 pointA = new Vector2(x * wFac, y * hFac);
				Vector2 pointB = new Vector2((x + 1) * wFac, (y - 1) * hFac);

				GLDraw.BeginGroup(rect, true);
				GLDraw.DrawBox(pointA, pointB, Color.red, 1);
				GLDraw.EndGroup();
			}
		}
		#endregion

		public override void OnGUIFocus() {
			// Selection is dropped whenever the layer gains GUI focus.
			_selectedNode = new Vector2(-1, -1);
		}

		public override void Clear() {
			base.Clear();
			nodes.Clear();
			// Repaints the texture so it matches the emptied node set.
			Render();
		}

		public virtual void OnGUIDrawTags(Rect area, HashSet<string> tagsList) { }

		public void OnGUIDrawSpawnChance(Rect area) { }
	}
}
