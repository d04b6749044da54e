/*
 * Spawns zero to two random pickups from _pickupList on the ground near this object when DropDeath
 * runs.
 */
using System;
using UnityEngine;

public class EnemyDeathDrop : MonoBehaviour
{
     public GameObject [] _pickupList;
  

    Vector3 pos1;
    Vector3 pos2;
    Vector3 pos3;
    Vector3 pos4;
    Vector3 pos5;

    int randomizer;
    float nudge = 1.2f;



	
    void DropDeath()
    {
        pos1 = new Vector3(transform.position.x + nudge, 0.0f, transform.position.z + nudge);
        pos3 = new Vector3(transform.position.x - (nudge / 2), 0.0f, transform.position.z - (nudge / 2));
        pos2 = new Vector3(transform.position.x + (nudge / 2), 0.0f, transform.position.z + (nudge / 2));
        Vector3[] drops = new Vector3[3] { pos1, pos2, pos3 };
        // Random.Range with ints excludes the max, so randomizer is 0, 1 or 2. Drop i uses
        // drops[i]; with 2, pickups land at (x+1.2, 0, z+1.2) and (x+0.6, 0, z+0.6).
        randomizer = UnityEngine.Random.Range(0, 3);
        for (int i = 0; i < randomizer; i++)
        {
            int rando = UnityEngine.Random.Range(0, _pickupList.Length);
            Instantiate(_pickupList[rando], drops[i], Quaternion.identity);
        }
    }
}
