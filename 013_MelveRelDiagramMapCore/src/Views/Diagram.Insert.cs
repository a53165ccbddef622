using System.IO;
using System.Xml;
using Avalonia;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.Core.Views;

public partial class Diagram
{
    /// <summary>
    /// A shape dragged onto a line: the insert request is handed to the business through
    /// StoreInsertInfoToBusiness, unless AllowDropShapeToLine refuses it. The business decides and
    /// calls InsertShape.
    /// </summary>
    private void CollectParamForBusiness(IShape dragShape, ILine trgLine)
    {
        if (dragShape == null || trgLine == null) return;
        var info = new InsertInfo(trgLine.GetSourceElement(), trgLine.GetTargetElement(), trgLine, dragShape)
        {
            MousePoint = GetScenePtByDiagramPt(m_movePoint),
            DeltaPoint = m_movElems.DeltaPoint
        };
        if (AllowDropShapeToLine != null && !AllowDropShapeToLine(info)) return;
        StoreInsertInfoToBusiness?.Invoke(info);
    }

    /// <summary>
    /// A shape created on top of a line: the same insert request as for a dragged shape, with the
    /// pointer position (diagram coordinates) where it was dropped.
    /// </summary>
    private void InsertShapeWhenCreated(IShape creatShape, ILine line, Point diagramPt)
    {
        if (creatShape == null || line == null) return;
        var info = new InsertInfo(line.GetSourceElement(), line.GetTargetElement(), line, creatShape)
        {
            MousePoint = GetScenePtByDiagramPt(diagramPt)
        };
        if (AllowDropShapeToLine != null && !AllowDropShapeToLine(info)) return;
        StoreInsertInfoToBusiness?.Invoke(info);
    }

    /// <summary>
    /// Splits the line at the inserted shape: the line now ends at the shape, and a new line of
    /// the same type runs from the shape to the line's old target. Both steps are one undoable
    /// command and are reported as an InsertShape operation.
    /// </summary>
    public void InsertShape(InsertInfo info)
    {
        if (info == null || info.Line == null || info.CurrShape == null) return;
        if (!IsAllowOperationDgm(PermissionType.Update) || !IsAllowOperationDgm(PermissionType.Create)) return;
        ILine line = info.Line;
        IShape shape = info.CurrShape;
        IElement oldTarget = line.GetTargetElement();
        if (oldTarget == null || oldTarget == shape || line.GetSourceElement() == shape) return;

        m_isInserting = true;
        try
        {
            OnTriggerBusinessOperStart();
            BeginCommandSet();
            UpdateValue(line, line.End, "AttachID", shape.ID, false);
            line.ClearEndPointPosition();
            line.ReviseLine();
            var param = new LineCreatingParam(null, null, null, line.TypeID, shape.ID, oldTarget.ID, null)
            {
                LineType = line.LineType
            };
            CreateLineElement(param);
            EndCommandSet();
            OnTriggerBusinessOperEnd(TriggerBusinessOperType.InsertShape);
        }
        finally
        {
            m_isInserting = false;
        }
        Invalidate();
    }

    /// <summary>
    /// Writes the entity under the document root as an element of the entity's name; the file is
    /// the one Import reads back with the path "/root/" + name.
    /// </summary>
    private void ExportXML(string xmlFileName, EntityDefinition root)
    {
        if (string.IsNullOrEmpty(xmlFileName) || root == null) return;
        XmlDocument doc = CommonFun.CreateDocumentHeader();
        XmlNode rootNode = doc.SelectSingleNode("root");
        XmlElement node = doc.CreateElement(root.Name);
        rootNode.AppendChild(node);
        CommonFun.FormNode(root, doc, node);
        string dir = Path.GetDirectoryName(Path.GetFullPath(xmlFileName));
        if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
        doc.Save(xmlFileName);
    }
}
