/*
 * Contract for the validation results view: building its data source, merging failed and
 * successful results, refreshing after a data operation, reporting unresolved issues with their
 * severity, and ignoring, saving and clearing results.
 */
using MelveRel.AppFrame.Interface;
using System.Collections.Generic;
using GARVELIO.MelveRel.CommonClass;

namespace GARVELIO.MelveRel.Interface
{
    public interface IValidationResultOperate 
    {
        /// <summary>
        /// 初始化数据源
        /// </summary>
        void InitDataSource();

        /// <summary>
        /// 以验证结果为依据，更新数据源
        /// </summary>
        void UpdateValidationResults(List<ValidationResult> failedResults, List<ValidationResult> successedResults);

        /// <summary>
        /// 刷新当前表格数据
        /// </summary>
        void Refresh(string dataId, DataOperate oper);

        /// <summary>
        /// 是否存在未解决的验证问题
        /// </summary>
        bool IsExistValidationResult(string dataId, out SeverityKind severity);

        /// <summary>
        /// 忽略验证结果问题
        /// </summary>
        void IgnoreValidationResult(DataItem data);

        void SaveValidationResult();

        /// <summary>
        /// ClearValidationResult pairs with SaveValidationResult, and neither takes arguments.
        /// </summary>
        void ClearValidationResult();
    }
}
