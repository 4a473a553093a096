/*
 * Turns an object under a Tile to the rotation of UIController's lookWhereImLooking. On the first
 * call only, it also lifts the object above the tile mesh.
 */
using UnityEngine;

public class ShiftOrientation : MonoBehaviour {
    private Transform T;
    private Mesh meshBounds;
    private bool didSetup;

    private void Awake() {
        T = transform;
        meshBounds = GetComponentInParent<Tile>().tileMesh;
    }

    private void DoSetup() {
        // Mesh bounds of 4×2×6 give y = 7 and shift x by 2 and z by 3. The didSetup flag keeps
        // this from repeating and drifting.
        float height = meshBounds.bounds.size.y + 5.0f;
        Vector3 pos = T.position;
        pos.y = height;
        pos.x += (meshBounds.bounds.size.x / 2.0f);
        pos.z += (meshBounds.bounds.size.z / 2.0f);
        T.position = pos;
        didSetup = true;
    }

    public void UpdateOrientation() {
        Quaternion newRotation = UIController.Instance.lookWhereImLooking.rotation;
        T.rotation = newRotation;
        if (!didSetup) {
            DoSetup();
        }
    }
}
