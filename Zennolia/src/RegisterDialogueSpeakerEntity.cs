/*
 * Registers this object's Entity with the DialogueController as the speaker for its who key in the
 * chosen space while enabled, and deregisters it when disabled.
 */
using System.Collections;
using UnityEngine;
using WorldState;

public class RegisterDialogueSpeakerEntity : MonoBehaviour
{
    public DialogueSpace dialogueSpace;

    [SerializeField]
    protected WhoKeyEnumString _whoKey;

    public WhoKey whoKey
    {
        get { return _whoKey.value; }
    }

    private void OnEnable()
    {
        StartCoroutine(OnEnableAsync());
    }

    protected virtual IEnumerator OnEnableAsync()
    {
        // Waits for the controller singleton to finish initializing before validating the key and
        // registering.
        if(!DialogueController.IsInitialized)
        {
            yield return StartCoroutine(DialogueController.WaitForInitialized());
        }

        _whoKey.Validate();

        DialogueController.Instance.RegisterSpeaker(dialogueSpace, whoKey, GetComponent<Entity>());
    }

    private void OnDisable()
    {
        // Skips deregistration during application quit.
        if(ApplicationStatusManager.ApplicationHasQuit)
        {
            return;
        }

        DialogueController.Instance.DeregisterSpeaker(dialogueSpace, whoKey, GetComponent<Entity>());
    }
}
