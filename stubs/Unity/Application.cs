// Stand-in for UnityEngine.Application: where the game's streaming assets live.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        /// <summary>The game's StreamingAssets folder; the host (a test) may point it elsewhere.</summary>
        public static string streamingAssetsPath { get; set; } =
            Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
    }
}
