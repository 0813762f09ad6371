/*
 * Gives a level tile a type that sets its sprite and how many hits it takes. In the editor, Update
 * keeps the sprite in step with the type using the TileLibrary singleton. In play, a trigger
 * contact from an object on the EnemyAttack or PlayerAttack layer costs sand and stone one health,
 * while walls ignore it. When health reaches zero, the tile spawns the particle prefab for its
 * type and removes itself.
 */
using UnityEngine;

[ExecuteInEditMode]
public class Tile : MonoBehaviour
{
    public TileType tileType;

    public enum TileType
    {
        Wall,
        Sand,
        Stone
    }

    private int maxHealth = 1;
    private int health = 1;

    private SpriteRenderer spriteRenderer;

    void Start ()
    {
        spriteRenderer = GetComponent<SpriteRenderer> ();
        // Stone starts with two health so it survives one hit; sand keeps the default of one and
        // breaks on its first hit.
        if (tileType == TileType.Stone) {
            health = 2;
        }
    }

    void Update ()
    {
        // With ExecuteInEditMode this also runs in the editor, and only that case is handled here.
        if (!Application.isPlaying) {
            // The library singleton may not exist yet in edit mode, so the sprite sync waits until
            // it does.
            if (TileLibrary.Instance == null) {
                return;
            }
            // Start may not have run in edit mode, so the renderer is fetched on demand.
            if (spriteRenderer == null) {
                spriteRenderer = GetComponent<SpriteRenderer> ();
            }

            //Update tile sprite in editor
            if (tileType == TileType.Wall && spriteRenderer.sprite != TileLibrary.Instance.wallSprite) {
                //If tileType is wall and not using wall sprite
                spriteRenderer.sprite = TileLibrary.Instance.wallSprite;
            }
            if (tileType == TileType.Sand && spriteRenderer.sprite != TileLibrary.Instance.sandSprite) {
                //If tileType is sand and not sand sprite
                spriteRenderer.sprite = TileLibrary.Instance.sandSprite;
            }
            if (tileType == TileType.Stone && spriteRenderer.sprite != TileLibrary.Instance.stoneSprite) {
                //If tileType is Stone and not stone sprite
                spriteRenderer.sprite = TileLibrary.Instance.stoneSprite;
            }
        }
    }

    void OnTriggerEnter2D (Collider2D collider)
    {
        if (collider.gameObject.layer != LayerMask.NameToLayer ("EnemyAttack") &&
            collider.gameObject.layer != LayerMask.NameToLayer ("PlayerAttack")) {
            return;
        }

        //Attack tile
        if(tileType != TileType.Wall) {
            // Example: stone drops from 2 to 1 and shows the damaged sprite; the next hit takes it
            // to 0 and destroys it.
            health--;
            if(health <= 0) {
                //Tile is destroyed
                if (tileType == TileType.Sand) {
                    Instantiate (PrefabLibrary.Instance.sandDeathPartcle, this.transform.position, Quaternion.identity);
                }
                if (tileType == TileType.Stone) {
                    Instantiate (PrefabLibrary.Instance.stoneDeathPartcle, this.transform.position, Quaternion.identity);
                }
                Destroy(this.gameObject);
            } else {
                if(tileType == TileType.Stone) {
                    spriteRenderer.sprite = TileLibrary.Instance.stoneDamagedSprite;
                }
            }
        }
    }
}
