/*
 * Drives one enemy's behaviour on each physics step. A line cast toward the player switches it
 * between wandering a platform and following the player. Staying within attack range for more than
 * a quarter second starts an attack coroutine, chosen by the serialized preset. Update counts down
 * the attack cooldown and caches the distance to the player that FixedUpdate uses. While a
 * coroutine runs, inCoroutine blocks new attacks and keeps the chase speed from overwriting the
 * coroutine's own speed. Player-attack triggers subtract damage, and at zero health the enemy
 * drops coins and is destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EnemyControl : BaseControl
{
    /// <summary>
    /// Only the basic preset's coroutine sets Attack. The sight check never changes it, and
    /// FixedUpdate moves the enemy neither by wandering nor by following in that state, so only the
    /// lunge moves it until the coroutine sets Wander.
    /// </summary>
    private enum EnemyState { Wander, Follow, Attack }
    private EnemyState state = EnemyState.Wander;

    private enum EnemyDirection { Left, Right }
    EnemyDirection moveDirection = EnemyDirection.Right;

    private enum EnemyPreset { Basic, FloatingExplodey, Shooter }
    [SerializeField] EnemyPreset enemyPreset = EnemyPreset.Basic;

    [SerializeField] GameObject slashLeft;
    [SerializeField] GameObject slashRight;

    [SerializeField] private LayerMask seePlayerMask;

    Vector2 moveInput = Vector2.zero;
    /// <summary>
    /// FixedUpdate lowers this every step and each direction flip resets it to 0.5 seconds, so the
    /// enemy cannot turn back and forth on every step while it stands at an edge.
    /// </summary>
    float directionSwitchCooldown = 0.5f;

    [SerializeField] float chaseMoveSpeed = 20f;

    /// <summary>
    /// The cooldown is reset to this after each attack and after each hit the enemy takes. Start
    /// raises it to 3 seconds for the shooter.
    /// </summary>
    float attackCooldownDefault = 1f;
    float attackCooldown = 1f;

    float attackDistance = 2f;

    bool inCoroutine = false;

    /// <summary>
    /// Adds up fixed-step time spent in range while following. It is only zeroed when the state is
    /// not Follow, so stepping out of range without losing sight keeps the total.
    /// </summary>
    private float timeWithinRangeOfPlayer = 0f;
    private float originalMoveSpeed = 0f;
    private float distToHero = 0f;

    protected override void Start()
    {
        // Saved before anything changes it, so the wander speed can be restored whenever the enemy
        // stops following.
        originalMoveSpeed = moveSpeed;

        if (enemyPreset == EnemyPreset.Basic) {
        attackDistance = 2f;
        } else if (enemyPreset == EnemyPreset.FloatingExplodey) {
            attackDistance = 3f;
        } else if (enemyPreset == EnemyPreset.Shooter) {
            attackDistance = 6f;
            attackCooldownDefault = 3f;
        }

        base.Start();
    }

    void Update()
    {
        if (attackCooldown > 0f)
        {
            attackCooldown -= Time.deltaTime;
        }

        // remove enemies that are far away from the player
        distToHero = Vector3.Distance(transform.position, GameManager.Instance.player.transform.position);
        // The cached distance is also read by FixedUpdate's range checks. For example, an enemy 51
        // units from the player is destroyed on this Update.
        if (distToHero > 50f) {
            Destroy(gameObject);
        }
    }

    private void FixedUpdate()
    {
        // While gettingHit is set, the enemy neither checks sight, changes state nor moves.
        if (gettingHit) { return; }

        // See if we can see the player.
        Vector3 heroDirection = (GameManager.Instance.player.transform.position - transform.position).normalized;
        // The linecast returns the first collider on seePlayerMask between the enemy and the
        // player. The player counts as seen only if that first hit is the player object, so a wall
        // in the mask blocks sight. If nothing is hit, the state stays as it was.
        RaycastHit2D hit = Physics2D.Linecast(transform.position, GameManager.Instance.player.transform.position, seePlayerMask);
        if (hit.collider != null) {
            if (hit.collider.gameObject == GameManager.Instance.player.gameObject) {
                Debug.DrawLine(transform.position, hit.point, Color.green);
                // Only Wander and Follow swap here, so an Attack state set by a coroutine is not
                // ended by sight changes.
                if (state == EnemyState.Wander) {
                    state = EnemyState.Follow;
                }
            } else {
                Debug.DrawLine(transform.position, hit.point, Color.red);
                if (state == EnemyState.Follow) {
                    state = EnemyState.Wander;
                }
            }
        }

        // The shooter follows within 10 units even when the line cast is blocked, so it can still
        // reach its 6-unit attack range.
        if (enemyPreset == EnemyPreset.Shooter && distToHero < 10f) {
            state = EnemyState.Follow;
        }

        // If we do see the player we follow them.
        if (state == EnemyState.Follow) {
            // an attack coroutine keeps its own speed.
            if (!inCoroutine) { moveSpeed = chaseMoveSpeed; }

            // With a 0.02 second fixed step, the total passes 0.25 on the 13th step in range. From
            // then on Attack is tried every step, and its own cooldown and inCoroutine checks
            // decide whether anything starts.
            if (distToHero <= attackDistance) {
                timeWithinRangeOfPlayer += Time.fixedDeltaTime;
                if (timeWithinRangeOfPlayer > 0.25f) {
                    Attack();
                }
            }
        } else {
            // Restores the wander speed and zeroes the range timer whenever the enemy is not
            // following, including during the basic preset's Attack state.
            timeWithinRangeOfPlayer = 0f;
            moveSpeed = originalMoveSpeed;
        }

        // if we cant see the player, we walk back and forth on  a platform and turn back around if theres a gap ahead.
        moveInput = Vector2.zero;
        if (state == EnemyState.Wander ) {
            if (moveDirection == EnemyDirection.Right) {
                moveInput.x = 1f;
                // Turns when a wall is closer than 1 unit or the edge ahead has no tile, but only
                // once directionSwitchCooldown has run out.
                if ((controller.RaycastRightDist < 1f || controller.RightEdgeHasTile == false) && directionSwitchCooldown <= 0f) {
                    moveDirection = EnemyDirection.Left;
                    directionSwitchCooldown = 0.5f;
                }
            } else if (moveDirection == EnemyDirection.Left) {
                moveInput.x = -1f;
                if (controller.RaycastLeftDist < 1f || controller.LeftEdgeHasTile == false) {
                    if (directionSwitchCooldown <= 0f) {
                        moveDirection = EnemyDirection.Right;
                        directionSwitchCooldown = 0.5f;
                    }
                }
            }
        }

        // Move towards the player if we can see him.
        if (state == EnemyState.Follow) {
            // The direction is normalized, so following moves at full moveSpeed whatever the
            // distance. The floating preset keeps the vertical part and flies toward the player,
            // while the other presets move only horizontally.
            moveInput = heroDirection;

            if (enemyPreset != EnemyPreset.FloatingExplodey) {
                moveInput.y = 0f;
            }
        }

        // handle left/right facing
        if (enemyPreset == EnemyPreset.Basic) {
            // Only the basic preset turns to match its horizontal input. The other presets keep
            // their facing.
            if (moveInput.x > 0) { controller.SetFacing(true); }
            if (moveInput.x < 0) { controller.SetFacing(false); }
        }

        // the flying enemy keeps no velocity between steps, he only moves by his input.
        if (enemyPreset == EnemyPreset.FloatingExplodey) {
            // Clearing velocity every step means the floating enemy moves only by the displacement
            // passed to Move below.
            controller.SetVelocity(Vector3.zero);
        }

        // Displacement per step is input times speed times the fixed step. For example, chasing at
        // speed 20 with a 0.02 second step moves 0.4 units.
        controller.Move(moveInput.x * moveSpeed * Time.fixedDeltaTime, moveInput.y * moveSpeed * Time.fixedDeltaTime);
        directionSwitchCooldown -= Time.fixedDeltaTime;
    }

    void OnTriggerEnter2D(Collider2D collider)
    {
        // Only colliders on the PlayerAttack layer deal damage, and only while neither gettingHit
        // nor dead is set.
        if (collider.gameObject.layer == LayerMask.NameToLayer("PlayerAttack")) {
            if (gettingHit == false && dead == false) {

                // The hit effect appears a tenth of the way from the enemy toward the player.
                Vector3 middlePoint = Vector3.Lerp(transform.position, GameManager.Instance.player.transform.position, 0.1f);
                Instantiate(PrefabLibrary.Instance.kapowPrefab, middlePoint, Quaternion.identity);

                // Damage comes from the shared upgrade value: 1 before any upgrade, and 2 after
                // the single Damage level.
                health -= GameStatsManager.Damage.currentValue;
                if (health <= 0)
                {
                    GameManager.Instance.SpawnCoins(transform.position);
                    AudioManager.Instance.PlayClip(AudioManager.Instance.enemyDeathClip);
                    Instantiate(PrefabLibrary.Instance.enemyDeathParticles, transform.position, Quaternion.identity);
                    Destroy(gameObject);
                }
                else
                {
                    StartCoroutine(GetHitCoroutine(collider.gameObject));
                }
                // Taking a hit restarts the cooldown, which delays the enemy's next attack by
                // attackCooldownDefault.
                attackCooldown = attackCooldownDefault;
                AudioManager.Instance.PlayClip(AudioManager.Instance.enemyHurtClip);
            }
        }
    }

    void Attack()
    {
        // Nothing starts while another attack coroutine runs or while the cooldown is above zero.
        if (inCoroutine == false && attackCooldown <= 0f) {
            if (enemyPreset == EnemyPreset.Basic) {
                StartCoroutine(BasicAttackCoroutine());
            } else if (enemyPreset == EnemyPreset.FloatingExplodey) {
                StartCoroutine(ExplodeyAttackCoroutine());
            } else if (enemyPreset == EnemyPreset.Shooter) {
                StartCoroutine(ShooterAttackCoroutine());
            }
        }
    }

    IEnumerator BasicAttackCoroutine()
    {
        // turn on attack stuff.
        inCoroutine = true;
        // In the Attack state FixedUpdate applies neither wander nor follow input, so only the
        // lunge below moves the enemy.
        state = EnemyState.Attack;
        float attackHorizontal = 0f;
        float attackVertical = 0f;
        float animDuration = 0.25f;
        if (GameManager.Instance.player.transform.position.x > transform.position.x) {
            attackHorizontal = 1;
            slashRight.SetActive(true);
            controller.SetFacing(true);
        } else  {
            attackHorizontal = -1f;
            slashLeft.SetActive(true);
            controller.SetFacing(false);
        }

        // play attack animation
        float currentMoveSpeedX = moveSpeed * 10f;
        float currentMoveSpeedY = 0;

        // The lunge starts at ten times the current speed and lasts 0.25 seconds of fixed steps,
        // because t grows by fixedDeltaTime / 0.25 each step. The per-step speed drop of
        // fixedDeltaTime is small next to that starting value.
        float t = 0;
        while (t < 1f) {
            controller.SetVelocity(Vector3.zero);
            controller.Move(attackHorizontal * currentMoveSpeedX * Time.fixedDeltaTime, attackVertical * currentMoveSpeedY * Time.fixedDeltaTime);
            currentMoveSpeedX = Mathf.Max(0f, currentMoveSpeedX - (Time.fixedDeltaTime * 1f));
        
            t += Time.fixedDeltaTime / animDuration;
            yield return new WaitForFixedUpdate();
        }

        // turn off attack stuff.
        slashRight.SetActive(false);
        slashLeft.SetActive(false);
        // Ending in Wander lets the next sight check switch back to Follow. The cooldown restarts
        // only now, after the lunge.
        state = EnemyState.Wander;
        inCoroutine = false;
        attackCooldown = attackCooldownDefault;
    }

    IEnumerator ExplodeyAttackCoroutine()
    {
        inCoroutine = true;

        // make him faster
        moveSpeed *= 2.5f;

        // blink blink
        float blinkTime = 0.5f;
        float blinkFrequency = 30f;
        float t = 0;
        // The loop lasts about blinkTime seconds of frames. Because the frequency grows every
        // frame, the sine pulse speeds up until the flash is held fully red.
        while (t < 1f) {
            float pulseValue = (Mathf.Sin(t * blinkFrequency) * 0.5f + 0.5f);
            SetRedFlashAmount(pulseValue);

            blinkFrequency += Time.deltaTime * 20f;
            
            t += Time.deltaTime / blinkTime;
            yield return new WaitForEndOfFrame();
        }
        SetRedFlashAmount(1f);
        yield return new WaitForSeconds(0.125f);

        // death
        AudioManager.Instance.PlayClip(AudioManager.Instance.explosionClip);
        Instantiate(PrefabLibrary.Instance.explosionPrefab, transform.position, Quaternion.identity, transform.parent);
        Destroy(gameObject);

        // turn off attack
        state = EnemyState.Wander;
        attackCooldown = attackCooldownDefault;
        inCoroutine = false;
    }

    /// <summary>
    /// Like the floating preset, this one speeds up and keeps following while it blinks, here in
    /// cyan for a quarter second. It then clears the flash and fires one projectile.
    /// </summary>
    IEnumerator ShooterAttackCoroutine()
    {
        inCoroutine = true;

        // make him faster
        moveSpeed *= 2.5f;

        // blink blink
        float blinkTime = 0.25f;
        float blinkFrequency = 20f;
        float t = 0;
        while (t < 1f) {
            float pulseValue = (Mathf.Sin(t * blinkFrequency) * 0.5f + 0.5f);
            SetFlashAmount(pulseValue, Color.cyan);

            blinkFrequency += Time.deltaTime * 20f;
            
            t += Time.deltaTime / blinkTime;
            yield return new WaitForEndOfFrame();
        }
        SetFlashAmount(1f, Color.cyan);
        yield return new WaitForSeconds(0.125f);
        SetFlashAmount(0f, Color.cyan);

        // fire the projectile
        Projectile projectile = Instantiate(PrefabLibrary.Instance.enemyProjectilePrefab, transform.position, Quaternion.identity, GameManager.Instance.EntityContainer.transform).GetComponent<Projectile>();
        // The shot aims at the player's current position, is turned by a random angle of up to 10
        // degrees either way around the z axis, and gets a random speed between 2 and 4.
        Vector3 projectileVelocity = (GameManager.Instance.player.transform.position - transform.position).normalized;
        projectileVelocity = Quaternion.Euler(0, 0, UnityEngine.Random.Range(-10f, 10f)) * projectileVelocity;
        projectile.SetVelocity(projectileVelocity * UnityEngine.Random.Range(2f, 4f));

        // turn off attack
        state = EnemyState.Wander;
        // The shooter's 3 second cooldown starts here. Once inCoroutine is false, the next
        // following step replaces the raised moveSpeed with the chase speed.
        attackCooldown = attackCooldownDefault;
        inCoroutine = false;
    }

}
