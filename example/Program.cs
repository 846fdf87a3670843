using System;
using Android.App;
using NumbersAndCards.Droid;

namespace NumbersAndCards.Example
{
    /// <summary>
    /// The host's part: launches MainActivity as Android does and finishes it at the end of the
    /// standard input.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var host = new ActivityHost();
            host.Launch(new MainActivity());
            Console.WriteLine("MainActivity is running; end the input to close it.");

            while (Console.ReadLine() != null)
            {
            }

            host.Finish();
            Console.WriteLine("MainActivity is destroyed.");
        }
    }
}
