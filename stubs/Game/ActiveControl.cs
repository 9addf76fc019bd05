// Stand-in for the game's ActiveControl: an entry on the input manager's stack of active panels.
using UnityEngine;

public class ActiveControl : MonoBehaviour
{
}
