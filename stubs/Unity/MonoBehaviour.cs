// Stand-in for UnityEngine.MonoBehaviour: the base of every script component.
namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
    }
}
