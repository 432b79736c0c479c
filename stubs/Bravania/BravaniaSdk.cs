// 替身（stand-in）：BRAVANIA 主机 SDK。真实 SDK 不在本机，也无注册源提供。
// 只含本插件各文件调用或实现的类型与成员，接口按 GoogolGtsCard 自身的分段注释与名称拆分。
using BRAVANIA.Motion.Enums;
using BRAVANIA.Motion.Models;
using BRAVANIA.Motion.Requests;
using Microsoft.Extensions.DependencyInjection;

namespace BRAVANIA.Core.Abstractions
{
    /// <summary>主机提供的日志服务。</summary>
    public interface ILogService
    {
        void Debug(string message);
        void Info(string message);
        void Warn(string message);
        void Error(string message, Exception? ex = null);
    }
}

namespace BRAVANIA.Plugin.SDK.Registration
{
    /// <summary>标记主机自动加载的模块。</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AutoRegisterAttribute : Attribute { }

    /// <summary>以单例注册为 <typeparamref name="TService"/>。</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SingletonAttribute<TService> : Attribute { }

    /// <summary>以键名注册为 <typeparamref name="TService"/>。</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class NamedAttribute<TService>(string name) : Attribute
    {
        public string Name { get; } = name;
    }
}

namespace BRAVANIA.Plugin.SDK
{
    public static class ServiceCollectionAliasExtensions
    {
        /// <summary>TService 解析为容器中同一个 TImpl 单例。</summary>
        public static IServiceCollection AddSingletonAlias<TService, TImpl>(this IServiceCollection services)
            where TService : class where TImpl : class, TService
            => services.AddSingleton<TService>(sp => sp.GetRequiredService<TImpl>());

        /// <summary>键名 TService 解析为容器中同一个 TImpl 单例。</summary>
        public static IServiceCollection AddKeyedSingletonAlias<TService, TImpl>(this IServiceCollection services, object key)
            where TService : class where TImpl : class, TService
            => services.AddKeyedSingleton<TService>(key, (sp, _) => sp.GetRequiredService<TImpl>());
    }
}

namespace BRAVANIA.Motion.Enums
{
    public enum MotionErrorCode
    {
        Success = 0,
        Unknown,
        CardNotInitialized,
        InvalidCardId,
        InvalidAxisNo,
        CardCommunicationFailed,
        InvalidParameter,
        Timeout,
        MotionNotComplete,
        AxisDriverAlarm,
        EmergencyStop,
        HomeFailed,
        SoftLimitTriggered,
        LimitSwitchTriggered,
        SensorTriggered,
        OperationTimeout
    }

    [Flags]
    public enum MotionStatus
    {
        None = 0,
        PositiveLimit = 1 << 0,
        NegativeLimit = 1 << 1,
        FollowingError = 1 << 2,
        EStop = 1 << 3,
        ServoAlarm = 1 << 4,
        Homed = 1 << 5
    }

    public enum HomingMode
    {
        /// <summary>当前位置置为原点</summary>
        CurrentPosition = 0
    }
}

namespace BRAVANIA.Motion.Models
{
    public class AxisParam
    {
        public int Index { get; set; }
        public string Name { get; set; } = string.Empty;
        public double PulsePerMm { get; set; }
    }

    /// <summary>轴状态快照。</summary>
    public class AxisState : BRAVANIA.Motion.Abstractions.IAxis
    {
        public int Index { get; set; }
        public string Name { get; set; } = string.Empty;
        public AxisParam Param { get; set; } = new();
        public MotionStatus Status { get; set; }
        public double PositionMm { get; set; }
        public double SpeedMmPerSec { get; set; }
        public bool IsServoOn { get; set; }
        public bool IsMoving { get; set; }
    }

    public class AnalogChannelCfg
    {
        public bool NeedsConversion { get; set; }
        public int ResolutionBits { get; set; }
        public double RangeMin { get; set; }
        public double RangeMax { get; set; }
    }

    public class ChannelParam { }

    public record MotionResult(MotionErrorCode Code, int RawCode, string? Message);
}

namespace BRAVANIA.Motion.Requests
{
    public class VelocityProfile
    {
        public double MaxVelocity { get; set; }
        public double? MinVelocity { get; set; }
        public double? Acceleration { get; set; }
        public double? Deceleration { get; set; }
    }

    public class MultiAxisMoveRequest
    {
        public IReadOnlyList<int> Axes { get; set; } = [];
        public IReadOnlyList<double> TargetPositions { get; set; } = [];
        public VelocityProfile Velocity { get; set; } = new();
    }

    public class LineMoveRequest : MultiAxisMoveRequest { }

    public class ArcMoveRequest
    {
        public int AxisX { get; set; }
        public int AxisY { get; set; }
        public double EndX { get; set; }
        public double EndY { get; set; }
        public double CenterX { get; set; }
        public double CenterY { get; set; }
        public bool Clockwise { get; set; }
        public VelocityProfile Velocity { get; set; } = new();
    }
}

namespace BRAVANIA.Motion.Abstractions
{
    public interface IAxis { }

    public interface IDiPort { }
    public interface IDoPort { }
    public interface IAdPort { }
    public interface IDaPort { }

    public interface IMotionErrorMapper
    {
        string Vendor { get; }
        MotionErrorCode Map(int rawCode);
        MotionResult ToResult(int rawCode, string? message = null);
    }

    public interface IMotionCardFactory
    {
        string CardType { get; }
        string Brand { get; }
        string DisplayName { get; }
        IMotionCard CreateCard(int cardId = 0, string? ipAddress = null);
    }

    public interface IMotionCard : IDisposable
    {
        // ---- 属性 ----
        string Key { get; set; }
        string Name { get; set; }
        int CardId { get; }
        bool IsInitialized { get; }
        int AxisCount { get; }
        IReadOnlyList<IAxis> Axes { get; }
        int DiCount { get; }
        int DoCount { get; }
        int AdCount { get; }
        int DaCount { get; }
        IReadOnlyList<IDiPort> DiPorts { get; }
        IReadOnlyList<IDoPort> DoPorts { get; }
        IReadOnlyList<IAdPort> AdPorts { get; }
        IReadOnlyList<IDaPort> DaPorts { get; }
        void RefreshAxes();
        void RefreshAxis(int axisNo);
        void ApplyAxisParams(IReadOnlyList<AxisParam> axisParams);

        // ---- 板卡 ----
        int Initialize();
        int Close();
        int GetStatus();
        int LoadCfg(string configFile);

        // ---- 运动 ----
        int AbsMove(int axisNo, double position, double startVelocity, double maxVelocity, double acceleration, double deceleration);
        int RelMove(int axisNo, double distance, double startVelocity, double maxVelocity, double acceleration, double deceleration);
        int JogMove(int axisNo, double startVelocity, double maxVelocity, double acceleration, double deceleration);
        int HomeMove(int axisNo, int mode, int direction, double velocity, double acceleration, double deceleration, double offsetMm);
        int AxisStop(int axisNo, double deceleration);
        int AxisEStop(int axisNo, double dec);
        int EmergencyStopAll();

        // ---- 状态与位置 ----
        int GetAxisDone(int axisNo, out int status);
        int GetAxisStatus(int axisNo, out int status);
        int GetPosition(int axisNo, out double pos);
        int SetPosition(int axisNo, double position);
        int GetCommandPosition(int axisNo, out double position);
        int GetSpeed(int axisNo, out double speed);
        int SetServo(int axisNo, int status);
        int GetServo(int axisNo, out int status);

        // ---- IO ----
        int GetDi(int index, out int status);
        int SetDo(int index, int value);
        int GetDo(int index, out int status);
        int GetAd(int channel, out double value);
        int GetDa(int channel, out double value);
        int SetDa(int channel, double value);
    }

    public interface IInterpolationMotionCard
    {
        int LineMove(int coordinateSystem, LineMoveRequest request);
        int ArcMove(int coordinateSystem, ArcMoveRequest request);
    }

    public interface IMultiAxisPointMotionCard
    {
        int MultiAxisAbsMove(MultiAxisMoveRequest request);
        int MultiAxisRelMove(MultiAxisMoveRequest request);
    }

    public interface INamedChannelMotionCard
    {
        void ApplyChannelNames(IReadOnlyList<ChannelParam> diChannels, IReadOnlyList<ChannelParam> doChannels,
            IReadOnlyList<ChannelParam> aiChannels, IReadOnlyList<ChannelParam> aoChannels);
    }

    public interface IAnalogConfigurableCard
    {
        void ApplyAnalogCfg(IReadOnlyList<AnalogChannelCfg> adConfigs, IReadOnlyList<AnalogChannelCfg> daConfigs);
    }

    public interface IAxisErrorClearMotionCard
    {
        int ClearAxisError(int axisNo);
    }

    public interface IAxisStatusNormalizer
    {
        MotionStatus NormalizeAxisStatus(int axisNo, int rawStatus);
    }

    public interface IHomeStatusMotionCard
    {
        bool TryGetHomeCompleted(int axisNo, out bool homed);
        int GetHomeStatus(int axisNo, out int status);
    }
}
