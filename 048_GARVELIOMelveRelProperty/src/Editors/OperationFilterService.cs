/*
 * Answers two questions for a data item and a property name: which filter rules apply, and which
 * data ids must not be offered. Neither method reads the property name, so every property of an
 * item gets the same answers.
 */
using System.Collections.Generic;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.PubControl.ViewModels;

namespace GARVELIO.MelveRel.Property.Editors
{
    /// <summary>
    /// 多元素选择框的筛选：给出某元素某属性在选择框中的筛选规则和不可选的数据。
    /// 目前没有按属性登记的规则；元素自身不能选作自己的属性值。
    /// </summary>
    public class OperationFilterService
    {
        private static OperationFilterService _instance;

        public static OperationFilterService Instance()
        {
            if (_instance == null)
            {
                _instance = new OperationFilterService();
            }
            return _instance;
        }

        /// <summary>
        /// 没有登记的规则时返回 null（不筛选）
        /// </summary>
        public List<FilterRuleEntity> GetFilterRules(DataItem mainData, string propertyName)
        {
            return null;
        }

        public List<string> GetExceptDatas(DataItem mainData, string propertyName)
        {
            // A null item excludes nothing; otherwise only the item's own id is excluded, so item
            // "A" yields ["A"].
            return mainData == null ? new List<string>() : new List<string> { mainData.Id };
        }
    }
}
