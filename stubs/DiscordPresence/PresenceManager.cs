// Stand-in for the DiscordPresence package (rich presence): records the last presence sent; no network.
namespace DiscordPresence
{
    public static class PresenceManager
    {
        /// <summary>The last details line sent (null before any).</summary>
        public static string Detail { get; private set; }

        /// <summary>The last state line sent.</summary>
        public static string State { get; private set; }

        /// <summary>The last start time sent, in seconds since the Unix epoch (-1: none).</summary>
        public static long StartTimestamp { get; private set; } = -1;

        /// <summary>How many presences were sent.</summary>
        public static int UpdateCount { get; private set; }

        public static void UpdatePresence(string detail, string state = null, long start = -1)
        {
            Detail = detail;
            State = state;
            StartTimestamp = start;
            UpdateCount++;
        }

        public static void Reset()
        {
            Detail = null;
            State = null;
            StartTimestamp = -1;
            UpdateCount = 0;
        }
    }
}
