/*
 * Turns a data ID into a label of the form Name[Owner::Path] from the current work's qualified
 * name, and attaches an auxiliary project when one of its items is picked. A qualified name with
 * no "::" comes back unchanged.
 */
namespace GARVELIO.MelveRel.Property;

using System.Linq;
using global::MelveRel.AppFrame.Core.Extends;
using global::MelveRel.AppFrame.Core;

using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;


public static class CommonMethod
{
  public static string GetNodeCaptionAndPath(string dataID)
  {
    var path = SingleApp.Instance().CurrentWork.QualifiedName(dataID);
    if (!string.IsNullOrEmpty(path) )
    {
      int lastIndex = path.LastIndexOf("::");
      if (lastIndex >= 0 && path.Length > 2)
      {
        // The name comes from the product tree, not the last segment; for example,
        // "Pkg::Sub::Block" gives "<tree name>[Pkg::Sub]".
        path = ProductTreeServiceProxyer.Instance().GetTreeNodeName(dataID) + "[" + path.Substring(0, lastIndex) + "]";
      }
    }
    else if (PropertyConst.TypeOfBasicDataType.Contains(dataID))
    {
      // A basic data type has no qualified name here, so the ID itself is the label; any other
      // unknown ID returns the empty or null path.
      path = dataID;
    }

    return path;
  }

  public static string GetNameAndPath(string dataID)
  {
    var path = SingleApp.Instance().CurrentWork.QualifiedName(dataID);
    bool isNodeInProfile = false;
    if (!string.IsNullOrEmpty(path) && SingleApp.Instance().CurrentWork.TryGetDataItem(dataID, out var dataItem))
    {
      if (path.StartsWith("SysML Profile::"))
      {
        // After the prefix is removed, profile items take their caption from the data item rather
        // than from the last path segment.
        path = path.Remove(0, "SysML Profile::".Length);
        isNodeInProfile = true;
      }

      int lastIndex = path.LastIndexOf("::");
      if (lastIndex >= 0 && path.Length > 2)
      {
        if (isNodeInProfile)
        {
          path = dataItem.GetCaptionOfNode() + "[" + path.Substring(0, lastIndex) + "]";
        }
        else
        {
          // For example, "A::B::C" has lastIndex 4, which gives "C[A::B]".
          path = path.Substring(lastIndex + 2) + "[" + path.Substring(0, lastIndex) + "]";
        }

      }
    }

    return path;
  }

  /// <summary>
  /// The pickers also list the built-in types of the shipped SysML profile (e.g. Real) before the project uses it;
  /// a picked one's profile is attached as a diagram needing it attaches it, so the type resolves.
  /// </summary>
  public static void UseProfileOf(string dataID)
  {
    // Takes the first auxiliary project whose business data models contain the ID.
    var preset = SingleApp.Instance().ResourceManager.AuxiliaryResourcesService.AuxiliaryProjects.Find(o => o.ProjectBusiness.Values.Any(b => b.DataModels.ContainsKey(dataID)));
    if (preset != null && !DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataID, out _))
      TreeListDataCacheService.Instance().UseLocalProject(preset.ProjectService.FilePath, true);
  }
}
