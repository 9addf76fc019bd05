// Stand-in for the Input System's InputActionReference: an asset that points at one action.
namespace UnityEngine.InputSystem
{
    public class InputActionReference : ScriptableObject
    {
        public InputAction action { get; private set; }

        public static InputActionReference Create(InputAction action)
        {
            if (action is null)
            {
                return null;
            }
            InputActionReference reference = CreateInstance<InputActionReference>();
            reference.action = action;
            reference.name = action.name;
            return reference;
        }
    }
}
