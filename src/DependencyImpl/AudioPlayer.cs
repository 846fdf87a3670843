/*
 * Plays one sound file through Android's MediaPlayer, governed by a small state machine. Load
 * copies the given stream to a per-id file and leaves the object Stopped. Play builds a
 * MediaPlayer and prepares it asynchronously, and OnPrepared then starts playback. Pause,
 * completion and a repeated Play keep the same MediaPlayer. Stop disposes it, so the next Play
 * rebuilds it from the file. Release leaves the object Released until Load runs again. State
 * changes made after the guard checks happen under _lockObj.
 */
using System;
using Android.Media;
using Android.Widget;
using Java.IO;
using Microsoft.AppCenter.Crashes;
using NumbersAndCards.DependencyServices;
using Xamarin.Forms;
using File = System.IO.File;
using FileMode = System.IO.FileMode;
using FileStream = System.IO.FileStream;
using Path = System.IO.Path;

namespace NumbersAndCards.Droid.DependencyImpl
{
    public class AudioPlayer : Java.Lang.Object, IAudioPlayer, MediaPlayer.IOnPreparedListener, MediaPlayer.IOnCompletionListener
    {
        /// <summary>
        /// Released means no usable file is loaded. Stopped means the file is ready but nothing is
        /// playing it: either no MediaPlayer exists or one is still preparing.
        /// </summary>
        public enum PlayerStates
        {
            Playing,
            Paused,
            Stopped,
            Completed,
            Released
        }

        public int Id { get; set; }
        public string FileSoundPath { get; private set; }

        private MediaPlayer mediaPlayer;
        private readonly object _lockObj = new object();

        private PlayerStates playerState = PlayerStates.Stopped;

        private bool looping;
        /// <summary>
        /// Kept even without a MediaPlayer, so a value set while Stopped is applied once playback
        /// starts.
        /// </summary>
        private float volume;

        public float Volume
        {
            get => this.volume;
            set
            {
                // Clamps to the range 0 to 1; for example, 1.5 stores 1 and -0.2 stores 0.
                if (value < 0)
                {
                    volume = 0;
                }
                else if (value > 1)
                {
                    volume = 1;
                }
                else
                {
                    volume = value;
                }

                // While Stopped the value is only stored. OnPrepared and Play reapply it through
                // this setter after switching to Playing, which is why they set the state first.
                if (this.playerState != PlayerStates.Released && this.playerState != PlayerStates.Stopped)
                {
                    this.mediaPlayer?.SetVolume(volume, volume);
                }
            }
        }

        public void Load(System.IO.Stream audioStream, string playersDir, bool looping)
        {
            Release();

            this.looping = looping;
            // Released during the copy so that Play is ignored until the file exists. The state
            // becomes Stopped only after a successful write.
            this.playerState = PlayerStates.Released;
            this.FileSoundPath = Path.Combine(playersDir, $"player_{this.Id}.wav");

            var success = true;
            FileStream fileStream = null;
            try
            {
                // An existing file is reused as it is, which is why AudioManager deletes it before
                // reloading a player.
                if (!File.Exists(FileSoundPath))
                {
                    fileStream = new FileStream(FileSoundPath, FileMode.Create, System.IO.FileAccess.Write);
                    audioStream.CopyTo(fileStream);
                }
            }
            catch (Exception e)
            {
                success = false;
                Crashes.TrackError(e, new System.Collections.Generic.Dictionary<string, string>() { { "AUDIO_LOAD", playersDir }, { "AUDIO_SOUND_PATH", FileSoundPath } });
            }
            finally
            {
                fileStream?.Close();
                fileStream?.Dispose();
                // The caller's stream is closed and disposed here even on failure, so it cannot be
                // read again after Load.
                audioStream?.Close();
                audioStream?.Dispose();
            }

            if (success)
                this.playerState = PlayerStates.Stopped;
        }

        public void OnPrepared(MediaPlayer mp)
        {
            if (this.playerState == PlayerStates.Released || this.playerState == PlayerStates.Playing)
                return;

            lock (this._lockObj)
            {
                this.playerState = PlayerStates.Playing;

                this.Volume = this.volume;

                this.mediaPlayer?.Start();
            }
        }

        public void OnCompletion(MediaPlayer mp)
        {
            // Looping players never complete here. A finished non-looping player is rewound and
            // marked Completed, so the next Play starts again from position 0.
            if (this.playerState != PlayerStates.Playing || this.looping)
                return;

            lock (this._lockObj)
            {
                this.playerState = PlayerStates.Completed;
                this.mediaPlayer?.Pause();

                this.mediaPlayer?.SeekTo(0);
            }
        }

        public void Pause()
        {
            if (this.playerState != PlayerStates.Playing)
                return;

            lock (this._lockObj)
            {
                this.playerState = PlayerStates.Paused;
                this.mediaPlayer?.Pause();
            }
        }

        public void Play()
        {
            if (this.playerState == PlayerStates.Released)
                return;

            lock (this._lockObj)
            {
                switch (this.playerState)
                {
                    // Calling Play on a sound that is already playing restarts it from the
                    // beginning.
                    case PlayerStates.Playing:
                        this.mediaPlayer?.Pause();
                        this.mediaPlayer?.SeekTo(0);

                        this.Volume = this.volume;

                        this.mediaPlayer?.Start();
                        break;

                    case PlayerStates.Paused:
                    case PlayerStates.Completed:
                        this.playerState = PlayerStates.Playing;
                        this.Volume = this.volume;

                        this.mediaPlayer?.Start();
                        break;

                    // Playback begins in OnPrepared once the async prepare completes; until then
                    // the state stays Stopped, and a second Play waits for the same prepare.
                    case PlayerStates.Stopped:
                        if (this.mediaPlayer != null)
                            break;
                        BuildPlayer();
                        this.mediaPlayer?.PrepareAsync();
                        break;

                    default:
                        return;
                }
            }
        }

        public void Stop()
        {
            // A player still preparing is Stopped too, and is torn down here before it can start.
            if (this.playerState == PlayerStates.Released || (this.playerState == PlayerStates.Stopped && this.mediaPlayer == null))
                return;

            lock (this._lockObj)
            {
                this.playerState = PlayerStates.Stopped;

                // The listeners are detached first, so no prepare or completion callback reaches
                // this object while the player is being torn down.
                this.mediaPlayer?.SetOnPreparedListener(null);
                this.mediaPlayer?.SetOnCompletionListener(null);
                this.mediaPlayer?.Stop();
                this.mediaPlayer?.Reset();
                this.mediaPlayer?.Release();
                this.mediaPlayer?.Dispose();
                this.mediaPlayer = null;
            }
        }

        public void Release()
        {
            if (this.playerState == PlayerStates.Released)
                return;

            Stop();

            this.playerState = PlayerStates.Released;
        }

        private void BuildPlayer()
        {
            // A player is only built from Stopped, the state after a successful Load or a Stop.
            if (this.playerState != PlayerStates.Stopped)
                return;

            this.mediaPlayer = new MediaPlayer();
            this.mediaPlayer.Looping = this.looping;

            this.mediaPlayer?.SetAudioAttributes(new AudioAttributes.Builder()
                                                .SetContentType(AudioContentType.Music)
                                                .SetLegacyStreamType(Stream.Music)
                                                .SetUsage(AudioUsageKind.Game)
                                                .Build());
            this.mediaPlayer?.SetOnPreparedListener(this);
            this.mediaPlayer?.SetOnCompletionListener(this);

            this.mediaPlayer?.SetDataSource(FileSoundPath);
        }

        /// <summary>
        /// The finalizer releases the player if its owner never called Release.
        /// </summary>
        ~AudioPlayer()
        {
            this.Release();
            GC.SuppressFinalize(this);
        }
    }
}
