// Stands in for the Unity engine's camera and screen. Draws nothing; the camera projects points with a real
// perspective or orthographic projection from its transform, over the screen's pixels.
namespace UnityEngine
{
	public static class Screen
	{
		/// <summary>The screen's size in pixels; a run may set it as the device would.</summary>
		public static int width { get; set; } = 1920;
		public static int height { get; set; } = 1080;
	}

	public class Camera : Behaviour
	{
		float? _aspect;

		public float fieldOfView { get; set; } = 60f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public RenderTexture targetTexture { get; set; }

		public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

		/// <summary>Width over height: the screen's unless set.</summary>
		public float aspect
		{
			get { return _aspect ?? (float)pixelWidth / pixelHeight; }
			set { _aspect = value; }
		}

		/// <summary>The first enabled camera tagged "MainCamera".</summary>
		public static Camera main
		{
			get
			{
				foreach (Camera camera in FindObjectsOfType<Camera>())
				{
					if (camera.isActiveAndEnabled && camera.CompareTag("MainCamera"))
					{
						return camera;
					}
				}
				return null;
			}
		}

		/// <summary>Renders the view; there is nothing to draw into.</summary>
		public void Render() { }

		/// <summary>Half the view's height at distance z (camera space).</summary>
		float HalfHeight(float z)
		{
			return orthographic ? orthographicSize : z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float h = HalfHeight(local.z);
			return new Vector3(local.x / (h * aspect) * 0.5f + 0.5f, local.y / h * 0.5f + 0.5f, local.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float h = HalfHeight(position.z);
			Vector3 local = new Vector3((position.x - 0.5f) * 2f * h * aspect, (position.y - 0.5f) * 2f * h, position.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z));
		}
	}
}
