using System.Collections.Generic;

namespace GARVELIO.MelveRel.PubControl.ViewModels
{
    /// <summary>
    /// A selection filter rule: a data passes when its property <see cref="Property"/> holds
    /// (or, for "Owner", can create) one of <see cref="SpecifyDatas"/>.
    /// </summary>
    public class FilterRuleEntity
    {
        public FilterRuleEntity(string property, string[] specifyDatas)
        {
            Property = property;
            SpecifyDatas = specifyDatas;
        }

        public string Property { get; set; }

        public string[] SpecifyDatas { get; set; }
    }
}
