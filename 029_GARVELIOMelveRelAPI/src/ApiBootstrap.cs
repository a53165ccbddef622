/*
 * Hosts the program's HTTP API inside the running process. Start works out the port, builds a
 * generic host with controllers, Swagger generation, the API-key filter, MediatR handlers and an
 * open CORS policy, and starts it only when the EnableAPI setting is true. StopAsync shuts down
 * that same host. ValidateApiKey and SetCurrentApiKey share the static CurrentClientKey: once a
 * key has been set, it replaces the built-in client table for validation.
 */
using MelveRel.AppFrame.Core;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GARVELIO.MelveRel.API.Auth;
using GARVELIO.MelveRel.API.Controllers;
using GARVELIO.MelveRel.CommonClass;

namespace GARVELIO.MelveRel.API
{
    public class ApiBootstrap
    {
        // 添加静态字段保存主机实例
        private static IHost _apiHost;

        //专门用于 ORM 的客户端密钥
        private static readonly Dictionary<string, string> _clientKeys = new Dictionary<string, string>
        {
            { "CLIENT_KEY_A_PLACEHOLDER", "客户A" },
            { "CLIENT_KEY_B_PLACEHOLDER", "客户B" },
            { "CLIENT_KEY_C_PLACEHOLDER", "客户C" }
        };

        /// <summary>
        /// When this is non-empty, it is the only key ValidateApiKey accepts. SetCurrentApiKey
        /// stores it without any Bearer prefix.
        /// </summary>
        public static string CurrentClientKey;
        public static void Start()
        {
            try
            {
                // 获取端口配置
                int? port = null;

                // 优先从全局配置类读取
                if (Global.MelveRelApiPort.HasValue)
                {
                    port = Global.MelveRelApiPort.Value;
                }
                else
                {
                    // This branch runs only when Global.MelveRelApiPort has no value. A missing or
                    // non-numeric APIPort setting leaves port null.
                    var _port = global::MelveRel.AppFrame.Core.Configuration.AppSettings["APIPort"];
                    if (int.TryParse(_port, out int portFromConfiguration))
                    {
                        port = portFromConfiguration;
                    }
                }
                // 构建完整的Web主机
                _apiHost = Host.CreateDefaultBuilder()
                    .ConfigureWebHostDefaults(webBuilder =>
                    {
                        // The asterisk binds every network interface, so the API can be reached
                        // from other machines on this port, not only from localhost.
                        webBuilder.UseUrls($"http://*:{port}"); // 确认API服务地址

                        webBuilder.ConfigureServices(services =>
                        {
                            // 添加控制器服务
                            services.AddControllers();
                            // Swagger支持
                            services.AddEndpointsApiExplorer();
                            services.AddSwaggerGen();
                            // 注册认证过滤器
                            services.AddScoped<ApiKeyAuthFilter>();
                            #region MediatR中介者模式
                            // Each call scans the assembly that holds the named controller for
                            // MediatR handlers. A handler in any other assembly is not registered.
                            services.AddMediatR(cfg =>
                            {
                                cfg.RegisterServicesFromAssembly(typeof(ProjectController).Assembly);
                            });
                            services.AddMediatR(cfg =>
                            {
                                cfg.RegisterServicesFromAssembly(typeof(ModelController).Assembly);
                            });
                            services.AddMediatR(cfg =>
                            {
                                cfg.RegisterServicesFromAssembly(typeof(ShapeController).Assembly);
                            });
                            services.AddMediatR(cfg =>
                            {
                                cfg.RegisterServicesFromAssembly(typeof(ActionController).Assembly);
                            });
                            #endregion

                            // 配置跨域
                            services.AddCors(options =>
                            {
                                options.AddPolicy("AllowAll", policy =>
                                {
                                    policy.AllowAnyOrigin()
                                          .AllowAnyMethod()
                                          .AllowAnyHeader()
                                          .WithExposedHeaders("*");
                                });
                            });
                        });
                        // UseCors sits between UseRouting and UseEndpoints, the order ASP.NET Core
                        // endpoint routing needs for the AllowAll policy to reach the mapped
                        // controllers.
                        webBuilder.Configure(app =>
                        {
                            app.UseRouting();
                            // 启用跨域
                            app.UseCors("AllowAll");

                            app.UseEndpoints(endpoints =>
                            {
                                endpoints.MapControllers();
                            });
                        });
                    })
                    .Build(); // 构建主机对象
                // The host is built whether or not the API is enabled. It is started only if
                // EnableAPI parses as true, so a missing or invalid value leaves it unstarted.
                var post = global::MelveRel.AppFrame.Core.Configuration.AppSettings["EnableAPI"];
                bool.TryParse(post, out bool enableApi);
                if (enableApi)
                {
                    // StartAsync is not awaited, so Start returns at once. A startup failure, such
                    // as the port already being in use, shows up only in this continuation, which
                    // logs the base exception's message.
                    _apiHost.StartAsync().ContinueWith(t =>
                    {
                        if (t.IsFaulted)
                        {
                            APISysLog.Output(APILogType.Error, $"API 启动失败: {t.Exception?.GetBaseException().Message}");
                        }
                    }, TaskScheduler.Default);
                }
            }
            catch (Exception ex)
            {
                APISysLog.Output(APILogType.Error, $"API 启动失败: {ex.Message}");
            }
        }

        /// <summary>
        /// 验证ApiKey是否有效
        /// </summary>
        public static bool ValidateApiKey(string apiKey, out string clientName)
        {
            // When a current key is set, only an exact, case-sensitive match passes, and
            // clientName stays empty. Otherwise the key is looked up in the built-in table, and
            // the matching value becomes clientName.
            clientName = string.Empty;
            if (!string.IsNullOrEmpty(CurrentClientKey))
            {
                if (CurrentClientKey == apiKey)
                    return true;
                else
                    return false;
            }
            return _clientKeys.TryGetValue(apiKey, out clientName);
        }
        //停止 API 服务
        public static async Task StopAsync()
        {
            // _apiHost is null only when Start threw before Build finished; in that case there is
            // nothing to stop.
            if (_apiHost != null)
            {
                await _apiHost.StopAsync();
                _apiHost.Dispose();
            }
        }
        /// <summary>
        /// 修改当前 API Key
        /// </summary>
        public static string SetCurrentApiKey(string apiKey)
        {
            if (string.IsNullOrEmpty(apiKey))
                return apiKey;
            // Example: "abc" and "Bearer abc" both store abc as CurrentClientKey, and both return
            // "Bearer abc". A null or empty key changes nothing and is returned as it came.
            CurrentClientKey = apiKey.StartsWith("Bearer ") ? apiKey.Substring("Bearer ".Length) : apiKey;
            if (!apiKey.StartsWith("Bearer "))
            {
                apiKey = "Bearer " + apiKey;
            }
            return apiKey;
        }
    }
}
