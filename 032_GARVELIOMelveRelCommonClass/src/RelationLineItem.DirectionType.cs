using Newtonsoft.Json;
using System.Xml.Serialization;

namespace GARVELIO.MelveRel.CommonClass
{
    public partial class RelationLineItem
    {
        /// <summary>
        /// Direction 的数值形式（DirectionType）：源到目标 = DIRECT，目标到源 = OPPOSITE，双向 = BOTH；
        /// 其他值按源到目标计。只读，不参与序列化。
        /// </summary>
        [JsonIgnore]
        [XmlIgnore]
        public int DirectionType => Direction switch
        {
            "目标到源" => (int)CommonClass.DirectionType.OPPOSITE,
            "双向" => (int)CommonClass.DirectionType.BOTH,
            _ => (int)CommonClass.DirectionType.DIRECT,
        };
    }
}
