/*
 * Maps lower-case file extensions to an AudioType, with both ".wav" and ".wave" giving Wave;
 * lookups use the default case-sensitive string comparer.
 */
using System.Collections.Generic;


namespace GartaNix.Models
{
    public abstract class AudioCommons
    {
        public static readonly Dictionary<string, AudioType> AUDIOTOTYPE_TABLE = new Dictionary<string, AudioType>()
        {
            { ".wav",  AudioType.Wave },
            { ".wave", AudioType.Wave },
            { ".mp3",  AudioType.Mp3 },
            { ".wma",  AudioType.Wma },
            { ".m4a",  AudioType.M4a }
        };
    }
}
