/*
 * Turns input actions into player movement, jumps and directional slash attacks, and handles
 * pickups, damage and death. Input callbacks only store values or start actions. FixedUpdate moves
 * the player from the stored input unless an attack coroutine is running, which turns off gravity
 * and moves the player along the chosen attack's curves. Reset reloads health, speed, jump
 * strength and extra jumps from the upgrade stats. A lethal hit slows time and shows the game-over
 * screen after one real second.
 */
using UnityEngine.InputSystem;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerControl : BaseControl
{
    [SerializeField] GameObject slashUp;
    [SerializeField] GameObject slashDown;
    [SerializeField] GameObject slashLeft;
    [SerializeField] GameObject slashRight;
    [SerializeField] Animator animator;

    /// <summary>
    /// Neutral means no attack matched the input, and None is only the starting value.
    /// </summary>
    private enum AttackType { Neutral,  Up, DownAir, DownGround, LeftAir, RightAir, LeftGround, RightGround, None}
    private AttackType attackType = AttackType.None;

    PlayerInputActions inputActions;
    /// <summary>
    /// Jump speed requested by the last press. The next FixedUpdate passes it to Move and then
    /// clears it.
    /// </summary>
    private float jumpInput = 0f;
    private bool attacking = false;
    private Vector2 moveInput = Vector2.zero;
    public float jumpSpeed = 1500f;

    /// <summary>
    /// Per-attack settings edited in the inspector. Each curve is sampled over the attack's
    /// normalized time and scaled by attackMoveSpeed.
    /// </summary>
    [System.Serializable]
    class AttackAnimations
    {
        public AttackData airAttack;
        public AttackData groundAttack;
        public AttackData upAttack;
        public AttackData downAttack;
        public AttackData downGroundAttack;
    }

    [System.Serializable]
    class AttackData
    {
        public AnimationCurve moveSpeedX;
        public AnimationCurve moveSpeedY;
        public float attackDuration = 0.25f;
        public float attackMoveSpeed = 300f;
    }
    [SerializeField] AttackAnimations animations;

    void Awake()
    {
        inputActions = new PlayerInputActions();
        // Move stores the latest input vector and resets to zero on release. Jump and Attack act
        // at once when performed.
        inputActions.Gameplay.Move.performed += ctx => moveInput = ctx.ReadValue<Vector2>();
        inputActions.Gameplay.Move.canceled += ctx => moveInput= Vector2.zero;
        inputActions.Gameplay.Jump.performed += ctx => Jump();
        inputActions.Gameplay.Attack.performed += ctx => Attack();
    }

    /// <summary>
    /// The Gameplay map is enabled and disabled together with the component, so input stops while
    /// the component is disabled.
    /// </summary>
    void OnEnable()
    {
        inputActions.Gameplay.Enable();
    }

    void OnDisable()
    {
        inputActions.Gameplay.Disable();
    }

    public override void Reset()
    {
        deathCoroutineStarted = false;
        base.Reset();
        // Health comes from the PlayerHealth upgrade, so it is 3 before any upgrade.
        maxHealth = GameStatsManager.PlayerHealth.currentValue;
        health = maxHealth;
        controller.EnableGravity();
        moveSpeed = GameStatsManager.MoveSpeed.currentValue;
        jumpSpeed = GameStatsManager.JumpHeight.currentValue;
        // One jump plus one per DoubleJump level, so 2 after that upgrade.
        controller.SetMaxJumps(1 + GameStatsManager.DoubleJump.currentValue);
        startingColor = Color.white;
        SetRedFlashAmount(0);
        animator.SetBool("moving", false);
        animator.SetBool("grounded", true);
    }

    public void Freeze()
    {
        frozen = true;
        controller.DisableGravity();
    }

    void Update()
    {
        bool playerSetFacing = false;
        // Facing and animations do not change while dead or frozen. Facing flips only when the
        // horizontal input is non-zero.
        if (dead || frozen) { return; }

        if (moveInput.x > 0) { controller.SetFacing(true); playerSetFacing = true; }
        if (moveInput.x < 0) { controller.SetFacing(false); playerSetFacing = true; }

        // play moving animation only if player is going left or right on the ground
        if (playerSetFacing && controller.Grounded) {
            animator.SetBool("moving", true);
        } else {
            animator.SetBool("moving", false);
        }
        animator.SetBool("grounded", controller.Grounded);
    }

    void Jump()
    {
        // The UI is told about the press even when the player is dead or frozen. The guard below
        // only blocks the jump itself.
        UIManager.Instance.JumpButtonPressed();

        if (dead || frozen) { return; }
        // Presses during an attack are dropped, not queued.
        if (attacking == false) {
            jumpInput = jumpSpeed;
            AudioManager.Instance.PlayClip(AudioManager.Instance.jumpClip);
        }
    }

    void Attack()
    {
        if (dead || frozen) { return; }
        if (attacking == false) {

            // determine attack they chose
            attackType = AttackType.Neutral;
            // The first matching branch wins: sideways in the air, then down on the ground, down
            // in the air, up, then the facing direction on the ground. In the air with the stick
            // within 0.5 of centre nothing matches, so no attack starts. Grounded, facing left,
            // with no input gives LeftGround.
            if (moveInput.x > 0.5 && !controller.Grounded) { attackType = AttackType.RightAir; }
            else if (moveInput.x < -0.5 && !controller.Grounded) { attackType = AttackType.LeftAir; } 
            else if (moveInput.y < -0.5f && controller.Grounded) { attackType = AttackType.DownGround; }
            else if (moveInput.y < -0.5f) { attackType = AttackType.DownAir; }
            else if (moveInput.y > 0.5f) { attackType = AttackType.Up; }
            else if (controller.FacingRight && controller.Grounded) { attackType = AttackType.RightGround; }
            else if (!controller.FacingRight && controller.Grounded) { attackType = AttackType.LeftGround; }


            if (attackType != AttackType.Neutral) {
                StartCoroutine(AttackCoroutine());
            }
        }
    }

    IEnumerator AttackCoroutine()
    {
        // enable attack objects & determine animation
        attacking = true;
        float attackHorizontal = 1f;
        float attackVertical = 1f;
        float animDuration = 1f;
        AttackData attackData = animations.groundAttack;
        float attackMoveSpeed = 100f;

        if (attackType == AttackType.Up) {
            // The up slash moves only half as far vertically as its curve gives.
            attackVertical = 0.5f;
            slashUp.SetActive(true);
            attackData = animations.upAttack;
            animator.SetTrigger("attackup");
        }
        if (attackType == AttackType.DownAir) {
            attackVertical = -1f;
            slashDown.SetActive(true);
            attackData = animations.downAttack;
            animator.SetTrigger("attackdown");
        }
        if (attackType == AttackType.DownGround) {
            attackVertical = -1f;
            slashDown.SetActive(true);
            attackData = animations.downGroundAttack;
            animator.SetTrigger("attackdown");
        }
        if (attackType == AttackType.LeftAir) {
            attackHorizontal = -1f;
            slashLeft.SetActive(true);
            attackData = animations.airAttack;
            animator.SetTrigger("attackside");
        }
        if (attackType == AttackType.RightAir) {
            attackHorizontal = 1f;
            slashRight.SetActive(true);
            attackData = animations.airAttack;
            animator.SetTrigger("attackside");
        }
        if (attackType == AttackType.LeftGround) {
            attackHorizontal = -1f;
            slashLeft.SetActive(true);
            attackData = animations.groundAttack;
            animator.SetTrigger("attackside");
        }
        if (attackType == AttackType.RightGround) {
            attackHorizontal = 1f;
            slashRight.SetActive(true);
            attackData = animations.groundAttack;
            animator.SetTrigger("attackside");
        }

        AnimationCurve moveXCurve = attackData.moveSpeedX;
        AnimationCurve moveYCurve = attackData.moveSpeedY;
        animDuration = attackData.attackDuration;
        attackMoveSpeed = attackData.attackMoveSpeed;

        // play attack animation
        controller.DisableGravity();
        AudioManager.Instance.PlayClip(AudioManager.Instance.slashClip);

        // t runs from 0 to 1 over attackDuration seconds of fixed steps. Velocity is cleared each
        // step, so movement comes only from the curve value times attackMoveSpeed. For example, a
        // curve value of 0.5 with speed 300 moves 150 units per second.
        float t = 0;
        while(t < 1f) {
            float currentMoveSpeedX = moveXCurve.Evaluate(t) * attackMoveSpeed;
            float currentMoveSpeedY = moveYCurve.Evaluate(t) * attackMoveSpeed;
            controller.SetVelocity(Vector3.zero);
            controller.Move(attackHorizontal * currentMoveSpeedX * Time.fixedDeltaTime, attackVertical * currentMoveSpeedY * Time.fixedDeltaTime);

            // move a little too
            controller.Move(moveInput.x * moveSpeed * Time.fixedDeltaTime * 0.15f, moveInput.y * moveSpeed * Time.fixedDeltaTime * 0.15f);

            t += Time.fixedDeltaTime / animDuration;
            yield return new WaitForFixedUpdate();
        }

        // disable attack objects
        controller.EnableGravity();
        // All four slash objects are turned off whichever one was used, and FixedUpdate resumes
        // normal movement once attacking is false.
        slashUp.SetActive(false);
        slashDown.SetActive(false);
        slashLeft.SetActive(false);
        slashRight.SetActive(false);
        attacking = false;
    }

    private void FixedUpdate()
    {
        if (attacking || dead || frozen) { return; }

        // move player horizontally
        controller.Move(moveInput.x * moveSpeed * Time.fixedDeltaTime, 0, jumpInput);
        // Clearing the value makes each press a single-step impulse.
        jumpInput = 0;

    }


    void OnTriggerEnter2D(Collider2D collider)
    {
        if (collider.gameObject.layer == LayerMask.NameToLayer("Pickup")) {
            Coin coin = collider.gameObject.GetComponent<Coin>();
            if (coin != null) {
                coin.Collect();
            }
        }

        if (collider.gameObject.layer == LayerMask.NameToLayer("EnemyAttack")) {
            if (gettingHit == false && dead == false) {
                AudioManager.Instance.PlayClip(AudioManager.Instance.playerHurtClip);
                // Touching the object named DeathSpikes costs 101 health, which kills even at the
                // highest PlayerHealth level of 16.
                if (collider.gameObject.name == "DeathSpikes") {
                    health -= 100;
                }
                health -= 1;
                if (health <= 0) {
                    dead = true;
                    SetRedFlashAmount(1f);
                    // dead is already set, so later triggers and input are ignored. The flag stops
                    // the death sequence from starting twice, and Reset clears it.
                    if (deathCoroutineStarted == false) {
                        StartCoroutine(DeathCoroutine());
                    }
                    
                } else {
                    StartCoroutine(GetHitCoroutine(collider.gameObject));
                }
                UIManager.Instance.UpdateHealth();
            }
        }
    }

    bool deathCoroutineStarted = false;

    IEnumerator DeathCoroutine()
    {
        deathCoroutineStarted = true;
        AudioManager.Instance.PlayClip(AudioManager.Instance.playerDeathClip);
        AudioManager.Instance.SetMusicVolume(0.2f);
        Time.timeScale = 0.1f;
        // Time runs at a tenth of normal speed, so the wait uses real time to last one second
        // rather than ten.
        yield return new WaitForSecondsRealtime(1f);
        GameManager.Instance.IsPlaying = false;
        UIManager.Instance.ShowGameOverScreen();
        yield return new WaitForEndOfFrame();
    }

}
