/*
 * Names the target tool versions that an XMI export can be produced for.
 */
namespace GARVELIO.MelveRel.DataInteraction.ExportXmi
{
    /// <summary>
    /// XMI导出方式
    /// </summary>
    public enum ExportToolTypeVersion
    {
        Csm19,
        Csm2022X,
        Cea2021X,
        Cea2024X,
        Cea2026X,
    }
}
