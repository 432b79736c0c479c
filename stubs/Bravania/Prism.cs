// 替身（stand-in）：Prism 的模块与容器接口（本机注册源不提供 Prism）。
// 只含插件模块与主机替身调用的成员；容器交给 Microsoft.Extensions.DependencyInjection。
using Microsoft.Extensions.DependencyInjection;

namespace Prism.Ioc
{
    /// <summary>
    /// Empty in this stub, unlike Prism, whose IContainerRegistry declares registration methods
    /// such as Register and RegisterSingleton.
    /// </summary>
    public interface IContainerRegistry { }

    /// <summary>
    /// Prism's IContainerProvider also declares scope members and Resolve overloads that take
    /// parameters; this stub has neither.
    /// </summary>
    public interface IContainerProvider
    {
        object Resolve(Type type);
        object Resolve(Type type, string name);
    }

    public interface IContainerExtension : IContainerProvider, IContainerRegistry
    {
        void Populate(IServiceCollection services);
        void FinalizeExtension();
    }

    /// <summary>Populate 收集服务描述，FinalizeExtension 构建容器，Resolve 从中读取（name 即服务键）。</summary>
    public sealed class ServiceProviderContainer : IContainerExtension
    {
        private readonly IServiceCollection _services = new ServiceCollection();
        private ServiceProvider? _provider;

        public void Populate(IServiceCollection services)
        {
            foreach (var descriptor in services) _services.Add(descriptor);
        }

        public void FinalizeExtension() => _provider = _services.BuildServiceProvider();

        public object Resolve(Type type) => Provider.GetRequiredService(type);

        public object Resolve(Type type, string name) => Provider.GetRequiredKeyedService(type, name);

        private ServiceProvider Provider => _provider ?? throw new InvalidOperationException("FinalizeExtension 未调用");
    }
}

namespace Prism.Modularity
{
    public interface IModule
    {
        void RegisterTypes(Prism.Ioc.IContainerRegistry containerRegistry);
        void OnInitialized(Prism.Ioc.IContainerProvider containerProvider);
    }
}
