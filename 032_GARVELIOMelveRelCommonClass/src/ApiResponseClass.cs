/*
 * Maps a server reply onto an object through Newtonsoft.Json, binding the JSON keys code, message,
 * data and nonRecursivePackageList to these properties.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GARVELIO.MelveRel.CommonClass
{
    /// <summary>
    /// 服务端返回值对象
    /// </summary>
    public class ApiResponseClass
    {
        [JsonProperty("code")]
        public int Code { get; set; }

        /// <summary>
        /// Message and the package list start out empty, so a reply that leaves out their keys
        /// still gives non-null values.
        /// </summary>
        [JsonProperty("message")]
        public string Message { get; set; } = string.Empty;

        [JsonProperty("data")]
        public string Data { get; set; }

        /// <summary>
        /// 获取哪些无需递归查询的包名
        /// </summary>
        [JsonProperty("nonRecursivePackageList")]
        public List<string> NoRecursivePackages { get; set; } = new List<string>();
    }
}
