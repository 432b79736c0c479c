/*
 * Registers the GTS card and its factory with Prism by filling a Microsoft DI ServiceCollection
 * and then populating the container from it.
 */
using Microsoft.Extensions.DependencyInjection;
using Plugin.Motion.LorraLor.Drivers;
using Plugin.Motion.LorraLor.Services;
using Prism.Ioc;
using Prism.Modularity;
using BRAVANIA.Motion.Abstractions;
using BRAVANIA.Plugin.SDK;
using BRAVANIA.Plugin.SDK.Registration;

namespace Plugin.Motion.LorraLor;

[AutoRegister]
public class LorraLorModule : IModule
{
    public void RegisterTypes(IContainerRegistry containerRegistry)
    {
        var services = new ServiceCollection();
        // The concrete card is a singleton, and IMotionCard, both unkeyed and keyed by "LorraLor",
        // is registered as an alias of it.
        services.AddSingleton<GoogolGtsCard>();
        services.AddSingletonAlias<IMotionCard, GoogolGtsCard>();
        services.AddKeyedSingletonAlias<IMotionCard, GoogolGtsCard>("LorraLor");
        // ConfigureManual must run before Populate, because only services already in the
        // collection reach the container. The cast that follows throws InvalidCastException if the
        // registry is not an IContainerExtension.
        ConfigureManual(services);

        ((IContainerExtension)containerRegistry).Populate(services);
    }

    private void ConfigureManual(IServiceCollection services)
    {
        services.AddSingleton<LorraLorMotionCardFactory>();
        services.AddSingletonAlias<IMotionCardFactory, LorraLorMotionCardFactory>();
    }
    public void OnInitialized(IContainerProvider containerProvider)
    {
    }
}
