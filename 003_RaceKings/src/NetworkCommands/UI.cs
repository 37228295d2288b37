/*
 * UI command carrying one float-sized reaction time under opcode 500, with a check for the 500–599
 * block.
 */
namespace NetworkCommands
{
    public static class UI
    {
        // Is in the range of UI Commands
        public static bool IsUICommand(int opCode) { return (opCode >= 500 && opCode < 600); }

        public static class ReactionTime
        {
            public static int Code = 500;
            public static uint[] DataSizes = new uint[1] { sizeof(float) };
            public static string Readable = "UI_ReactionTime [" + Code + "]";
        }
    }
}
