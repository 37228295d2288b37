/*
 * Car position command: opcode 101, whose payload is four float-sized items then one int-sized
 * item, plus a check for the 100–199 block.
 */
namespace NetworkCommands
{
    public static class CarPosition
    {
        public static int Code = 101;
        public static uint[] DataSizes = new uint[5] { sizeof(float), sizeof(float), sizeof(float), sizeof(float), sizeof(int) };
        public static string Readable = "CarPosition [" + Code + "]";

        // Is in the range of Car Position commands
        public static bool IsCarPositionCommand(int opCode) { return (opCode >= 100 && opCode < 200); }
    }
}
