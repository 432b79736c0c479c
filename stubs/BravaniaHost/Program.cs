// 替身（stand-in）：BRAVANIA 主机。只做主机这一份：建容器、交入主机的日志服务、加载插件的 [AutoRegister] 模块，
// 用工厂创建板卡并初始化，再逐行执行标准输入的命令：`名称` 或 `名称 <入参 JSON 数组>`（板卡的公开方法或属性）。
using System.Reflection;
using System.Text.Json;
using BRAVANIA.Core.Abstractions;
using BRAVANIA.Motion.Abstractions;
using BRAVANIA.Plugin.SDK.Registration;
using Microsoft.Extensions.DependencyInjection;
using Prism.Ioc;
using Prism.Modularity;

var container = new ServiceProviderContainer();
container.Populate(new ServiceCollection().AddSingleton<ILogService, ConsoleLogService>());
var modules = Assembly.Load("Plugin.Motion.LorraLor").GetTypes()
    .Where(type => typeof(IModule).IsAssignableFrom(type) && type.GetCustomAttribute<AutoRegisterAttribute>() != null)
    .Select(type => (IModule)Activator.CreateInstance(type)!)
    .ToList();
modules.ForEach(module => module.RegisterTypes(container));
container.FinalizeExtension();
modules.ForEach(module => module.OnInitialized(container));

var factory = (IMotionCardFactory)container.Resolve(typeof(IMotionCardFactory));
var cardNo = args.Length > 0 ? int.Parse(args[0]) : 0;
using var card = factory.CreateCard(cardNo);
card.Name = $"{factory.DisplayName} #{cardNo}";
var errorMapper = card.GetType().GetProperty("ErrorMapper")?.GetValue(card) as IMotionErrorMapper;
var json = JsonSerializerOptions.Web;

Console.WriteLine(Run("Initialize", []));
while (Console.ReadLine() is { } line)
{
    var text = line.Trim();
    if (text.Length == 0) continue;
    var split = text.IndexOf(' ');
    var name = split < 0 ? text : text[..split];
    try
    {
        Console.WriteLine(Run(name, split < 0 ? [] : JsonDocument.Parse(text[split..]).RootElement.EnumerateArray().ToArray()));
    }
    catch (Exception ex)
    {
        Console.WriteLine($"{name} !! {(ex as TargetInvocationException)?.InnerException?.Message ?? ex.Message}");
    }
}
return 0;

// 属性：打印其 JSON 值；方法：按入参调用，打印返回值（非 0 的 int 附映射后的错误码）与各 out 参数
string Run(string name, JsonElement[] inputs)
{
    if (inputs.Length == 0 && card.GetType().GetProperty(name) is { } property)
        return $"{name} = {JsonSerializer.Serialize(property.GetValue(card), json)}";
    var method = card.GetType().GetMethods()
        .FirstOrDefault(m => m.Name == name && m.GetParameters().Count(p => !p.IsOut) == inputs.Length)
        ?? throw new ArgumentException($"未知命令或参数个数不符: {name}");
    var parameters = method.GetParameters();
    var next = 0;
    var values = parameters.Select(p => p.IsOut ? null : inputs[next++].Deserialize(p.ParameterType, json)).ToArray();
    var result = method.Invoke(card, values);
    var output = $"{name} -> {(method.ReturnType == typeof(void) ? "void" : JsonSerializer.Serialize(result, json))}";
    if (result is int code && code != 0 && errorMapper != null)
        output += $" ({errorMapper.ToResult(code).Code})";
    foreach (var p in parameters.Where(p => p.IsOut))
        output += $", {p.Name}={JsonSerializer.Serialize(values[p.Position], json)}";
    return output;
}

/// <summary>主机的日志服务：级别与消息写到标准错误。</summary>
internal sealed class ConsoleLogService : ILogService
{
    public void Debug(string message) => Console.Error.WriteLine($"[Debug] {message}");
    public void Info(string message) => Console.Error.WriteLine($"[Info] {message}");
    public void Warn(string message) => Console.Error.WriteLine($"[Warn] {message}");
    public void Error(string message, Exception? ex = null) => Console.Error.WriteLine($"[Error] {message}");
}
