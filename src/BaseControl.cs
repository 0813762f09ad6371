/*
 * Base for characters that tracks health, hit, death and freeze state and tints the sprite toward
 * a flash color. Being hit runs as a coroutine that pushes the character away from the hitter
 * through the controller, fades a red tint over the hit time and clears gettingHit when done.
 */
using System.Collections;
using UnityEngine;
 
public class BaseControl : MonoBehaviour
{
    public float moveSpeed = 20f;
    public CharacterController2D controller;
    public SpriteRenderer spriteRenderer;
    protected int maxHealth = 3;
    protected int health = 3;
    protected bool gettingHit = false;
    protected bool dead = false;
    protected bool frozen = false;
 
    protected Color startingColor;
 
    public float HealthPercentage {
      // The cast avoids integer division, so 2 of 3 gives about 0.67 instead of 0.
      get { return (float)health / maxHealth; }
    }
    public int Health {
      get { return health; }
    }
    public int MaxHealth {
      get { return maxHealth; }
    }
 
    protected virtual void Start() {
        startingColor = spriteRenderer.color;
    }
 
    public virtual void Reset() {
        startingColor = spriteRenderer.color;
        health = maxHealth;
        dead = false;
        gettingHit = false;
        frozen = false;
        SetRedFlashAmount(0);
    }
 
    protected void SetRedFlashAmount(float amount) {
      SetFlashAmount(amount, Color.red);
    }
 
    protected void SetFlashAmount(float amount, Color flashColor) {
      spriteRenderer.color = Color.Lerp(startingColor, flashColor, amount);
    }
 
    protected IEnumerator GetHitCoroutine(GameObject hitter) {
      gettingHit = true;
     
      Vector2 toHitVec = (transform.position - hitter.transform.position).normalized;
      float moveTime = 0.2f;
      float knockbackSpeed = 35f;
      float curFlash = 0;
      // A projectile hitter halves the hit time, gives no knockback and is told it hit something.
      Projectile proj = hitter.GetComponent<Projectile>();
      if (proj != null) {
        moveTime = moveTime * 0.5f;
        knockbackSpeed = 0;
        proj.HitSomething();
      }
       
      while(moveTime > 0f) {
        moveTime -= Time.deltaTime;
        controller.Move(toHitVec.x * knockbackSpeed * Time.fixedDeltaTime, toHitVec.y * knockbackSpeed * Time.fixedDeltaTime, 0f);
        knockbackSpeed = Mathf.Max(knockbackSpeed - Time.fixedDeltaTime * 50, 0f);
        // Example: starting at 0.2, once moveTime falls to 0.05 curFlash is 0.75 and the red
        // amount 0.25; a projectile hit starts at 0.1, so its red starts near half.
        curFlash = (0.2f - moveTime) / 0.2f;
        SetRedFlashAmount(1 - curFlash);
        yield return new WaitForFixedUpdate();
      }
      // The last loop pass can leave some red, so the tint is cleared exactly.
      SetRedFlashAmount(0);
      gettingHit = false;
    }
}
