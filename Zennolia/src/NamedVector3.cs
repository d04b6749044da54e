/*
 * Serializable name and value pairs for common Unity and primitive types. Each has a public Name
 * string and a public value field, so labelled values can be edited in the inspector and kept in
 * lists.
 */
using System;
using UnityEngine;

[Serializable]
public class NamedVector3
{
    public string Name;
    public Vector3 value;
}

[Serializable]
public class NamedVector2
{
    public string Name;
    public Vector2 value;
}

[Serializable]
public class NamedBool
{
    public string Name;
    public bool value;
}

[Serializable]
public class NamedInt
{
    public string Name;
    public int value;
}

[Serializable]
public class NamedFloat
{
    public string Name;
    public float value;
}

[Serializable]
public class NamedString
{
    public string Name;
    public string value;
}

[Serializable]
public class NamedAnimationCurve
{
    public string Name;
    public AnimationCurve value;
}

[Serializable]
public class NamedGameObject
{
    public string Name;
    public GameObject value;
}
