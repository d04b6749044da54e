/*
 * Exercises HUD touch input, HUD widgets and several world helpers by building scene objects in
 * code, stepping an engine loop and asserting on the state each component leaves behind. Touches
 * go in through TouchManager in device coordinates, converted from GUI coordinates by Device.
 * Gesture results come out as the Rotate input source read through InputManager. Most tests start
 * with EngineLoop.Reset or Units.Setup, and most components are added to inactive objects so their
 * fields are set before activation. The frame counts passed to EngineLoop.Run are what place each
 * touch inside or outside a gesture's time window.
 */
using System.Collections.Generic;
using CustomExtensions;
using TouchScript;
using UnityEngine;
using WorldState;
using Xunit;

namespace Zennolia.Tests
{
	public class HudInputTests
	{
		/// <summary>
		/// Tests inject every touch here, and each test that begins a touch also ends it before
		/// returning.
		/// </summary>
		static TouchManager Touches { get { return TouchManager.Instance; } }

		/// <summary>The device reports touches in screen pixels, y up; regions are in GUI space, y down.</summary>
		static Vector2 Device(float guiX, float guiY)
		{
			// Worked example: on a 600-pixel-high screen, GUI (100, 100) becomes device (100,
			// 500); x is unchanged.
			return new Vector2(guiX, Screen.height - guiY);
		}

		/// <summary>
		/// Builds one touch element with a velocity threshold of 5 and a delta of 0.3, shared by
		/// every caller. Callers choose the behaviour, control type, region, duration and action,
		/// and the returned component is not yet enabled.
		/// </summary>
		static T Element<T>(TouchBehavior behavior, TouchControlType type, Rect region, float duration, InputActions action) where T : TouchActionGUIElement
		{
			// The object is deactivated before AddComponent, so Unity defers Awake and OnEnable
			// until the fields below are set; activating it at the end runs them against the final
			// configuration.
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
			// Looked up again on every access, so each assertion sees the input state after the
			// latest step.
			get { return InputManager.Instance._PlayerInputManagers[(int)PlayerInputManager.InputScheme.GrubbyMouse].CheckInput(InputActions.Rotate); }
		}

		/// <summary>
		/// Common gesture setup: a clean loop and a 200 by 200 GUI region at the top-left bound to
		/// Rotate. The element is enabled and one step runs before any touch begins.
		/// </summary>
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
			// The flick window is 0.2, and the joystick region spans GUI 0..200, so the start at
			// (100, 100) is its centre.
			Gesture(TouchBehavior.Flick, TouchControlType.Joystick, 0.2f);
			int id = Touches.BeginTouch(Device(100f, 100f));
			// Three frames of holding before the sweep are expected to fall inside the 0.2 window.
			EngineLoop.Run(3);
			// A 95-pixel sweep to the right that stays inside the region.
			Touches.MoveTouch(id, Device(195f, 100f));
			EngineLoop.Step();
			Assert.True(Rotate.isTriggered);
			// The trigger lasts one step only; after that the input stays active while the touch
			// is held.
			EngineLoop.Step();
			Assert.False(Rotate.isTriggered);
			Assert.True(Rotate.isActive);
			Touches.EndTouch(id);
			// One step processes the release before the second attempt begins.
			EngineLoop.Step();

			id = Touches.BeginTouch(Device(100f, 100f));
			// Eighteen frames of holding are expected to exceed the window, so the same sweep
			// neither triggers nor activates.
			EngineLoop.Run(18);
			Touches.MoveTouch(id, Device(195f, 100f));
			EngineLoop.Step();
			Assert.False(Rotate.isTriggered);
			Assert.False(Rotate.isActive);
			Touches.EndTouch(id);
		}

		/// <summary>
		/// Presses GUI (50, 50), inside the gesture region, for the given number of frames and then
		/// releases. No step follows the release, so the caller's next Run processes it.
		/// </summary>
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
			// First tap held for six frames, then a nine-frame gap; the second press is expected
			// to land inside the 0.3 window.
			Tap(6);
			EngineLoop.Run(9);
			int id = Touches.BeginTouch(Device(50f, 50f));
			EngineLoop.Step();
			Assert.True(Rotate.isTriggered);
			Touches.EndTouch(id);
			// Thirty idle frames so the first pair is over before the negative case.
			EngineLoop.Run(30);

			Tap(6);
			// A fifteen-frame gap is expected to exceed the window, so the second press produces
			// neither a trigger nor an active state.
			EngineLoop.Run(15);
			id = Touches.BeginTouch(Device(50f, 50f));
			EngineLoop.Step();
			Assert.False(Rotate.isTriggered);
			Assert.False(Rotate.isActive);
			Touches.EndTouch(id);
		}

		[Fact]
		public void HoldTriggersOnceAfterHalfASecond()
		{
			// A half-second hold on GUI (150, 50), still inside the 200 by 200 region.
			Gesture(TouchBehavior.Hold, TouchControlType.Button, 0.5f);
			int id = Touches.BeginTouch(Device(150f, 50f));
			// After 25 frames the hold time has not been reached; six more frames cross it, and
			// the trigger fires on that step.
			EngineLoop.Run(25);
			Assert.False(Rotate.isActive);
			EngineLoop.Run(6);
			Assert.True(Rotate.isTriggered);
			// On the next step the trigger has cleared, the action stays active and its value is
			// expected to be 0.75 to three decimals.
			EngineLoop.Step();
			Assert.False(Rotate.isTriggered);
			Assert.True(Rotate.isActive);
			Assert.Equal(0.75f, Rotate.value, 3);
			Touches.EndTouch(id);
		}

		[Fact]
		public void SlideTriggersWhenTheTouchHasTravelledFastEnough()
		{
			// Slide along y 100. The first frame moves 40 pixels (20 to 60), which is not enough;
			// the next moves 60 more (60 to 120), which triggers with value 0.6.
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
			// Built without Gesture. A Normal button bound to NullAction at GUI (1300, 500) is the
			// pair, and the paired element at (1000, 500) drives Rotate.
			TouchActionGUIElement pair = Element<TouchActionGUIElement>(TouchBehavior.Normal, TouchControlType.Button, new Rect(1300f, 500f, 100f, 100f), 0f, InputActions.NullAction);
			pair.SetEnabled(true);
			GameObject go = new GameObject("paired");
			go.SetActive(false);
			TouchActionGUIElement_Paired paired = go.AddComponent<TouchActionGUIElement_Paired>();
			paired.screenRegion = new Rect(1000f, 500f, 100f, 100f);
			paired.action = InputActions.Rotate;
			paired.pairControl = pair;
			paired.pairedBehavior = PairedBehavior.Active;
			// Activated only after pairControl and pairedBehavior are set, for the same Awake
			// ordering as in Element.
			go.SetActive(true);
			paired.SetEnabled(true);
			EngineLoop.Step();

			// The centre of the paired region (1050, 550) is touched alone; two frames later
			// Rotate must still be inactive.
			int baseTouch = Touches.BeginTouch(Device(1050f, 550f));
			EngineLoop.Run(2);
			Assert.False(Rotate.isActive);
			// Touching the pair's centre (1350, 550) triggers and activates Rotate with value 1 on
			// the next step.
			int pairTouch = Touches.BeginTouch(Device(1350f, 550f));
			EngineLoop.Step();
			Assert.True(Rotate.isTriggered);
			Assert.True(Rotate.isActive);
			Assert.Equal(1f, Rotate.value);
			// Releasing only the pair reports a release and deactivates Rotate, even though the
			// paired touch is still down.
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
			// The camera sits 50 units up looking straight down, so a screen point at depth 50
			// maps onto the y = 0 plane.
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

			// The touch uses raw screen coordinates, and the expected point comes from the same
			// screen point through the same camera. No step runs before the asserts, so the anchor
			// must move while the touch begin is being handled.
			int id = Touches.BeginTouch(new Vector2(100f, 200f));
			Vector3 expected = cam.ScreenToWorldPoint(new Vector3(100f, 200f, 50f));
			Assert.Equal(expected.x, anchor.position.x, 3);
			Assert.Equal(expected.z, anchor.position.z, 3);
			// Only x and z follow the projection; y must stay at the anchor's starting height of
			// 0.
			Assert.Equal(0f, anchor.position.y);
			Touches.EndTouch(id);
		}

		[Fact]
		public void InputHintFadesWithTheActionValueAndSwapsGraphicsWhenActive()
		{
			// Gives the hint a Normal button over GUI 0..200 bound to Rotate to read.
			Gesture(TouchBehavior.Normal, TouchControlType.Button, 0f);
			GameObject go = new GameObject("hint");
			go.SetActive(false);
			InputGUIController hint = go.AddComponent<InputGUIController>();
			hint.inputType = InputGUIController.InputGUITypes.InputAction;
			hint.inputAction = InputActions.Rotate;
			// With lerping on, alpha runs from minAlpha 0.2 to maxAlpha 1 by the action value.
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
			// With no touch, the inactive graphic already shows right after enabling, with no step
			// in between.
			Assert.False(activeGraphic.activeSelf);
			Assert.True(inactiveGraphic.activeSelf);

			int id = Touches.BeginTouch(Device(100f, 100f));
			EngineLoop.Step();
			// The expected alpha 0.6 is 0.2 + 0.5 × (1 − 0.2), the midpoint of the range, for a
			// touch at the region's centre.
			Assert.Equal(0.6f, hint.propertyAnimator.colorVal.a, 3);

			// With lerping off, the hint swaps graphics instead: the next step shows the active
			// graphic while the touch is held.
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
			// The saved-properties type is found by name in the assembly that declares
			// IComponentSavedProperties and is created through reflection.
			IComponentSavedProperties saved = (IComponentSavedProperties)System.Activator.CreateInstance(typeof(IComponentSavedProperties).Assembly.GetType("RigidBodySavedProperties"));
			Assert.Equal(typeof(Rigidbody), saved.GetBaseType());
			saved.CopyFromComponentToSaved(body);
			// The later copy from the transform must leave the rigidbody settings saved just
			// before intact.
			saved.CopyFromComponentToSaved(body.transform);

			// The restore target is a fresh body with default settings, so every asserted value
			// has to come from the snapshot.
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
			// Both managers exist before the light object is activated.
			new GameObject("GeometryManager").AddComponent<GeometryManager>();
			new GameObject("vision cones").AddComponent<VisionConeManager>();
			GameObject rock = new GameObject("rock");
			// The rock is on the Rocks layer, which the caster lists as shadowable below. It is a
			// 2 by 1 by 2 box 5 units along x, inside the 20-unit radius.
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
			// After twelve frames the caster's mesh is read from an object found by the name
			// Shadow.
			EngineLoop.Run(12);

			Mesh mesh = GameObject.Find("Shadow").GetComponent<MeshFilter>().sharedMesh;
			Assert.Equal(6, mesh.vertices.Length);
			// Six vertices form four triangles in alternating winding: (2,1,0), (1,2,3), (4,3,2),
			// (3,4,5).
			Assert.Equal(new[] { 2, 1, 0, 1, 2, 3, 4, 3, 2, 3, 4, 5 }, mesh.triangles);
			// The shadow object is expected at (5, 1, 0), over the rock's x.
			Assert.Equal(new Vector3(5f, 1f, 0f), GameObject.Find("Shadow").transform.position);
		}

		[Fact]
		public void AmmoPipsFollowTheCapacityAndShowTheCount()
		{
			EngineLoop.Reset();
			GameObject pip = new GameObject("pip");
			// The pip prefab carries a sprite animator, so each spawned pip can be found and its
			// frame read.
			pip.AddComponent<tk2dSpriteAnimator>();
			AmmoDisplayHUDScript ammo = new GameObject("ammo").AddComponent<AmmoDisplayHUDScript>();
			ammo._ammoPipPrefab = pip;
			ammo._pipSpacing = new Vector3(1f, 0f, 0f);
			IWeaponsHUD hud = ammo;
			// Count 2 of capacity 4 gives four pips: the first two on frame 1 and the rest on
			// frame 0. A spacing of 1 along x puts pip 3 at x = 3. The middle argument 1f is not
			// asserted on.
			hud.SetAmmoCount(2, 1f, 4);
			tk2dSpriteAnimator[] pips = ammo.GetComponentsInChildren<tk2dSpriteAnimator>();
			Assert.Equal(new[] { 1, 1, 0, 0 }, System.Array.ConvertAll(pips, p => p.CurrentFrame));
			Assert.Equal(new Vector3(3f, 0f, 0f), pips[3].transform.localPosition);

			// A capacity of -1 removes every pip; the step lets Unity's end-of-frame destroys
			// complete before the count.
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
			// The settings asset loaded from kAssetPath gets the template as its connector prefab
			// before any connector is created.
			Resources.Load<MissionMapSettings>(MissionMapSettings.kAssetPath).connectorPrefab = template;
			Transform map = new GameObject("map", typeof(RectTransform)).transform;
			Transform first = new GameObject("node 0", typeof(RectTransform)).transform;
			Transform last = new GameObject("node 1", typeof(RectTransform)).transform;
			// Both nodes are siblings under one map, the first at the origin and the last at (3,
			// 4, 0).
			first.SetParent(map, false);
			last.SetParent(map, false);
			last.position = new Vector3(3f, 4f, 0f);

			// Connecting from the first node targets the next sibling. Its length is √(3² + 4²) =
			// 5 and its angle is atan2(4, 3) ≈ 53.13 degrees, checked as x scale and z rotation.
			MissionMapConnector connector = MissionMapConnector.Create(first);
			connector.Connect();
			Assert.Same(last, connector.lastTarget);
			Assert.True(connector.image.enabled);
			Assert.Equal(5f, connector.transform.localScale.x, 3);
			Assert.Equal(53.13f, connector.transform.localEulerAngles.z, 1);

			// The last node has no following sibling, so its connector has no target and its image
			// is disabled.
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
			// The boundary spans -10 to 10 across and 5 to -5 vertically, with the right edge
			// marked inactive.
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

		[Fact]
		public void AimReticleSpreadsItsSidesAndHidesOnTouch()
		{
			EngineLoop.Reset();
			GameObject piece = new GameObject("piece");
			AimTargeterHUD aim = new GameObject("aim").AddComponent<AimTargeterHUD>();
			// One bare object is assigned to all four prefab fields, so every child is built from
			// it.
			aim._targeterPrefab = aim._spreadIndicatorPrefab = aim._meleeTargeterPrefab = aim._targeterPracticePrefab = piece;
			aim.Initialize();
			// Spread state with a 30-degree spread around a centre at (10, 0, 0) facing forward.
			aim.SetTargeterState(AimTargeterHUD.AimTargeterStates.Spread);
			Vector3 center = new Vector3(10f, 0f, 0f);
			aim.UpdateTargeters(center, Vector3.forward, 30f);
			// Child 3 is expected to be the left side. It should sit at the centre plus forward
			// turned by -15 degrees (half the spread) and pushed out 40 units, with x scale 1 +
			// 15/90 ≈ 1.167.
			Transform left = aim.transform.GetChild(3);
			Assert.True(left.gameObject.activeSelf);
			Vector3 expected = center + Quaternion.Euler(0f, -15f, 0f) * Vector3.forward * 40f;
			Assert.True((left.position - expected).magnitude < 1e-3f);
			Assert.Equal(1f + 15f / 90f, left.localScale.x, 3);
			// A 4-degree spread has a half-angle of 2, yet the expected scale is 1 + 5/90, so the
			// assertion expects the half-angle used for scaling not to drop below 5.
			aim.UpdateTargeters(center, Vector3.forward, 4f);
			Assert.Equal(1f + 5f / 90f, left.localScale.x, 3);

			// One step later child 0 is expected to be hidden, and switching to Practice shows
			// child 2 without a step.
			EngineLoop.Step();
			Assert.False(aim.transform.GetChild(0).gameObject.activeSelf);
			aim.SetTargeterState(AimTargeterHUD.AimTargeterStates.Practice);
			Assert.True(aim.transform.GetChild(2).gameObject.activeSelf);
		}

		[Fact]
		public void OffscreenIndicatorShowsTheClosestFittingProximityIndicator()
		{
			EngineLoop.Reset();
			TrackableObject tracked = new GameObject("enemy").AddComponent<TrackableObject>();
			GameObject go = new GameObject("indicator");
			go.SetActive(false);
			EnemyOffscreenHUDElement element = go.AddComponent<EnemyOffscreenHUDElement>();
			// Zoom rises to 2 over one second along a linear curve.
			element.maxZoomScale = 2f;
			element.zoomDuration = 1f;
			element.zoomCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
			element.proximityIndicators = new EnemyOffscreenHUDElement.ProximityIndicator[3];
			// Thresholds of 10, 50 and 100. At a distance of 30, the value exceeds 10 but fits
			// under 50, so ring 1 alone is shown, and after one step the scale is still below
			// maxZoomScale 2.
			float[] thresholds = { 10f, 50f, 100f };
			for (int i = 0; i < 3; i++)
			{
				element.proximityIndicators[i] = new EnemyOffscreenHUDElement.ProximityIndicator { indicatorObject = new GameObject("ring " + i), maxDistanceFromScreen = thresholds[i] };
			}
			go.SetActive(true);
			element.SetTrackableObjectReference(tracked);
			tracked.distanceFromScreenEdge = 30f;
			EngineLoop.Step();
			Assert.False(element.proximityIndicators[0].indicatorObject.activeSelf);
			Assert.True(element.proximityIndicators[1].indicatorObject.activeSelf);
			Assert.False(element.proximityIndicators[2].indicatorObject.activeSelf);
			Assert.True(element.transform.localScale.x < 2f);

			// 200 is beyond every threshold, so ring 1 hides and the scale is at the full 2 after
			// a single step.
			tracked.distanceFromScreenEdge = 200f;
			EngineLoop.Step();
			Assert.False(element.proximityIndicators[1].indicatorObject.activeSelf);
			Assert.Equal(2f, element.transform.localScale.x);
		}

		[Fact]
		public void SpeechBubbleArrowSlidesAlongTheStraightEdgeTowardTheSpeaker()
		{
			EngineLoop.Reset();
			GameObject go = new GameObject("bubble");
			go.SetActive(false);
			SpeechBubble bubble = go.AddComponent<SpeechBubble>();
			bubble.manualUpdate = true;
			// A 4 by 2 bubble whose sprite root lies flat (90 degrees about x) at scale 2, with
			// the speaker 10 units along x.
			bubble.width = 4f;
			bubble.height = 2f;
			bubble.spriteRoot = new GameObject("sprites");
			bubble.spriteRoot.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
			bubble.spriteRoot.transform.localScale = new Vector3(2f, 2f, 2f);
			bubble.arrowPivot = new GameObject("arrow").transform;
			bubble.arrowPivot.SetParent(bubble.spriteRoot.transform, false);
			bubble.originPoint = new GameObject("speaker").transform;
			bubble.originPoint.position = new Vector3(10f, 0f, 0f);
			go.SetActive(true);
			// The arrow pivot is expected half a unit from centre along local x; only the distance
			// is checked, not the side.
			bubble.ShiftArrowPivot();
			Assert.Equal(0.5f, Mathf.Abs(bubble.arrowPivot.localPosition.x), 3);

			// A closed bubble that its owner updates opens.
			bubble.spriteRoot.SetActive(false);
			bubble.UpdateBubble();
			Assert.True(bubble.spriteRoot.activeSelf);
		}

		[Fact]
		public void HudPortraitComesFromTheMissionForMinibosses()
		{
			Units.Setup();
			AnimatorOverrideController minibossAnims = new AnimatorOverrideController();
			// The mission manager singleton holds the animations used for miniboss portraits.
			Singleton<MissionManager>.Instance.minibossPortraitAnims = minibossAnims;
			AIEntity miniboss = Units.Unit<AIEntity>(Vector3.zero, new Dictionary<Entity.ModuleType, GameObject> { { Entity.ModuleType.HUDRenderer, Units.Prefab<HUDRendererModule>("HUD") } });
			miniboss.isMiniboss = true;
			// The entity is marked as a miniboss before Start, and its HUD renderer is expected to
			// return the mission's controller.
			Units.Start(miniboss);
			Assert.Same(minibossAnims, miniboss.hudRenderer.GetHudPortraitAnimator());

			GameObject playerHud = Units.Prefab<PlayerHUDRendererModule>("PlayerHUD");
			AnimatorOverrideController playerAnims = new AnimatorOverrideController();
			// The player HUD prefab's non-public _hudPortraitAnimator field is set through
			// reflection before the player is started.
			typeof(HUDRendererModule).GetField("_hudPortraitAnimator", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(playerHud.GetComponent<HUDRendererModule>(), playerAnims);
			PlayerEntity player = Units.Start(Units.Unit<PlayerEntity>(Vector3.zero, new Dictionary<Entity.ModuleType, GameObject> { { Entity.ModuleType.HUDRenderer, playerHud } }));
			// Starting the player is expected to hand that controller to PlayerHUDController as
			// its left portrait. A plain entity built with no module list returns no portrait
			// animator.
			Assert.Same(playerAnims, PlayerHUDController.Instance.portraitLeftAnimator);
			Assert.Null(Units.Unit<Entity>(Vector3.zero).hudRenderer.GetHudPortraitAnimator());
		}

		[Fact]
		public void DialogueSpeakersAreKeptPerSpaceAndNestedChainsDuckUntilTheLastEnds()
		{
			Units.Setup();
			Entity first = Units.Unit<Entity>(Vector3.zero);
			Entity second = Units.Unit<Entity>(Vector3.zero);
			DialogueController dialogue = DialogueController.Instance;
			// Speakers are registered per dialogue space, and lookups go through the current
			// space.
			dialogue.RegisterSpeaker(DialogueSpace.Shell, WhoKey.Beam, first);
			dialogue.SetDialogueSpace(DialogueSpace.Shell);
			Assert.Same(first, dialogue.GetEntityFromWhoKey(WhoKey.Beam));
			// Deregistering Beam with a different entity leaves the existing entry in place.
			dialogue.DeregisterSpeaker(DialogueSpace.Shell, WhoKey.Beam, second);
			Assert.Same(first, dialogue.GetEntityFromWhoKey(WhoKey.Beam));
			dialogue.SetDialogueSpace(DialogueSpace.Mission);
			// In Mission space the Shell registration is not visible.
			Assert.Null(dialogue.GetEntityFromWhoKey(WhoKey.Beam));

			// Chains nest: two begins need two ends. After the first end, dialogue is still
			// playing and music stays at the ducked volume.
			dialogue.BeginDialogueChain(0f);
			dialogue.BeginDialogueChain(0f);
			Assert.True(dialogue.isPlayingDialogue);
			dialogue.EndDialogueChain(0f, false);
			Assert.True(dialogue.isPlayingDialogue);
			Assert.Equal(AudioSourceManager.kDuckedVolume, AudioSourceManager.GetMixerGroupVolume(AudioSourceManager.MixerGroup.Music));
			dialogue.EndDialogueChain(0f, false);
			// After the last end, both SFX and Music are back at 1.
			Assert.Equal(1f, AudioSourceManager.GetMixerGroupVolume(AudioSourceManager.MixerGroup.SFX));
			Assert.Equal(1f, AudioSourceManager.GetMixerGroupVolume(AudioSourceManager.MixerGroup.Music));

			bool started = false;
			// The callback records true, so it ran while the line was playing; by the time
			// TryPlayDialogue returns, playback is already over.
			dialogue.TryPlayDialogue(WhoKey.Beam, ConceptKey.ObjectiveSpotted, () => started = dialogue.isPlayingDialogue);
			Assert.True(started);
			Assert.False(dialogue.isPlayingDialogue);
		}

		[Fact]
		public void HolopodMapClosesWhenGrabbedAndOpensWhenReleased()
		{
			Units.Setup();
			GameObject go = new GameObject("holopod");
			go.SetActive(false);
			// The pod sits 10 units along z from the grappler at the origin, and its open map
			// position is at the pod itself.
			go.transform.position = new Vector3(0f, 0f, 10f);
			go.AddComponent<BoxCollider>();
			HolopodMap holopod = go.AddComponent<HolopodMap>();
			holopod.beam = new GameObject("beam").transform;
			holopod.map = new GameObject("map").transform;
			holopod.angleMarker = new GameObject("angle").transform;
			holopod.angleMarker.localRotation = Quaternion.Euler(30f, 0f, 0f);
			holopod.openMapPos = new GameObject("open").transform;
			holopod.openMapPos.position = new Vector3(0f, 0f, 10f);
			holopod.closedMapPos = new GameObject("closed").transform;
			// Opening and closing both take 0.2 along a linear curve.
			holopod.openDuration = holopod.closeDuration = 0.2f;
			holopod.openCurve = holopod.closeCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
			go.SetActive(true);
			GrappleModule grapple = Units.Grappler(Vector3.zero);
			IGrabbingObject grabbedBy = null;
			holopod.OnGrabbed += g => grabbedBy = g;

			// Thirty frames after firing, the grapple must have reached and held the pod, which
			// hides the map and the beam.
			grapple.TriggerGrapple();
			EngineLoop.Run(30);
			Assert.True(holopod.isHeld);
			Assert.Same(grapple, grabbedBy);
			Assert.True(holopod.IsGrabbedBy(grapple.entity.gameObject));
			Assert.False(holopod.map.gameObject.activeSelf);
			Assert.False(holopod.beam.gameObject.activeSelf);

			// Activating the ability releases the pod. The map shows at once and comes within one
			// unit of its open position within 15 frames.
			grapple.ActivateAbility();
			Assert.True(holopod.map.gameObject.activeSelf);
			EngineLoop.Run(15);
			Assert.True((holopod.map.position - holopod.openMapPos.position).magnitude < 1f);
			Assert.False(holopod.IsGrabbedBy(grapple.entity.gameObject));
		}

		[Fact]
		public void MerchantSongFadesOutOffscreenAndBackOn()
		{
			EngineLoop.Reset();
			GameObject rig = new GameObject("camera rig");
			Camera cam = new GameObject("camera").AddComponent<Camera>();
			cam.transform.SetParent(rig.transform, false);
			// The camera is 50 units up looking down, inside a rig that carries the game camera
			// controller.
			cam.transform.position = new Vector3(0f, 50f, 0f);
			cam.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
			rig.AddComponent<GameCameraController>();
			GameObject merchant = new GameObject("merchant");
			merchant.SetActive(false);
			merchant.AddComponent<TrackableObject>();
			AudioSourceClipReference song = merchant.AddComponent<AudioSourceClipReference>();
			song.volume = 0.8f;
			MerchantOffscreenController controller = merchant.AddComponent<MerchantOffscreenController>();
			controller.merchantSong = song;
			controller.fadeCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
			merchant.SetActive(true);
			EngineLoop.Step();
			// The song keeps its starting volume 0.8 while the merchant at the origin is in view.
			Assert.Equal(0.8f, song.volume);

			// At 2000 units along x the merchant is out of view, and one step silences the song.
			// Back at the origin, one step restores 0.8.
			merchant.transform.position = new Vector3(2000f, 0f, 0f);
			EngineLoop.Step();
			Assert.Equal(0f, song.volume);
			merchant.transform.position = Vector3.zero;
			EngineLoop.Step();
			Assert.Equal(0.8f, song.volume);
		}

		[Fact]
		public void LookStickTurnsTowardTheRotateInputOrThePlayersForward()
		{
			Units.Setup();
			LookStickGraphic stick = new GameObject("look stick").AddComponent<LookStickGraphic>();
			TouchActionGUIElement rotate = Element<TouchActionGUIElement>(TouchBehavior.Normal, TouchControlType.Joystick, new Rect(0f, 0f, 200f, 200f), 0f, InputActions.Rotate);
			rotate.SetEnabled(true);
			// The joystick covers GUI 0..200 on Rotate, and a player with a brain is started
			// alongside it.
			Units.Start(Units.Unit<PlayerEntity>(Vector3.zero, new Dictionary<Entity.ModuleType, GameObject> { { Entity.ModuleType.Brain, Units.Prefab<PlayerBrain>("Brain") } }));
			EngineLoop.Step();
			// With no touch the stick angle is 0; DeltaAngle treats 360 and 0 as the same angle.
			Assert.Equal(0f, Mathf.DeltaAngle(0f, stick.transform.localEulerAngles.z), 3);

			// A touch at GUI (190, 100), 90 pixels right of the region's centre, is expected to
			// turn the stick to -90 degrees after two frames.
			int id = Touches.BeginTouch(Device(190f, 100f));
			EngineLoop.Run(2);
			Assert.Equal(-90f, Mathf.DeltaAngle(0f, stick.transform.localEulerAngles.z), 3);
			Touches.EndTouch(id);
		}

		[Fact]
		public void PracticeReticleLocksOnOverATargetAndFadesOutWhenKilled()
		{
			EngineLoop.Reset();
			GameObject go = new GameObject("reticle");
			go.SetActive(false);
			JoystickAimReticleScript reticle = go.AddComponent<JoystickAimReticleScript>();
			tk2dSprite sprite = new GameObject("sprite").AddComponent<tk2dSprite>();
			reticle._sprites = new[] { sprite };
			reticle.idleColor = Color.white;
			reticle.lockedColor = Color.red;
			reticle.changeFrames = true;
			reticle.lockedFrame = 3;
			// The reticle needs a collider for the trigger messages below and for Kill to disable.
			go.AddComponent<SphereCollider>();
			go.SetActive(true);
			GameObject target = new GameObject("target");
			PracticeTargetScript practice = target.AddComponent<PracticeTargetScript>();
			GameObject hull = new GameObject("hull");
			hull.transform.SetParent(target.transform, false);
			Collider hullCollider = hull.AddComponent<BoxCollider>();

			// The trigger entry is sent by hand, using a collider on a child of the target. The
			// reticle turns red on frame 3 and locks the parent's practice target on, and the exit
			// unlocks it.
			go.SendMessage("OnTriggerEnter", hullCollider);
			Assert.Equal(Color.red, sprite.color);
			Assert.Equal(3, sprite.spriteId);
			Assert.True(practice.isLockedOn);
			go.SendMessage("OnTriggerExit", hullCollider);
			Assert.False(practice.isLockedOn);

			// Kill disables the collider at once. The sprite is about half faded after 16 frames,
			// and the object is destroyed within 36; go == null uses Unity's overloaded equality,
			// which is true for destroyed objects.
			reticle.Kill();
			Assert.False(go.GetComponent<Collider>().enabled);
			EngineLoop.Run(16);
			Assert.Equal(0.5f, sprite.color.a, 1);
			EngineLoop.Run(20);
			Assert.True(go == null);
		}

		[Fact]
		public void SpeedLinesTurnWithThePlayerAndScaleWithItsSpeed()
		{
			Units.Setup();
			GameObject lines = new GameObject("speed lines");
			GameObject particles = new GameObject("particles");
			particles.transform.SetParent(lines.transform, false);
			ParticleSystem system = particles.AddComponent<ParticleSystem>();
			particles.AddComponent<ParticleSystemInterpolater>().maxEmissionRate = 10f;
			CameraSpeedLines speedLines = lines.AddComponent<CameraSpeedLines>();
			speedLines.minVelocity = 10f;
			speedLines.maxVelocity = 30f;
			EngineLoop.Step();
			PlayerEntity player = Units.Unit<PlayerEntity>(Vector3.zero, new Dictionary<Entity.ModuleType, GameObject> { { Entity.ModuleType.Mobility, Units.Prefab<MobilityModule>("Mobility") } });
			player.gameObject.AddComponent<Rigidbody>().useGravity = false;
			Units.Start(player);
			// A speed of 20 is halfway between minVelocity 10 and maxVelocity 30, so the emission
			// is expected at half of 10, which is 5. Velocity along +z is expected to turn the
			// lines to 90 degrees.
			player.mobility.velocity = new Vector3(0f, 0f, 20f);
			EngineLoop.Run(3);

			Assert.Equal(90f, lines.transform.localEulerAngles.z, 2);
			Assert.Equal(5f, system.emission.rateOverTime.constant, 3);
		}

		[Fact]
		public void PathPenaltyTiersFallOffFromTheCentreAndAreRemovedOnDestroy()
		{
			EngineLoop.Reset();
			new GameObject("way points").AddComponent<WayPointMaster>();
			GameObject go = new GameObject("hazard");
			go.SetActive(false);
			ObjectPathPenalty penalty = go.AddComponent<ObjectPathPenalty>();
			// Step interval 0.5, with ten frames run before the penalties are read.
			penalty.stepInterval = 0.5f;
			go.SetActive(true);
			EngineLoop.Run(10);

			// Penalties fall from 10000 at the centre to 8000 at 0.2 away and 2000 at 0.9 away.
			// Destroying the hazard returns the centre node to 0 after one step.
			Assert.Equal(10000u, AstarPath.active.GetNearest(new Vector3(0f, 0f, 0f)).node.Penalty);
			Assert.Equal(8000u, AstarPath.active.GetNearest(new Vector3(0f, 0f, 0.2f)).node.Penalty);
			Assert.Equal(2000u, AstarPath.active.GetNearest(new Vector3(0f, 0f, -0.9f)).node.Penalty);
			Object.Destroy(go);
			EngineLoop.Step();
			Assert.Equal(0u, AstarPath.active.GetNearest(Vector3.zero).node.Penalty);
		}

		[Fact]
		public void EventHubIgnoresADuplicateHandlerAndGoesAwayWithTheLast()
		{
			EngineLoop.Reset();
			GameObject go = new GameObject("hub");
			Collider other = new GameObject("other").AddComponent<BoxCollider>();
			int calls = 0;
			System.Action<Collider> handler = c => calls++;
			OnTriggerEnterHandler.UseHandler(go, true, handler);
			// The same delegate added twice is kept once, so one trigger message counts one call.
			OnTriggerEnterHandler.UseHandler(go, true, handler);
			go.SendMessage("OnTriggerEnter", other);
			Assert.Equal(1, calls);
			// Removing the last handler removes the component as well, and after a step it is
			// gone.
			OnTriggerEnterHandler.UseHandler(go, false, handler);
			EngineLoop.Step();
			Assert.Null(go.GetComponent<OnTriggerEnterHandler>());

			TriggerEventCallback callback = go.AddComponent<TriggerEventCallback>();
			// An OnExit callback ignores entry; on exit it reports its own object as the owner.
			callback.eventType = TriggerEventType.OnExit;
			GameObject owner = null;
			callback.OnTriggerCollision += (o, c) => owner = o;
			go.SendMessage("OnTriggerEnter", other);
			Assert.Null(owner);
			go.SendMessage("OnTriggerExit", other);
			Assert.Same(go, owner);
		}

		[Fact]
		public void PooledObjectsAreReusedAfterDestroy()
		{
			EngineLoop.Reset();
			GameObject prefab = new GameObject("shot");
			// The prefab instantiates a pooled copy of itself.
			GameObject first = prefab.InstantiatePooled(prefab);
			// DestroyPooled deactivates the instance, and the next InstantiatePooled returns that
			// same object, reactivated at the given position.
			prefab.DestroyPooled(first);
			Assert.False(first.activeSelf);
			GameObject second = prefab.InstantiatePooled(prefab, new Vector3(1f, 2f, 3f), Quaternion.identity);
			Assert.Same(first, second);
			Assert.True(second.activeSelf);
			Assert.Equal(new Vector3(1f, 2f, 3f), second.transform.position);
		}

		[Fact]
		public void SavedMeshIsRebuiltOnACopyWithoutOne()
		{
			EngineLoop.Reset();
			GameObject go = new GameObject("rock");
			MeshFilter filter = go.AddComponent<MeshFilter>();
			filter.sharedMesh = new Mesh { vertices = new[] { Vector3.zero, Vector3.right, Vector3.forward }, triangles = new[] { 0, 2, 1 } };
			CustomMeshSaver saver = go.AddComponent<CustomMeshSaver>();
			// The mesh is saved and then cleared from the filter, so the copy starts without one
			// and must rebuild it from the saved vertices and triangle order.
			saver.SaveMesh();
			filter.sharedMesh = null;

			GameObject copy = Object.Instantiate(go);
			Mesh rebuilt = copy.GetComponent<MeshFilter>().sharedMesh;
			Assert.NotNull(rebuilt);
			Assert.Equal(new[] { Vector3.zero, Vector3.right, Vector3.forward }, rebuilt.vertices);
			Assert.Equal(new[] { 0, 2, 1 }, rebuilt.triangles);
		}
	}
}
