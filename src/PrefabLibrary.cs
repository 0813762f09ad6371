/*
 * Singleton holding prefab references set in the inspector, which other classes pass to
 * Instantiate for effects, coins and projectiles. A second copy destroys itself in Awake.
 */
using UnityEngine;

public class PrefabLibrary : MonoBehaviour
{
    public static PrefabLibrary Instance;

    public GameObject explosionPrefab;
    public GameObject coinPrefab;
    public GameObject enemyProjectilePrefab;
    public GameObject sandDeathPartcle;
    public GameObject stoneDeathPartcle;
    public GameObject enemyDeathParticles;
    public GameObject projectileDeathParticles;
    public GameObject kapowPrefab;

    void Awake()
    {
        if (Instance != null) {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }
}
