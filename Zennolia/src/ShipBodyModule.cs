/*
 * Shows the player's active ship tier on this body before the base module starts. Tier is 1-based,
 * so Tier 3 selects index 2. A mech body turns on only that tier's object; a fighter body swaps
 * the model's mesh. A tier at or beyond the array length leaves the visuals unchanged.
 */
using Valrinix;
using UnityEngine;

public class ShipBodyModule : BodyModule
{
    public Mesh[] _shipTierMeshes;
    public GameObject[] _mechTierMeshes;
    
    public override void Start()
    {
        // This runs before base.Start, so the base sees the tier visuals already applied.
        long playerTier = Shell.ServicesManager.playerDataService.GetActiveShip().Tier - 1;

        if (isMechBody)
        {
            SetMechTierMesh(playerTier);
        }
        else
        {
            SetFighterTierMesh(playerTier);
        }
        
		base.Start();
	}

    private void SetMechTierMesh(long tier)
    {
        // A tier of −1 (from Tier 0) passes this check and the loop then deactivates every mech
        // object.
        if (tier < _mechTierMeshes.Length)
        {
            for (int i = 0; i < _mechTierMeshes.Length; i++)
            {
                _mechTierMeshes[i].SetActive(i == tier);
            }
        }
    }
    
    private void SetFighterTierMesh(long tier)
    {
        if (tier < _shipTierMeshes.Length)
        {
            MeshFilter meshFilter = model.GetComponent<MeshFilter>();
            if (meshFilter != null)
            {
                meshFilter.mesh = _shipTierMeshes[tier];    
            }
        }
    }
}
