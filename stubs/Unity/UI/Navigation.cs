// Stand-in for UnityEngine.UI.Navigation: how a Selectable moves focus (a class, as Il2CppInterop wraps it).
namespace UnityEngine.UI
{
    public class Navigation
    {
        public enum Mode
        {
            None = 0,
            Automatic = 3,
            Explicit = 4,
        }

        public Mode mode { get; set; } = Mode.Automatic;

        public Selectable selectOnUp { get; set; }

        public Selectable selectOnDown { get; set; }

        public Selectable selectOnLeft { get; set; }

        public Selectable selectOnRight { get; set; }

        internal Navigation Copy() => (Navigation)MemberwiseClone();
    }
}
