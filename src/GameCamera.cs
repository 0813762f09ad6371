/*
 * Follows a target using SmoothDamp on each physics step, with one of two offsets. The default
 * offset pins x to 0, so the camera tracks only height. The shop offset follows the target's x as
 * well. Reset switches to the default offset and jumps straight to the target without smoothing.
 */
using UnityEngine;

public class GameCamera : MonoBehaviour
{
    public static GameCamera Instance;
    public Transform targetTransform;
    public Vector3 cameraOffset = Vector3.zero;
    public Vector3 cameraShopOffset = Vector3.zero;
    public float smoothTime = 0.3f;
    private Vector3 velocity = Vector3.zero;
    private Vector3 currentTargetOffset = Vector3.zero;
    /// <summary>
    /// True for the default offset and false for the shop offset. Only the two offset methods set
    /// it.
    /// </summary>
    private bool xLockedToZero = true;

    private void Awake()
    {
        if (Instance != null) {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    void FixedUpdate()
    {
        transform.position = Vector3.SmoothDamp(transform.position, GetTargetPosition(), ref velocity, smoothTime);
    }

    Vector3 GetTargetPosition()
    {
        Vector3 targetPos = targetTransform.position + currentTargetOffset;
        if (xLockedToZero) { targetPos.x = 0f; }
        return targetPos;
    }

    public void Reset()
    {
        SetOffsetToDefault();
        transform.position = GetTargetPosition();
    }

    public void SetOffsetToDefault()
    {
        currentTargetOffset = cameraOffset;
        xLockedToZero = true;
    }
    public void SetOffsetToShop()
    {
        currentTargetOffset = cameraShopOffset;
        xLockedToZero = false;
    }
}
