/*
 * Declares the custom diagram wizard's steps and diagram kinds as enums, plus two delegate types
 * for changes to a button's chosen stereotype data and metaclass; the metaclass id may be null.
 */
using System.Collections.Generic;
using MelveRel.AppFrame.Interface;

namespace GARVELIO.MelveRel.UI.CustomDiagram.ViewModels
{
    /// <summary>
    /// 自定义图表向导的步骤
    /// </summary>
    public enum DiagramWizardStep
    {
        NameIcon,
        ProjectInfo,
        PropertyData,
        ToolBars,
        BarButton,
        SmartInfo
    }

    /// <summary>
    /// 自定义图表的种类（通用表、矩阵、关系图）
    /// </summary>
    public enum CustomDiagramType
    {
        Table,
        Matrix,
        RelationMap
    }

    /// <summary>
    /// 按钮所选构造型改变
    /// </summary>
    public delegate void SelectedStereotypeChanged(List<DataItem> datas, string metaClassId);

    /// <summary>
    /// 按钮所选模型元素类型改变
    /// </summary>
    public delegate void ModelElementTypeSelecedChanged(string? metaClassId);
}
