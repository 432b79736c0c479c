/*
 * Declares stdcall P/Invoke entry points into gts.dll covering card open, reset and configuration,
 * single-axis trapezoid, jog and homing moves, status and digital IO reads, analog IO, and
 * coordinated XY line and arc segments. Each native function returns a short status code, and
 * readings come back through out parameters. Parameter blocks travel as structs, by ref for set
 * calls and by out for get calls. Status-bit masks and IO-type selectors sit beside them, and one
 * managed overload shortens the full GT_GetSts signature.
 */
using System.Runtime.InteropServices;

namespace Plugin.Motion.LorraLor.SDK;

/// <summary>
/// 固高 GTS 系列运动控制卡 SDK P/Invoke 声明
/// 对应 gts.dll 动态链接库，C# 类型映射自 C 结构体
/// </summary>
public static class GTS
{
    /// <summary>
    /// The runtime loader finds the DLL on the first call into any of these methods. If it cannot
    /// be found, a DllNotFoundException surfaces at that call, not when the class is first
    /// referenced.
    /// </summary>
    private const string DLL_NAME = "gts.dll";

    // 状态位掩码（GT_SR_ 系列）
    public const int STS_AXIS_ENABLE    = 0x200;
    /// <summary>
    /// These masks are distinct single bits, so several of them can be tested against one status
    /// word with a bitwise AND.
    /// </summary>
    public const int STS_AXIS_MOVING    = 0x400;
    public const int STS_AXIS_ALARM     = 0x02;
    public const int STS_AXIS_PEL       = 0x20;
    public const int STS_AXIS_MEL       = 0x40;
    public const int STS_AXIS_FOLLOW_ERR = 0x10;
    public const int STS_AXIS_EMG       = 0x100;

    // IO 类型（MC_ 系列）：通用输入、通用输出
    public const short MC_GPI = 4;
    /// <summary>
    /// These values go in the diType and doType parameters of the IO calls below.
    /// </summary>
    public const short MC_GPO = 12;

    #region 设备管理

    /// <summary>
    /// Card numbers, axis numbers and modes are 16-bit to match the native short, and the returned
    /// short is a status code, not data.
    /// </summary>
    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
    public static extern short GT_Open(short cardNo, short mode);

    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
    public static extern short GT_Close(short cardNo);

    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
    public static extern short GT_Reset(short cardNo);

    /// <summary>
    /// CharSet.Ansi with LPStr converts the path to the system ANSI code page, so characters
    /// outside that page do not reach the native side intact.
    /// </summary>
    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public static extern short GT_LoadCfg(short cardNo, [MarshalAs(UnmanagedType.LPStr)] string fileName);

    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
    public static extern short GT_GetVersion(short cardNo, out string version);

    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
    public static extern short GT_GetAxisCount(short cardNo, out short axisCount);

    #endregion

    #region 轴控制

    /// <summary>
    /// Axis numbers are passed through exactly as given, with no conversion between zero-based and
    /// one-based numbering at this layer.
    /// </summary>
    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
    public static extern short GT_AxisOn(short cardNo, short axis);

    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
    public static extern short GT_AxisOff(short cardNo, short axis);

    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
    public static extern short GT_ClrSts(short cardNo, short axis, short count);

    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
    public static extern short GT_SetPrfPos(short cardNo, short axis, double pos);

    /// <summary>
    /// Each out double here receives a single value, which matches a count of 1, as the GT_GetSts
    /// wrapper at the end of the class passes.
    /// </summary>
    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
    public static extern short GT_GetPrfPos(short cardNo, short axis, out double pos, short count, out int clock);

    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
    public static extern short GT_SetEncPos(short cardNo, short axis, double pos);

    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
    public static extern short GT_GetEncPos(short cardNo, short axis, out double pos, short count, out int clock);

    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
    public static extern short GT_SetVel(short cardNo, short axis, double vel);

    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
    public static extern short GT_GetVel(short cardNo, short axis, out double vel);

    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
    public static extern short GT_GetEncVel(short cardNo, short axis, out double vel);

    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
    public static extern short GT_PrfTrap(short cardNo, short axis);

    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
    public static extern short GT_PrfJog(short cardNo, short axis);

    /// <summary>
    /// Set calls take the parameter struct by ref, so the caller's copy is marshaled in. Get calls
    /// use out, so the caller need not initialise the struct first.
    /// </summary>
    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
    public static extern short GT_SetTrapPrm(short cardNo, short axis, ref TTrapPrm trapPrm);

    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
    public static extern short GT_GetTrapPrm(short cardNo, short axis, out TTrapPrm trapPrm);

    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
    public static extern short GT_SetJogPrm(short cardNo, short axis, ref TJogPrm jogPrm);

    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
    public static extern short GT_GetJogPrm(short cardNo, short axis, out TJogPrm jogPrm);

    /// <summary>
    /// GT_Update and GT_Stop take a 32-bit mask, unlike GT_CrdStart's 16-bit one, so mask values
    /// above short.MaxValue fit only in these two calls.
    /// </summary>
    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
    public static extern short GT_Update(short cardNo, int mask);

    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
    public static extern short GT_Stop(short cardNo, int mask, short option);

    #endregion

    #region 回零

    /// <summary>
    /// Homing parameters follow the same ref-in and out-back pattern as the trap and jog blocks.
    /// </summary>
    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
    public static extern short GT_SetHomePrm(short cardNo, short axis, ref THomePrm homePrm);

    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
    public static extern short GT_GetHomePrm(short cardNo, short axis, out THomePrm homePrm);

    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
    public static extern short GT_GoHome(short cardNo, short axis);

    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
    public static extern short GT_GetHomeStatus(short cardNo, short axis, out short status);

    #endregion

    #region 状态查询

    /// <summary>
    /// This is the full form of the status read: it takes a count and also returns a clock value.
    /// </summary>
    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
    public static extern short GT_GetSts(short cardNo, short axis, out int status, short count, out int clock);

    #endregion

    #region IO 操作

    /// <summary>
    /// Digital IO is read and written as a whole int word per IO type, while GT_SetDoBit changes
    /// one bit through bitNo and value.
    /// </summary>
    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
    public static extern short GT_GetDi(short cardNo, short diType, out int diValue);

    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
    public static extern short GT_GetDo(short cardNo, short doType, out int doValue);

    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
    public static extern short GT_SetDo(short cardNo, short doType, int doValue);

    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
    public static extern short GT_SetDoBit(short cardNo, short doType, short bitNo, short value);

    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
    public static extern short GT_GetAdc(short cardNo, short channel, out double value, short count, out int clock);

    /// <summary>
    /// GT_GetAdc returns one double through out and GT_SetDac takes one by ref, and both pass a
    /// count with it.
    /// </summary>
    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
    public static extern short GT_SetDac(short cardNo, short channel, ref double value, short count);

    #endregion

    #region 联动运动

    /// <summary>
    /// The coordinate-system block is passed by ref for the crd number that the segment and start
    /// calls then name.
    /// </summary>
    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
    public static extern short GT_SetCrdPrm(short cardNo, short crd, ref TCrdPrm crdPrm);

    /// <summary>
    /// Endpoints x and y are int, while velocities, accelerations and the arc center coordinates
    /// are double.
    /// </summary>
    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
    public static extern short GT_LnXY(short cardNo, short crd, int x, int y, double synVel,
        double synAcc, double velEnd, short fifo);

    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
    public static extern short GT_ArcXYC(short cardNo, short crd, int x, int y,
        double xCenter, double yCenter, short dir, double synVel,
        double synAcc, double velEnd, short fifo);

    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
    public static extern short GT_CrdStart(short cardNo, short mask, short option);

    /// <summary>
    /// Three results come back through out parameters: status, segment and fifoSpace.
    /// </summary>
    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
    public static extern short GT_CrdStatus(short cardNo, short crd,
        out short status, out int segment, out int fifoSpace);

    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
    public static extern short GT_CrdClear(short cardNo, short crd, short fifo);

    #endregion

    #region 辅助封装

    /// <summary>
    /// Passes 1 for count and discards clock. Overload resolution picks this method whenever
    /// exactly three arguments are given.
    /// </summary>
    public static short GT_GetSts(short cardNo, short axis, out int status)
    {
        return GT_GetSts(cardNo, axis, out status, 1, out _);
    }

    #endregion
}
