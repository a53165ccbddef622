namespace GARVELIO.MelveRel.UI.CustomDiagram.ViewModels;

/// <summary>预览图元的种类：图形或连线。</summary>
public enum ElementMapType { Shape, Line }
