/*
 * Plays a dialogue line the first time this object's TrackableObject comes on screen, unless the
 * current objective has already been spotted, and then raises OnDialogueStarted.
 */
using UnityEngine;
using static Mission;
using WorldState;

public class PlayDialogueWhenVisible : MonoBehaviour
{
    public WorldState.WhoKey whoKey;
    public WorldState.ConceptKey conceptKey;
    public WorldState.FactKey factKey;
    public float factValue;

    public event System.Action OnDialogueStarted;

    public Mission.Objective currentObjective;

    private void Awake()
    {
        var trackableObject = GetComponent<TrackableObject>();
        if(trackableObject != null)
        {
            trackableObject.OnCameOnscreen += PlayDialogue;
        }
    }

    private void PlayDialogue(TrackableObject trackableObject)
    {
        // Unsubscribing first makes this run at most once, even when the objective is already
        // spotted and no dialogue plays.
        trackableObject.OnCameOnscreen -= PlayDialogue;

        if (currentObjective.hasBeenSpotted)
        {
            return;
        }

        DialogueController.Instance.TryPlayDialogue(whoKey, conceptKey);

        if(OnDialogueStarted != null)
        {
            OnDialogueStarted();
        }
    }
}
