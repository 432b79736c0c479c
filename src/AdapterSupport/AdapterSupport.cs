/*
 * Holds shared adapter helpers: straight-line scaling between raw analog counts and configured
 * physical ranges, a default mapper that turns vendor int codes into MotionErrorCode and
 * MotionResult, and a poller that copies position, speed, servo, status and done flag from an
 * IMotionCard into each axis's AxisState. The poller reads nothing until the card reports
 * IsInitialized. It compares every getter result against the integer value of
 * MotionErrorCode.Success, so card getters must return that value when they succeed.
 */
using BRAVANIA.Motion.Abstractions;
using BRAVANIA.Motion.Enums;
using BRAVANIA.Motion.Models;

namespace BRAVANIA.Motion.AdapterSupport;

/// <summary>
/// Maps between raw counts and a physical range along the line through (0, rangeMin) and (2^bits −
/// 1, rangeMax).
/// </summary>
internal static class AnalogScaler
{
    /// <summary>底层数值（如 12 位 0~4095）→ 用户配置的物理量程（如 0~10V）。</summary>
    public static double RawToPhysical(double rawValue, AnalogChannelCfg? config)
    {
        // A null config, or one whose NeedsConversion is false, passes the value through
        // unchanged, so callers need no separate branch for unscaled channels.
        if (config == null || !config.NeedsConversion)
            return rawValue;
        return RawToPhysical(rawValue, config.ResolutionBits, config.RangeMin, config.RangeMax);
    }

    /// <summary>用户期望的物理量程（如 0~10V）→ 底层数值。</summary>
    public static double PhysicalToRaw(double physicalValue, AnalogChannelCfg? config)
    {
        if (config == null || !config.NeedsConversion)
            return physicalValue;
        return PhysicalToRaw(physicalValue, config.ResolutionBits, config.RangeMin, config.RangeMax);
    }

    /// <summary>显式 (位数, min, max) 形式的 raw → 物理量换算。校准关系基于这两个端点的线性映射。</summary>
    public static double RawToPhysical(double rawValue, int resolutionBits, double rangeMin, double rangeMax)
    {
        // Non-positive bit counts and an empty or inverted range also return the input unchanged.
        // Example, 12 bits over 0~10 V: maxRaw = 4095, so raw 2048 gives 2048/4095 × 10 ≈ 5.001 V.
        // The result is not clamped, so raw 5000 gives ≈ 12.21 V.
        if (resolutionBits <= 0 || rangeMax <= rangeMin) return rawValue;
        long maxRaw = (1L << resolutionBits) - 1L;
        return (rawValue / maxRaw) * (rangeMax - rangeMin) + rangeMin;
    }

    /// <summary>显式 (位数, min, max) 形式的物理量 → raw 换算。结果会被钳制在合法 raw 范围内。</summary>
    public static double PhysicalToRaw(double physicalValue, int resolutionBits, double rangeMin, double rangeMax)
    {
        if (resolutionBits <= 0 || rangeMax <= rangeMin) return physicalValue;
        long maxRaw = (1L << resolutionBits) - 1L;
        double raw = (physicalValue - rangeMin) / (rangeMax - rangeMin) * maxRaw;
        // Example, 12 bits over 0~10 V: 5 V gives 5/10 × 4095 = 2047.5, which is returned without
        // rounding. 12 V gives 4914, which is clamped to 4095, and −1 V is clamped to 0.
        return Math.Clamp(raw, 0.0, maxRaw);
    }
}

/// <summary>把厂商 int 错误码转成 SDK 中性 <see cref="MotionResult"/>。</summary>
internal class MotionErrorMapperBase : IMotionErrorMapper
{
    public virtual string Vendor => "Default";

    public virtual MotionErrorCode Map(int rawCode)
        => rawCode == 0 ? MotionErrorCode.Success : MotionErrorCode.Unknown;

    /// <summary>
    /// The code comes from the virtual Map, so a subclass changes ToResult just by overriding Map.
    /// The raw code is kept alongside the mapped one.
    /// </summary>
    public MotionResult ToResult(int rawCode, string? message = null)
        => new(Map(rawCode), rawCode, message);
}

/// <summary>读取卡状态并刷新轴状态快照。卡实例可复用该 helper。</summary>
internal static class MotionCardStateRefresher
{
    public static void RefreshAll(IMotionCard card)
    {
        ArgumentNullException.ThrowIfNull(card);
        // If the card is not initialized or reports no axes, this returns without reading
        // anything.
        if (!card.IsInitialized || card.AxisCount <= 0)
            return;

        var axes = card.Axes;
        var normalizer = card as IAxisStatusNormalizer;
        // The loop is bounded by the shorter of AxisCount and Axes, so a list shorter than the
        // reported count is never indexed past its end.
        var axisCount = Math.Min(card.AxisCount, axes.Count);
        // Axes are polled in parallel, so the card's getters run concurrently on several threads;
        // each iteration writes only to axes[axisNo].
        Parallel.For(0, axisCount, axisNo => RefreshOne(card, axes, normalizer, axisNo));
    }

    public static void RefreshOne(IMotionCard card, int axisNo)
    {
        ArgumentNullException.ThrowIfNull(card);
        // Negative axis numbers, and numbers beyond AxisCount or the Axes list, return silently
        // instead of throwing.
        if (!card.IsInitialized || axisNo < 0 || axisNo >= card.AxisCount)
            return;

        var axes = card.Axes;
        if (axisNo >= axes.Count)
            return;

        RefreshOne(card, axes, card as IAxisStatusNormalizer, axisNo);
    }

    private static void RefreshOne(
        IMotionCard card,
        IReadOnlyList<IAxis> axes,
        IAxisStatusNormalizer? normalizer,
        int axisNo)
    {
        // Only AxisState entries can be written, so any other IAxis implementation is skipped
        // without error.
        if (axes[axisNo] is not AxisState state)
            return;

        // Each reading is applied on its own: a failed call leaves that property at its previous
        // value while the others still update.
        if (card.GetPosition(axisNo, out var position) == (int)MotionErrorCode.Success)
            state.PositionMm = position;
        if (card.GetSpeed(axisNo, out var speed) == (int)MotionErrorCode.Success)
            state.SpeedMmPerSec = speed;
        if (card.GetServo(axisNo, out var servo) == (int)MotionErrorCode.Success)
            state.IsServoOn = servo != 0;
        // When the card implements IAxisStatusNormalizer, the vendor status word is translated
        // first; otherwise the raw bits are cast straight to MotionStatus.
        if (card.GetAxisStatus(axisNo, out var status) == (int)MotionErrorCode.Success)
            state.Status = (MotionStatus)(normalizer != null ? (int)normalizer.NormalizeAxisStatus(axisNo, status) : status);
        // A done flag of 0 means the move has not finished, so the axis is read as moving.
        if (card.GetAxisDone(axisNo, out var done) == (int)MotionErrorCode.Success)
            state.IsMoving = done == 0;
    }
}
