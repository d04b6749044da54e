/*
 * Holds the unboxing popup's frame, continue button and per-tier animation roots.
 */
using UnityEngine;
using UnityEngine.UI;
using strange.extensions.mediation.impl;

public class CrystalUnboxingView : View {
	public GameObject frame;
	public Button continueButton;
	public GameObject[] animationRoots;
}
