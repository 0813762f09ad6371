/*
 * In the editor only, snaps the object each frame to the nearest multiple of snapSize on every
 * axis; for example, x = 2.6 with snapSize.x = 1 becomes 3.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TileSnapper : MonoBehaviour
{
    public Vector3 snapSize = new Vector3(1, 1, 1);
    private Vector3 snappedPosition;

    void Update ()
    {
        if (Application.isPlaying) {
            return;
        }
        
        snappedPosition = transform.position;

        snappedPosition.x = Mathf.Round (snappedPosition.x / snapSize.x) * snapSize.x;
        snappedPosition.y = Mathf.Round (snappedPosition.y / snapSize.y) * snapSize.y;
        snappedPosition.z = Mathf.Round (snappedPosition.z / snapSize.z) * snapSize.z;

        transform.position = snappedPosition;
    }
}
