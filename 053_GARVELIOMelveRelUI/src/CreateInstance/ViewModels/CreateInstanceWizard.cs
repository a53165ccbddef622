/*
 * Steps of the create-instance wizard; Parts is 0 and OwnerPackage is 1.
 */
namespace GARVELIO.MelveRel.UI.CreateInstance.ViewModels
{
    /// <summary>
    /// 创建实例向导的步骤：选择属性、选择所属包
    /// </summary>
    public enum CreateInstanceWizard
    {
        Parts,
        OwnerPackage
    }
}
