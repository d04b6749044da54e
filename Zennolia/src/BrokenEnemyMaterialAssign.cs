/*
 * Drives shader properties on a group of body texture sets, and removes its own pooled object once
 * every descendant it recorded at startup is gone. Awake indexes the serialized texture sets by
 * name, initializes each one against this object, and records the whole child hierarchy. OnEnable
 * and OnDisable register with the update manager, whose UpdateManaged call checks those children.
 * Changing a texture state goes through SetTextureSetState, which then pushes the default property
 * values onto that set's animators through SetProperty.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using CustomExtensions;

public class BrokenEnemyMaterialAssign : MonoBehaviour, MonoBehaviourUpdateManager.IUpdateReceiver
{
    /// <summary>
    /// Base type for the serialized defaults. propertyName selects an animator inside a texture
    /// set, and the subclass must match that animator's property type, because SetProperty casts by
    /// type.
    /// </summary>
    [Serializable]
    public class AnimatedPropertyValue
    {
        public string propertyName;
    }

    [Serializable]
    public class ColorPropertyValue : AnimatedPropertyValue
    {
        public Color colorVal;
    }

    [Serializable]
    public class FloatPropertyValue : AnimatedPropertyValue
    {
        public float floatVal;
    }

    [Serializable]
    public class IntPropertyValue : AnimatedPropertyValue
    {
        public int intVal;
    }

    [Serializable]
    public class VectorPropertyValue : AnimatedPropertyValue
    {
        public Vector4 vecVal;
    }

    public ColorPropertyValue[] defaultColorProperties;
    public FloatPropertyValue[] defaultFloatProperties;
    public IntPropertyValue[] defaultIntProperties;
    public VectorPropertyValue[] defaultVectorProperties;

    public BodyAnimationSequencer.BodyTextureSet[] textureSets;
    /// <summary>
    /// Time in seconds over which default color and float values blend in; int and vector defaults
    /// apply at once.
    /// </summary>
    private static readonly float kLerpDuration = 0.4f;

    private bool _quit;

    /// <summary>
    /// Looks up texture sets by name; a duplicate setName makes Dictionary.Add throw during Awake.
    /// </summary>
    Dictionary<string, BodyAnimationSequencer.BodyTextureSet> _textureSetNameMap = new Dictionary<string, BodyAnimationSequencer.BodyTextureSet>();
    /// <summary>
    /// Holds the set names in textureSets order, so the all-sets overload visits the sets in that
    /// order.
    /// </summary>
    List<string> _textureSetNames = new List<string>();
    private void Awake()
    {
        foreach (BodyAnimationSequencer.BodyTextureSet set in textureSets)
        {
            _textureSetNameMap.Add(set.setName, set);
            _textureSetNames.Add(set.setName);
            set.InitializeSet(gameObject);
        }
        RecordChildren(transform);
    }

    List<GameObject> _children = new List<GameObject>();
    /// <summary>
    /// Collects every descendant depth first, not only direct children, so a piece nested under
    /// another piece still counts as alive.
    /// </summary>
    void RecordChildren(Transform transform)
    {
        foreach (Transform child in transform)
        {
            _children.Add(child.gameObject);
            RecordChildren(child);
        }
    }

    public void UpdateManaged()
    {
        bool allDestroyed = true;
        for (int i = 0; i < _children.Count; i++)
        {
            // Unity's bool conversion is false for a destroyed object, so the loop stops at the
            // first live descendant. If no descendants were recorded, the flag stays true and the
            // object is destroyed on its first managed update.
            if (_children[i])
            {
                allDestroyed = false;
                break;
            }
        }
        //If all of the children have been destroyed, destroy this object too.
        //The falling apart pieces don't get a chance to destroy the pooled object themselves.
        if(allDestroyed)
        {
            gameObject.DestroyPooled(gameObject);
        }
    }

    private void OnDestroy()
    {
        // During application quit the sets are not uninitialized.
        if (ApplicationStatusManager.ApplicationHasQuit)
        {
            return;
        }

        foreach (BodyAnimationSequencer.BodyTextureSet set in textureSets)
        {
            set.UninitializeSet();
        }
    }

    public void SetColorProperty(string propertyName, Color color)
    {
        foreach (BodyAnimationSequencer.BodyTextureSet set in textureSets)
        {
            // The as cast gives null when the named animator is missing or is not a color
            // animator, so those sets are passed over.
            MaterialColorPropertyAnimator animator = set.GetTextureStateAnimatedProperty(propertyName) as MaterialColorPropertyAnimator;
            if (animator != null)
            {
                animator.SetColor(color);
            }
        }
    }

    public void SetFloatProperty(string propertyName, float floatVal)
    {
        foreach (BodyAnimationSequencer.BodyTextureSet set in textureSets)
        {
            // Sets whose named animator is not a float animator are skipped the same way.
            MaterialFloatPropertyAnimator animator = set.GetTextureStateAnimatedProperty(propertyName) as MaterialFloatPropertyAnimator;
            if (animator != null)
            {
                animator.SetFloat(floatVal);
            }
        }
    }

    public void SetTextureSetState (string stateName)
    {
        // Applies one state name to every set through the per-set overload, so the defaults are
        // reapplied to each set too.
        for(int i = 0; i < _textureSetNames.Count; i++)
        {
            SetTextureSetState(_textureSetNames[i], stateName);
        }
    }

    public void SetTextureSetState(string setName, string stateName)
    {
        // Unknown set names are ignored.
        if (_textureSetNameMap.ContainsKey(setName))
        {
            BodyAnimationSequencer.BodyTextureSet set = _textureSetNameMap[setName];
            set.SetTextureState(stateName, false);
            // After the state change, each default becomes the animator's value or target again,
            // replacing values set earlier through SetColorProperty or SetFloatProperty.
            for (int i = 0; i < defaultColorProperties.Length; i++)
            {
                SetProperty(set.GetTextureStateAnimatedProperty(defaultColorProperties[i].propertyName), defaultColorProperties[i]);
            }
            for (int i = 0; i < defaultFloatProperties.Length; i++)
            {
                SetProperty(set.GetTextureStateAnimatedProperty(defaultFloatProperties[i].propertyName), defaultFloatProperties[i]);
            }
            for (int i = 0; i < defaultIntProperties.Length; i++)
            {
                SetProperty(set.GetTextureStateAnimatedProperty(defaultIntProperties[i].propertyName), defaultIntProperties[i]);
            }
            for (int i = 0; i < defaultVectorProperties.Length; i++)
            {
                SetProperty(set.GetTextureStateAnimatedProperty(defaultVectorProperties[i].propertyName), defaultVectorProperties[i]);
            }
        }
    }

    void SetProperty(IAnimatedShaderProperty animatedShaderProperty, AnimatedPropertyValue propertyValue)
    {
        // The animator's own property type chooses the branch and the cast. Color and float values
        // lerp over kLerpDuration, while int and vector values are assigned directly with no
        // blend.
        switch(animatedShaderProperty.propertyType)
        {
            case ShaderPropertyTypes.Color:
                (animatedShaderProperty as MaterialColorPropertyAnimator).SetTargetValue((propertyValue as ColorPropertyValue).colorVal, kLerpDuration);
                break;
            case ShaderPropertyTypes.Float:
                (animatedShaderProperty as MaterialFloatPropertyAnimator).SetTargetValue((propertyValue as FloatPropertyValue).floatVal, kLerpDuration);
                break;
            case ShaderPropertyTypes.Int:
                (animatedShaderProperty as MaterialIntPropertyAnimator).intVal = (propertyValue as IntPropertyValue).intVal;
                break;
            case ShaderPropertyTypes.Vector:
                (animatedShaderProperty as MaterialVectorPropertyAnimator).vecVal = (propertyValue as VectorPropertyValue).vecVal;
                break;
        }
    }

    /// <summary>
    /// Managed updates only arrive while this component is enabled, so a disabled object stops
    /// checking its children.
    /// </summary>
    public void OnEnable()
    {
        MonoBehaviourUpdateManager.AddMonoUpdateReceiver(this);
    }

    public void OnDisable()
    {
        MonoBehaviourUpdateManager.RemoveMonoUpdateReceiver(this);
    }

    /// <summary>
    /// Lets the update manager reach this component as a MonoBehaviour.
    /// </summary>
    public MonoBehaviour receiver
    {
        get
        {
            return this;
        }
    }
}
