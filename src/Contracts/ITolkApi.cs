namespace SultansGameAccessibility.Contracts;

/// <summary>
/// The Tolk screen-reader bridge as TolkSpeechOutput uses it.
/// </summary>
public interface ITolkApi
{
    void Load();
    bool IsLoaded();
    bool HasSpeech();
    bool Output(string text, bool interrupt);
    void Unload();
}
