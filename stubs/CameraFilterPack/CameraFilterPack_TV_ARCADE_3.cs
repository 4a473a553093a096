// Stand-in for the asset-store camera effect CameraFilterPack_TV_ARCADE_3 (a scanline filter): a plain
// Behaviour whose `enabled` the game sets from the options. It renders nothing.
using UnityEngine;

public class CameraFilterPack_TV_ARCADE_3 : MonoBehaviour
{
}
