/*
 * A dropped coin flies off at a random velocity and becomes collectible after a random 0.5 to 1
 * second delay, enabling its trigger and Pickup layer. Collecting counts the coin, plays a random
 * pickup sound and destroys it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Coin : MonoBehaviour
{
    public Collider2D triggerCollider;
    private float timeTillCollectible = 1f;
    private bool collectible = false;

    private Rigidbody2D rigidbody;

    private void Start() {
        timeTillCollectible = Random.Range(0.5f, 1f);
        triggerCollider.enabled = false;

        rigidbody = GetComponent<Rigidbody2D>();
        Vector2 randomVel = Random.insideUnitCircle * 20;
        rigidbody.velocity = randomVel;
    }

    void Update() {
        if (timeTillCollectible > 0) {
            timeTillCollectible -= Time.deltaTime;
        }
        // Runs every frame after the countdown ends.
        if (timeTillCollectible <= 0) {
            collectible = true;
            triggerCollider.enabled = true;
            gameObject.layer = LayerMask.NameToLayer("Pickup");
        }
    }

    public void Collect() {
        GameManager.Instance.CoinCollected();

        AudioManager.Instance.PlayRandomClip(AudioManager.Instance.pickupClips);

        Destroy(gameObject);
    }
}
