/*
 * A singleton that tracks which entity speaks for each who key in each dialogue space, and counts
 * open dialogue chains. Speaker components register and deregister their entities per space, and
 * GetEntityFromWhoKey looks keys up in the space chosen by SetDialogueSpace. BeginDialogueChain
 * and EndDialogueChain work as a pair: the first begin ducks SFX and music, and the end that
 * brings the count to zero restores them and raises OnDialogueChainFinished.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using WorldState;

public class DialogueController : Singleton<DialogueController>
{
    public static readonly float kDialogueRestTime = 0.35f;

    public event System.Action OnDialogueChainFinished;
    protected bool _isPlayingDialogue;
    public bool isPlayingDialogue
    {
        get { return _isPlayingDialogue; }
    }
    
    public DialogueSpaceSettings[] dialogueSpaceSettings;
    protected DialogueSpace _currentSpace;

    /// <summary>
    /// The outer key is the space and the inner map links a who key to its current speaker. Inner
    /// maps are created on first registration and dropped once empty.
    /// </summary>
    protected Dictionary<DialogueSpace, Dictionary<WhoKey, Entity>> _speakerMaps = new Dictionary<DialogueSpace, Dictionary<WhoKey, Entity>>();

    public void RegisterSpeaker (DialogueSpace dialogueSpace, WhoKey whoKey, Entity entity)
    {
        Dictionary<WhoKey, Entity> speakerMap;
        if (!_speakerMaps.TryGetValue(dialogueSpace, out speakerMap))
        {
            speakerMap = new Dictionary<WhoKey, Entity>();
            _speakerMaps.Add(dialogueSpace, speakerMap);
        }

        // Uses indexer assignment, so a later registration for the same key replaces the earlier
        // entity.
        speakerMap[whoKey] = entity;
    }

    public void DeregisterSpeaker(DialogueSpace dialogueSpace, WhoKey whoKey, Entity entity)
    {
        Dictionary<WhoKey, Entity> speakerMap;
        if (!_speakerMaps.TryGetValue(dialogueSpace, out speakerMap))
        {
            return;
        }

        Entity registeredEntity;
        // Removes the key only if this exact entity still holds it, so disabling an old speaker
        // cannot unregister a newer one that took the same key.
        if(!speakerMap.TryGetValue(whoKey, out registeredEntity) || registeredEntity != entity)
        {
            return;
        }

        speakerMap.Remove(whoKey);

        if(speakerMap.Count == 0)
        {
            _speakerMaps.Remove(dialogueSpace);
        }
    }

    public DialogueSpaceSettings GetDialogueSpaceSettings()
    {
        // The space's enum value is the index into dialogueSpaceSettings; a value outside the
        // array gives null.
        int index = (int)_currentSpace;
        if (index < 0 || index >= dialogueSpaceSettings.Length)
        {
            return null;
        }

        return dialogueSpaceSettings[index];
    }

    public void SetDialogueSpace(DialogueSpace dialogueSpace)
    {
        _currentSpace = dialogueSpace;
    }

    public void TryPlayDialogue (WhoKey whoKey, ConceptKey conceptKey, System.Action onDialogueChainStarted = null)
    {
        StartCoroutine(TryPlayDialogueAsync(whoKey, conceptKey, onDialogueChainStarted));
    }

    public IEnumerator TryPlayDialogueAsync (WhoKey whoKey, ConceptKey conceptKey, System.Action onDialogueChainStarted = null)
    {
        // Opens a chain, clears queued voice clips and runs the callback, then ends all chains
        // before the only yield, so the whole sequence finishes inside the StartCoroutine call.
        BeginDialogueChain();

        VoiceManager.Instance.ClearQueuedClips();

        if (onDialogueChainStarted != null)
        {
            onDialogueChainStarted();
        }

        EndDialogueChain();
        yield break;
    }

    private int _activeChains;
    public void BeginDialogueChain (float fadeDuration = -1)
    {
        // The count goes up on every call, but ducking only happens when no dialogue is already
        // playing.
        _activeChains++;

        if (_isPlayingDialogue)
        {
            return;
        }
        
        _isPlayingDialogue = true;

        AudioSourceManager.DuckAudioMixerVolume(AudioSourceManager.MixerGroup.SFX, fadeDuration);
        AudioSourceManager.DuckAudioMixerVolume(AudioSourceManager.MixerGroup.Music, fadeDuration);
    }

    public void EndDialogueChain (float fadeDuration = -1, bool endAllChains = true)
    {
        // An end call with no open chain does nothing.
        if(_activeChains == 0)
        {
            return;
        }

        // By default any end call clears every chain at once. With endAllChains false, two begins
        // need two ends, and only the second restores audio and fires the event.
        if (endAllChains)
        {
            _activeChains = 0;
        } else
        {
            _activeChains--;
        }

        if (_activeChains == 0)
        {
            AudioSourceManager.RestoreAudioMixerVolume(AudioSourceManager.MixerGroup.SFX, fadeDuration);
            AudioSourceManager.RestoreAudioMixerVolume(AudioSourceManager.MixerGroup.Music, fadeDuration);
        }

        if (!_isPlayingDialogue || _activeChains > 0)
        {
            return;
        }

        _isPlayingDialogue = false;

        if (OnDialogueChainFinished != null)
        {
            OnDialogueChainFinished();
        }
    }

    public Entity GetEntityFromWhoKey (WorldState.WhoKey whoKey)
    {
        Dictionary<WhoKey, Entity> speakerMap;
        // Lookups use only the current space; a missing space or key returns null.
        if(!_speakerMaps.TryGetValue(_currentSpace, out speakerMap))
        {
            return null;
        }

        Entity entity;
        if(!speakerMap.TryGetValue(whoKey, out entity))
        {
            return null;
        }

        return entity;
    }
}
