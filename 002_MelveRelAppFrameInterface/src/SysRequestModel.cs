/*
 * Carries a string key together with a raw byte payload as its content.
 */
using MessagePack;
using System.Text.Json.Serialization;

namespace MelveRel.AppFrame.Interface
{
    [JsonSerializable(typeof(SysRequestModel))]
    public class SysRequestModel
    {
        public string Key { get; set; }
        
        public byte[] Content { get; set; }
    }

}
