// Stand-in for the game's Note (one entry of the notification history): only the members the plug-in uses.
public class Note
{
    public NoteType type;
    public int id;
    public int uid;
    public int count;
}
