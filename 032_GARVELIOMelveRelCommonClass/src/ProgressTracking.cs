using MelveRel.Modelib.Common;
using System.Collections.Generic;

namespace GARVELIO.MelveRel.CommonClass
{
    /// <summary>
    /// Diff record for one object, keyed by Id. Properties starts as an empty list, never null.
    /// </summary>
    public class DataDifferenceProperty
    {
        public DataDifferenceProperty(string id)
        {
            Id = id;
            Properties = new List<DifferenceProperty>();
        }
        /// <summary>
        ///  作为diff合并或拒绝依据
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// 差异化属性集合
        /// </summary>
        public List<DifferenceProperty> Properties { get; set; }
    }
    /// <summary>
    /// One differing property. The baseline and compared values are untyped objects, so any
    /// equality check depends on the runtime type stored in them.
    /// </summary>
    public class DifferenceProperty
    {
        /// <summary>
        /// 差异属性分类SchemaId
        /// </summary>
        public string SchemaId { get; set; }
        /// <summary>
        ///  基线属性值
        /// </summary>
        public object BaseValue { get; set; }
        /// <summary>
        ///  比对属性值
        /// </summary>
        public object Value { get; set; }
    }
    #region 三方合并
    /// <summary>
    /// Three-way merge record for one object, keyed by Id. Properties starts as an empty list,
    /// never null.
    /// </summary>
    public class DataMergeProperty
    {
        public DataMergeProperty(string id)
        {
            Id = id;
            Properties = new List<MergeProperty>();
        }
        /// <summary>
        ///  作为diff合并或拒绝依据
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// 差异化属性集合
        /// </summary>
        public List<MergeProperty> Properties { get; set; }
    }
    /// <summary>
    /// Per-property merge state. Source, target and ancestor each keep a classification string next
    /// to an untyped value. Change flags are relative to the ancestor and reject flags to the other
    /// side. MergeValue and MergeRealValue hold the chosen result, and IsUpdate marks that they
    /// have been written.
    /// </summary>
    public class MergeProperty
    {
        /// <summary>
        /// 差异属性分类SchemaId
        /// </summary>
        public string SchemaId { get; set; }
        /// <summary>
        /// 比对数据分类值、用于属性生成Model所属基线关系对应值
        /// </summary>
        public string SourceRealValue { get; set; }
        /// <summary>
        /// 比对数据属性值
        /// </summary>
        public object SourceValue { get; set; }
        /// <summary>
        /// 比对数据相对于传递祖先(共同祖先传递形成的思想更改结果。链式反应，中的上一个结果)是否发生过改变
        /// </summary>
        public bool IsSourceChange { get; set; }
        /// <summary>
        /// 比对数据相对于基准模型是否被拒绝过一次
        /// </summary>
        public bool IsSourceReject { get; set; }
        /// <summary>
        /// 比对数据选择状态
        /// </summary>
        public ChangeSelectionState SourceSelectionState { get; set; }
        /// <summary>
        /// 基线数据分类值、用于属性生成Model所属基线关系对应值
        /// </summary>
        public string TargetRealValue { get; set; }
        /// <summary>
        /// 基线数据属性值
        /// </summary>
        public object TargetValue { get; set; }
        /// <summary>
        /// 基线数据相对于传递祖先是否发生过改变
        /// </summary>
        public bool IsTargetChange { get; set; }
        /// <summary>
        /// 基线数据相对于比对模型是否被拒绝过一次
        /// </summary>
        public bool IsTargetReject { get; set; }
        /// <summary>
        /// 基线数据选择状态
        /// </summary>
        public ChangeSelectionState TargetSelectionState { get; set; }
        /// <summary>
        /// 共同祖先数据分类值、用于属性生成Model所属基线关系对应值
        /// </summary>
        public string AncestorRealValue { get; set; }
        /// <summary>
        /// 共同祖先数据属性值
        /// </summary>
        public object AncestorValue { get; set; }
        /// <summary>
        /// 合并数据分类值、用于属性生成Model所属基线关系对应值
        /// </summary>
        public string MergeRealValue { get; set; }
        /// <summary>
        /// 合并数据属性值
        /// </summary>
        public object MergeValue { get; set; }
        /// <summary>
        /// 是否已经更新值
        /// </summary>
        public bool IsUpdate { get; set; }
    }
    #endregion
  
}
