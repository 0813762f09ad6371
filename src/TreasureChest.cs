/*
 * Lets a chest take damage from player-attack triggers, spawning coins and destroying itself once
 * health reaches zero, otherwise briefly flashing red. While a flash runs, the gettingHit flag
 * makes further hits do nothing.
 */
using System.Collections;
using UnityEngine;

public class TreasureChest : MonoBehaviour
{
    /// <summary>
    /// With a damage stat of 2, health goes 5, 3, 1, then -1, so the third hit breaks the chest.
    /// </summary>
    private float health = 5f;
    private bool gettingHit;
    private SpriteRenderer spriteRenderer;
    
    void Start()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
    }
    
    void OnTriggerEnter2D(Collider2D collider)
    {
        if (collider.gameObject.layer != LayerMask.NameToLayer("PlayerAttack")) return;

        if (!gettingHit)
        {
            // Reduce health by player's damage stat
            health -= GameStatsManager.Damage.currentValue;
            
            if (health <= 0)
            {
                // Chest is destroyed, spawn coins
                GameManager.Instance.SpawnCoins(transform.position, true);
                Destroy(gameObject);
            }
            else
            {
                // Chest gets hit but isn't destroyed
                StartCoroutine(GetHitCoroutine(collider.gameObject));
            }
        }
    }
    
    protected IEnumerator GetHitCoroutine(GameObject hitter)
    {
        gettingHit = true;
        float moveTime = 0.2f;
        float t = 0.0f;
        while(moveTime > 0.0f)
        {
            moveTime -= Time.deltaTime;
            // The amount starts at 1 (fully red) and falls as t climbs by about 1 per 0.2 seconds,
            // fading back to white.
            SetFlashAmount(1 - t);
            t += Time.deltaTime / 0.2f;

            yield return new WaitForFixedUpdate();
        }

        SetFlashAmount(0.0f);

        gettingHit = false;
    }
    
    protected void SetFlashAmount(float amount)
    {
        spriteRenderer.color = Color.Lerp(Color.white, Color.red, amount);
    }
}
