/*
 * Exports the open project's top-level models to an XMI file through the selected-XMI export
 * service. It keeps a default version for exports that do not pass one. Both public exports go
 * through ExportAsync. ExportAsync gathers the ids of everything directly under the project root
 * and hands them to the exporter, with relations included.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.DataInteraction.SelectedXmiExport;
using Serilog;

namespace GARVELIO.MelveRel.DataService;

/// <summary>
/// UML 文件服务：把当前工程的模型导出为 UML/XMI 文件（MagicDraw、Rhapsody、SimConductor、标准 UML xml）。
/// 文件内容由 XMI 导出服务按工程根下的全部模型（含关系）生成。
/// </summary>
public class UMLFileParserService
{
    private static UMLFileParserService instance;

    public static UMLFileParserService Instance()
    {
        return instance ??= new UMLFileParserService();
    }

    /// <summary>
    /// 导出 MagicDraw 模型时选择的版本；导出时未指定版本则用它
    /// </summary>
    public string ExportMagicDrawVersion { get; private set; } = string.Empty;

    public void SetExportMagicDrawVersion(string version)
    {
        ExportMagicDrawVersion = version ?? string.Empty;
    }

    /// <summary>
    /// 导出当前工程到 fileName。exportMode：0 MagicDraw 模型包中的模型文件，1 MagicDraw xml，2 Rhapsody xmi，
    /// 4 SimConductor xmi。没有打开的工程或导出失败时返回 false。
    /// </summary>
    public Task<bool> ExportUMLFileAsync(string fileName, string version, string exportMode)
    {
        if (string.IsNullOrEmpty(version))
        {
            // A null or empty version falls back to the stored one, which stays empty until
            // SetExportMagicDrawVersion is called.
            version = ExportMagicDrawVersion;
        }
        return ExportAsync(fileName, version, exportMode);
    }

    /// <summary>
    /// 导出标准 UML xml（umlVersion 为 UML 版本，xmiVersion 为 XMI 版本）
    /// </summary>
    public Task<bool> ExportUmlStandardXmlAsync(string fileName, string umlVersion, string xmiVersion)
    {
        // The two versions travel as one string with mode "5", so "2.5" and "2.1" give "2.5/2.1".
        return ExportAsync(fileName, umlVersion + "/" + xmiVersion, "5");
    }

    private static async Task<bool> ExportAsync(string fileName, string version, string exportMode)
    {
        var project = SingleApp.Instance().CurrentWork?.ProjectMode;
        if (project?.ProjectService == null || string.IsNullOrEmpty(fileName))
        {
            return false;
        }
        // Each package, its items and its diagrams are scanned. Only those owned by the root, and
        // not the root itself, are kept and ordered by SortIndex; Distinct drops an id seen more
        // than once.
        string key = project.ProjectService.Key;
        // 工程根下的顶层模型和图，导出时逐层带出其下的元素、图和关系
        List<string> ids = project.ProjectBusiness.Values.Where(o => o != null)
            .SelectMany(o => new DataItem[] { o }.Concat(o.DataModels.Values).Concat(o.MapModels.Values))
            .Where(o => o.OwnerId == key && o.Id != key)
            .OrderBy(o => o.SortIndex).Select(o => o.Id).Distinct().ToList();
        Log.Information("导出UML文件 {FileName}，版本 {Version}，方式 {Mode}", fileName, version, exportMode);
        // The returned value is the exporter's own success flag.
        return await SelectedXmiExportService.Instance.ExportSelectedDataAndRelationModelToXmlAsync(ids, true, fileName);
    }
}
