using System.Collections.Generic;
using UnityEngine;

//A WorldChunk is a prefab portion of the world that is a set size.
//The idea is to stitch together multiple chunks to form the whole world
public class WorldChunk : MonoBehaviour
{
    Vector2 size = Vector2.zero;
    Vector2 min = Vector2.positiveInfinity;
    Vector2 max = Vector2.negativeInfinity;

    private Tile[] tiles;

    void Start ()
    {
    }

    //FlipHorizontally flips the whole chunk. We use this feature to make the game feel less repetitive
    public void FlipHorizontally() {

        //Update X scale and offset to flip horizontally
        this.transform.localScale = new Vector3 (-1, 1, 1);
        this.transform.Translate (10, 0, 0);

        SpriteRenderer[] spriteRenderers = this.GetComponentsInChildren<SpriteRenderer> ();
        foreach(SpriteRenderer s in spriteRenderers) {
            s.flipX = true;
        }
    }

    public Vector2 GetDimensions() {
        if (size != Vector2.zero) {
            return size;
        }

        if (tiles == null || tiles.Length == 0) {
            tiles = GetComponentsInChildren<Tile> ();
        }

        size = Vector2.zero;
        foreach (Tile t in tiles) {
            min.x = Mathf.Min (min.x, t.transform.position.x);
            min.y = Mathf.Min (min.y, t.transform.position.y);

            max.x = Mathf.Max (max.x, t.transform.position.x);
            max.y = Mathf.Max (max.y, t.transform.position.y);
        }

        size = (max - min) + Vector2.one;
        return size;
    }

    public void SpawnStuff(WorldGenerator gen) {
        //SpawnPoints tell us where to spawn enemies and treasure
        SpawnPoint[] spawnPoints = this.GetComponentsInChildren<SpawnPoint> ();
        foreach(SpawnPoint sp in spawnPoints) {
            if (sp == null) {
                continue;
            }

            List<GameObject> prefabOptions = new List<GameObject> ();
            prefabOptions.Add (gen.EnemyPrefabLibrary.basicEnemy);
            prefabOptions.Add (gen.EnemyPrefabLibrary.floatingExplodeyEnemy);
            prefabOptions.Add (gen.EnemyPrefabLibrary.shooterEnemy);
            GameObject spawn = prefabOptions [Random.Range(0, prefabOptions.Count)];

            if(Random.Range(0f, 1f) <= 0.15f) {
                spawn = gen.TreasurePrefab;
            }
            
            Instantiate (spawn, sp.transform.position, Quaternion.identity, GameManager.Instance.EntityContainer.transform);
        }
    }
}
