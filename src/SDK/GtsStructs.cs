/*
 * Plain value structs that group parameters for coordinate-system, homing, jog and trapezoidal
 * moves, with fields as short, int or double values and interop marshaling attributes on the two
 * array fields.
 */
using System.Runtime.InteropServices;

namespace Plugin.Motion.LorraLor.SDK
{
    public struct TCrdPrm
    {
        public short dimension;
        /// <summary>
        /// ByValArray with SizeConst 8 stores profile inline in the struct as eight shorts, not as
        /// a pointer.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public short[] profile;
        public double synVelMax;
        public double synAccMax;
        public short evenTime;
        public short setOriginFlag;
        /// <summary>
        /// originPos is likewise laid out inline as eight ints.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public int[] originPos;
    }

    public struct THomePrm
    {
        public short homeMode;
        public short homeDir;
        public double homeVelH;
        public double homeVelL;
        public double homeAcc;
        public double homeOffset;
        public short escapeStep;
    }

    public struct TJogPrm
    {
        public double acc;
        public double dec;
        public double smooth;
    }

    public struct TTrapPrm
    {
        public double acc;
        public double dec;
        public double velStart;
        public short smoothTime;
    }
}
