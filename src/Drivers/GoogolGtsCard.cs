/*
 * Drives a GTS-series motion card through the static GTS SDK calls. Millimetre-based requests
 * become pulse units by multiplying by PulseEquiv, and read-backs are divided by it. Initialize
 * must run first: it opens and resets the card, reads the axis count and builds the per-axis state
 * and home-tracking arrays that later calls index into. Until then most motion and I/O methods
 * return -1. Point moves program each axis's profile and trigger it with GT_Update, whose mask
 * uses bit n for axis n while the SDK calls take axis n+1. Homing is tracked in software by three
 * per-axis flags that RefreshHomeState advances from polled status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRAVANIA.Core.Abstractions;
using BRAVANIA.Motion.Abstractions;
using BRAVANIA.Motion.AdapterSupport;
using BRAVANIA.Motion.Enums;
using BRAVANIA.Motion.Models;
using BRAVANIA.Motion.Requests;
using BRAVANIA.Plugin.SDK.Registration;
using Plugin.Motion.LorraLor.SDK;

namespace Plugin.Motion.LorraLor.Drivers
{
    /// <summary>
    /// 固高 (LorraLor) GTS 系列运动控制卡实现
    /// 包装 Plugin.Motion.LorraLor.SDK.GTS 静态 API
    /// </summary>
    [Singleton<IMotionCard>]
    [Named<IMotionCard>("LorraLor")]
    public class GoogolGtsCard : IMotionCard, IInterpolationMotionCard, IMultiAxisPointMotionCard, INamedChannelMotionCard, IAnalogConfigurableCard, IAxisErrorClearMotionCard, IAxisStatusNormalizer, IHomeStatusMotionCard
    {
        /// <summary>
        /// Axis parameters last given by ApplyAxisParams. BuildAxisCollection takes names and
        /// parameters from here and uses defaults for indices past the end of the list.
        /// </summary>
        private IReadOnlyList<AxisParam> _axisParams = Array.Empty<AxisParam>();
        /// <summary>
        /// Optional logger. Every use goes through ?. so a null logger only turns logging off.
        /// </summary>
        private readonly ILogService _logger;
        /// <summary>
        /// Per-axis state objects. The array stays empty until Initialize calls
        /// BuildAxisCollection, so helpers that write _axes[axisNo] need a successful Initialize
        /// first.
        /// </summary>
        private AxisState[] _axes = Array.Empty<AxisState>();
        /// <summary>
        /// Set only after the card is open and the axis arrays are built; Close clears it again.
        /// </summary>
        private bool _initialized;
        /// <summary>
        /// Card index passed as the first argument of every GTS call. The parameterless constructor
        /// leaves it at 0.
        /// </summary>
        private short _cardNo;

        // ---- IMotionCard 属性 ----
        public string Key { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public int CardId => _cardNo;
        public bool IsInitialized => _initialized;

        /// <summary>
        /// Polling is handed to the shared MotionCardStateRefresher, which receives this card
        /// instance.
        /// </summary>
        public void RefreshAxes() => MotionCardStateRefresher.RefreshAll(this);

        public void RefreshAxis(int axisNo) => MotionCardStateRefresher.RefreshOne(this, axisNo);
        /// <summary>
        /// The default of 8 survives only if GT_GetAxisCount fails or reports zero. The final value
        /// sizes _axes and the home-tracking arrays and bounds the axis checks in the multi-axis
        /// moves.
        /// </summary>
        public int AxisCount { get; private set; } = 8;
        public IReadOnlyList<IAxis> Axes => _axes;
        public int DiCount { get; private set; } = 16;
        public int DoCount { get; private set; } = 16;
        public int AdCount { get; private set; } = 4;
        public int DaCount { get; private set; } = 4;
        /// <summary>
        /// These port lists are always empty. Digital and analog channels are reached by index
        /// through GetDi, SetDo, GetDo, GetAd, GetDa and SetDa.
        /// </summary>
        public IReadOnlyList<IDiPort> DiPorts => Array.Empty<IDiPort>();
        public IReadOnlyList<IDoPort> DoPorts => Array.Empty<IDoPort>();
        public IReadOnlyList<IAdPort> AdPorts => Array.Empty<IAdPort>();
        public IReadOnlyList<IDaPort> DaPorts => Array.Empty<IDaPort>();

        // ---- 固高特有属性 ----
        public double PulseEquiv { get; set; } = 1000.0;
        /// <summary>
        /// DefaultAcc is used when a requested acceleration or deceleration is zero or negative. It
        /// goes to the card unscaled, so it is already in pulse units, unlike requested values.
        /// PulseEquiv just above is the pulses-per-millimetre factor: at 1000, a 12.5 mm target
        /// becomes 12500 pulses and 8000 read-back pulses become 8 mm.
        /// </summary>
        public double DefaultAcc { get; set; } = 100000.0;
        public IMotionErrorMapper ErrorMapper { get; } = new GoogolErrorMapper();

        public GoogolGtsCard(ILogService logger = null)
        {
            _logger = logger;
        }

        /// <summary>
        /// Use this form to address a card other than index 0.
        /// </summary>
        public GoogolGtsCard(short cardNo, ILogService logger = null)
        {
            _cardNo = cardNo;
            _logger = logger;
        }

        /// <summary>
        /// Caches the parameter list and copies name and parameter into axis states that already
        /// exist. Before Initialize, _axes is empty, so only the cache changes and
        /// BuildAxisCollection applies it later. With 8 axes and 3 parameters, only axes 0 to 2 are
        /// updated here.
        /// </summary>
        public void ApplyAxisParams(IReadOnlyList<AxisParam> axisParams)
        {
            _axisParams = axisParams;
            for (var i = 0; i < Math.Min(_axes.Length, axisParams.Count); i++)
            {
                _axes[i].Param = axisParams[i];
                _axes[i].Name = axisParams[i].Name;
            }
            // 如果已经初始化，实时更新运动参数
            if (_initialized && axisParams.Count > 0)
            {
                // 更新脉冲当量（用于后续计算）
                PulseEquiv = axisParams[0].PulsePerMm > 0 ? axisParams[0].PulsePerMm : PulseEquiv;
                // Nothing is written to the card. Only PulseEquiv changes, taken from axis 0's
                // PulsePerMm when that value is positive, and it becomes the scale for every axis.
                _logger?.Warn("[LorraLor] 轴参数已更新到驱动缓存，部分参数暂不支持即时写入控制卡");
            }
        }

        /// <summary>
        /// _homed marks a confirmed origin, _homing marks a GT_GoHome still in progress, and
        /// _homeStartObserved records that the axis was seen moving after that start.
        /// StartHomeTracking, AbortHoming, ClearHomeTracking and RefreshHomeState keep the three
        /// arrays in step.
        /// </summary>
        private bool[] _homed = Array.Empty<bool>();
        private bool[] _homing = Array.Empty<bool>();
        private bool[] _homeStartObserved = Array.Empty<bool>();
        /// <summary>
        /// Last raw value written to each DA channel. GetDa answers from this cache instead of
        /// reading the card.
        /// </summary>
        private double[] _daRawCache = Array.Empty<double>();
        /// <summary>
        /// Scaling configuration per analog input channel by index. A channel without an entry is
        /// scaled with a null configuration.
        /// </summary>
        private AnalogChannelCfg[] _adConfigs = Array.Empty<AnalogChannelCfg>();
        private AnalogChannelCfg[] _daConfigs = Array.Empty<AnalogChannelCfg>();

        /// <summary>
        /// Recreates every per-axis array from AxisCount, which discards earlier home flags and
        /// axis status. Initialize calls it once the card's axis count is known.
        /// </summary>
        private void BuildAxisCollection()
        {
            _axes = new AxisState[AxisCount];
            _homed = new bool[AxisCount];
            _homing = new bool[AxisCount];
            _homeStartObserved = new bool[AxisCount];
            for (var i = 0; i < AxisCount; i++)
            {
                // Axes past the cached parameter list get a fresh default parameter. With 8 axes
                // and 5 parameters, axes 5 to 7 become Axis5, Axis6 and Axis7.
                _axes[i] = new AxisState
                {
                    Index = i,
                    Name = i < _axisParams.Count ? _axisParams[i].Name : $"Axis{i}",
                    Param = i < _axisParams.Count ? _axisParams[i] : new AxisParam { Index = i, Name = $"Axis{i}" }
                };
            }
            // Every cached DA raw value starts at 0. GetDa therefore reports the scaled value of
            // raw 0 until SetDa succeeds on that channel.
            _daRawCache = new double[DaCount];
        }

        /// <summary>
        /// Returns GT_Open's code if opening fails, 0 on success and -1 on an exception. Opening is
        /// the only SDK failure that stops initialization.
        /// </summary>
        public int Initialize()
        {
            try
            {
                _logger?.Info("初始化固高板卡 " + Name);
                var rtn = GTS.GT_Open(_cardNo, 1);
                if (rtn != 0) { _logger?.Error($"固高板卡打开失败: 错误码={rtn}"); return rtn; }
                rtn = GTS.GT_Reset(_cardNo);
                // A failed reset is only logged, and initialization continues.
                if (rtn != 0) { _logger?.Warn($"固高板卡复位失败: {rtn}"); }

                // 读取控制卡总轴数
                rtn = GTS.GT_GetAxisCount(_cardNo, out short cardTotalAxis);
                // The card's count replaces the current AxisCount only when the read succeeds and
                // is positive.
                if (rtn == 0 && cardTotalAxis > 0)
                {
                    AxisCount = cardTotalAxis;
                }
                _logger?.Info($"板卡 {_cardNo} 总轴数: {AxisCount}");

                // 根据 AxisCount 创建轴集合
                BuildAxisCollection();

                // The flag is set only after the arrays exist, because the initialized checks in
                // other methods guard the indexing into them.
                _initialized = true;
                return 0;
            }
            catch (Exception ex) { _logger?.Error("固高板卡初始化异常: " + ex.Message, ex); return -1; }
        }

        /// <summary>
        /// Returns 0 without calling the card when it is not open. Otherwise it returns GT_Close's
        /// code. The flag is cleared whatever that code is, so a second Close returns 0 at once.
        /// </summary>
        public int Close()
        {
            if (!_initialized) return 0;
            try
            {
                _logger?.Info("关闭固高板卡 " + Name);
                var rtn = GTS.GT_Close(_cardNo);
                _initialized = false;
                return rtn;
            }
            catch (Exception ex) { _logger?.Error("固高板卡关闭异常: " + ex.Message, ex); return -1; }
        }

        /// <summary>
        /// Reflects only the driver's own flag; the card itself is not queried.
        /// </summary>
        public int GetStatus() => _initialized ? 0 : -1;

        /// <summary>
        /// Closes only an open card, so repeated Dispose calls do nothing more.
        /// </summary>
        public void Dispose()
        {
            if (_initialized) Close();
        }

        /// <summary>
        /// Position and speeds are in millimetre units and are scaled to pulses. For axisNo 2,
        /// position 12.5 and PulseEquiv 1000, the SDK gets axis 3 and target 12500 pulses, and
        /// GT_Update gets mask 4. The method returns GT_Update's code.
        /// </summary>
        public int AbsMove(int axisNo, double position, double startVelocity, double maxVelocity, double acceleration, double deceleration)
        {
            if (!_initialized) return -1;
            try
            {
                var axis = (short)(axisNo + 1); // SDK 轴号从 1 开始，掩码第 axisNo 位
                _logger?.Debug($"[LorraLor] 轴{axisNo} 绝对运动 -> {position}mm");

                // 设置轴为梯形运动模式
                var rtn = GTS.GT_PrfTrap(_cardNo, axis);
                if (rtn != 0) { _logger?.Warn($"[LorraLor] GT_PrfTrap 失败: {rtn}"); return rtn; }

                // 配置梯形参数（单位: PULSE）
                var prm = new TTrapPrm
                {
                    acc = acceleration > 0 ? acceleration * PulseEquiv : DefaultAcc,
                    dec = deceleration > 0 ? deceleration * PulseEquiv : DefaultAcc,
                    velStart = startVelocity * PulseEquiv,
                    smoothTime = 25
                };
                // Zero or negative acceleration and deceleration fall back to DefaultAcc. The
                // start velocity is scaled without any check. A failed GT_PrfTrap is the only step
                // that ends the method early.
                rtn = GTS.GT_SetTrapPrm(_cardNo, axis, ref prm);

                // 设置速度（PULSE/s）
                rtn = GTS.GT_SetVel(_cardNo, axis, maxVelocity * PulseEquiv);

                // 设置目标位置（PULSE）
                rtn = GTS.GT_SetPrfPos(_cardNo, axis, position * PulseEquiv);

                // 数据更新
                int mask = 1 << axisNo;
                // GT_Update starts the programmed profile. Its mask bit is the 0-based axis
                // number, so axis 0 is bit 0 while the SDK calls above use axis 1.
                rtn = GTS.GT_Update(_cardNo, mask);

                return rtn;
            }
            catch (Exception ex) { _logger?.Error("[LorraLor] 绝对运动异常: " + ex.Message, ex); return -1; }
        }

        /// <summary>
        /// Relative moves become absolute targets from the card's commanded position. Only the sign
        /// of the distance sets the direction, because the speed is passed as an absolute value.
        /// </summary>
        public int RelMove(int axisNo, double distance, double startVelocity, double maxVelocity, double acceleration, double deceleration)
        {
            if (!_initialized) return -1;
            try
            {
                var axis = (short)(axisNo + 1);
                _logger?.Debug($"[LorraLor] 轴{axisNo} 相对运动 -> {distance}mm");

                // 获取当前位置
                GTS.GT_GetPrfPos(_cardNo, axis, out double curPos, 1, out _);
                // curPos is already in pulses, so only the distance is scaled. With curPos 5000,
                // distance -2 and PulseEquiv 1000, the target is 3000 pulses.
                var targetPulse = curPos + distance * PulseEquiv;

                // 设置梯形运动（目标为当前位置加距离）
                GTS.GT_PrfTrap(_cardNo, axis);
                var prm = new TTrapPrm
                {
                    acc = acceleration > 0 ? acceleration * PulseEquiv : DefaultAcc,
                    dec = deceleration > 0 ? deceleration * PulseEquiv : DefaultAcc,
                    velStart = startVelocity * PulseEquiv,
                    smoothTime = 25
                };
                GTS.GT_SetTrapPrm(_cardNo, axis, ref prm);
                // Math.Abs keeps the speed positive even if the caller passes a negative
                // maxVelocity.
                GTS.GT_SetVel(_cardNo, axis, Math.Abs(maxVelocity) * PulseEquiv);
                GTS.GT_SetPrfPos(_cardNo, axis, targetPulse);

                int mask = 1 << axisNo;
                return GTS.GT_Update(_cardNo, mask);
            }
            catch (Exception ex) { _logger?.Error("[LorraLor] 相对运动异常: " + ex.Message, ex); return -1; }
        }

        /// <summary>
        /// Sets up continuous jog motion with no target position and starts it with the same
        /// axis-bit mask as the point moves.
        /// </summary>
        public int JogMove(int axisNo, double startVelocity, double maxVelocity, double acceleration, double deceleration)
        {
            if (!_initialized) return -1;
            try
            {
                var axis = (short)(axisNo + 1);
                _logger?.Debug($"[LorraLor] 轴{axisNo} JOG运动, 速度={maxVelocity}mm/s");

                // 设置Jog模式
                var rtn = GTS.GT_PrfJog(_cardNo, axis);

                // 配置Jog参数
                var prm = new TJogPrm
                {
                    acc = acceleration > 0 ? acceleration * PulseEquiv : DefaultAcc,
                    dec = deceleration > 0 ? deceleration * PulseEquiv : (acceleration > 0 ? acceleration * PulseEquiv : DefaultAcc),
                    smooth = 0.5 // S曲线参数（0~1）
                };
                // Deceleration falls back to the scaled acceleration first, then to DefaultAcc.
                // With dec 0 and acc 50 at PulseEquiv 1000, both become 50000. With both at 0,
                // both become 100000.
                rtn = GTS.GT_SetJogPrm(_cardNo, axis, ref prm);

                // 设置速度
                rtn = GTS.GT_SetVel(_cardNo, axis, maxVelocity * PulseEquiv);

                int mask = 1 << axisNo;
                rtn = GTS.GT_Update(_cardNo, mask);
                return rtn;
            }
            catch (Exception ex) { _logger?.Error("[LorraLor] JOG运动异常: " + ex.Message, ex); return -1; }
        }

        /// <summary>
        /// 将 BRAVANIA 通用回零模式转换为固高 GT_SetHomePrm 的 homeMode，不支持的模式返回 -1。
        /// </summary>
        private static int ResolveGtsHomeMode(int mode)
        {
            // Only modes 1, 4 and 6 are mapped. Any other value yields -1, which HomeMove reports
            // as unsupported. Mode 0 is handled in HomeMove before this is called.
            return mode switch
            {
                1 => 1,
                4 => 2,
                6 => 0,
                _ => -1
            };
        }

        /// <summary>
        /// Mode 0 zeroes the positions in software and marks the axis homed at once. Modes that map
        /// to a card mode send GT_GoHome and start software tracking, which RefreshHomeState
        /// completes later. Unmapped modes return -1 without touching the card.
        /// </summary>
        public int HomeMove(int axisNo, int mode, int direction, double velocity, double acceleration, double deceleration, double offsetMm)
        {
            if (!_initialized) return -1;
            try
            {
                var axis = (short)(axisNo + 1);

                // 模式 0（当前位置）：软件置零，不发送运动命令
                if (mode == 0)
                {
                    // 复位运动控制器内部软件位置计数与编码器计数
                    var p1 = GTS.GT_SetPrfPos(_cardNo, axis, 0.0);
                    var p2 = GTS.GT_SetEncPos(_cardNo, axis, 0.0);
                    // Both the profile and encoder counts are zeroed so that commanded and actual
                    // positions agree. If either call fails, the profile error is returned first,
                    // then the encoder error, and no home flag changes.
                    if (p1 != 0 || p2 != 0)
                    {
                        _logger?.Warn($"[LorraLor] 轴{axisNo} 软件置零失败: prf={p1}, enc={p2}");
                        return p1 != 0 ? p1 : p2;
                    }

                    // No tracking is started here, so RefreshHomeState sees _homing false and
                    // keeps this result until a stop, limit or servo-off clears it.
                    _homing[axisNo] = false;
                    _homed[axisNo] = true;
                    // ClearHomeTracking 会清除 Homed 位，需单独设置
                    _axes[axisNo].Status |= MotionStatus.Homed;
                    _logger?.Info($"[LorraLor] 轴{axisNo} 当前位置已置为原点");
                    return 0;
                }

                // 其他模式：需要映射模式并发送 GT_GoHome
                var gtsMode = ResolveGtsHomeMode(mode);
                // Unsupported modes return before any parameter is sent to the card.
                if (gtsMode < 0)
                {
                    _logger?.Warn($"[LorraLor] 轴{axisNo} 不支持回零模式 {mode}（{(HomingMode)mode}）");
                    return -1;
                }

                _logger?.Debug($"[LorraLor] 轴{axisNo} 回零, 模式={mode}({(HomingMode)mode})→gts {gtsMode}");

                // 设置回零参数
                var prm = new THomePrm
                {
                    homeMode = (short)gtsMode,
                    homeDir = (short)direction,
                    homeVelH = velocity * PulseEquiv,
                    homeVelL = velocity * 0.1 * PulseEquiv,
                    homeAcc = acceleration > 0 ? acceleration * PulseEquiv : DefaultAcc,
                    homeOffset = offsetMm * PulseEquiv,
                    escapeStep = 0
                };
                // In the parameters just built, the low speed is a tenth of the high speed. For
                // velocity 20 and PulseEquiv 1000, homeVelH is 20000 and homeVelL is 2000. The
                // offset is scaled from millimetres, and acceleration falls back to DefaultAcc.
                var rtn = GTS.GT_SetHomePrm(_cardNo, axis, ref prm);

                // 启动回零运动
                rtn = GTS.GT_GoHome(_cardNo, axis);
                // Tracking begins only after GT_GoHome succeeds. That resets the homed flag and
                // the Homed status bit until the sequence is confirmed.
                if (rtn == 0) StartHomeTracking(axisNo);
                return rtn;
            }
            catch (Exception ex) { _logger?.Error("[LorraLor] 回零异常: " + ex.Message, ex); return -1; }
        }

        /// <summary>
        /// A decelerating stop sends 0 as the third GT_Stop argument, where AxisEStop sends the
        /// axis mask. After success, a homing run in progress is abandoned, but an origin that was
        /// already confirmed is kept.
        /// </summary>
        public int AxisStop(int axisNo, double deceleration)
        {
            if (!_initialized) return -1;
            try
            {
                _logger?.Debug($"[LorraLor] 轴{axisNo} 减速停止");
                var mask = 1 << axisNo;
                var rtn = GTS.GT_Stop(_cardNo, mask, 0);
                if (rtn == 0) AbortHoming(axisNo);
                return rtn;
            }
            catch (Exception ex) { _logger?.Error("[LorraLor] 停止异常: " + ex.Message, ex); return -1; }
        }

        /// <summary>
        /// An emergency stop passes the axis mask as both GT_Stop arguments. After success, all
        /// home tracking for the axis is cleared, so it must be homed again.
        /// </summary>
        public int AxisEStop(int axisNo, double dec)
        {
            if (!_initialized) return -1;
            try
            {
                _logger?.Debug($"[LorraLor] 轴{axisNo} 急停");
                var mask = 1 << axisNo;
                var rtn = GTS.GT_Stop(_cardNo, mask, (short)mask);
                if (rtn == 0) ClearHomeTracking(axisNo);
                return rtn;
            }
            catch (Exception ex) { _logger?.Error("[LorraLor] 急停异常: " + ex.Message, ex); return -1; }
        }

        public int EmergencyStopAll()
        {
            if (!_initialized) return -1;
            _logger?.Warn("[LorraLor] 全卡急停");
            // The mask has one bit per axis: AxisCount 8 gives (1 << 8) - 1 = 255, bits 0 to 7.
            var mask = (1 << AxisCount) - 1;
            var rtn = GTS.GT_Stop(_cardNo, mask, (short)mask);
            // A successful card-wide stop clears homing state on every axis.
            if (rtn == 0) ClearHomeTrackingAll();
            return rtn;
        }

        /// <summary>
        /// Runs a single two-axis linear interpolation. It configures the coordinate system, clears
        /// its buffer, queues one GT_LnXY segment and starts it. Any nonzero SDK code ends the
        /// method and is returned.
        /// </summary>
        public int LineMove(int coordinateSystem, LineMoveRequest request)
        {
            if (!_initialized) return -1;
            var axes = request.Axes;
            var targetPositions = request.TargetPositions;
            if (axes.Count != targetPositions.Count || axes.Count != 2)
                return -1; // 直线插补只支持两轴（GT_LnXY）

            try
            {
                // A zero or negative coordinate system number is treated as system 1.
                var crdNo = (short)(coordinateSystem > 0 ? coordinateSystem : 1);
                var velocity = request.Velocity.MaxVelocity * PulseEquiv;
                // A null or non-positive acceleration becomes DefaultAcc. The same values are
                // given both to the coordinate limits and to the segment.
                var acc = (request.Velocity.Acceleration ?? 0.0) * PulseEquiv;
                if (acc <= 0) acc = DefaultAcc;

                // 设置坐标系参数
                var crdPrm = new TCrdPrm
                {
                    dimension = 2,
                    profile = new short[8],
                    synVelMax = velocity,
                    synAccMax = acc,
                    evenTime = 0,
                    setOriginFlag = 0,
                    originPos = new int[8]
                };
                // For axes [0, 3], profile[0] is 1 and profile[3] is 2, and all other entries stay
                // 0. An axis index outside the 8-entry array throws, and the catch returns -1.
                crdPrm.profile[axes[0]] = 1; // profile 下标为轴号（0 起），值为维（1 = X，2 = Y）
                crdPrm.profile[axes[1]] = 2;

                var rtn = GTS.GT_SetCrdPrm(_cardNo, crdNo, ref crdPrm);
                if (rtn != 0) { _logger?.Warn($"[LorraLor] GT_SetCrdPrm 失败: {rtn}"); return rtn; }

                // 清除缓冲区
                rtn = GTS.GT_CrdClear(_cardNo, crdNo, 0);
                if (rtn != 0) { _logger?.Warn($"[LorraLor] GT_CrdClear 失败: {rtn}"); return rtn; }

                // 线性插补到终点
                var endX = (int)(targetPositions[0] * PulseEquiv);
                // The int cast truncates the end points to whole pulses: 12.3456 mm at PulseEquiv
                // 1000 gives 12345.
                var endY = (int)(targetPositions[1] * PulseEquiv);
                _logger?.Debug($"[LorraLor] 直线插补: Crd={crdNo}, 轴=[{axes[0]},{axes[1]}], 终点=({targetPositions[0]},{targetPositions[1]}), 速度={request.Velocity.MaxVelocity}mm/s");

                rtn = GTS.GT_LnXY(_cardNo, crdNo, endX, endY, velocity, acc, 0.0, 0);
                if (rtn != 0) { _logger?.Warn($"[LorraLor] GT_LnXY 失败: {rtn}"); return rtn; }

                // 启动插补运动（inMask=0）
                rtn = GTS.GT_CrdStart(_cardNo, (short)(1 << (crdNo - 1)), 0);
                // The start mask above sets bit crdNo - 1, so system 1 gives 1 and system 2 gives
                // 2. GT_CrdStart's code is returned.
                return rtn;
            }
            catch (Exception ex)
            {
                _logger?.Error("[LorraLor] 直线插补异常: " + ex.Message, ex);
                return -1;
            }
        }

        /// <summary>
        /// Follows the same setup, clear, queue and start steps as LineMove, with the two axes
        /// taken from AxisX and AxisY and one GT_ArcXYC segment.
        /// </summary>
        public int ArcMove(int coordinateSystem, ArcMoveRequest request)
        {
            if (!_initialized) return -1;
            try
            {
                var crdNo = (short)(coordinateSystem > 0 ? coordinateSystem : 1);
                var velocity = request.Velocity.MaxVelocity * PulseEquiv;
                var acc = (request.Velocity.Acceleration ?? 0.0) * PulseEquiv;
                if (acc <= 0) acc = DefaultAcc;

                // 设置坐标系参数
                var crdPrm = new TCrdPrm
                {
                    dimension = 2,
                    profile = new short[8],
                    synVelMax = velocity,
                    synAccMax = acc,
                    evenTime = 0,
                    setOriginFlag = 0,
                    originPos = new int[8]
                };
                crdPrm.profile[request.AxisX] = 1;
                crdPrm.profile[request.AxisY] = 2;

                var rtn = GTS.GT_SetCrdPrm(_cardNo, crdNo, ref crdPrm);
                if (rtn != 0) { _logger?.Warn($"[LorraLor] GT_SetCrdPrm 失败: {rtn}"); return rtn; }

                // 清除缓冲区
                rtn = GTS.GT_CrdClear(_cardNo, crdNo, 0);
                if (rtn != 0) { _logger?.Warn($"[LorraLor] GT_CrdClear 失败: {rtn}"); return rtn; }

                // 圆弧插补（GT_ArcXYC 为终点 + 圆心 + 绕向）
                var endX = (int)(request.EndX * PulseEquiv);
                var endY = (int)(request.EndY * PulseEquiv);
                var cx = request.CenterX * PulseEquiv;
                var cy = request.CenterY * PulseEquiv;
                // Clockwise maps to 0 and counter-clockwise to 1. The end point is truncated to
                // int pulses while the centre stays a double. For end 10.0005 and centre 5.0005 at
                // 1000, the card gets 10000 and 5000.5.
                short dir = request.Clockwise ? (short)0 : (short)1;
                _logger?.Debug($"[LorraLor] 圆弧插补: Crd={crdNo}, 轴=[{request.AxisX},{request.AxisY}], 终点=({request.EndX},{request.EndY}), 圆心=({request.CenterX},{request.CenterY}), 方向={(request.Clockwise ? "CW" : "CCW")}, 速度={request.Velocity.MaxVelocity}mm/s");

                rtn = GTS.GT_ArcXYC(_cardNo, crdNo, endX, endY, cx, cy, dir, velocity, acc, 0.0, 0);
                if (rtn != 0) { _logger?.Warn($"[LorraLor] GT_ArcXYC 失败: {rtn}"); return rtn; }

                // 启动插补运动
                rtn = GTS.GT_CrdStart(_cardNo, (short)(1 << (crdNo - 1)), 0);
                return rtn;
            }
            catch (Exception ex)
            {
                _logger?.Error("[LorraLor] 圆弧插补异常: " + ex.Message, ex);
                return -1;
            }
        }

        /// <summary>
        /// Programs each listed axis in order and then issues one GT_Update with the combined mask,
        /// so all axes start together. For axes [0, 2] the mask is 5. A failure on any axis returns
        /// before GT_Update, so no axis is triggered even if earlier ones were already programmed.
        /// </summary>
        public int MultiAxisAbsMove(MultiAxisMoveRequest request)
        {
            if (!_initialized) return -1;
            var axes = request.Axes;
            var targetPositions = request.TargetPositions;
            if (axes.Count != targetPositions.Count || axes.Count < 2)
                return -1; // 至少两轴才能同步多轴运动

            try
            {
                var velocity = request.Velocity.MaxVelocity;
                var acc = request.Velocity.Acceleration ?? 0.0;
                // Deceleration defaults to the acceleration value, and MinVelocity defaults to a
                // start velocity of 0. Values that are still non-positive fall back to DefaultAcc
                // below.
                var dec = request.Velocity.Deceleration ?? acc;
                var startVelocity = request.Velocity.MinVelocity ?? 0.0;

                int mask = 0;
                for (int i = 0; i < axes.Count; i++)
                {
                    var axisNo = axes[i];
                    // Each axis is checked against AxisCount as it is reached, so an out-of-range
                    // entry returns -1 after earlier axes may already have been programmed.
                    if (axisNo < 0 || axisNo >= AxisCount) return -1;
                    var axis = (short)(axisNo + 1);

                    // 设置轴为梯形运动模式
                    var rtn = GTS.GT_PrfTrap(_cardNo, axis);
                    if (rtn != 0) { _logger?.Warn($"[LorraLor] GT_PrfTrap 轴{axisNo} 失败: {rtn}"); return rtn; }

                    // 配置梯形参数（单位: PULSE）
                    var prm = new TTrapPrm
                    {
                        acc = acc > 0 ? acc * PulseEquiv : DefaultAcc,
                        dec = dec > 0 ? dec * PulseEquiv : DefaultAcc,
                        velStart = startVelocity * PulseEquiv,
                        smoothTime = 25
                    };
                    rtn = GTS.GT_SetTrapPrm(_cardNo, axis, ref prm);
                    if (rtn != 0) { _logger?.Warn($"[LorraLor] GT_SetTrapPrm 轴{axisNo} 失败: {rtn}"); return rtn; }

                    // 设置速度（PULSE/s）
                    rtn = GTS.GT_SetVel(_cardNo, axis, Math.Abs(velocity) * PulseEquiv);
                    if (rtn != 0) { _logger?.Warn($"[LorraLor] GT_SetVel 轴{axisNo} 失败: {rtn}"); return rtn; }

                    // 设置目标位置（PULSE）
                    rtn = GTS.GT_SetPrfPos(_cardNo, axis, targetPositions[i] * PulseEquiv);
                    if (rtn != 0) { _logger?.Warn($"[LorraLor] GT_SetPrfPos 轴{axisNo} 失败: {rtn}"); return rtn; }

                    mask |= (1 << axisNo);
                }

                _logger?.Debug($"[LorraLor] 多轴绝对运动: 轴=[{string.Join(",", axes)}], 位置=[{string.Join(",", targetPositions)}], 速度={velocity}mm/s");
                return GTS.GT_Update(_cardNo, mask);
            }
            catch (Exception ex)
            {
                _logger?.Error("[LorraLor] 多轴绝对运动异常: " + ex.Message, ex);
                return -1;
            }
        }


        /// <summary>
        /// Here TargetPositions holds distances. Each one is added to that axis's current commanded
        /// position, and the axes are triggered together with one combined mask, as in the absolute
        /// version.
        /// </summary>
        public int MultiAxisRelMove(MultiAxisMoveRequest request)
        {
            if (!_initialized) return -1;
            var axes = request.Axes;
            var targetPositions = request.TargetPositions;
            if (axes.Count != targetPositions.Count || axes.Count < 2)
                return -1;

            try
            {
                var velocity = request.Velocity.MaxVelocity;
                var acc = request.Velocity.Acceleration ?? 0.0;
                var dec = request.Velocity.Deceleration ?? acc;
                var startVelocity = request.Velocity.MinVelocity ?? 0.0;

                int mask = 0;
                for (int i = 0; i < axes.Count; i++)
                {
                    var axisNo = axes[i];
                    if (axisNo < 0 || axisNo >= AxisCount) return -1;
                    var axis = (short)(axisNo + 1);

                    // 获取当前位置，计算绝对目标
                    GTS.GT_GetPrfPos(_cardNo, axis, out double curPos, 1, out _);
                    // For curPos 4000 and distance 1.5 at PulseEquiv 1000, the absolute target is
                    // 5500 pulses.
                    var targetPulse = curPos + targetPositions[i] * PulseEquiv;

                    // 设置轴为梯形运动模式
                    var rtn = GTS.GT_PrfTrap(_cardNo, axis);
                    if (rtn != 0) { _logger?.Warn($"[LorraLor] GT_PrfTrap 轴{axisNo} 失败: {rtn}"); return rtn; }

                    var prm = new TTrapPrm
                    {
                        acc = acc > 0 ? acc * PulseEquiv : DefaultAcc,
                        dec = dec > 0 ? dec * PulseEquiv : DefaultAcc,
                        velStart = startVelocity * PulseEquiv,
                        smoothTime = 25
                    };
                    rtn = GTS.GT_SetTrapPrm(_cardNo, axis, ref prm);
                    if (rtn != 0) { _logger?.Warn($"[LorraLor] GT_SetTrapPrm 轴{axisNo} 失败: {rtn}"); return rtn; }

                    rtn = GTS.GT_SetVel(_cardNo, axis, Math.Abs(velocity) * PulseEquiv);
                    if (rtn != 0) { _logger?.Warn($"[LorraLor] GT_SetVel 轴{axisNo} 失败: {rtn}"); return rtn; }

                    rtn = GTS.GT_SetPrfPos(_cardNo, axis, targetPulse);
                    if (rtn != 0) { _logger?.Warn($"[LorraLor] GT_SetPrfPos 轴{axisNo} 失败: {rtn}"); return rtn; }

                    mask |= (1 << axisNo);
                }

                _logger?.Debug($"[LorraLor] 多轴相对运动: 轴=[{string.Join(",", axes)}], 距离=[{string.Join(",", targetPositions)}], 速度={velocity}mm/s");
                return GTS.GT_Update(_cardNo, mask);
            }
            catch (Exception ex)
            {
                _logger?.Error("[LorraLor] 多轴相对运动异常: " + ex.Message, ex);
                return -1;
            }
        }

        /// <summary>
        /// The status is 1 when the moving bit is clear and 0 while the axis moves. It stays 0 when
        /// the card is not open or a call throws, and the return value then reports -1.
        /// </summary>
        public int GetAxisDone(int axisNo, out int status)
        {
            status = 0;
            if (!_initialized) return -1;
            try
            {
                var axis = (short)(axisNo + 1);
                var rtn = GTS.GT_GetSts(_cardNo, axis, out int sts);
                // bit 10 = 0 表示已停止（返回 1），bit 10 = 1 表示正在运动中（返回 0）
                status = (sts & GTS.STS_AXIS_MOVING) != 0 ? 0 : 1;
                return rtn;
            }
            catch { return -1; }
        }

        /// <summary>
        /// Returns the raw status word unchanged. NormalizeAxisStatus and RefreshHomeState
        /// interpret its bits.
        /// </summary>
        public int GetAxisStatus(int axisNo, out int status)
        {
            status = 0;
            if (!_initialized) return -1;
            try
            {
                var axis = (short)(axisNo + 1);
                return GTS.GT_GetSts(_cardNo, axis, out status);
            }
            catch { return -1; }
        }

        /// <summary>
        /// Maps raw bits to MotionStatus flags. As a side effect, a positive or negative limit
        /// clears home tracking, so calling this changes homing state. Homed comes from the
        /// driver's own flag, not from the card.
        /// </summary>
        public MotionStatus NormalizeAxisStatus(int axisNo, int rawStatus)
        {
            var status = MotionStatus.None;
            if ((rawStatus & GTS.STS_AXIS_PEL) != 0) status |= MotionStatus.PositiveLimit;
            if ((rawStatus & GTS.STS_AXIS_MEL) != 0) status |= MotionStatus.NegativeLimit;
            if ((rawStatus & GTS.STS_AXIS_FOLLOW_ERR) != 0) status |= MotionStatus.FollowingError;
            if ((rawStatus & GTS.STS_AXIS_EMG) != 0) status |= MotionStatus.EStop;
            if ((rawStatus & GTS.STS_AXIS_ALARM) != 0) status |= MotionStatus.ServoAlarm;
            if ((rawStatus & (GTS.STS_AXIS_PEL | GTS.STS_AXIS_MEL)) != 0) ClearHomeTracking(axisNo);
            if (IsHomed(axisNo)) status |= MotionStatus.Homed;
            return status;
        }

        /// <summary>
        /// Reads the actual encoder position. 8000 pulses at PulseEquiv 1000 gives 8 mm.
        /// GetCommandPosition reads the commanded position instead.
        /// </summary>
        public int GetPosition(int axisNo, out double pos)
        {
            pos = 0;
            if (!_initialized) return -1;
            try
            {
                var axis = (short)(axisNo + 1);
                var rtn = GTS.GT_GetEncPos(_cardNo, axis, out double actPos, 1, out _);
                pos = actPos / PulseEquiv;
                return rtn;
            }
            catch { return -1; }
        }

        /// <summary>
        /// Sets the encoder count first and then the commanded position, both to the same pulse
        /// value, so that they agree. Position 2.5 at 1000 writes 2500. Only the second call's code
        /// is returned.
        /// </summary>
        public int SetPosition(int axisNo, double position)
        {
            if (!_initialized) return -1;
            try
            {
                var axis = (short)(axisNo + 1);
                var targetPulse = position * PulseEquiv;
                // 1. 复位编码器计数
                GTS.GT_SetEncPos(_cardNo, axis, targetPulse);
                // 2. 复位内部插补单元位置
                return GTS.GT_SetPrfPos(_cardNo, axis, targetPulse);
            }
            catch { return -1; }
        }

        /// <summary>
        /// The encoder velocity is divided by PulseEquiv, the same way positions are converted.
        /// </summary>
        public int GetSpeed(int axisNo, out double speed)
        {
            speed = 0;
            if (!_initialized) return -1;
            try
            {
                var axis = (short)(axisNo + 1);
                var rtn = GTS.GT_GetEncVel(_cardNo, axis, out double speedPulse);
                speed = speedPulse / PulseEquiv;
                return rtn;
            }
            catch { return -1; }
        }

        /// <summary>
        /// Clears the axis status before switching. Any status above 0 enables the axis, and 0 or a
        /// negative value disables it. A successful disable clears home tracking, because the
        /// origin is not kept once the servo is off.
        /// </summary>
        public int SetServo(int axisNo, int status)
        {
            if (!_initialized) return -1;
            try
            {
                var axis = (short)(axisNo + 1);
                _logger?.Debug($"[LorraLor] 轴{axisNo} 伺服使能: {status}");
                GTS.GT_ClrSts(_cardNo, axis, 1);
                var rtn = status > 0 ? GTS.GT_AxisOn(_cardNo, axis) : GTS.GT_AxisOff(_cardNo, axis);
                if (rtn == 0 && status <= 0) ClearHomeTracking(axisNo);
                return rtn;
            }
            catch { return -1; }
        }

        /// <summary>
        /// Sends the same status clear that SetServo sends before switching.
        /// </summary>
        public int ClearAxisError(int axisNo)
        {
            if (!_initialized) return -1;
            try
            {
                var axis = (short)(axisNo + 1);
                _logger?.Debug($"[LorraLor] 轴{axisNo} 清除错误状态");
                return GTS.GT_ClrSts(_cardNo, axis, 1);
            }
            catch { return -1; }
        }

        /// <summary>
        /// Reports 1 when the enable bit is set in the status word, otherwise 0.
        /// </summary>
        public int GetServo(int axisNo, out int status)
        {
            status = 0;
            if (!_initialized) return -1;
            try
            {
                var axis = (short)(axisNo + 1);
                var rtn = GTS.GT_GetSts(_cardNo, axis, out int sts);
                status = (sts & GTS.STS_AXIS_ENABLE) == 0 ? 0 : 1;
                return rtn;
            }
            catch { return -1; }
        }

        /// <summary>
        /// Reads the whole general-purpose input word and picks one bit. The index is taken modulo
        /// 16, so index 18 reads bit 2, and with diValue 8, index 3 gives 1.
        /// </summary>
        public int GetDi(int index, out int status)
        {
            status = 0;
            if (!_initialized) return -1;
            try
            {
                var rtn = GTS.GT_GetDi(_cardNo, GTS.MC_GPI, out int diValue);
                status = (diValue >> (index % 16)) & 0x01;
                return rtn;
            }
            catch { return -1; }
        }

        public int SetDo(int index, int value)
        {
            if (!_initialized) return -1;
            try
            {
                return GTS.GT_SetDoBit(_cardNo, GTS.MC_GPO, (short)(index + 1), (short)value); // 输出位号从 1 开始
            }
            catch { return -1; }
        }

        public int GetDo(int index, out int status)
        {
            status = 0;
            if (!_initialized) return -1;
            try
            {
                // Reads the whole output word and picks bit index % 16, in the same way GetDi
                // picks an input bit.
                var rtn = GTS.GT_GetDo(_cardNo, GTS.MC_GPO, out int doValue);
                status = (doValue >> (index % 16)) & 0x01;
                return rtn;
            }
            catch { return -1; }
        }

        /// <summary>
        /// Converts the raw reading to a physical value through the channel's configuration, or a
        /// null configuration when none is set. A negative channel throws on the lookup, and the
        /// catch returns -1.
        /// </summary>
        public int GetAd(int channel, out double value)
        {
            value = 0;
            if (!_initialized) return -1;
            try
            {
                var rtn = GTS.GT_GetAdc(_cardNo, (short)channel, out double rawVal, 1, out _);
                var cfg = channel < _adConfigs.Length ? _adConfigs[channel] : null;
                value = AnalogScaler.RawToPhysical(rawVal, cfg);
                return rtn;
            }
            catch { return -1; }
        }

        /// <summary>
        /// The card is not read here. The value comes from the cache that SetDa fills and is scaled
        /// back with the same configuration, so it shows the last value written successfully.
        /// </summary>
        public int GetDa(int channel, out double value)
        {
            value = 0;
            if (!_initialized) return -1;
            if (channel < 0 || channel >= DaCount) return -1;
            var cfg = channel < _daConfigs.Length ? _daConfigs[channel] : null;
            value = AnalogScaler.RawToPhysical(_daRawCache[channel], cfg);
            return 0;
        }

        /// <summary>
        /// Converts the physical value to raw with the channel's configuration and writes it. The
        /// cache is updated only when the write succeeds and the channel is within range.
        /// </summary>
        public int SetDa(int channel, double value)
        {
            if (!_initialized) return -1;
            try
            {
                var cfg = channel < _daConfigs.Length ? _daConfigs[channel] : null;
                double raw = AnalogScaler.PhysicalToRaw(value, cfg);
                var rtn = GTS.GT_SetDac(_cardNo, (short)channel, ref raw, 1);
                if (rtn == 0 && channel >= 0 && channel < _daRawCache.Length)
                    _daRawCache[channel] = raw;
                return rtn;
            }
            catch { return -1; }
        }

        // IAnalogConfigurableCard 实现
        public void ApplyChannelNames(IReadOnlyList<ChannelParam> diChannels, IReadOnlyList<ChannelParam> doChannels,
            IReadOnlyList<ChannelParam> aiChannels, IReadOnlyList<ChannelParam> aoChannels)
        {
            // 固高卡通过 SDK 直接读写，无需额外缓存
        }

        /// <summary>
        /// ToArray copies the lists, so later changes to the caller's lists have no effect here. A
        /// null list becomes empty, which makes every channel scale with a null configuration.
        /// </summary>
        public void ApplyAnalogCfg(IReadOnlyList<AnalogChannelCfg> adConfigs, IReadOnlyList<AnalogChannelCfg> daConfigs)
        {
            _adConfigs = adConfigs?.ToArray() ?? Array.Empty<AnalogChannelCfg>();
            _daConfigs = daConfigs?.ToArray() ?? Array.Empty<AnalogChannelCfg>();
        }

        /// <summary>
        /// Needs an open card. Returns the SDK's code for loading the named file.
        /// </summary>
        public int LoadCfg(string configFile)
        {
            if (!_initialized) return -1;
            _logger?.Info("[LorraLor] 加载配置文件: " + configFile);
            return GTS.GT_LoadCfg(_cardNo, configFile);
        }

        /// <summary>
        /// Reads the commanded position in pulses and converts it to millimetres. RelMove uses the
        /// same source for its targets.
        /// </summary>
        public int GetCommandPosition(int axisNo, out double position)
        {
            position = 0;
            if (!_initialized) return -1;
            try
            {
                var axis = (short)(axisNo + 1);
                var rtn = GTS.GT_GetPrfPos(_cardNo, axis, out double prfPulse, 1, out _);
                position = prfPulse / PulseEquiv;
                return rtn;
            }
            catch { return -1; }
        }

        /// <summary>
        /// Returns false when the home state could not be determined, and homed is then false. When
        /// it returns true, homed reflects the driver flag after RefreshHomeState has advanced it.
        /// </summary>
        public bool TryGetHomeCompleted(int axisNo, out bool homed)
        {
            if (!RefreshHomeState(axisNo))
            {
                homed = false;
                return false;
            }

            homed = IsHomed(axisNo);
            return true;
        }

        /// <summary>
        /// Returns the card's raw home status. RefreshHomeState treats a value of 1 as a finished
        /// homing run.
        /// </summary>
        public int GetHomeStatus(int axisNo, out int status)
        {
            status = 0;
            if (!_initialized) return -1;
            try
            {
                var axis = (short)(axisNo + 1);
                var rtn = GTS.GT_GetHomeStatus(_cardNo, axis, out short sdkStatus);
                status = sdkStatus;
                return rtn;
            }
            catch { return -1; }
        }

        /// <summary>
        /// The bounds check against _homed means calls made before Initialize do nothing.
        /// </summary>
        private void StartHomeTracking(int axisNo)
        {
            if (axisNo < 0 || axisNo >= _homed.Length) return;
            _homed[axisNo] = false;
            _homing[axisNo] = true;
            _homeStartObserved[axisNo] = false;
            _axes[axisNo].Status &= ~MotionStatus.Homed;
        }

        /// <summary>
        /// Ends the homing run but keeps _homed and the Homed status bit, so an origin confirmed
        /// earlier survives a normal stop.
        /// </summary>
        private void AbortHoming(int axisNo)
        {
            if (axisNo < 0 || axisNo >= _homing.Length) return;
            _homing[axisNo] = false;
            _homeStartObserved[axisNo] = false;
        }

        /// <summary>
        /// Resets all three flags and removes the Homed status bit. Out-of-range axes, including
        /// any axis before Initialize, are ignored.
        /// </summary>
        private void ClearHomeTracking(int axisNo)
        {
            if (axisNo < 0 || axisNo >= _homed.Length) return;
            _homed[axisNo] = false;
            _homing[axisNo] = false;
            _homeStartObserved[axisNo] = false;
            _axes[axisNo].Status &= ~MotionStatus.Homed;
        }

        private void ClearHomeTrackingAll()
        {
            for (var axisNo = 0; axisNo < _homed.Length; axisNo++)
                ClearHomeTracking(axisNo);
        }

        private bool IsHomed(int axisNo) => axisNo >= 0 && axisNo < _homed.Length && _homed[axisNo];

        /// <summary>
        /// The checks run in a fixed order. A failed status read clears tracking and returns false.
        /// A limit or a disabled servo clears tracking and returns true. An axis that is not homing
        /// returns true with its flag kept. Otherwise the axis must first be seen moving, then
        /// stopped, and then report card home status 1 before it counts as homed. A false return
        /// means a read failed and the state is unknown.
        /// </summary>
        private bool RefreshHomeState(int axisNo)
        {
            if (axisNo < 0 || axisNo >= _homed.Length) return false;
            if (GetAxisStatus(axisNo, out var axisStatus) != 0)
            {
                ClearHomeTracking(axisNo);
                return false;
            }
            if ((axisStatus & (GTS.STS_AXIS_PEL | GTS.STS_AXIS_MEL)) != 0)
            {
                ClearHomeTracking(axisNo);
                return true;
            }
            if (GetServo(axisNo, out var servoStatus) != 0)
            {
                ClearHomeTracking(axisNo);
                return false;
            }
            if (servoStatus == 0)
            {
                ClearHomeTracking(axisNo);
                return true;
            }
            if (!_homing[axisNo]) return true;

            if (GetAxisDone(axisNo, out var motionStatus) != 0) return false;
            // GetAxisDone reports 0 while the axis moves, so this records that the homing motion
            // has actually started.
            if (motionStatus == 0)
            {
                _homeStartObserved[axisNo] = true;
                return true;
            }
            // An axis that is stopped but was never seen moving may not have started yet, so the
            // run keeps waiting instead of finishing early.
            if (!_homeStartObserved[axisNo]) return true;
            if (GetHomeStatus(axisNo, out var sdkStatus) != 0) return false;
            if (sdkStatus != 1) return true;

            // 回零子状态完成必须配合无错误、伺服仍使能、
            // 且回零运动已经开始并停止这些信号后，才能确认原点完成。
            _homing[axisNo] = false;
            _homed[axisNo] = true;
            _homeStartObserved[axisNo] = false;
            return true;
        }
    }
}
