// Stand-in for the game's GameApplication (its static services): only the members the plug-in uses.
public class GameApplication
{
    /// <summary>The player of the loaded save.</summary>
    public static Player player;

    /// <summary>Settings kept across saves.</summary>
    public static Global global;

    /// <summary>The game's input manager (current selection, panel stack, its own actions).</summary>
    public static InputManagerNew input;

    /// <summary>The game's selection manager.</summary>
    public static SelectionManager selection;

    /// <summary>The game's data (its translations and more).</summary>
    public static DataPool datapool;
}
