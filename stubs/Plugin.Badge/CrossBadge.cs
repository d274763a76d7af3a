// Stand-in for the badge plugin (not served here): the app icon's badge, kept and printed.
using System;

namespace Plugin.Badge
{
    public static class CrossBadge
    {
        public static Badge Current { get; } = new Badge();
    }

    public class Badge
    {
        public int Count { get; private set; }

        public void SetBadge(int count)
        {
            Count = count;
            Console.WriteLine("Badge: " + count);
        }

        public void ClearBadge()
        {
            Count = 0;
            Console.WriteLine("Badge cleared");
        }
    }
}
