/*
 * Settings asset that holds analytics prefab references and the path string kAssetPath.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Service Settings/Analytics")]
public class AnalyticsSettings : ScriptableObject
{
    // Registry
    public static readonly string kAssetPath = "AnalyticsSettings";

    [Header("Analytics Prefabs")]
    public GameObject Fabric;
    public GameObject Crashlytics;
}
