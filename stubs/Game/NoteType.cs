// Stand-in for the game's NoteType (the kind of a notification): only the members the plug-in uses.
public enum NoteType
{
    GetCard,
}
