/*
 * Wraps YamlDotNet to turn objects into YAML text and back, building a new serializer or
 * deserializer with default settings on each call. The private constructor leaves only the static
 * methods usable.
 */
using YamlDotNet.Serialization;

namespace MelveRel.AppFrame.Core
{
    public sealed class YamlConvert
    {
        private YamlConvert()
        {
        }

        /// <summary>
        /// 序列化一个对象为字符串
        /// </summary>
        /// <param name="value"></param>
        public static string SerializeObject(object value)
        {
            var ser = new Serializer();
            return ser.Serialize(value);
        }


        /// <summary>
        /// 反序列化内容中指定的对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value"></param>
        public static T? DeserializeObject<T>(string value)
        {
            var des = new Deserializer();
            return des.Deserialize<T>(value);
        }

        /// <summary>
        /// 反序列化内容中指定的对象
        /// </summary>
        public static object DeserializeObject(string value)
        {
            var des = new Deserializer();
            // Without a target type, the result is YamlDotNet's generic form, such as nested
            // dictionaries, lists and scalar strings.
            return des.Deserialize(value, typeof(object));
        }
    }
}
