/*
 * Tests the LorraLor card the way the host uses it: one factory comes from a container the module
 * has populated, and each test creates a card by number, initializes it and checks the integer
 * return codes and out values of motion, homing, servo, IO, analog and error-mapping calls. The
 * helpers assert that the underlying call returned 0, so an unexpected error fails the test inside
 * the helper. Moves finish in the background, so tests poll GetAxisDone against a deadline instead
 * of treating a 0 return as arrival.
 */
using BRAVANIA.Motion.Abstractions;
using BRAVANIA.Motion.Enums;
using BRAVANIA.Motion.Models;
using BRAVANIA.Motion.Requests;
using Plugin.Motion.LorraLor.Drivers;
using Plugin.Motion.LorraLor.SDK;

namespace Plugin.Motion.LorraLor.Tests;

/// <summary>
/// 板卡各项功能：按主机的接法（模块注册 → 工厂 → Initialize）跑在板卡替身上。
/// 替身状态按进程共享，本类测试顺序执行。
/// </summary>
public class CardTests
{
    /// <summary>
    /// Built once for the class, so every test shares this factory and the container behind it.
    /// </summary>
    private static readonly IMotionCardFactory Factory =
        (IMotionCardFactory)RegistrationTests.Load().Resolve(typeof(IMotionCardFactory));

    /// <summary>
    /// Only MaxVelocity is set; minimum velocity, acceleration and deceleration stay null, so the
    /// card's handling of missing profile values is exercised.
    /// </summary>
    private static readonly VelocityProfile Velocity = new() { MaxVelocity = 100 };

    /// <summary>
    /// The cast exposes members beyond IMotionCard, such as TryGetHomeCompleted, ApplyAnalogCfg and
    /// PulseEquiv. A non-zero Initialize return fails the test here.
    /// </summary>
    private static GoogolGtsCard Open(int cardNo = 0)
    {
        var card = (GoogolGtsCard)Factory.CreateCard(cardNo);
        Assert.Equal(0, card.Initialize());
        return card;
    }

    /// <summary>
    /// In these tests the flag reads 0 while an axis is moving and 1 once it has finished (see the
    /// asserts right after AbsMove and in WaitDone).
    /// </summary>
    private static int Done(IMotionCard card, int axisNo)
    {
        Assert.Equal(0, card.GetAxisDone(axisNo, out var done));
        return done;
    }

    /// <summary>
    /// One 3-second deadline covers all the listed axes, not each axis separately: if the first
    /// axis takes 2.5 s, the next has only 0.5 s left. The final assert makes an axis that is still
    /// moving fail the test instead of hanging it.
    /// </summary>
    private static void WaitDone(IMotionCard card, params int[] axes)
    {
        var deadline = DateTime.UtcNow.AddSeconds(3);
        foreach (var axisNo in axes)
        {
            while (Done(card, axisNo) == 0 && DateTime.UtcNow < deadline) Thread.Sleep(5);
            Assert.Equal(1, Done(card, axisNo));
        }
    }

    private static double Pos(IMotionCard card, int axisNo)
    {
        Assert.Equal(0, card.GetPosition(axisNo, out var pos));
        return pos;
    }

    [Fact]
    public void Factory_names_the_brand_and_clamps_the_card_id()
    {
        Assert.Equal(("LorraLor", "GTS 系列"), (Factory.Brand, Factory.DisplayName));
        // 100000 is outside the short range, and the card id comes back as short.MaxValue (32767):
        // it is clamped, not wrapped.
        Assert.Equal(short.MaxValue, Factory.CreateCard(100000).CardId);
    }

    [Fact]
    public void Initialize_opens_the_card_and_Dispose_closes_it()
    {
        var card = (GoogolGtsCard)Factory.CreateCard(1);
        // The test assembly's own path is used only because the file is sure to exist.
        var cfg = typeof(CardTests).Assembly.Location;
        // LoadCfg fails with -1 until the card is initialized. After Initialize, an existing path
        // returns 0 and a missing one returns 5.
        Assert.Equal(-1, card.LoadCfg(cfg));
        Assert.Equal(0, card.Initialize());
        Assert.Equal((4, 4, 0), (card.AxisCount, card.Axes.Count, card.GetStatus()));
        Assert.Equal(0, card.LoadCfg(cfg));
        Assert.Equal(5, card.LoadCfg("missing.cfg"));
        card.Dispose();
        // Once disposed, the card reports -1 from GetStatus.
        Assert.Equal(-1, card.GetStatus());
    }

    [Fact]
    public void AbsMove_and_RelMove_reach_their_targets()
    {
        var card = Open();
        Assert.Equal(0, card.AbsMove(0, 10, 0, 100, 0, 0));
        // The move has only started when AbsMove returns 0.
        Assert.Equal(0, Done(card, 0));
        WaitDone(card, 0);
        Assert.Equal(0, card.RelMove(0, -4, 0, 100, 0, 0));
        WaitDone(card, 0);
        // 10 absolute, then -4 relative, gives 6, compared to 6 decimal places.
        Assert.Equal(6, Pos(card, 0), 6);
        // Axis 7 is past the four axes, and the call returns 3.
        Assert.Equal(3, card.AbsMove(7, 1, 0, 100, 0, 0));
    }

    [Fact]
    public void Jog_runs_at_its_speed_until_each_kind_of_stop()
    {
        var card = Open();
        foreach (var axisNo in new[] { 1, 2, 3 })
            Assert.Equal(0, card.JogMove(axisNo, 0, -50, 0, 0));
        Thread.Sleep(20);
        Assert.Equal(0, card.GetSpeed(1, out var speed));
        Assert.Equal(-50, speed, 1);
        Assert.Equal(0, card.AxisStop(1, 0));
        Assert.Equal((0, 0), (Done(card, 1), Done(card, 2))); // 平滑停止：仍在减速
        Assert.Equal(0, card.AxisEStop(2, 0));
        // AxisEStop ends axis 2 at once, while axis 3 keeps jogging.
        Assert.Equal((1, 0), (Done(card, 2), Done(card, 3)));
        Assert.Equal(0, card.EmergencyStopAll());
        // EmergencyStopAll also finishes axis 1, which was still decelerating from its smooth
        // stop.
        Assert.Equal((1, 1), (Done(card, 1), Done(card, 3)));
        card.GetSpeed(1, out speed);
        Assert.Equal(0, speed);
    }

    [Fact]
    public void HomeMove_runs_to_the_offset_or_zeroes_in_place()
    {
        var card = Open();
        // Servos are switched on first, because the end of this test shows that switching a servo
        // off clears its homed state.
        card.SetServo(0, 1);
        card.SetServo(1, 1);
        card.SetPosition(0, 2);
        // Mode 1 with offset 0.5 runs a homing move. TryGetHomeCompleted still returns true while
        // it runs; only its out value is false.
        Assert.Equal(0, card.HomeMove(0, 1, 0, 20, 0, 0, 0.5));
        Assert.True(card.TryGetHomeCompleted(0, out var homed));
        Assert.False(homed);
        var deadline = DateTime.UtcNow.AddSeconds(3);
        while (card.TryGetHomeCompleted(0, out homed) && !homed && DateTime.UtcNow < deadline) Thread.Sleep(10);
        Assert.True(homed);
        Assert.Equal(0, card.GetHomeStatus(0, out var status));
        // GetHomeStatus reports 1 and the axis ends at the offset, 0.5, starting from 2.
        Assert.Equal((1, 0.5), (status, Math.Round(Pos(card, 0), 6)));

        card.SetPosition(1, 7);
        // Mode 0 zeroes in place: homed is true at once and position 7 becomes 0 with no motion.
        Assert.Equal(0, card.HomeMove(1, 0, 0, 0, 0, 0, 0));
        Assert.True(card.TryGetHomeCompleted(1, out homed) && homed);
        Assert.Equal(0, Pos(card, 1));
        card.SetServo(1, 0);
        Assert.True(card.TryGetHomeCompleted(1, out homed) && !homed);
        // Mode 3 is rejected with -1.
        Assert.Equal(-1, card.HomeMove(1, 3, 0, 20, 0, 0, 0));
    }

    [Fact]
    public void Servo_status_and_axis_errors()
    {
        var card = Open();
        Assert.Equal(0, card.SetServo(2, 1));
        Assert.Equal(0, card.GetServo(2, out var servo));
        Assert.Equal(0, card.GetAxisStatus(2, out var raw));
        // The raw status is exactly the enable bit, so axis 2 has no alarm or limit bits at this
        // point.
        Assert.Equal((1, GTS.STS_AXIS_ENABLE), (servo, raw));
        card.HomeMove(2, 0, 0, 0, 0, 0, 0);
        // The result comes only from the raw value passed in; no Homed flag is added, even though
        // axis 2 was just homed.
        Assert.Equal(MotionStatus.NegativeLimit, card.NormalizeAxisStatus(2, 0x40));
        Assert.Equal(MotionStatus.ServoAlarm | MotionStatus.PositiveLimit | MotionStatus.EStop, card.NormalizeAxisStatus(2, 0x02 | 0x20 | 0x100));
        Assert.Equal(0, card.ClearAxisError(2));
        // An axis out of range returns 3, the same as AbsMove on axis 7.
        Assert.Equal(3, card.ClearAxisError(7));
        card.SetServo(2, 0);
        card.GetServo(2, out servo);
        Assert.Equal(0, servo);
    }

    [Fact]
    public void Command_position_leads_the_encoder_during_a_move()
    {
        var card = Open();
        Assert.Equal(0, card.SetPosition(1, 5));
        Assert.Equal(5, Pos(card, 1));
        // At a max velocity of 10, covering the 3 from 5 to 8 takes at least 0.3 s. So the read
        // right after shows the command already at 8 while the encoder is still between 5 and 7.9.
        card.AbsMove(1, 8, 0, 10, 0, 0);
        Assert.Equal(0, card.GetCommandPosition(1, out var command));
        Assert.Equal(8, command);
        Assert.InRange(Pos(card, 1), 5, 7.9);
        // Stops the axis so it is not left moving on card 0.
        card.AxisStop(1, 0);
    }

    [Fact]
    public void RefreshAxes_fills_the_axis_snapshot()
    {
        var card = Open();
        card.SetServo(0, 1);
        card.SetServo(1, 1);
        card.HomeMove(1, 0, 0, 0, 0, 0, 0);
        card.JogMove(0, 0, 30, 0, 0);
        Thread.Sleep(20);
        card.RefreshAxes();
        // The same AxisState object is kept and read again after RefreshAxis(0), so refreshing
        // updates the snapshot objects in place.
        var axis = (AxisState)card.Axes[0];
        Assert.True(axis.IsMoving && axis.IsServoOn);
        Assert.Equal(30, axis.SpeedMmPerSec, 1);
        // Servo on and homed yields exactly Homed, with no limit or alarm flags.
        Assert.Equal(MotionStatus.Homed, ((AxisState)card.Axes[1]).Status);
        card.AxisStop(0, 0);
        WaitDone(card, 0);
        card.RefreshAxis(0);
        Assert.False(axis.IsMoving);
        Assert.Equal(Pos(card, 0), axis.PositionMm);
    }

    [Fact]
    public void LineMove_and_ArcMove_follow_their_paths()
    {
        // X = 轴 3，Y = 轴 2：坐标系不限于前两轴，也不限轴序
        var card = Open();
        Assert.Equal(0, card.LineMove(1, new LineMoveRequest { Axes = [3, 2], TargetPositions = [5, 0], Velocity = Velocity }));
        WaitDone(card, 3, 2);
        Assert.Equal((5.0, 0.0), (Pos(card, 3), Pos(card, 2)));

        // 圆心偏移 (-5, 0)：绕原点半径 5，顺时针到 (0, 5) 须走经 y < 0 的 3/4 圈
        var arc = new ArcMoveRequest { AxisX = 3, AxisY = 2, EndX = 0, EndY = 5, CenterX = -5, CenterY = 0, Clockwise = true, Velocity = Velocity };
        // Starting from (5, 0), the centre is at (0, 0). A clockwise path to (0, 5) passes angle
        // 270° at (0, -5), which is why lowestY must fall below -4. The short quarter arc would
        // never go below 0.
        Assert.Equal(0, card.ArcMove(2, arc));
        var lowestY = 0.0;
        // This loop has no sleep; it samples Y as fast as it can until axis 2 reports done.
        for (var deadline = DateTime.UtcNow.AddSeconds(3); Done(card, 2) == 0 && DateTime.UtcNow < deadline;)
            lowestY = Math.Min(lowestY, Pos(card, 2));
        WaitDone(card, 3, 2);
        Assert.True(lowestY < -4);
        Assert.Equal((0.0, 5.0), (Pos(card, 3), Pos(card, 2)));

        Assert.Equal(-1, card.LineMove(1, new LineMoveRequest { Axes = [0], TargetPositions = [1], Velocity = Velocity }));
        // One axis and three axes both return -1; only the two-axis line in this test succeeds.
        Assert.Equal(-1, card.LineMove(1, new LineMoveRequest { Axes = [0, 1, 2], TargetPositions = [1, 1, 1], Velocity = Velocity }));
    }

    [Fact]
    public void MultiAxis_moves_reach_their_targets()
    {
        var card = Open();
        Assert.Equal(0, card.MultiAxisAbsMove(new MultiAxisMoveRequest { Axes = [2, 3], TargetPositions = [1, 2], Velocity = Velocity }));
        WaitDone(card, 2, 3);
        Assert.Equal(0, card.MultiAxisRelMove(new MultiAxisMoveRequest { Axes = [2, 3], TargetPositions = [1, -1], Velocity = Velocity }));
        WaitDone(card, 2, 3);
        // Absolute [1, 2] followed by relative [1, -1] gives (2, 1).
        Assert.Equal((2.0, 1.0), (Pos(card, 2), Pos(card, 3)));
        // An out-of-range axis in a multi-axis request gives -1, not the 3 that single-axis calls
        // return.
        Assert.Equal(-1, card.MultiAxisAbsMove(new MultiAxisMoveRequest { Axes = [2, 9], TargetPositions = [1, 2], Velocity = Velocity }));
    }

    [Fact]
    public void Digital_outputs_read_back_through_the_inputs()
    {
        var card = Open();
        Assert.Equal(0, card.SetDo(5, 1));
        Assert.Equal(0, card.GetDo(5, out var output));
        Assert.Equal(0, card.GetDi(5, out var input));
        Assert.Equal(0, card.GetDi(4, out var other));
        // DO 5 reads back on DI 5 while DI 4 stays 0, so outputs loop back to inputs of the same
        // index.
        Assert.Equal((1, 1, 0), (output, input, other));
        // Output index 16 is out of range and returns 5.
        Assert.Equal(5, card.SetDo(16, 1));
        card.GetDo(0, out var first);
        Assert.Equal(0, first);
    }

    [Fact]
    public void Analog_values_are_scaled_through_the_channel_config()
    {
        var card = Open();
        var volts = new AnalogChannelCfg { NeedsConversion = true, ResolutionBits = 12, RangeMin = 0, RangeMax = 10 };
        // Only the DA side gets a config; the AD list is empty, so AD channel 0 reads unconverted.
        card.ApplyAnalogCfg([], [volts]);
        Assert.Equal(0, card.SetDa(0, 5));
        Assert.Equal(0, card.GetDa(0, out var da));
        Assert.Equal(0, card.GetAd(0, out var raw));
        // DA reads back 5.0 in volts. AD 0 sees the raw count: 5 / (10 - 0) × (2^12 - 1) = 0.5 ×
        // 4095 = 2047.5.
        Assert.Equal((5.0, 2047.5), (da, raw));
        card.ApplyAnalogCfg([volts], [volts]);
        card.GetAd(0, out var ad);
        // With the same config on AD, that count converts back to 5.
        Assert.Equal(5, ad, 6);
        // DA channel 9 returns -1.
        Assert.Equal(-1, card.GetDa(9, out _));
    }

    [Fact]
    public void ApplyAxisParams_names_axes_and_takes_the_pulse_equivalent_once_initialized()
    {
        var card = (GoogolGtsCard)Factory.CreateCard(2);
        AxisParam[] axisParams = [new() { Index = 0, Name = "X", PulsePerMm = 500 }];
        card.ApplyAxisParams(axisParams);
        // Before Initialize, PulsePerMm 500 does not take effect and PulseEquiv stays 1000.
        Assert.Equal(1000, card.PulseEquiv);
        Assert.Equal(0, card.Initialize());
        // The name "X" given before Initialize survives it; the other axes get "Axis" plus their
        // index.
        Assert.Equal(["X", "Axis1", "Axis2", "Axis3"], card.Axes.Cast<AxisState>().Select(axis => axis.Name));
        card.ApplyAxisParams(axisParams);
        // Applied again after Initialize, the pulse equivalent becomes 500.
        Assert.Equal(500, card.PulseEquiv);
    }

    [Fact]
    public void ErrorMapper_maps_gts_codes()
    {
        var card = (GoogolGtsCard)Factory.CreateCard(9);
        var rtn = card.Initialize();
        // Card 9 fails Initialize with raw code 2, which maps to InvalidCardId with a null
        // message.
        Assert.Equal(new MotionResult(MotionErrorCode.InvalidCardId, 2, null), card.ErrorMapper.ToResult(rtn));
        Assert.Equal(MotionErrorCode.OperationTimeout, card.ErrorMapper.Map(-1));
        Assert.Equal(MotionErrorCode.Unknown, card.ErrorMapper.Map(99));
    }
}
