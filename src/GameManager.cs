/*
 * Singleton that holds the player, the run's gold and depth, and a container object that parents
 * spawned coins and projectiles so a single pass can clear them. Reset returns each subsystem to
 * its start, clears the container and leaves the player frozen in the shop. StartGame then moves
 * the camera and HUD into play and zeroes gold. Update derives the current depth from the player's
 * height.
 */
using UnityEngine;

public class GameManager : MonoBehaviour
{
    public static GameManager Instance;
    public PlayerControl player;
    public Transform playerSpawnTransform;

    private GameObject _entityContainer;
    public GameObject EntityContainer { get { return _entityContainer; } }

    private int _currentDepth = 0;
    public int CurrentDepth { get { return _currentDepth; } }

    private int _maxDepth = 0;
    public int MaxDepth { get { return _maxDepth; } }

    private int _gold = 0;
    public int Gold { get { return _gold; } set { _gold = value; } }

    public bool IsPlaying { get; set; }

    void Awake()
    {
        if (Instance != null) {
            Destroy(gameObject);
            return;
        }
        Instance = this;

        _entityContainer = new GameObject("Entity Container");
    }

    void Start()
    {
        Reset();
    }

    void Update()
    {
        int worldTileSize = 15;
        // Depth counts 15-unit bands below the origin. For example, y = -50 gives 50 / 15 = 3.33,
        // which rounds to 3. Heights above zero give negative values, which the next line clamps
        // to 0, and MaxDepth keeps the deepest value reached.
        _currentDepth = Mathf.RoundToInt((player.transform.position.y * -1f) / worldTileSize);
        _currentDepth = Mathf.Max(0, _currentDepth);
        _maxDepth = Mathf.Max(_maxDepth, _currentDepth);
    }

    public void Reset()
    {
        Time.timeScale = 1f;
        player.transform.position = playerSpawnTransform.position;
        player.Reset();
        WorldGenerator.Instance.Reset();
        GameCamera.Instance.Reset();
        UIManager.Instance.Reset();
        AudioManager.Instance.Reset();

        // kill all instantiated guys
        Transform[] allThings = EntityContainer.GetComponentsInChildren<Transform>();
        // GetComponentsInChildren includes the container's own Transform and every nested child,
        // so the container is skipped and stays alive for the next run.
        foreach (Transform child in allThings) {
            if (child != EntityContainer.transform) {
                Destroy(child.gameObject);
            }
        }

        // Reset ends in the shop with the player reset a second time and frozen, so nothing moves
        // until StartGame.
        GameCamera.Instance.SetOffsetToShop();
        UIManager.Instance.OpenShop();
        player.Reset();
        player.Freeze();

        IsPlaying = false;
    }

    public void StartGame()
    {
        GameCamera.Instance.SetOffsetToDefault();
        player.transform.position = playerSpawnTransform.position;
        player.Reset();
        UIManager.Instance.Reset();
        UIManager.Instance.ShowGameHUD();
        _gold = 0;
        IsPlaying = true;
    }

    public void SpawnCoins(Vector3 position, bool fromChest = false)
    {
        int coinsToSpawn = 4;
        if (_currentDepth > 30)     { coinsToSpawn = 6; }
        if (_currentDepth > 60)     { coinsToSpawn = 8; }
        if (_currentDepth > 120)    { coinsToSpawn = 10; }
        if (_currentDepth > 300)    { coinsToSpawn = 12; }
        if (_currentDepth > 1000)   { coinsToSpawn = 14; }
        if (_currentDepth > 10000)  { coinsToSpawn = 25; }

        coinsToSpawn += GameStatsManager.BonusGold.currentValue;

        // Chest drops use the depth table plus the BonusGold upgrade. Any other drop replaces that
        // total with a random 1 to 3 coins, because the upper bound of the integer Random.Range is
        // exclusive.
        if (fromChest == false) {
            coinsToSpawn = Random.Range(1, 4);
        }

        for(int i = 0; i < coinsToSpawn; i++) {
            // A tiny random offset in the xy plane keeps the coins from spawning exactly on top of
            // each other.
            Vector3 randOffset = Random.insideUnitSphere * 0.01f;
            randOffset.z = 0;
            Instantiate(PrefabLibrary.Instance.coinPrefab, position + randOffset, Quaternion.identity, EntityContainer.transform);
        }
    }

    public void CoinCollected()
    {
        _gold++;
    }

}
