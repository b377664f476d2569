/*
 * Defaults for the audio player's host, TCP port and the left and right HP numbers.
 */
namespace ExpSuite
{
    internal static class INIOptions
    {
        public static int glPlayerHPLeft = 1;
        public static int glPlayerHPRight = 2;
        public static string gszPlayerHost = "localhost";
        public static int glPlayerPort = 9310;
    }
}
