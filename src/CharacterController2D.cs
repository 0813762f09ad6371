using System;
using UnityEngine;
using UnityEngine.Events;

public class CharacterController2D : MonoBehaviour
{
    [Range(0, .5f)] [SerializeField] private float movementSmoothing = 0.05f; // How much to smooth out the movement


    [SerializeField] private float gravityScale = 5;
    [SerializeField] private SpriteRenderer spriteRenderer;
    [SerializeField] private LayerMask collisionMask; // A mask determining what is ground to the character
    /// <summary>
    /// Several check points. Any one overlapping a collider in collisionMask counts as grounded.
    /// </summary>
    [SerializeField] private Transform[] groundCheck; // A position marking where to check if the player is grounded.
    [SerializeField] private int totalJumps = 2;
    [SerializeField] private Transform leftEdgeCheck;   // A position marking where to check for ledges
    [SerializeField] private Transform rightEdgeCheck;
    private Vector3 velocity = Vector3.zero;
    private Rigidbody2D rigidbody;

    private bool grounded; // Whether or not the player is grounded.
    private float timeGrounded;
    const float groundedCheckRadius = .2f; // Radius of the overlap circle to determine if grounded
    private bool facingRight = true; // For determining which way the player is currently facing.

    /// <summary>
    /// Zero until the first grounded check fills it, so no jump is possible before landing.
    /// </summary>
    private int jumpsRemaining;
    private float lastJumpTime;

    private float raycastLeftDist;
    private float raycastRightDist;

    private bool leftEdgeHasTile;
    private bool rightEdgeHasTile;

    public LayerMask CollisionMask { get { return collisionMask; } }

    public UnityEvent OnLandEvent;

    public bool Grounded { get { return grounded; } }
    public bool FacingRight { get { return facingRight; } }

    public float RaycastLeftDist { get { return raycastLeftDist; } }
    public float RaycastRightDist { get { return raycastRightDist; } }

    public bool LeftEdgeHasTile { get { return leftEdgeHasTile; } }
    public bool RightEdgeHasTile { get { return rightEdgeHasTile; } }

    private void Awake()
    {
        rigidbody = GetComponent<Rigidbody2D>();
        // The inspector value is applied here. EnableGravity restores this same value.
        rigidbody.gravityScale = gravityScale;
        if (OnLandEvent == null)
            OnLandEvent = new UnityEvent();
    }

    private void Update()
    {

    }

    private void FixedUpdate()
    {
        SetGrounded();
        RaycastLeftAndRight();
        CheckEdges();
    }

    private void SetGrounded()
    {
        bool wasGrounded = grounded;
        grounded = false;

        // The player is grounded if a circlecast to the groundcheck position hits anything designated as ground
        foreach (Transform checker in groundCheck)
        {
            Collider2D[] colliders = Physics2D.OverlapCircleAll(checker.position, groundedCheckRadius, collisionMask);

            for (int i = 0; i < colliders.Length; i++)
            {
                // Skips the character's own collider so it can't ground itself.
                if (colliders[i].gameObject != gameObject)
                {
                    grounded = true;
                    // wasGrounded is set on the first overlapping collider, so a landing fires once.
                    if (!wasGrounded)
                    {
                        wasGrounded = true;
                        OnLandEvent.Invoke();
                        AudioManager.Instance.PlayClip(AudioManager.Instance.landClip);
                    }

                    // only update the jumps if it's been somewhat of a noticeable amount of time
                    // after the last time we jumped. this way there's no accidental double jumps in
                    // the slim space between jump timing
                    if (Time.time - lastJumpTime > 0.4f) {
                        jumpsRemaining = totalJumps;
                    }
                }
            }
        }

        // Time.deltaTime read inside FixedUpdate is the fixed step, so this counts seconds on the
        // ground.
        if (grounded)
            timeGrounded += Time.deltaTime;
        else
            timeGrounded = 0f;
    }

    private void RaycastLeftAndRight()
    {
        // With no hit, both distances stay at 3. A value of 3 means nothing within range on that
        // side.
        float distance = 3f;
        RaycastHit2D collisionHitRight = Physics2D.Raycast(transform.position, Vector2.right, distance, collisionMask);
        RaycastHit2D collisionHitLeft = Physics2D.Raycast(transform.position, Vector2.left, distance, collisionMask);

        raycastLeftDist = distance;
        raycastRightDist = distance;
        if (collisionHitRight.collider != null)
        {
            raycastRightDist = collisionHitRight.distance;
        }

        if (collisionHitLeft.collider != null)
        {
            raycastLeftDist = collisionHitLeft.distance;
        }
    }

    private void CheckEdges() {
        // A false result means no collider within 3 units below that check point, which is treated
        // as a ledge.
        float rayLength = 3f;
        RaycastHit2D hitLeft = Physics2D.Raycast(leftEdgeCheck.position, Vector2.down, rayLength, collisionMask);
        RaycastHit2D hitRight = Physics2D.Raycast(rightEdgeCheck.position, Vector2.down, rayLength, collisionMask);

        leftEdgeHasTile = false;
        rightEdgeHasTile = false;
        if (hitLeft.collider != null) {
            leftEdgeHasTile = true;
        }
        if (hitRight.collider != null) {
            rightEdgeHasTile = true;
        }
    }

    public void Move(float moveX, float moveY, float jumpForce = 0f)
    {
        // moveX 1 gives a target x velocity of 20.
        float speedMult = 20;
        // Move the character by finding the target velocity
        Vector3 targetVelocity = new Vector2(moveX * speedMult, (moveY * speedMult) + rigidbody.velocity.y);
        // And then smoothing it out and applying it to the character
        rigidbody.velocity = Vector3.SmoothDamp(rigidbody.velocity, targetVelocity, ref velocity, movementSmoothing);

        // If the player should jump...
        if (jumpsRemaining > 0 && jumpForce > 0)
        {
            // Cleared at once so callers see the character airborne before the next FixedUpdate.
            // Refills are then held off for 0.4s by lastJumpTime.
            grounded = false;
            jumpsRemaining--;

            // Zeroing vertical velocity first gives a double jump the same lift whether rising or
            // falling.
            SetYVelocity(0f);
            rigidbody.AddForce(new Vector2(0f, jumpForce));
            lastJumpTime = Time.time;
        }
    }

    public void SetFacing(bool right)
    {
        // flipX is set when facing left.
        spriteRenderer.flipX = !right;
        facingRight = right;
    }


    private void FlipSprite()
    {
        facingRight = !facingRight;
        spriteRenderer.flipX = !facingRight;
    }

    public void EnableGravity()
    {
        rigidbody.gravityScale = gravityScale;
    }

    public void DisableGravity()
    {
        rigidbody.gravityScale = 0;
        // Velocity is zeroed too, so the body stops instead of drifting.
        rigidbody.velocity = Vector3.zero;
    }

    public void EnableKinematic()
    {
        rigidbody.isKinematic = true;
    }

    public void DisableKinematic()
    {
        rigidbody.isKinematic = false;
    }

    public void SetVelocity(Vector3 newVelocity)
    {
        rigidbody.velocity = newVelocity;
    }

    public void SetYVelocity(float newY)
    {
        rigidbody.velocity = new Vector2(rigidbody.velocity.x, newY);
    }

    public void SetMaxJumps(int newMax) {
        // Only takes effect at the next refill on the ground. jumpsRemaining is left unchanged.
        totalJumps = newMax;
    }

    private void OnDrawGizmosSelected()
    {
        if (groundCheck == null || groundCheck.Length == 0) return;

        foreach (Transform checker in groundCheck) {
            if (checker == null) continue;
            Gizmos.color = Color.yellow;
            Gizmos.DrawRay(checker.position, Vector3.up * groundedCheckRadius);
            Gizmos.DrawRay(checker.position, Vector3.down * groundedCheckRadius);
            Gizmos.DrawRay(checker.position, Vector3.left * groundedCheckRadius);
            Gizmos.DrawRay(checker.position, Vector3.right * groundedCheckRadius);
        }
    }
}
