/*
 * Lets any ICurrentService ask whether a schema is compatible with a validation rule.
 */
using MelveRel.AppFrame.Core.DataBuild;
using MelveRel.AppFrame.Interface;

namespace MelveRel.AppFrame.Core.Extends
{
    public static class ValidationExtend
    {
        /// <summary>
        /// The service argument is not used; the check goes straight to the ModelValidationService
        /// instance.
        /// </summary>
        public static bool IsCompatibleWithValidationRule(this ICurrentService service,
            string schemaId,
            string abb,
            string ruleId) {
            return ModelValidationService.Instance().IsCompatible(schemaId, abb, ruleId);
        }
    }
}
