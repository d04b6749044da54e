using TouchScript;
using UnityEngine;
using Xunit;

namespace Zennolia.Tests
{
	public class HudInputTests
	{
		static TouchManager Touches { get { return TouchManager.Instance; } }

		/// <summary>The device reports touches in screen pixels, y up; regions are in GUI space, y down.</summary>
		static Vector2 Device(float guiX, float guiY)
		{
			return new Vector2(guiX, Screen.height - guiY);
		}

		static T Element<T>(TouchBehavior behavior, TouchControlType type, Rect region, float duration, InputActions action) where T : TouchActionGUIElement
		{
			GameObject go = new GameObject(typeof(T).Name);
			go.SetActive(false);
			T element = go.AddComponent<T>();
			element.triggerBehavior = behavior;
			element.controlType = type;
			element.screenRegion = region;
			element.triggerBehaviorDuration = duration;
			element.triggerVelocity = 5f;
			element.triggerDelta = 0.3f;
			element.action = action;
			go.SetActive(true);
			return element;
		}

		static iInputSource Rotate
		{
			get { return InputManager.Instance._PlayerInputManagers[(int)PlayerInputManager.InputScheme.GrubbyMouse].CheckInput(InputActions.Rotate); }
		}

		static TouchActionGUIElement Gesture(TouchBehavior behavior, TouchControlType type, float duration)
		{
			EngineLoop.Reset();
			TouchActionGUIElement element = Element<TouchActionGUIElement>(behavior, type, new Rect(0f, 0f, 200f, 200f), duration, InputActions.Rotate);
			element.SetEnabled(true);
			EngineLoop.Step();
			return element;
		}

		[Fact]
		public void FlickTriggersOnOneFrameOnlyWithinItsWindow()
		{
			Gesture(TouchBehavior.Flick, TouchControlType.Joystick, 0.2f);
			int id = Touches.BeginTouch(Device(100f, 100f));
			EngineLoop.Run(3);
			Touches.MoveTouch(id, Device(195f, 100f));
			EngineLoop.Step();
			Assert.True(Rotate.isTriggered);
			EngineLoop.Step();
			Assert.False(Rotate.isTriggered);
			Assert.True(Rotate.isActive);
			Touches.EndTouch(id);
			EngineLoop.Step();

			id = Touches.BeginTouch(Device(100f, 100f));
			EngineLoop.Run(18);
			Touches.MoveTouch(id, Device(195f, 100f));
			EngineLoop.Step();
			Assert.False(Rotate.isTriggered);
			Assert.False(Rotate.isActive);
			Touches.EndTouch(id);
		}

		static void Tap(int heldFrames)
		{
			int id = Touches.BeginTouch(Device(50f, 50f));
			EngineLoop.Run(heldFrames);
			Touches.EndTouch(id);
		}

		[Fact]
		public void DoubleTapTriggersWithinThreeTenthsAndNotAfter()
		{
			Gesture(TouchBehavior.DoubleTap, TouchControlType.Button, 0.3f);
			Tap(6);
			EngineLoop.Run(9);
			int id = Touches.BeginTouch(Device(50f, 50f));
			EngineLoop.Step();
			Assert.True(Rotate.isTriggered);
			Touches.EndTouch(id);
			EngineLoop.Run(30);

			Tap(6);
			EngineLoop.Run(15);
			id = Touches.BeginTouch(Device(50f, 50f));
			EngineLoop.Step();
			Assert.False(Rotate.isTriggered);
			Assert.False(Rotate.isActive);
			Touches.EndTouch(id);
		}

		[Fact]
		public void HoldTriggersOnEveryFrameAfterHalfASecond()
		{
			Gesture(TouchBehavior.Hold, TouchControlType.Button, 0.5f);
			int id = Touches.BeginTouch(Device(150f, 50f));
			EngineLoop.Run(25);
			Assert.False(Rotate.isActive);
			EngineLoop.Run(6);
			Assert.True(Rotate.isTriggered);
			EngineLoop.Step();
			Assert.True(Rotate.isTriggered);
			Assert.True(Rotate.isActive);
			Assert.Equal(0.75f, Rotate.value, 3);
			Touches.EndTouch(id);
		}

		[Fact]
		public void SlideTriggersWhenTheTouchHasTravelledFastEnough()
		{
			Gesture(TouchBehavior.Slide, TouchControlType.Button, 0.2f);
			int id = Touches.BeginTouch(Device(20f, 100f));
			EngineLoop.Step();
			Touches.MoveTouch(id, Device(60f, 100f));
			EngineLoop.Step();
			Assert.False(Rotate.isTriggered);
			Touches.MoveTouch(id, Device(120f, 100f));
			EngineLoop.Step();
			Assert.True(Rotate.isTriggered);
			Assert.Equal(0.6f, Rotate.value, 3);
			Touches.EndTouch(id);
		}

		[Fact]
		public void PairedActionIsActiveOnlyWhileItsPairIsHeld()
		{
			EngineLoop.Reset();
			TouchActionGUIElement pair = Element<TouchActionGUIElement>(TouchBehavior.Normal, TouchControlType.Button, new Rect(300f, 0f, 100f, 100f), 0f, InputActions.NullAction);
			pair.SetEnabled(true);
			GameObject go = new GameObject("paired");
			go.SetActive(false);
			TouchActionGUIElement_Paired paired = go.AddComponent<TouchActionGUIElement_Paired>();
			paired.screenRegion = new Rect(0f, 0f, 100f, 100f);
			paired.action = InputActions.Rotate;
			paired.pairControl = pair;
			paired.pairedBehavior = PairedBehavior.Active;
			go.SetActive(true);
			paired.SetEnabled(true);
			EngineLoop.Step();

			int baseTouch = Touches.BeginTouch(Device(50f, 50f));
			EngineLoop.Run(2);
			Assert.False(Rotate.isActive);
			int pairTouch = Touches.BeginTouch(Device(350f, 50f));
			EngineLoop.Step();
			Assert.True(Rotate.isTriggered);
			Assert.True(Rotate.isActive);
			Assert.Equal(1f, Rotate.value);
			Touches.EndTouch(pairTouch);
			EngineLoop.Step();
			Assert.True(Rotate.isReleased);
			Assert.False(Rotate.isActive);
			Touches.EndTouch(baseTouch);
		}

		[Fact]
		public void FloatingStickAnchorMovesUnderTheTouchAndKeepsItsHeight()
		{
			EngineLoop.Reset();
			Camera cam = new GameObject("gui cam").AddComponent<Camera>();
			cam.transform.position = new Vector3(0f, 50f, 0f);
			cam.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
			Transform anchor = new GameObject("anchor").transform;
			GameObject go = new GameObject("stick region");
			go.SetActive(false);
			AnchorTransformToTouch region = go.AddComponent<AnchorTransformToTouch>();
			region.guiCam = cam;
			region.anchorObj = anchor;
			go.SetActive(true);
			EngineLoop.Step();

			int id = Touches.BeginTouch(new Vector2(100f, 200f));
			Vector3 expected = cam.ScreenToWorldPoint(new Vector3(100f, 200f, 50f));
			Assert.Equal(expected.x, anchor.position.x, 3);
			Assert.Equal(expected.z, anchor.position.z, 3);
			Assert.Equal(0f, anchor.position.y);
			Touches.EndTouch(id);
		}

		[Fact]
		public void InputHintFadesWithTheActionValueAndSwapsGraphicsWhenActive()
		{
			Gesture(TouchBehavior.Normal, TouchControlType.Button, 0f);
			GameObject go = new GameObject("hint");
			go.SetActive(false);
			InputGUIController hint = go.AddComponent<InputGUIController>();
			hint.inputType = InputGUIController.InputGUITypes.InputAction;
			hint.inputAction = InputActions.Rotate;
			hint.lerpOverInputValue = true;
			hint.minAlpha = 0.2f;
			hint.maxAlpha = 1f;
			GameObject graphic = new GameObject("graphic");
			graphic.AddComponent<MeshRenderer>();
			hint.propertyAnimator = graphic.AddComponent<MaterialColorPropertyAnimator>();
			GameObject activeGraphic = new GameObject("active");
			GameObject inactiveGraphic = new GameObject("inactive");
			hint.inputActiveGraphic = activeGraphic;
			hint.inputInactiveGraphic = inactiveGraphic;
			go.SetActive(true);
			hint.SetEnabled(true);
			Assert.False(activeGraphic.activeSelf);
			Assert.True(inactiveGraphic.activeSelf);

			int id = Touches.BeginTouch(Device(100f, 100f));
			EngineLoop.Step();
			Assert.Equal(0.6f, hint.propertyAnimator.colorVal.a, 3);

			hint.lerpOverInputValue = false;
			EngineLoop.Step();
			Assert.True(activeGraphic.activeSelf);
			Assert.False(inactiveGraphic.activeSelf);
			Touches.EndTouch(id);
		}

		[Fact]
		public void RigidbodySnapshotRestoresTheSavedSettingsOnANewBody()
		{
			EngineLoop.Reset();
			Rigidbody body = new GameObject("body").AddComponent<Rigidbody>();
			body.mass = 3f;
			body.drag = 0.5f;
			body.useGravity = false;
			body.isKinematic = true;
			body.constraints = RigidbodyConstraints.FreezeRotation;
			IComponentSavedProperties saved = (IComponentSavedProperties)System.Activator.CreateInstance(typeof(IComponentSavedProperties).Assembly.GetType("RigidBodySavedProperties"));
			Assert.Equal(typeof(Rigidbody), saved.GetBaseType());
			saved.CopyFromComponentToSaved(body);
			saved.CopyFromComponentToSaved(body.transform);

			Rigidbody rebuilt = new GameObject("rebuilt").AddComponent<Rigidbody>();
			saved.CopyFromSavedToComponent(rebuilt);
			Assert.Equal(3f, rebuilt.mass);
			Assert.Equal(0.5f, rebuilt.drag);
			Assert.False(rebuilt.useGravity);
			Assert.True(rebuilt.isKinematic);
			Assert.Equal(RigidbodyConstraints.FreezeRotation, rebuilt.constraints);
		}

		[Fact]
		public void BackgroundShadowIsATriangleStripBehindTheRock()
		{
			EngineLoop.Reset();
			new GameObject("GeometryManager").AddComponent<GeometryManager>();
			new GameObject("vision cones").AddComponent<VisionConeManager>();
			GameObject rock = new GameObject("rock");
			rock.layer = LayerMask.NameToLayer("Rocks");
			rock.transform.position = new Vector3(5f, 0f, 0f);
			rock.AddComponent<BoxCollider>().size = new Vector3(2f, 1f, 2f);
			GameObject light = new GameObject("light");
			light.SetActive(false);
			light.AddComponent<VisionConeTracker>();
			ShadowCasting caster = light.AddComponent<ShadowCasting>();
			caster.EffectiveRadius = 20f;
			caster.RenderHeight = 1f;
			caster._shadowableLayers.Add("Rocks");
			light.SetActive(true);
			EngineLoop.Run(12);

			Mesh mesh = GameObject.Find("Shadow").GetComponent<MeshFilter>().sharedMesh;
			Assert.Equal(6, mesh.vertices.Length);
			Assert.Equal(new[] { 2, 1, 0, 1, 2, 3, 4, 3, 2, 3, 4, 5 }, mesh.triangles);
			Assert.Equal(new Vector3(5f, 1f, 0f), GameObject.Find("Shadow").transform.position);
		}

		[Fact]
		public void AmmoPipsFollowTheCapacityAndShowTheCount()
		{
			EngineLoop.Reset();
			GameObject pip = new GameObject("pip");
			pip.AddComponent<tk2dSpriteAnimator>();
			AmmoDisplayHUDScript ammo = new GameObject("ammo").AddComponent<AmmoDisplayHUDScript>();
			ammo._ammoPipPrefab = pip;
			ammo._pipSpacing = new Vector3(1f, 0f, 0f);
			IWeaponsHUD hud = ammo;
			hud.SetAmmoCount(2, 1f, 4);
			tk2dSpriteAnimator[] pips = ammo.GetComponentsInChildren<tk2dSpriteAnimator>();
			Assert.Equal(new[] { 1, 1, 0, 0 }, System.Array.ConvertAll(pips, p => p.CurrentFrame));
			Assert.Equal(new Vector3(3f, 0f, 0f), pips[3].transform.localPosition);

			hud.SetAmmoCount(2, 1f, -1);
			EngineLoop.Step();
			Assert.Empty(ammo.GetComponentsInChildren<tk2dSpriteAnimator>());
		}

		[Fact]
		public void MissionMapConnectorStretchesToTheNextNode()
		{
			EngineLoop.Reset();
			GameObject prefab = new GameObject("connector", typeof(RectTransform));
			MissionMapConnector template = prefab.AddComponent<MissionMapConnector>();
			template.image = prefab.AddComponent<UnityEngine.UI.Image>();
			Resources.Load<MissionMapSettings>(MissionMapSettings.kAssetPath).connectorPrefab = template;
			Transform map = new GameObject("map", typeof(RectTransform)).transform;
			Transform first = new GameObject("node 0", typeof(RectTransform)).transform;
			Transform last = new GameObject("node 1", typeof(RectTransform)).transform;
			first.SetParent(map, false);
			last.SetParent(map, false);
			last.position = new Vector3(3f, 4f, 0f);

			MissionMapConnector connector = MissionMapConnector.Create(first);
			connector.Connect();
			Assert.Same(last, connector.lastTarget);
			Assert.True(connector.image.enabled);
			Assert.Equal(5f, connector.transform.localScale.x, 3);
			Assert.Equal(53.13f, connector.transform.localEulerAngles.z, 1);

			MissionMapConnector end = MissionMapConnector.Create(last);
			end.Connect();
			Assert.Null(end.lastTarget);
			Assert.False(end.image.enabled);
		}

		[Fact]
		public void CameraBoundaryDrawsItsEdgesEitherSideOfTheLine()
		{
			EngineLoop.Reset();
			CameraBoundary boundary = new GameObject("boundary").AddComponent<CameraBoundary>();
			boundary.clampingBoundary.left = -10f;
			boundary.clampingBoundary.right = 10f;
			boundary.clampingBoundary.top = 5f;
			boundary.clampingBoundary.bottom = -5f;
			boundary.clampingBoundary.rightActive = false;
			EngineLoop.Run(2);

			var lines = Debug.linesThisFrame;
			Assert.Equal(16, lines.Count);
			Assert.Contains(lines, l => l.color == Color.red && Mathf.Approximately(l.start.x, -10.35f) && l.start.y == 20f);
			Assert.Contains(lines, l => l.color == Color.red && Mathf.Approximately(l.start.x, -9.65f));
			Assert.Contains(lines, l => l.color == Color.red * new Color(.5f, .5f, .5f, .25f) && Mathf.Approximately(l.start.x, 10.35f));
		}
	}
}
