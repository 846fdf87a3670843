using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Media;
using NumbersAndCards.DependencyServices;
using NumbersAndCards.Droid.DependencyImpl;
using Xunit;

namespace NumbersAndCards.Tests
{
    public class AudioTests
    {
        [Fact]
        public async Task ASoundPlaysPausesEndsAndPlaysAgain()
        {
            TestApp.Launch();
            var audio = TestApp.Get<IAudioManager>();

            // The cast gives access to FileSoundPath. The sound is written to a file named from
            // the player's id, here player_1.wav.
            var player = (AudioPlayer)audio.AddAudioPlayer(1, TestApp.Wav(400), false);
            Assert.Same(player, audio.GetAudioPlayer(1));
            Assert.Same(player, audio.GetAudioPlayers().Single());
            Assert.Equal("player_1.wav", Path.GetFileName(player.FileSoundPath));

            player.Play();
            var mediaPlayer = MediaPlayer.Active.Single();
            Assert.Equal(player.FileSoundPath, mediaPlayer.DataSource);
            Assert.Equal(400, mediaPlayer.Duration);
            // Playback starts some time after Play returns, so the test waits for it.
            await TestApp.WaitFor(() => mediaPlayer.IsPlaying);

            player.Pause();
            Assert.False(mediaPlayer.IsPlaying);
            player.Play();
            Assert.True(mediaPlayer.IsPlaying);

            // The 400 ms sound plays out on its own and ends at position 0. Play then starts it
            // again on the same media player.
            await TestApp.WaitFor(() => !mediaPlayer.IsPlaying && mediaPlayer.CurrentPosition == 0);
            player.Play();
            Assert.True(mediaPlayer.IsPlaying);

            // Stop releases the media player.
            player.Stop();
            Assert.Empty(MediaPlayer.Active);
        }

        [Fact]
        public async Task PlayersKeepTheirRules()
        {
            var host = TestApp.Launch();
            var audio = TestApp.Get<IAudioManager>();

            var music = audio.AddAudioPlayer(2, TestApp.Wav(50), true);
            music.Play();
            await TestApp.WaitFor(() => MediaPlayer.Active.Single().IsPlaying);
            // Volume is clamped to 0 to 1 on the player and the media player alike: 1.5 gives 1,
            // and -1 gives 0.
            music.Volume = 1.5f;
            Assert.Equal(1f, music.Volume);
            Assert.Equal(1f, MediaPlayer.Active.Single().Volume);
            music.Volume = -1f;
            Assert.Equal(0f, MediaPlayer.Active.Single().Volume);
            // After 150 ms, three times the 50 ms sound, the player added with true is still
            // playing.
            await Task.Delay(150);
            Assert.True(MediaPlayer.Active.Single().IsPlaying);

            // Adding id 2 again returns the same player. It rewrites the file with the new sound
            // and releases the media player that was playing.
            var reloaded = (AudioPlayer)audio.AddAudioPlayer(2, TestApp.Wav(80), false);
            Assert.Same(music, reloaded);
            Assert.Equal(TestApp.Wav(80).ToArray(), File.ReadAllBytes(reloaded.FileSoundPath));
            Assert.Empty(MediaPlayer.Active);

            var removed = (AudioPlayer)audio.AddAudioPlayer(3, TestApp.Wav(50), false);
            // Removing a player deletes its file. A later Play on the removed player creates no
            // media player, and the lookup gives null.
            audio.RemoveAudioPlayer(3);
            Assert.False(File.Exists(removed.FileSoundPath));
            removed.Play();
            Assert.Empty(MediaPlayer.Active);
            Assert.Null(audio.GetAudioPlayer(3));

            reloaded.Play();
            // Finishing the host clears every player, releases the playing media player and leaves
            // the sound folder empty.
            host.Finish();
            Assert.Empty(audio.GetAudioPlayers());
            Assert.Empty(MediaPlayer.Active);
            Assert.Empty(Directory.GetFiles(Path.GetDirectoryName(reloaded.FileSoundPath)));
        }

        [Fact]
        public async Task APlayerStillPreparingPlaysOnceAndStops()
        {
            TestApp.Launch();
            var player = TestApp.Get<IAudioManager>().AddAudioPlayer(4, TestApp.Wav(200), true);

            // Two Play calls while the sound is still preparing create one media player only.
            player.Play();
            player.Play();
            var mediaPlayer = MediaPlayer.Active.Single();
            await TestApp.WaitFor(() => mediaPlayer.IsPlaying);

            // A Stop, Play, Stop run in quick order must leave no media player active 50 ms later.
            player.Stop();
            player.Play();
            player.Stop();
            await Task.Delay(50);
            Assert.Empty(MediaPlayer.Active);
        }
    }
}
