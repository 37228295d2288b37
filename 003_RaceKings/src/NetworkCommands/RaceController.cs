/*
 * Start-line commands for the race controller, codes 300 and 301 in the 300–399 block; unlike the
 * betting and UI commands, neither declares DataSizes for a payload.
 */
namespace NetworkCommands
{
    public static class RaceController
    {
        // Is in the range of RaceController commands
        public static bool IsRaceControllerCommand(int opCode) { return (opCode >= 300 && opCode < 400); }

        public static class OnStartLine
        {
            public static int Code = 300;
            public static string Readable = "RaceController_OnStartLine [" + Code + "]";
        }

        public static class OnStartLineResponse
        {
            public static int Code = 301;
            public static string Readable = "RaceController_OnStartLineResponse [" + Code + "]";
        }
    }
}
