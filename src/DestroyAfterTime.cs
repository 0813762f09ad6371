/*
 * Counts lifetime down by frame time and destroys the GameObject at zero.
 */
using UnityEngine;

public class DestroyAfterTime : MonoBehaviour
{
    public float lifetime = 1f;

    void Update()
    {
        lifetime -= Time.deltaTime;

        if (lifetime <= 0) {
            Destroy(gameObject);
        }
    }
}
