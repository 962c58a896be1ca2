using UnityEngine;

/// <summary>
/// Sound clips by bare file name (no folder, no extension), from Resources "sound/".
/// </summary>
public static class AudioClips
{
    public static AudioClip get(string name)
    {
        return Resources.Load<AudioClip>("sound/" + name);
    }
}
