/*
 * Wraps YamlConvert to turn YAML text into objects and back. The other resource services here
 * build a new instance for each read or write and pass their own ResourceDir, which these methods
 * do not use.
 */
using System;

using MelveRel.AppFrame.Interface;

using YamlDotNet.Core;
using YamlDotNet.RepresentationModel;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace MelveRel.AppFrame.Core.ResourceService
{
    [Serializable]
    public sealed class YamlStringFileResourceService : FileResourceService, _IYamlStringFileResourceService
    {
        /// <summary>
        /// 构建
        /// </summary>
        /// <param name="resourceDir"></param>
        public YamlStringFileResourceService(string resourceDir) : base(resourceDir)
        {
            Key = "YamlStringFileResourceService";
            Kind = "YamlStringFileResourceService";
        }

        public T DeserializeObject<T>(string value)
        {
            return YamlConvert.DeserializeObject<T>(value);
        }

        /// <summary>
        /// The untyped overload leaves the shape of the result to YamlConvert.
        /// </summary>
        public object DeserializeObject(string value)
        {
            return YamlConvert.DeserializeObject(value);
        }

        public string SerializeObject(object value)
        {
            return YamlConvert.SerializeObject(value);
        }
    }
}
