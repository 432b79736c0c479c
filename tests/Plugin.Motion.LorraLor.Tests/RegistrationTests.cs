/*
 * Builds the container the way the host does, without OnInitialized. It checks that the unkeyed
 * and "LorraLor"-keyed IMotionCard resolve to one instance, and that the factory keeps in-range
 * card ids.
 */
using BRAVANIA.Motion.Abstractions;
using Prism.Ioc;

namespace Plugin.Motion.LorraLor.Tests;

public class RegistrationTests
{
    /// <summary>如主机所做：模块注册到容器，再完成容器。</summary>
    internal static ServiceProviderContainer Load()
    {
        var container = new ServiceProviderContainer();
        new LorraLorModule().RegisterTypes(container);
        container.FinalizeExtension();
        return container;
    }

    [Fact]
    public void Module_registers_one_card_singleton_and_the_factory()
    {
        var container = Load();

        var card = container.Resolve(typeof(IMotionCard));
        Assert.Same(card, container.Resolve(typeof(IMotionCard), "LorraLor"));
        var factory = (IMotionCardFactory)container.Resolve(typeof(IMotionCardFactory));
        Assert.Equal("LorraLor", factory.CardType);
        Assert.Equal(3, factory.CreateCard(3).CardId);
    }
}
