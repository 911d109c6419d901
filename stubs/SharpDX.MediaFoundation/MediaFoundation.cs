// Stand-in for SharpDX.MediaFoundation, the wrapper of Windows Media Foundation (an audio device and
// renderer, not rebuilt here). It holds only the members the player's MFPlayer calls, keeps their
// settings, and plays nothing: every source it is given is reported as not supported.
using System;
using System.IO;
using System.Threading.Tasks;

namespace SharpDX.MediaFoundation
{
    public static class MediaManager
    {
        public static void Startup() { }

        public static void Shutdown() { }
    }

    public class MediaEngineClassFactory
    {
    }

    [Flags]
    public enum MediaEngineCreateFlags
    {
        None = 0,
        AudioOnly = 1,
    }

    public enum MediaEngineEvent
    {
        CanPlay,
        Ended,
        Error,
    }

    public delegate void MediaEngineEventDelegate(MediaEngineEvent mediaEvent, long param1, int param2);

    public class ByteStream : IDisposable
    {
        private readonly Stream stream;

        public ByteStream(Stream sourceStream)
        {
            stream = sourceStream;
        }

        public bool IsDisposed { get; private set; }

        public void Close()
        {
            stream.Close();
        }

        public void Dispose()
        {
            stream.Dispose();
            IsDisposed = true;
        }
    }

    public class MediaEngine : IDisposable
    {
        /// <summary>Media Foundation's code for a source it cannot play.</summary>
        private const int ErrorSourceNotSupported = 4;

        public MediaEngine(MediaEngineClassFactory factory, object attributes, MediaEngineCreateFlags createFlags)
        {
        }

        protected MediaEngine()
        {
        }

        public event MediaEngineEventDelegate PlaybackEvent;

        public bool IsDisposed { get; private set; }

        public double CurrentTime { get; set; }

        public double Duration { get { return 0d; } }

        public bool IsEnded { get { return false; } }

        public double DefaultPlaybackRate { get; set; } = 1d;

        public double PlaybackRate { get; set; } = 1d;

        public double Volume { get; set; } = 1d;

        public bool Muted { get; set; }

        public string Source { get; set; }

        public T QueryInterface<T>() where T : class
        {
            return new MediaEngineEx(this) as T;
        }

        public bool HasAudio()
        {
            return false;
        }

        public void Play() { }

        public void Pause() { }

        public void Shutdown() { }

        public void Dispose()
        {
            IsDisposed = true;
        }

        internal void ReportUnsupported()
        {
            Task.Run(() => PlaybackEvent?.Invoke(MediaEngineEvent.Error, 0, ErrorSourceNotSupported));
        }
    }

    public class MediaEngineEx : MediaEngine
    {
        private readonly MediaEngine engine;

        public MediaEngineEx(MediaEngine baseEngine)
        {
            engine = baseEngine;
        }

        public void EnableTimeUpdateTimer(bool enable) { }

        public void SetSourceFromByteStream(ByteStream byteStream, string url)
        {
            engine.ReportUnsupported();
        }
    }
}
