/*
 * Moves a projectile each frame by its set velocity in local space and removes it after four
 * seconds; HitSomething spawns death particles at its position and removes it at once.
 */
using UnityEngine;

public class Projectile : MonoBehaviour
{
    private Vector3 velocity;
    private float lifetime = 4f;

    public void SetVelocity(Vector3 newVelocity) {
        this.velocity = newVelocity;
    }

    void Update ()
    {
        transform.Translate (velocity * Time.deltaTime);
        lifetime -= Time.deltaTime;
        if (lifetime <= 0) {
            Destroy (this.gameObject);
        }
    }

    public void HitSomething() {
        Instantiate (PrefabLibrary.Instance.projectileDeathParticles, this.transform.position, Quaternion.identity);
        Destroy (this.gameObject);
    }
}
