// Stand-in for SharpDX.MediaFoundation, the wrapper of Windows Media Foundation (an audio device and
// renderer, not rebuilt here). It holds only the members the player's MFPlayer calls and is silent:
// a source that NLayer reads as MPEG audio is held with its length, and a clock stands in for the
// device; any other source is reported as not supported.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using NLayer;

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

        internal Stream Stream { get { return stream; } }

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
        internal const int ErrorSourceNotSupported = 4;

        /// <summary>How often a playing clock is checked for the end of the media, in milliseconds.</summary>
        private const int EndCheckInterval = 50;

        private readonly object sync = new object();
        private readonly Stopwatch clock = new Stopwatch();
        private readonly Timer endCheck;
        // The engine whose PlaybackEvent a queried interface raises.
        private readonly MediaEngine events;
        private bool hasAudio;
        private double position;
        private double duration;
        private double rate = 1d;
        private string source;

        public MediaEngine(MediaEngineClassFactory factory, object attributes, MediaEngineCreateFlags createFlags)
            : this(null)
        {
        }

        protected MediaEngine(MediaEngine baseEngine)
        {
            events = baseEngine ?? this;
            endCheck = new Timer(CheckEnd, null, Timeout.Infinite, Timeout.Infinite);
        }

        public event MediaEngineEventDelegate PlaybackEvent;

        public bool IsDisposed { get; private set; }

        /// <summary>The clock's position in seconds: where it was set or paused, plus the time played at the rate.</summary>
        public double CurrentTime
        {
            get
            {
                lock (sync)
                    return Math.Min(position + clock.Elapsed.TotalSeconds * rate, duration);
            }
            set
            {
                lock (sync)
                    Rebase(value);
            }
        }

        public double Duration { get { return duration; } }

        public bool IsEnded { get { return hasAudio && CurrentTime >= duration; } }

        public double DefaultPlaybackRate { get; set; } = 1d;

        public double PlaybackRate
        {
            get { return rate; }
            set
            {
                lock (sync)
                {
                    Rebase(CurrentTime);
                    rate = value;
                }
            }
        }

        public double Volume { get; set; } = 1d;

        public bool Muted { get; set; }

        /// <summary>Setting it to null detaches the media.</summary>
        public string Source
        {
            get { return source; }
            set
            {
                lock (sync)
                {
                    source = value;
                    if (value == null)
                        Hold(false, 0d);
                }
            }
        }

        public T QueryInterface<T>() where T : class
        {
            return new MediaEngineEx(this) as T;
        }

        public bool HasAudio()
        {
            return hasAudio;
        }

        public void Play()
        {
            lock (sync)
            {
                if (!hasAudio)
                    return;
                clock.Start();
                endCheck.Change(EndCheckInterval, EndCheckInterval);
            }
        }

        public void Pause()
        {
            lock (sync)
            {
                position = CurrentTime;
                clock.Reset();
                endCheck.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }

        public void Shutdown()
        {
            Pause();
        }

        public void Dispose()
        {
            endCheck.Dispose();
            IsDisposed = true;
        }

        /// <summary>Holds a source of the given length (or none), stopped at its start.</summary>
        internal void Hold(bool audio, double length)
        {
            lock (sync)
            {
                Pause();
                hasAudio = audio;
                duration = length;
                position = 0d;
            }
        }

        internal void Raise(MediaEngineEvent mediaEvent, int param2)
        {
            Task.Run(() => events.PlaybackEvent?.Invoke(mediaEvent, 0, param2));
        }

        private void Rebase(double seconds)
        {
            position = seconds;
            if (clock.IsRunning)
                clock.Restart();
        }

        /// <summary>Once a playing clock reaches the end, holds it there and raises Ended.</summary>
        private void CheckEnd(object state)
        {
            lock (sync)
            {
                if (!clock.IsRunning || CurrentTime < duration)
                    return;
                Pause();
            }
            Raise(MediaEngineEvent.Ended, 0);
        }
    }

    public class MediaEngineEx : MediaEngine
    {
        public MediaEngineEx(MediaEngine baseEngine)
            : base(baseEngine)
        {
        }

        public void EnableTimeUpdateTimer(bool enable) { }

        /// <summary>Holds the source when NLayer reads it as MPEG audio; otherwise reports it as not supported.</summary>
        public void SetSourceFromByteStream(ByteStream byteStream, string url)
        {
            double length;
            try
            {
                length = new MpegFile(byteStream.Stream).Duration.TotalSeconds;
            }
            catch (Exception)
            {
                Raise(MediaEngineEvent.Error, ErrorSourceNotSupported);
                return;
            }
            Hold(true, length);
            Source = url;
            Raise(MediaEngineEvent.CanPlay, 0);
        }
    }
}
