/*
 * Creates GTS card instances for the LorraLor brand, handing each one the optional logger given at
 * construction.
 */
using Plugin.Motion.LorraLor.Drivers;
using BRAVANIA.Core.Abstractions;
using BRAVANIA.Motion.Abstractions;

namespace Plugin.Motion.LorraLor.Services;

internal sealed class LorraLorMotionCardFactory : IMotionCardFactory
{
    private readonly ILogService? _logger;

    public LorraLorMotionCardFactory(ILogService? logger = null)
    {
        _logger = logger;
    }

    public string CardType => "LorraLor";

    public string Brand => "LorraLor";

    public string DisplayName => "GTS 系列";

    public IMotionCard CreateCard(int cardId = 0, string? ipAddress = null)
    {
        // The card id is clamped into short range before the cast, so 40000 becomes 32767 instead
        // of wrapping to a negative value. Each call returns a new card.
        return new GoogolGtsCard((short)Math.Clamp(cardId, short.MinValue, short.MaxValue), _logger);
    }
}
