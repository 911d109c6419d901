/*
 * Plays audio through the Media Foundation media engine, created in audio-only mode via SharpDX,
 * and raises opened, ended and failed events. Each load wraps the stream in a ByteStream and
 * starts a background task that hands it to the engine and then polls two flags every 100 ms.
 * Closing or an engine error sets a flag; the task then detaches the source and signals a
 * ManualResetEvent, which the caller waits up to 3.5 seconds for before releasing the stream.
 * Engine callbacks are forwarded to the synchronization context captured at construction. Dispose
 * closes the media, shuts the engine down and then frees the wait handle.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using SharpDX.Mathematics.Interop;
using SharpDX.MediaFoundation;

namespace GartaNix.ViewModels
{
    /// <summary>
    /// Carries the nonzero second parameter of the engine's Error event to MediaFailed handlers.
    /// </summary>
    internal class FailedEventArgs : EventArgs
    {
         public int ErrorCode { get; private set; }
        public FailedEventArgs(int errcode)
        {
            ErrorCode = errcode;
        }
    }
    internal class MFPlayer : IDisposable
    {
        /// <summary>
        /// Playing, Pause and Stop are set by the control methods, End by the engine's Ended event,
        /// and None when a load's background loop exits.
        /// </summary>
        enum PlayState
        {
            None,
            Playing,
            Pause,
            Stop,
            End
        }
        /// <summary>
        /// Extended engine interface queried in the constructor; the properties below read and
        /// write it directly.
        /// </summary>
        private MediaEngineEx engineEX;
        private PlayState State { get; set; }
        public event EventHandler MediaOpened;
        //HRESULT
        public event EventHandler<FailedEventArgs> MediaFailed;
        public event EventHandler MediaEnded;

        protected virtual void OnMediaOpened() //Raise the Media Opened event
        {
            if (MediaOpened != null)
                MediaOpened(this, EventArgs.Empty);
        }

        protected virtual void OnMediaFailed(FailedEventArgs e) //Raise the media Failed event
        {
            if (MediaFailed != null)
                MediaFailed(this, e);
        }

        protected virtual void OnMediaEnded() //Raise the media Ended event
        {
            if (MediaEnded != null)
                MediaEnded(this, EventArgs.Empty);
        }

        /// <summary>
        /// Reset at each load and set by the background loop once the source is detached;
        /// WaitEngineFinish blocks on it.
        /// </summary>
        private ManualResetEvent waitHandle;
        /// <summary>
        /// Polled by the background loop together with isError; either one ends the loop, and both
        /// are cleared at each load.
        /// </summary>
        private bool isClose;
        private bool isError;
        /// <summary>
        /// Captured on the constructing thread, so the events below run on that thread's context.
        /// </summary>
        private TaskScheduler uiScheduler;
        public bool IsPlaying { get { return State == PlayState.Playing; } }
        public bool IsPause { get { return State == PlayState.Pause; } }
        public bool IsEnded { get { return State == PlayState.End; } }
        public ByteStream MediaSource { get; private set; }
        public string MediaName { get; private set; } = string.Empty;
        public bool HasAudio { get { return engineEX.HasAudio(); } } 
        /// <summary>
        /// Reads and writes the engine time in seconds; with no audio loaded it reads zero and
        /// ignores writes.
        /// </summary>
        public TimeSpan Position
        {
            get
            {
                if (!engineEX.HasAudio())
                    return TimeSpan.Zero;
                return TimeSpan.FromSeconds(engineEX.CurrentTime);
            }
            set
            {
                if (!engineEX.HasAudio())
                    return;
                engineEX.CurrentTime = value.TotalSeconds;
            }
        }
        public TimeSpan Duration
        {
            get
            {
                if (!engineEX.HasAudio())
                    return TimeSpan.Zero;
                return TimeSpan.FromSeconds(engineEX.Duration);
            }
        }

        /// <summary>
        /// Setting both keeps the default rate in step with the playing rate; without audio the
        /// getter reports the default, so a rate set earlier is still visible.
        /// </summary>
        public double SpeedRate
        {
            get
            {
                if (!engineEX.HasAudio())
                    return engineEX.DefaultPlaybackRate;
                return engineEX.PlaybackRate;
            }
            set
            {
                engineEX.DefaultPlaybackRate=value;
                engineEX.PlaybackRate = value;
            }
        }
        public double Volume
        {
            get
            {
                return engineEX.Volume;
            }
            set
            {
                engineEX.Volume = value;
            }
        }
        public bool IsMute
        {
            get
            {
                return engineEX.Muted;
            }
            set
            {
                engineEX.Muted = value;
            }
        }

        public MFPlayer()
        {
            isClose = false;
            isError = false;
            waitHandle = new ManualResetEvent(false);
            // FromCurrentSynchronizationContext throws when the thread has no synchronization
            // context, so the player must be built on a UI thread.
            uiScheduler=TaskScheduler.FromCurrentSynchronizationContext();
            // Media Foundation must be started before the class factory and engine are created.
            MediaManager.Startup();
            var engineFactory = new MediaEngineClassFactory();
            var engine = new MediaEngine(engineFactory, null, MediaEngineCreateFlags.AudioOnly);
            engine.PlaybackEvent -= MediaEngine_PlaybackEvent;
            engine.PlaybackEvent += MediaEngine_PlaybackEvent;
            this.engineEX = engine.QueryInterface<MediaEngineEx>();
            // Periodic time-update events are turned off; the position is read on demand through
            // Position.
            this.engineEX.EnableTimeUpdateTimer(false);

        }
        ~MFPlayer()
        {
            MediaManager.Shutdown();
        }

        /// <summary>
        /// Runs on an engine thread. A nonzero error code sets isError so the loop detaches the
        /// source; after waiting for that, the stream is released (even if the wait times out) and
        /// the code is reported on the UI context. CanPlay raises MediaOpened. Ended marks the
        /// state and pauses the engine before raising MediaEnded.
        /// </summary>
        private void MediaEngine_PlaybackEvent(MediaEngineEvent mediaEvent, long param1, int param2)
        {
            switch (mediaEvent)
            {
                case MediaEngineEvent.Error:
                    if (param2 != 0)
                    {
                        try
                        {
                            isError = true;
                            WaitEngineFinish();
                        }
                        catch (Exception)
                        {
                        }
                        finally
                        {
                            MediaInit();
                            Task.Factory.StartNew(() =>
                            {
                                OnMediaFailed(new FailedEventArgs(param2));
                            }, CancellationToken.None, TaskCreationOptions.None, uiScheduler);
                        }
                    }
                    break;
                case MediaEngineEvent.CanPlay:
                    Task.Factory.StartNew(() =>
                    {
                        OnMediaOpened();
                    }, CancellationToken.None, TaskCreationOptions.None, uiScheduler);
                    break;
                case MediaEngineEvent.Ended:
                    State = PlayState.End;
                    // The engine is left paused at its end, which Play detects and rewinds from.
                    engineEX.Pause();
                    Task.Factory.StartNew(() =>
                    {
                        OnMediaEnded();
                    }, CancellationToken.None, TaskCreationOptions.None, uiScheduler);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Disposes the stream only if it is still open, then clears the source and name; a second
        /// call finds a null source and only clears the name.
        /// </summary>
        private void MediaInit()
        {
            if (MediaSource != null && !MediaSource.IsDisposed)
            {
                MediaSource.Close();
                MediaSource.Dispose();
            }
            MediaSource = null;
            MediaName = string.Empty;
        }
        public void LoadMedia(string mediapath)
        {
            // The whole file is read into memory, and only the file name without folders is kept
            // as the media name.
            LoadMedia(File.ReadAllBytes(mediapath), Path.GetFileName(mediapath));
        }
        public void LoadMedia(byte[] mediadata, string medianame)
        {
            LoadMediaTask(new MemoryStream(mediadata), medianame);
        }
        public void LoadMedia(Stream mediastream, string medianame)
        {
            LoadMediaTask(mediastream, medianame);
        }

        /// <summary>
        /// Pauses, flags the loop to stop and waits for it to detach the source. A timeout or any
        /// other exception is swallowed, and the stream is released in every case.
        /// </summary>
        public void CloseMedia()
        {
            try
            {
                // Without a loaded stream there is no loader loop waiting, so only the stream is
                // released.
                if (!engineEX.IsDisposed && MediaSource != null)
                {
                    engineEX.Pause();
                    isClose = true;
                    WaitEngineFinish();
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                MediaInit();
            }
        }

        /// <summary>
        /// Each load starts a background loop that stays alive until the media is closed or fails.
        /// Media still loaded is closed first, and the flags and the handle are reset so that a
        /// previous close does not end the new loop or its wait at once.
        /// </summary>
        private void LoadMediaTask(Stream mediastream, string medianame)
        {
            CloseMedia();
            isClose = false;
            isError = false;
            waitHandle.Reset();
            this.MediaSource = new ByteStream(mediastream);
            this.MediaName = medianame;
            Task.Run(() =>
            {
                engineEX.SetSourceFromByteStream(MediaSource, medianame);
                // At 100 ms per poll, a close or error is noticed well inside the 3500 ms wait.
                do
                    Thread.Sleep(100); //wait close
                while (!(isClose || isError));

                State = PlayState.None;
                //close
                if (isClose)
                    engineEX.Source = null; //**release
                //error
                if (isError)
                    engineEX.Source = null; //**release
                // Signalled once the source is detached, so the stream can be released.
                waitHandle.Set();
            });
        }

        /// <summary>
        /// Throws when the loop has not signalled within 3500 ms; every caller catches it.
        /// </summary>
        private void WaitEngineFinish()
        {
            if (!waitHandle.WaitOne(3500))
                throw new Exception("The media cannot be closed.");
        }

        /// <summary>
        /// Acts only when audio is loaded. Media that has ended, or sits exactly at its duration,
        /// is first rewound to zero, so Play after the end restarts from the beginning.
        /// </summary>
        public void Play()
        {
            if (engineEX.HasAudio())
            {
                //reset
                if (engineEX.IsEnded || engineEX.CurrentTime==engineEX.Duration)
                    engineEX.CurrentTime = 0;
                engineEX.Play();
                State = PlayState.Playing;
            }
        }
        public void Pause()
        {
            if (engineEX.HasAudio())
            {
                engineEX.Pause();
                State = PlayState.Pause;
            }
        }
        /// <summary>
        /// Pauses and rewinds to zero; apart from the rewind, it differs from Pause only in the
        /// State it sets.
        /// </summary>
        public void Stop()
        {
            if (engineEX.HasAudio())
            {
                engineEX.Pause();
                engineEX.CurrentTime = 0;
                State = PlayState.Stop;
            }
        }

        private bool disposed = false;

        #region IDisposable Support
        /// <summary>
        /// Runs once. Each step has its own catch, so a failure in closing does not keep the engine
        /// or the wait handle from being released; CloseMedia comes first because it still needs
        /// both.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposed) return;
            if (disposing)
            {
                try
                {
                    CloseMedia();
                }
                catch (Exception)
                {
                }
                try
                {
                    engineEX.Shutdown();
                    engineEX.Dispose();

                }
                catch (Exception)
                {
                }
                try
                {
                    waitHandle.Close();
                    waitHandle.Dispose();
                }
                catch (Exception)
                {
                }
                MediaManager.Shutdown();
            }
            disposed = true;
        }
        public void Dispose()
        {
            Dispose(true);
            // Suppressing the finalizer keeps MediaManager.Shutdown from running again after
            // Dispose has called it.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
