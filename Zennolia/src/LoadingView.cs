/*
 * Holds the loading popup's frame object, which LoadingController turns on and off.
 */
using strange.extensions.mediation.impl;
using UnityEngine;

public class LoadingView : View {
    public GameObject frame;
}
