/*
 * Builds an endless downward world from random chunk prefabs, placing each new chunk directly
 * below the last as the camera descends. Chunks more than 40 units above the camera are destroyed,
 * and each new chunk is flipped horizontally about half the time and fills its spawn points. It
 * also moves the death spikes, which never rise, stay at most 10 units above the player and sink
 * slowly during play. Reset restores the spikes, destroys every chunk and loads the first chunk
 * again.
 */
using System.Collections.Generic;
using UnityEngine;

public class WorldGenerator : MonoBehaviour
{
    /// <summary>
    /// Set in Awake by the first instance; a duplicate destroys its own GameObject.
    /// </summary>
    public static WorldGenerator Instance = null;

    [SerializeField]
    private GameObject[] chunkPrefabs;

    [System.Serializable]
    public class EnemyPrefabs {
        public GameObject basicEnemy;
        public GameObject floatingExplodeyEnemy;
        public GameObject shooterEnemy;
    }

    [SerializeField]
    private EnemyPrefabs enemyPrefabs;
    public EnemyPrefabs EnemyPrefabLibrary { get { return enemyPrefabs; } }

    [SerializeField]
    private GameObject treasurePrefab;
    public GameObject TreasurePrefab { get { return treasurePrefab; } }

    [SerializeField]
    private GameObject deathSpikes;
    private float deathSpikeY = 0;
    private Vector3 deathSpikeStartPos = Vector3.zero;

    private GameObject tileContainer; //Parent so we can quickly reset the world

    //Y component is always lower than before. X always stays the same
    private Vector2 nextChunkPos = Vector2.zero; //Where the next chunk should be generated
    private List<WorldChunk> allChunks; //All the current chunks in existence

    void Awake ()
    {
        if (Instance != null) {
            Destroy (this.gameObject);
            return;
        }
        Instance = this;
    }

    void Start ()
    {
        Reset ();
    }

    void Update ()
    {
        // Loads chunks until the next chunk position is more than 10 units below the camera; each
        // load lowers nextChunkPos.y by that chunk's height.
        while (GameCamera.Instance.transform.position.y < nextChunkPos.y + 10) {
            LoadNextChunk ();
        }

        //Delete far away chunks
        List<WorldChunk> chunksToRemove = new List<WorldChunk> ();
        foreach(WorldChunk wc in allChunks) {
            if(wc == null) {
                continue;
            }
            // Positive values mean the chunk is above the camera.
            float distY = wc.transform.position.y - GameCamera.Instance.transform.position.y;
            if (distY > 40) {
                chunksToRemove.Add (wc);
            }
        }
        // Removal happens in a second loop because the list cannot change while the first loop
        // iterates over it.
        foreach(WorldChunk wc in chunksToRemove) {
            allChunks.Remove (wc);
            Destroy (wc.gameObject);
        }

        //Update position of death spikes
        float yPos = Mathf.Min(GameManager.Instance.player.transform.position.y + 10, deathSpikes.transform.position.y);
        // The spikes only move down: with the spikes at y 0 and the player at -30, they jump to
        // -20; with the player at -5 they stay at 0.
        deathSpikes.transform.position = new Vector3 (deathSpikes.transform.position.x, yPos, deathSpikes.transform.position.z);

        //Advance death spikes while the player is actively playing
        if(GameManager.Instance.IsPlaying) {
            // Sinks one unit per second while the game is playing.
            deathSpikes.transform.Translate (0f, -1f * Time.deltaTime, 0f);
        }
        
    }

    private void LoadNextChunk() {
        GameObject pf = chunkPrefabs[Random.Range (0, chunkPrefabs.Length)];
        Vector3 pos = nextChunkPos;
        // Parented to tileContainer so all chunks share one root in the scene.
        WorldChunk newChunk = Instantiate (pf, pos, Quaternion.identity, tileContainer.transform).GetComponent<WorldChunk>();

        if(newChunk == null) {
            Debug.LogError ("Can't find chunk. Uh oh.");
        }

        //Horizontally flip chunk 50% of the time
        
        if(Random.Range(0f, 1f) > 0.5f) {
            newChunk.FlipHorizontally ();
        }
        
        newChunk.SpawnStuff (this);

        allChunks.Add (newChunk);
        Vector2 dims = newChunk.GetDimensions ();
        // The next chunk starts one chunk height lower, measured from this chunk's tile positions.
        nextChunkPos.y -= dims.y;
        
    }

    public void Reset() {
        // The starting spike position is stored the first time, while it is still zero, and
        // restored on every call.
        if (deathSpikeStartPos == Vector3.zero) {
            deathSpikeStartPos = deathSpikes.transform.position;
        }

        deathSpikes.transform.position = deathSpikeStartPos;
        deathSpikeY = deathSpikes.transform.position.y;

        if (tileContainer == null) {
            tileContainer = new GameObject ("Tile Container");
        }
        // Destroys existing chunks and empties the list so the world rebuilds from scratch.
        if(allChunks != null) {
            for(int i=0; i<allChunks.Count; i++) {
                if(allChunks[i] != null) {
                    Destroy (allChunks [i].gameObject);
                }
            }
            allChunks.Clear ();
        }
        if(allChunks == null || allChunks.Count <= 0) {
            allChunks = new List<WorldChunk> ();
        }
        // The first chunk is placed at (-5, 2); Update loads the rest as the camera needs them.
        nextChunkPos = new Vector2 (-5, 2);
        for(int i=0; i<1; i++) {
            LoadNextChunk ();
        }
    }
}
