/*
 * Holds the helpers the tests share: launching MainActivity in a new host after clearing recorded
 * global state, resolving services, signing in, polling for a condition and building a WAV stream
 * in memory. The last host is kept in a static field so the next launch can finish it.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Gms.Common;
using Android.Media;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using NumbersAndCards.DependencyServices;
using NumbersAndCards.Droid;
using Plugin.InAppBilling;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NumbersAndCards.Tests
{
    /// <summary>
    /// Ends the app that an earlier test left running, resets the stand-ins and launches
    /// MainActivity through the host, as Android starts the app.
    /// </summary>
    internal static class TestApp
    {
        private static ActivityHost last;

        public static ActivityHost Launch()
        {
            // With no earlier host the null-conditional gives null, which is not equal to false,
            // so only a still-running activity is finished.
            if (last?.Activity.IsFinishing == false)
            {
                last.Finish();
            }
            PlayServices.Reset();
            CrossInAppBilling.Reset();
            Connectivity.NetworkAccess = NetworkAccess.Internet;
            MediaPlayer.Active.Clear();
            Analytics.TrackedEvents.Clear();
            Crashes.TrackedErrors.Clear();

            last = new ActivityHost();
            last.Launch(new MainActivity());
            return last;
        }

        public static T Get<T>() where T : class => DependencyService.Get<T>();

        public static async Task<IAccountManager> SignIn()
        {
            var account = Get<IAccountManager>();
            await account.SignIn();
            await WaitFor(() => account.IsSignedIn && !account.IsSigning);
            return account;
        }

        public static async Task WaitFor(Func<bool> condition)
        {
            // Polls up to 200 times at 25 ms, about five seconds, then asserts once more so a
            // condition that never holds fails the test.
            for (var i = 0; i < 200 && !condition(); i++)
            {
                await Task.Delay(25);
            }
            Assert.True(condition());
        }

        /// <summary>
        /// A silent 8 kHz, 8-bit mono WAV of the given length.
        /// </summary>
        public static MemoryStream Wav(int milliseconds)
        {
            // At 8000 one-byte samples a second there are 8 bytes per millisecond, so 10 ms gives
            // 80 data bytes and a RIFF size of 116; each ASCII tag letter is written as one byte.
            var samples = 8 * milliseconds;
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write("RIFF".ToCharArray());
            writer.Write(36 + samples);
            writer.Write("WAVEfmt ".ToCharArray());
            writer.Write(16);
            writer.Write((short)1);
            writer.Write((short)1);
            writer.Write(8000);
            writer.Write(8000);
            writer.Write((short)1);
            writer.Write((short)8);
            writer.Write("data".ToCharArray());
            writer.Write(samples);
            writer.Write(new byte[samples]);
            stream.Position = 0;
            return stream;
        }
    }
}
