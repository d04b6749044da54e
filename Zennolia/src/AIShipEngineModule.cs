/*
 * Drives a ship engine for AI from timed requests. Each Set... call with a duration stores at most
 * one pending action per kind (thrust, strafe, stabilize, boost or heading) in a pooled object. On
 * every physics step, FixedUpdateManaged interpolates each live action and passes the value to the
 * immediate one-argument setters. When an action's time runs out, its control is set back to zero
 * or off, its entry is removed and its object goes back to the pool; the base engine update then
 * runs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using CustomExtensions;


public class AIShipEngineModule : ShipEngineModule, IAIShipEngineModule, ICYShipEngineModule
{
    public enum SustainedEngineActions
    {
        ThrustThrottle,
        StabilizeThrottle,
        StrafeThrottle,
        Boost,
        Heading
    }

    /// <summary>
    /// Pooled record of one timed engine request: count is the seconds elapsed, duration is the
    /// total, and actionCurve shapes the interpolation between the degree or direction pair.
    /// </summary>
    public class SustainedEngineAction : ReusableObjectBase<SustainedEngineAction>
    {
        /// <summary>
        /// A flat curve at 1, shared by every pooled instance, so it must not be edited; with it,
        /// or with a null curve, the factor is 1 and the end value applies from the first step.
        /// </summary>
        static AnimationCurve _defaultActionCurve = AnimationCurve.Linear(0, 1, 1, 1);
        public SustainedEngineActions action;
        public float startDegree;
        public float endDegree;
        public Vector3 startDirection;
        public Vector3 endDirection;
        public float duration;
        public float count;
        public AnimationCurve actionCurve = _defaultActionCurve;

        /// <summary>
        /// Runs when the object returns to the pool; only the curve and the elapsed time are reset,
        /// and the next request overwrites the other fields.
        /// </summary>
        public override void ObjectPoolRecycle()
        {
            actionCurve = _defaultActionCurve;
            count = 0;
        }
    }

    /// <summary>
    /// Keyed by the action kind cast to int, so there is at most one running action per kind and a
    /// new request replaces the old one.
    /// </summary>
    Dictionary<int, SustainedEngineAction> _sustainedActions = new Dictionary<int, SustainedEngineAction>();
    /// <summary>
    /// Collects finished keys during iteration; it is cleared and reused each step.
    /// </summary>
    List<int> _removalKeys = new List<int>();

    public override void FixedUpdateManaged()
    {
        foreach (SustainedEngineAction action in _sustainedActions.Values)
        {
            // A duration of zero or less never enters this branch, so such a request only resets
            // its control on the first step; for example, duration 0.1 with a 0.02 step applies
            // values on five steps and zeroes the control on the sixth.
            if (action.count < action.duration)
            {
                action.count += Time.fixedDeltaTime;
                // The clamp keeps count/duration at most 1, so the curve is never evaluated past
                // its end.
                if (action.count > action.duration)
                    action.count = action.duration;
                float curvePercent = action.actionCurve != null ? action.actionCurve.Evaluate(action.count / action.duration) : 1;
                switch (action.action)
                {
                    case SustainedEngineActions.Heading:
                        SetHeading(Vector3.Lerp(action.startDirection, action.endDirection, curvePercent));
                        break;
                    case SustainedEngineActions.ThrustThrottle:
                        SetThrustThrottle(Mathf.Lerp(action.startDegree, action.endDegree, curvePercent));
                        break;
                    case SustainedEngineActions.StrafeThrottle:
                        SetStrafeThrottle(Mathf.Lerp(action.startDegree, action.endDegree, curvePercent));
                        break;
                    case SustainedEngineActions.StabilizeThrottle:
                        SetStabilizationThrottle(Mathf.Lerp(action.startDegree, action.endDegree, curvePercent));
                        break;
                    case SustainedEngineActions.Boost:
                        SetBoost(action.endDegree != 0);
                        break;
                }
            }
            else
            {
                // Removal is deferred because the dictionary cannot change while its Values are
                // being enumerated.
                _removalKeys.Add((int)action.action);
                switch (action.action)
                {
                    case SustainedEngineActions.Heading:
                        SetHeading(Vector3.zero);
                        break;
                    case SustainedEngineActions.ThrustThrottle:
                        SetThrustThrottle(0);
                        break;
                    case SustainedEngineActions.StrafeThrottle:
                        SetStrafeThrottle(0);
                        break;
                    case SustainedEngineActions.StabilizeThrottle:
                        SetStabilizationThrottle(0);
                        break;
                    case SustainedEngineActions.Boost:
                        SetBoost(false);
                        break;
                }
            }
        }
        //We have to clean this up after teh loop so we don't break enumerators
        foreach (int key in _removalKeys)
        {
            // The entry is removed before recycling so the pooled object is no longer reachable
            // here once it is handed out again.
            SustainedEngineAction value = _sustainedActions[key];
            _sustainedActions.Remove(key);
            ReusableObjectBase<SustainedEngineAction>.Recycle(value);
        }
        _removalKeys.Clear();
        // The base update runs only after this step's setters have been applied.
        base.FixedUpdateManaged();
    }

    /// <summary>
    /// Holds one constant value for duration seconds; equal start and end values clear the curve.
    /// </summary>
    public void SetThrustThrottle(float degree, float duration)
    {
        SetThrustThrottle(degree, degree, duration);
    }

    public void SetThrustThrottle(float startDegree, float endDegree, float duration, AnimationCurve actionCurve = null)
    {
        CreateSustainedThrottleAction(SustainedEngineActions.ThrustThrottle, startDegree, endDegree, duration, actionCurve);
    }

    public void SetStrafeThrottle(float degree, float duration)
    {
        SetStrafeThrottle(degree, degree, duration);
    }

    public void SetStrafeThrottle(float startDegree, float endDegree, float duration, AnimationCurve actionCurve = null)
    {
        CreateSustainedThrottleAction(SustainedEngineActions.StrafeThrottle, startDegree, endDegree, duration, actionCurve);
    }

    public void SetStabilizationThrottle(float degree, float duration)
    {
        SetStabilizationThrottle(degree, degree, duration);
    }

    public void SetStabilizationThrottle(float startDegree, float endDegree, float duration, AnimationCurve actionCurve = null)
    {
        CreateSustainedThrottleAction(SustainedEngineActions.StabilizeThrottle, startDegree, endDegree, duration, actionCurve);
    }

    /// <summary>
    /// Boost carries only an on/off state and a duration.
    /// </summary>
    public void SetBoost(bool apply, float duration)
    {
        // Boost stores 1 or 0 in endDegree, and FixedUpdateManaged turns it back into a bool on
        // each step.
        SustainedEngineAction boostAction = InitializeSustainedAction(SustainedEngineActions.Boost, duration);
        boostAction.endDegree = apply ? 1 : 0;
    }

    public void SetHeading(Vector3 heading, float duration)
    {
        SetHeading(heading, heading, duration);
    }

    public void SetHeading(Vector3 startHeading, Vector3 endHeading, float duration, AnimationCurve actionCurve = null)
    {
        // Gets or creates the Heading entry and restarts its timer before the directions are
        // written.
        SustainedEngineAction waitingAction = InitializeSustainedAction(SustainedEngineActions.Heading, duration);
        waitingAction.startDirection = startHeading;
        waitingAction.endDirection = endHeading;

        //Don't bother running the animation curve if there's nothing to do. Less computation like never is fast.
        if (startHeading == endHeading)
            waitingAction.actionCurve = null;
        else if(actionCurve != null)
            waitingAction.actionCurve = actionCurve;
    }

    void CreateSustainedThrottleAction(SustainedEngineActions throttleActionType, float startDegree, float endDegree, float duration, AnimationCurve actionCurve)
    {
        // Shared by the three throttle kinds, which differ only in the key they use.
        SustainedEngineAction action = InitializeSustainedAction(throttleActionType, duration);
        action.startDegree = startDegree;
        action.endDegree = endDegree;
        //Don't bother if there's nothing to do. Less computation like never is fast.
        if (startDegree == endDegree)
            action.actionCurve = null;
        else if(actionCurve != null)
            action.actionCurve = actionCurve;
    }

    //Isolate management of the SustainedEngineActions and their Recycling
    SustainedEngineAction InitializeSustainedAction(SustainedEngineActions action, float duration)
    {
        // A missing kind gets a fresh pooled object; an existing entry is reused in place, so any
        // field the caller does not set keeps its previous value.
        if (!_sustainedActions.ContainsKey((int)action))
            _sustainedActions.Add((int)action, SustainedEngineAction.NewObject());

        //Even if they are existing throttles, we want to clobber them if something new is requested - this leads to the most intuitive results.
        SustainedEngineAction sEAction = _sustainedActions[(int)action];
        // Resetting count to 0 gives a repeated request the full duration again.
        sEAction.duration = duration;
        sEAction.count = 0;
        // Storing the kind keeps the removal key in FixedUpdateManaged equal to the dictionary
        // key.
        sEAction.action = action;
        return sEAction;
    }

    public void SetExplicitMode(bool enabled)
    {
    }
}
