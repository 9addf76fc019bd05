// Stand-in for the game's PlayerExtensions (helpers on Player): only the members the plug-in uses.
using System.Runtime.CompilerServices;

public static class PlayerExtensions
{
    public static int GetCounter(this Player player, int id)
        => player?.counter != null && player.counter.TryGetValue(id, out int value) ? value : 0;

    /// <summary>Records a notification for the player.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void AddNote(this Player player, NoteType noteType, int id, int uid, int count)
    {
    }
}
