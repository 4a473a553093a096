/*
 * Moves the camera's x and z over the centre of the board and keeps its height; for example, 5
 * tiles wide with a spacing of 2 gives x = (5-1)*2/2 = 4.
 */
using UnityEngine;

public class CameraControl : MonoBehaviour
{
    public static CameraControl Instance { get; private set; }

    private void Awake()
    {
        Instance = this;
    }

    public void CenterCamera()
    {
        GameManager gm = GameManager.Instance;
        Vector3 position = transform.position;
        position.x = (gm.tilesWidth - 1) * GameManager.BOARD_SPACING / 2f;
        position.z = (gm.tilesHeight - 1) * GameManager.BOARD_SPACING / 2f;
        transform.position = position;
    }
}
