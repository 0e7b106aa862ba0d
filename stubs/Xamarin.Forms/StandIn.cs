// Stand-in for Xamarin.Forms (not served here): StandIn, where what a person would see is printed and kept for tests.
using System;
using System.Collections.Generic;

namespace Xamarin.Forms
{
    public static class StandIn
    {
        static readonly object gate = new object();
        static readonly List<string> lines = new List<string>();

        /// <summary>Prints one line to stdout and keeps it for tests.</summary>
        public static void Show(string line)
        {
            lock (gate)
            {
                lines.Add(line);
                Console.WriteLine(line);
            }
        }

        public static IReadOnlyList<string> Lines { get { lock (gate) return lines.ToArray(); } }

        public static void Clear() { lock (gate) lines.Clear(); }

        /// <summary>The answer of the two-button DisplayAlert (accept = true).</summary>
        public static bool AlertAnswer { get; set; } = true;

        /// <summary>The display size pages get as their Width/Height (the Android stand-in may set it).</summary>
        public static double ScreenWidth { get; set; } = 360;
        public static double ScreenHeight { get; set; } = 640;
    }
}
