/*
 * Maps GTS integer return codes to the SDK's neutral MotionErrorCode by overriding Map. ToResult
 * is inherited, so each result carries both the mapped code and the original number.
 */
using BRAVANIA.Motion.AdapterSupport;
using BRAVANIA.Motion.Enums;
namespace Plugin.Motion.LorraLor.Drivers;

/// <summary>
/// 固高 GTS SDK 错误码到 BRAVANIA SDK 统一错误码的映射
/// </summary>
internal sealed class GoogolErrorMapper : MotionErrorMapperBase
{
    /// <inheritdoc />
    public override string Vendor => "LorraLor";

    /// <inheritdoc />
    public override MotionErrorCode Map(int rawCode)
    {
        // Codes 0 through 13 map one-to-one onto named errors, and anything else falls to the
        // vendor-specific table. For example, 7 becomes MotionNotComplete and 42 becomes Unknown.
        return rawCode switch
        {
            0  => MotionErrorCode.Success,
            1  => MotionErrorCode.CardNotInitialized,
            2  => MotionErrorCode.InvalidCardId,
            3  => MotionErrorCode.InvalidAxisNo,
            4  => MotionErrorCode.CardCommunicationFailed,
            5  => MotionErrorCode.InvalidParameter,
            6  => MotionErrorCode.Timeout,
            7  => MotionErrorCode.MotionNotComplete,
            8  => MotionErrorCode.AxisDriverAlarm,
            9  => MotionErrorCode.EmergencyStop,
            10 => MotionErrorCode.HomeFailed,
            11 => MotionErrorCode.SoftLimitTriggered,
            12 => MotionErrorCode.LimitSwitchTriggered,
            13 => MotionErrorCode.SensorTriggered,
            _  => GoogolSpecificMap(rawCode)
        };
    }

    /// <summary>
    /// 固高特有错误码映射
    /// </summary>
    /// <param name="rawCode">固高原始错误码</param>
    /// <returns>映射后的统一错误码</returns>
    private static MotionErrorCode GoogolSpecificMap(int rawCode)
    {
        // Apart from -1, every unlisted code, positive or negative, becomes Unknown.
        return rawCode switch
        {
            -1 => MotionErrorCode.OperationTimeout,
            // 固高厂商 SDK 中 -1 表示通用错误，映射到操作超时
            _ => MotionErrorCode.Unknown
        };
    }
}
