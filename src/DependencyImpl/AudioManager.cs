/*
 * Keeps a list of AudioPlayer objects keyed by integer id. Each player plays a file that it writes
 * into an "audio_players" folder under local application data. Initialize sets that folder and
 * empties it. Adding a player whose id already exists reuses that object after releasing it and
 * deleting its file. Removing one player, or releasing all of them, stops them and deletes their
 * files. File errors are reported to App Center Crashes and swallowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Media;
using Microsoft.AppCenter.Crashes;
using NumbersAndCards.DependencyServices;
using Directory = System.IO.Directory;
using File = System.IO.File;
using Path = System.IO.Path;

[assembly: Xamarin.Forms.Dependency(typeof(NumbersAndCards.Droid.DependencyImpl.AudioManager))]
namespace NumbersAndCards.Droid.DependencyImpl
{
    public class AudioManager : IAudioManager
    {
        private string playersDir;
        private List<AudioPlayer> audioPlayers = new List<AudioPlayer>();

        public void Initialize()
        {
            playersDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "audio_players");

            ClearPlayersDir();
        }

        public IAudioPlayer AddAudioPlayer(int id, System.IO.Stream audioStream, bool looping)
        {
            var check = this.audioPlayers.FirstOrDefault(x => x.Id == id);
            if (check != null)
            {
                check.Release();

                // Deleting first matters: Load writes the stream only when the file is missing, so
                // keeping the old file would replay the previous sound.
                DeleteAudio(check.FileSoundPath);

                check.Id = id;
                check.Load(audioStream, playersDir, looping);

                return check;
            }

            var player = new AudioPlayer() { Id = id };
            audioPlayers.Add(player);

            player.Load(audioStream, playersDir, looping);

            return player;
        }

        public List<IAudioPlayer> GetAudioPlayers()
        {
            // Returns a copy, so callers cannot add to or remove from the manager's list.
            return new List<IAudioPlayer>(audioPlayers);
        }

        public IAudioPlayer GetAudioPlayer(int id)
        {
            return this.audioPlayers.FirstOrDefault(x => x.Id == id);
        }

        public void RemoveAudioPlayer(int id)
        {
            var check = this.audioPlayers.FirstOrDefault(x => x.Id == id);
            if (check == null)
                return;

            // Releasing before deleting stops the media player from reading the file that is
            // removed next.
            check.Release();
            this.audioPlayers.Remove(check);

            DeleteAudio(check.FileSoundPath);
        }

        public void Release()
        {
            this.audioPlayers.ForEach(x => x?.Release());
            this.audioPlayers.Clear();

            ClearPlayersDir();
        }

        private void ClearPlayersDir()
        {
            try
            {
                if (Directory.Exists(playersDir))
                {
                    // The recursive delete followed by CreateDirectory leaves an empty folder,
                    // which both Initialize and Release rely on.
                    Directory.Delete(playersDir, true);
                }
                Directory.CreateDirectory(playersDir);
            }
            catch (Exception e)
            {
                Crashes.TrackError(e, new System.Collections.Generic.Dictionary<string, string>() { { "AUDIO_CLEAR_DIR", playersDir } });
            }
        }

        private void DeleteAudio(string audioFile)
        {
            try
            {
                if (File.Exists(audioFile))
                {
                    File.Delete(audioFile);
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e, new System.Collections.Generic.Dictionary<string, string>() { { "AUDIO_DELETE", audioFile } });
            }
        }
    }
}
