using System.Text;
using UnityEngine;

namespace SultansGameAccessibility.Audio;

/// <summary>
/// Plays the short browse cue through the engine. The WAV is read once; a missing or unreadable
/// file leaves the player silent and never throws, since the constructor runs inside Plugin.Load.
/// </summary>
public sealed class BrowseCuePlayer
{
    private readonly Action<string> _diagnostic;
    private readonly AudioClip? _clip;
    private AudioSource? _source;

    public BrowseCuePlayer(string path, Action<string> diagnostic)
    {
        _diagnostic = diagnostic ?? throw new ArgumentNullException(nameof(diagnostic));
        try
        {
            _clip = LoadClip(path);
            _diagnostic("BROWSE_CUE_LOADED samples=" + _clip.samples.ToString());
        }
        catch (Exception exception)
        {
            _clip = null;
            _diagnostic("BROWSE_CUE_LOAD_FAILED:" + exception.GetType().Name);
        }
    }

    /// <summary>
    /// Starts the cue one-shot and returns at once; the source names what the cue announces.
    /// </summary>
    public void Play(string source)
    {
        if (_clip is null)
        {
            _diagnostic("BROWSE_CUE_UNAVAILABLE source=" + source);
            return;
        }
        try
        {
            if (_source is null)
            {
                // One persistent object carries the source for the rest of the session.
                GameObject holder = new("SultansGameAccessibility.BrowseCue");
                UnityEngine.Object.DontDestroyOnLoad(holder);
                _source = holder.AddComponent<AudioSource>();
            }
            _source.PlayOneShot(_clip);
            _diagnostic("BROWSE_CUE_PLAYED source=" + source);
        }
        catch (Exception exception)
        {
            _diagnostic("BROWSE_CUE_PLAY_FAILED:" + exception.GetType().Name + " source=" + source);
        }
    }

    /// <summary>
    /// Reads a 16-bit PCM WAV: the fmt chunk gives channels and rate, the data chunk the samples.
    /// </summary>
    private static AudioClip LoadClip(string path)
    {
        using BinaryReader reader = new(File.OpenRead(path));
        if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "RIFF")
            throw new InvalidDataException("BROWSE_CUE_NOT_RIFF");
        reader.ReadInt32();
        if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "WAVE")
            throw new InvalidDataException("BROWSE_CUE_NOT_WAVE");

        int channels = 0;
        int frequency = 0;
        while (true)
        {
            string chunk = Encoding.ASCII.GetString(reader.ReadBytes(4));
            int size = reader.ReadInt32();
            if (chunk == "fmt ")
            {
                short format = reader.ReadInt16();
                channels = reader.ReadInt16();
                frequency = reader.ReadInt32();
                reader.ReadInt32();
                reader.ReadInt16();
                short bits = reader.ReadInt16();
                if (format != 1 || bits != 16)
                    throw new InvalidDataException("BROWSE_CUE_NOT_PCM16");
                reader.ReadBytes(size - 16);
            }
            else if (chunk == "data")
            {
                if (channels == 0)
                    throw new InvalidDataException("BROWSE_CUE_NO_FORMAT");
                byte[] bytes = reader.ReadBytes(size);
                float[] samples = new float[bytes.Length / 2];
                for (int i = 0; i < samples.Length; i++)
                    samples[i] = BitConverter.ToInt16(bytes, i * 2) / 32768f;
                AudioClip clip = AudioClip.Create(
                    "prompt", samples.Length / channels, channels, frequency, false);
                clip.SetData(samples, 0);
                return clip;
            }
            else
            {
                reader.ReadBytes(size + (size & 1));
            }
        }
    }
}
