// Stand-in for the game's desk camera controller: only the members the plug-in uses.
using UnityEngine;

public class DesktopCameraController : MonoBehaviour
{
    /// <summary>The camera's zoom distance.</summary>
    public float distance;
    /// <summary>Where the camera is headed.</summary>
    public Vector3 target;

    /// <summary>Pans the camera to the position at the given distance over the given time.</summary>
    public void MoveTo(Vector3 position, float distance, float duration)
    {
        target = position;
        this.distance = distance;
        transform.position = position;
    }
}
