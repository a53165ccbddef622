using Microsoft.Extensions.DependencyInjection;

namespace GARVELIO.MelveRel.API.Auth;

/// <summary>
/// API Key 認證標記（用在 Controller class 或 Action method 上）
/// </summary>
/// <example>
/// [ApiKey]
/// public class ClearImageController : ControllerBase { ... }
/// </example>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
public class ApiKeyAttribute : Attribute, Microsoft.AspNetCore.Mvc.Filters.IFilterFactory
{
    /// <summary>
    /// IsReusable false makes MVC call CreateInstance again per request rather than cache the
    /// filter, so a scoped or transient ApiKeyAuthFilter keeps its lifetime.
    /// </summary>
    public bool IsReusable => false;

    /// <summary>
    /// Throws when ApiKeyAuthFilter is not registered in the service container.
    /// </summary>
    public Microsoft.AspNetCore.Mvc.Filters.IFilterMetadata CreateInstance(IServiceProvider serviceProvider)
        => serviceProvider.GetRequiredService<ApiKeyAuthFilter>();
}
