namespace GARVELIO.MelveRel.UI.ViewModels;

/// <summary>展开关系的方向。</summary>
public enum ExpandRelation { Both, Incoming, Outgoing }

/// <summary>查找相关元素的范围。</summary>
public enum FindScope { WholeProject, Package }

/// <summary>查找深度：不确定(一直找下去)或确定(按层数)。</summary>
public enum FindDepth { Indefinite, Definite }
