// Stand-in for App Center Analytics and Crashes: keeps what the app tracks and writes it to
// standard error. It is not App Center: nothing is sent.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static List<(string Name, IDictionary<string, string> Properties)> TrackedEvents { get; } = new List<(string Name, IDictionary<string, string> Properties)>();

        /// <summary>
        /// This stub records calls even when AppCenter.Start was never made; App Center drops
        /// events tracked before it starts.
        /// </summary>
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            TrackedEvents.Add((name, properties));
            Console.Error.WriteLine($"[Analytics] {name} {Crashes.Crashes.Format(properties)}");
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static List<(Exception Error, IDictionary<string, string> Properties)> TrackedErrors { get; } = new List<(Exception Error, IDictionary<string, string> Properties)>();

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            TrackedErrors.Add((exception, properties));
            Console.Error.WriteLine($"[Crashes] {exception.GetType().Name}: {exception.Message} {Format(properties)}");
        }

        internal static string Format(IDictionary<string, string> properties)
        {
            return string.Join(", ", (properties ?? new Dictionary<string, string>()).Select(x => $"{x.Key}={x.Value}"));
        }
    }
}
