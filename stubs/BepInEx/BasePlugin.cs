// Stand-in for BepInEx 6's IL2CPP BasePlugin: the class BepInEx constructs and calls Load() on, with its Log.
using System.Reflection;
using BepInEx.Logging;

namespace BepInEx.Unity.IL2CPP
{
    public abstract class BasePlugin
    {
        protected BasePlugin()
        {
            BepInPlugin metadata = GetType().GetCustomAttribute<BepInPlugin>();
            Log = new ManualLogSource(metadata?.Name ?? GetType().Name);
        }

        public ManualLogSource Log { get; }

        public abstract void Load();

        public virtual bool Unload() => false;
    }
}
