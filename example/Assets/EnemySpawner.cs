/*
 * Component whose enemiesPerWave field carries a ShowIf condition on spawnInWaves.
 */
using UnityEngine;
using WELLEZA.Runtime.Shared.Utils;

public class EnemySpawner : MonoBehaviour
{
    public bool spawnInWaves;

    [ShowIf("spawnInWaves")]
    public int enemiesPerWave = 5;
}
