/*
 * Rejects requests to endpoints without [AllowAnonymous] unless an "Authorization: Bearer <key>"
 * header carries a key that ApiBootstrap.ValidateApiKey accepts. Each failure sets a 401 result
 * with its own code: 6001 for a missing header, 6002 for a non-Bearer scheme and 6003 for a
 * rejected key. On success the client name and key go into HttpContext.Items for later stages, and
 * the access is logged.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Logging;

namespace GARVELIO.MelveRel.API.Auth;

/// <summary>
/// 基于 API Key 的授权过滤器
/// 验证请求中的 Bearer Token 是否为已授权客户端
/// </summary>
public class ApiKeyAuthFilter : IAuthorizationFilter
{
    private readonly ILogger<ApiKeyAuthFilter> _logger;

    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="logger">日志记录器</param>
    public ApiKeyAuthFilter(ILogger<ApiKeyAuthFilter> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// 授权验证
    /// </summary>
    /// <param name="context">授权过滤器上下文</param>
    public void OnAuthorization(AuthorizationFilterContext context)
    {
        // 检查显式标记了 [AllowAnonymous] 的接口，跳过验证（支持接口级和类级标记）
        var hasAllowAnonymous = context.ActionDescriptor.EndpointMetadata.Any(em => em.GetType() == typeof(AllowAnonymousAttribute));
        // The check matches the exact type, so a subclass of AllowAnonymousAttribute does not skip
        // validation.
        if (hasAllowAnonymous)
        {
            return;
        }

        // 从请求头获取 Authorization
        if (!context.HttpContext.Request.Headers.TryGetValue("Authorization", out var authHeader))
        {
            context.Result = new UnauthorizedObjectResult(
                ApiResponse<string>.Error("", 6001));
            return;
        }

        var headerValue = authHeader.ToString();
        // The prefix check ignores case, so "bearer abc" is also accepted.
        if (!headerValue.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
        {
            context.Result = new UnauthorizedObjectResult(
                ApiResponse<string>.Error("", 6002));
            return;
        }

        // For example, "Bearer  abc " yields the token "abc" once Trim removes the extra spaces.
        var token = headerValue.Substring("Bearer ".Length).Trim();

        if (!ApiBootstrap.ValidateApiKey(token, out var clientName))
        {
            context.Result = new UnauthorizedObjectResult(
                ApiResponse<string>.Error("", 6003));
            return;
        }

        // 将客户端信息存入 HttpContext.Items 供后续使用
        context.HttpContext.Items["ClientName"] = clientName;
        context.HttpContext.Items["ApiKey"] = token;

        _logger.LogInformation("客户端 {ClientName} 访问 {Path}", clientName, context.HttpContext.Request.Path);
    }
}
