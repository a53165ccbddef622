using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;

namespace GARVELIO.MelveRel.DataAccess.Tests;

/// <summary>
/// Puts a small project into the current work of the single app instance: one business model that
/// holds the given items, relations and diagrams.
/// </summary>
internal static class ModelFixture
{
    public static BusinessModel Load(params object[] parts)
    {
        var business = new BusinessModel { Id = "business" };
        foreach (var part in parts)
        {
            switch (part)
            {
                case MapSetModel map:
                    business.MapModels[map.Id] = map;
                    break;
                case DataRelation relation:
                    business.Relations[relation.Id] = relation;
                    break;
                case DataItem item:
                    business.DataModels[item.Id] = item;
                    break;
            }
        }
        var project = new ProjectInstance();
        project.ProjectBusiness[business.Id] = business;
        SingleApp.Instance().CurrentWork.ChangeProject(project);
        return business;
    }

    public static MapSetModel Diagram(string id, params ElementItem[] elements)
    {
        var map = new MapSetModel { Id = id };
        foreach (var element in elements)
        {
            element.OwnerId = id;
            map.ElementModels[element.Id] = element;
        }
        return map;
    }

    public static ElementItem Shape(string id, string type, string info = "", string attachId = null)
        => new ElementItem { Id = id, ElementType = type, ElementInfo = info, AttachId = attachId };

    public static ElementItem Line(string id, string sourceId, string targetId)
        => new ElementItem
        {
            Id = id,
            ElementType = "Line",
            ElementInfo = $"<Line><sEndPoint attachID=\"{sourceId}\" /><eEndPoint attachID=\"{targetId}\" /></Line>"
        };

    /// <summary>
    /// A relation from a model item to one of its shapes, as the diagrams record them.
    /// </summary>
    public static DataRelation Shows(string dataItemId, string elementId)
        => new DataRelation { Id = dataItemId + "->" + elementId, SourceId = dataItemId, TargetId = elementId };
}
