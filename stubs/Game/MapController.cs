// Stand-in for the game's MapController (the desk's map of rites): only the members the plug-in uses.
using Il2CppSystem.Collections.Generic;
using UnityEngine;

public class MapController : MonoBehaviour
{
    public DesktopCameraController cameraController;
    /// <summary>The rites the camera shows now.</summary>
    public List<RiteController> viewRites = new List<RiteController>();

    /// <summary>The rites in view that match the filter (all of them when it is null).</summary>
    public List<RiteController> GetViewRites(System.Func<RiteController, bool> filter)
    {
        var result = new List<RiteController>();
        for (int i = 0; viewRites != null && i < viewRites.Count; i++)
        {
            if (viewRites[i] != null && (filter == null || filter(viewRites[i]))) result.Add(viewRites[i]);
        }
        return result;
    }
}
