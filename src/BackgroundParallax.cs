/*
 * Moves the background vertically by a scaled, offset copy of the camera height, kept inside a set
 * range.
 */
using UnityEngine;

public class BackgroundParallax : MonoBehaviour
{
    public float minY;
    public float maxY;
    public float offsetY;
    public float factorOfCameraY = 1f;

    void Update()
    {
        float cameraY = GameCamera.Instance.transform.position.y;
        float calculatedY = cameraY * factorOfCameraY;
        calculatedY += offsetY;
        // E.g. camera 10, factor 0.5, offset 2 gives 7 before clamping.
        calculatedY = Mathf.Clamp(calculatedY, minY, maxY);
        transform.position = new Vector3(transform.position.x, calculatedY, transform.position.z);
    }
}
