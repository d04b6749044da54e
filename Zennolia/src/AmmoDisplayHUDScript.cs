/*
 * Shows ammo as a row of pip sprites, one per unit of maximum ammo, each showing its active frame
 * for a loaded round and its dim frame otherwise. Only SetAmmoCount does work; the other interface
 * methods are empty.
 */
using UnityEngine;
using System.Collections.Generic;

public class AmmoDisplayHUDScript : MonoBehaviour, IWeaponsHUD {

    public GameObject _ammoPipPrefab;
    public Vector3 _pipSpacing;
    public Vector3 _initialOffset;

    /// <summary>
    /// Last count drawn; pip frames are reset only when the count differs from it.
    /// </summary>
    private int _previousAmmoCount = 0;
    private const int _pipSpriteDimFrameNumber = 0;
    private const int _pipSpriteActiveFrameNumber = 1;

    private List<tk2dSpriteAnimator> _pipSprites = new List<tk2dSpriteAnimator>();

    public void Initialize() { }

    public void SetWeaponType(string name) { }

    public void SetAmmoCount(int ammoCount, float ammoPercent = 1f, int maxAmmoCount = -1)
    {
        // Grows or shrinks the pip row to the maximum; the default of -1 is clamped to 0 and
        // removes every pip.
        if (maxAmmoCount != _pipSprites.Count)
            CreatePipSprites(maxAmmoCount);

        if (ammoCount != _previousAmmoCount)
        {
            _previousAmmoCount = ammoCount;

            for (int i = 0; i < _pipSprites.Count; i++)
                _pipSprites[i].SetFrame(i >= ammoCount ? _pipSpriteDimFrameNumber : _pipSpriteActiveFrameNumber);
        }
        
    }

    public void HideAmmoCount() { }

    public void PlayFullCapacityEffect() { }

    void CreatePipSprites(int newMaxAmmoCount)
    {
        while (newMaxAmmoCount > _pipSprites.Count)
        {
            GameObject newPipObj = (GameObject)Instantiate(_ammoPipPrefab, Vector3.zero, transform.rotation);
            newPipObj.transform.parent = transform;

            // Pip n sits at _initialOffset + n * _pipSpacing in local space.
            newPipObj.transform.localPosition = _pipSpacing * _pipSprites.Count + _initialOffset;
            newPipObj.transform.localScale = Vector3.one;
            newPipObj.transform.localRotation = Quaternion.identity;
            _pipSprites.Add(newPipObj.GetComponent<tk2dSpriteAnimator>());
        }

        // Extra pips are removed from the end of the row.
        while (Mathf.Max(newMaxAmmoCount, 0) < _pipSprites.Count)
        {
            Destroy(_pipSprites[_pipSprites.Count - 1].gameObject);
            _pipSprites.RemoveAt(_pipSprites.Count - 1);
        }
    }

    public void SetColorActive(bool active) { }
}
