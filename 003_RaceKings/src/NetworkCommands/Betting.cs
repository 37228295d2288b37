/*
 * Betting opcodes in the 400–499 block: each nested class pairs a code with the byte sizes of its
 * payload items and a label for logs, built from Code when the class initialises.
 */
namespace NetworkCommands
{
    public static class Betting
    {
        // Is in the range of Betting commands
        public static bool IsBettingCommand(int opCode) { return (opCode >= 400 && opCode < 500); }

        public static class StartBetting
        {
            public static int Code = 400;
            public static uint[] DataSizes = new uint[1] { sizeof(bool) };
            public static string Readable = "Betting_StartBetting [" + Code + "]";
        }

        public static class BetAction
        {
            public static int Code = 401;
            public static uint[] DataSizes = new uint[2] { sizeof(float), sizeof(int) };
            public static string Readable = "Betting_BetAction [" + Code + "]";
        }
    }
}
