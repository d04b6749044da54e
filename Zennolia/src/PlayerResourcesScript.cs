/*
 * Tracks the player's currency and handles each pickup. A pickup adds the amount to the local
 * count and the mission stats, shows a popup number, updates the HUD counter, and plays a pickup
 * sound whose pitch rises when pickups come in quick succession.
 */
using UnityEngine;

public class PlayerResourcesScript : MonoBehaviour
{
    public AudioClipReference _spaceBucksPickupSound;

    public float _spaceBucksComboPitchStep = 0.01f;
    public float _spaceBucksComboTimeout = 0.5f;
    public int _spaceBucksComboMaxCombo = 15;
    public int _spaceBucksCount { get; set; }

    int _spaceBucksComboCount = 0;
    float _spaceBucksComboPickupLastTime = 0f;
    Brain _brainIntern;

    const string _kItemLogName = "primaryCurrency";

    /// <summary>
    /// Brain is looked up on first use and cached.
    /// </summary>
    Brain _brain
    {
        get
        {
            if (_brainIntern == null)
            {
                _brainIntern = GetComponent<Brain>();
            }
            return _brainIntern;
        }
    }

    public void PickupSpaceBucks(int increaseAmount, GameObject spaceBucksObj, int soundIndex = 0)
    {
        _spaceBucksCount += increaseAmount;
        Singleton<MissionManager>.Instance.missionStats.spaceBucks += increaseAmount;

        Singleton<PopupNumbersManager>.Instance.CreatePopupNumber(this._brain.entity, (float)increaseAmount, PopupNumberTypes.ScrapPickup, 0.2f);

        // The HUD is given the mission-wide total, not _spaceBucksCount.
        PlayerHUDController.Instance.UpdateSalvageCounter(Singleton<MissionManager>.Instance.missionStats.spaceBucks);
        // A pickup within the timeout of the previous one raises the combo up to the cap, and a
        // slower one resets it to 0. With the defaults, pickups 0.1 s apart go 0, 1, 2… and stay
        // at 15 from the sixteenth pickup on.
        if (Time.time - _spaceBucksComboPickupLastTime < _spaceBucksComboTimeout)
        {
            _spaceBucksComboCount++;
            if (_spaceBucksComboCount > _spaceBucksComboMaxCombo)
            {
                _spaceBucksComboCount = _spaceBucksComboMaxCombo;
            }
        }
        else
        {
            _spaceBucksComboCount = 0;
        }

        _spaceBucksComboPickupLastTime = Time.time;

        AudioClipCollection pickupSound = (AudioClipCollection)_spaceBucksPickupSound;
        // Pitch is 1 + step × combo, so the defaults range from 1.0 up to 1.15 at the cap, and
        // soundIndex must be a valid index into the collection's sounds.
        AudioSourceManager.PlayClipAtPoint(pickupSound._mixerGroup, pickupSound._sounds[soundIndex], transform.position, pickupSound._volume, pickupSound._sourceType, 0f, 1f + _spaceBucksComboPitchStep * _spaceBucksComboCount, false, 0f, false);
    }

    public int GetSpaceBucksCount()
    {
        return _spaceBucksCount;
    }
}
