using System;
using System.Linq;

namespace NetworkCommands
{
    /// <summary>
    /// Codes 200 to 299 belong here. Each nested class must keep its Code inside that range.
    /// </summary>
    public static class ClockSynching
    {
        // Is it in the range of ClockSynch commands
        public static bool IsClockSynchCommand(int opCode) { return (opCode >= 200 && opCode < 300); }

        public static class Initiate
        {
            /// <summary>
            /// The three byte values 0, 1 and 2 are distinct values for the sequence item.
            /// </summary>
            public static byte ZeroByte = 0; // 0 = no time difference from host (i.e. this device / client has a faster running clock than the host)
            public static byte FirstTestBit = 1;
            public static byte LastTestBit = 2;
            public static byte Index = 0; // Which data item contains the sequence?
            public static int Code = 200;
            /// <summary>
            /// Two one-byte items. Index points at item 0 as the one holding the sequence.
            /// </summary>
            public static uint[] DataSizes = new uint[2] { sizeof(byte), sizeof(byte) };
            public static string Readable = "ClockSynching_Initiate [" + Code + "]";
        }

        public static class InitiateResponse
        {
            public static int Code = 201;
            public static byte Index = 0;   // Which data item contains the sequence?
            /// <summary>
            /// A double followed by a byte, 8 + 1 = 9 bytes of payload.
            /// </summary>
            public static uint[] DataSizes = new uint[2] { sizeof(double), sizeof(byte) };
            public static string Readable = "ClockSynching_InitiateResponse [" + Code + "]";
        }

        public static class ClockSynch
        {
            public static int Code = 202;
            public static byte Index = 0;   // Which data item contains the sequence?
            public static uint[] DataSizes = new uint[2] { sizeof(double), sizeof(byte) };
            public static string Readable = "ClockSynching_ClockSynch [" + Code + "]";
        }

        public static class ClockSynchComplete
        {
            public static int Code = 203;
            public static byte Index = 0;   // Which data item contains the sequence?
            /// <summary>
            /// The completion message carries a single bool.
            /// </summary>
            public static uint[] DataSizes = new uint[1] { sizeof(bool) };
            public static string Readable = "ClockSynching_ClockSynchComplete [" + Code + "]";
        }
    }
}
