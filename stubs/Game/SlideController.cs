// Stand-in for the game's slide-show overlay on the desk: only the members the plug-in uses.
using UnityEngine;

public class SlideController : MonoBehaviour
{
}
