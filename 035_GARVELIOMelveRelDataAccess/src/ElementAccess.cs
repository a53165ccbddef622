/*
 * Answers element queries against the current work read from SingleApp.Instance().CurrentWork,
 * keeping no state between calls. The element lists for a data item follow its relations by
 * source, resolve each target id as an element, and then filter by ElementType. Connector queries
 * read endpoint ids out of the ElementInfo text. There an end is written as sEndPoint or
 * eEndPoint, followed by attachID and a quoted id. Those queries search only within the map set
 * that owns the given element.
 */
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;

namespace GARVELIO.MelveRel.DataAccess
{
    public class ElementAccess : IElementAccess
    {
        /// <summary>
        /// Every relation whose source is dataItemId adds its resolved target, in relation order.
        /// The list is empty when there are no relations or when no target resolves.
        /// </summary>
        List<ElementItem> IElementAccess.GetAllElementItems(string dataItemId)
        {
            List<ElementItem> elements = new();
            if (DataExtends.TryGetDataRelationBySource(SingleApp.Instance().CurrentWork, dataItemId, out var relations))
            {
                foreach (var relation in relations)
                {
                    if (DataExtends.TryGetElementItem(SingleApp.Instance().CurrentWork, relation.TargetId, out var element) && element != null)
                    {
                        elements.Add(element);
                    }
                }
            }
            return elements;
        }

        /// <summary>
        /// This is the same relation walk as GetAllElementItems, narrowed by ElementType.
        /// </summary>
        List<ElementItem> IElementAccess.GetMainElementItems(string dataItemId)
        {
            List<ElementItem> elements = new();
            if (DataExtends.TryGetDataRelationBySource(SingleApp.Instance().CurrentWork, dataItemId, out var relations))
            {
                foreach (var relation in relations)
                {
                    // Only targets with a non-empty ElementType are kept here; GetTextElementItems
                    // keeps exactly the other ones.
                    if (DataExtends.TryGetElementItem(SingleApp.Instance().CurrentWork, relation.TargetId, out var element) && element!.ElementType != "" && element != null)
                    {
                        elements.Add(element);
                    }
                }
            }
            return elements;
        }

        /// <summary>
        /// isSource picks the start end (sEndPoint) or the finish end (eEndPoint) of the connector.
        /// </summary>
        ElementItem? IElementAccess.GetEndElementByLine(ElementItem line, bool isSource = true)
        {
            // The guard passes only when the marker chosen by isSource is present, and only that
            // marker is searched for below.
            if (line.ElementInfo.Contains(isSource ? "sEndPoint attachID=\"" : "eEndPoint attachID=\""))
            {
                // start is the index just past the opening quote. For ElementInfo holding
                // eEndPoint attachID="n7", it points at n, and the Substring below reads up to the
                // next quote, giving n7.
                int start = isSource ? line.ElementInfo.IndexOf("sEndPoint attachID=\"") + "sEndPoint attachID=\"".Length : line.ElementInfo.IndexOf("eEndPoint attachID=\"") + "eEndPoint attachID=\"".Length;
                string end = line.ElementInfo.Substring(start, line.ElementInfo.IndexOf('"', start) - start);
                if (DataExtends.TryGetElementItem(SingleApp.Instance().CurrentWork, end, out var element))
                {
                    return element;
                }
            }
            // Null when the connector lacks the chosen end marker or the attached id does not
            // resolve to a shape.
            return null;
        }

        /// <summary>
        /// Only targets whose ElementType is empty are kept, which is the complement of
        /// GetMainElementItems.
        /// </summary>
        List<ElementItem> IElementAccess.GetTextElementItems(string dataItemId)
        {
            List<ElementItem> elements = new();
            if (DataExtends.TryGetDataRelationBySource(SingleApp.Instance().CurrentWork, dataItemId, out var relations))
            {
                foreach (var relation in relations)
                {
                    if (DataExtends.TryGetElementItem(SingleApp.Instance().CurrentWork, relation.TargetId, out var element) && element!.ElementType == "" && element != null)
                    {
                        elements.Add(element);
                    }
                }
            }
            return elements;
        }

        /// <summary>
        /// One element is kept per distinct ElementType, the first one met in relation order.
        /// Targets typed A, B, A give the first A and the B.
        /// </summary>
        List<ElementItem> IElementAccess.GetSpecialElementItems(string dataItemId)
        {
            List<ElementItem> elements = new();
            if (DataExtends.TryGetDataRelationBySource(SingleApp.Instance().CurrentWork, dataItemId, out var relations))
            {
                foreach (var relation in relations)
                {
                    // Exists scans the growing result, so the first element of a type wins and
                    // later ones are skipped.
                    if (DataExtends.TryGetElementItem(SingleApp.Instance().CurrentWork, relation.TargetId, out var element) && element != null && !elements.Exists(o => o.ElementType == element.ElementType))
                    {
                        elements.Add(element);
                    }
                }
            }
            return elements;
        }

        /// <summary>
        /// Finds elements in the same map set as element whose AttachId equals element.Id. isText
        /// narrows this to those with an empty ElementType.
        /// </summary>
        List<ElementItem>? IElementAccess.GetAdhereElementItems(ElementItem element, bool isText)
        {
            // The result stays null, not empty, when the owning map set cannot be found, so
            // callers must check for null.
            List<ElementItem>? adheres = null;
            if (DataExtends.TryGetMapSet(SingleApp.Instance().CurrentWork, element.OwnerId, out var mapSetModel))
            {
                if (isText)
                {
                    adheres = mapSetModel!.ElementModels.Values.ToList().FindAll(o => o.AttachId == element.Id && o.ElementType == "");
                }
                else
                {
                    adheres = mapSetModel!.ElementModels.Values.ToList().FindAll(o => o.AttachId == element.Id);
                }
            }
            return adheres;
        }

        /// <summary>
        /// direction 0 matches connectors whose start end is attached to element and 1 those whose
        /// finish end is. Any other value, including the default 2, matches either end.
        /// </summary>
        List<ElementItem> IElementAccess.GetAllLineByElement(ElementItem element, int direction = 2)
        {
            List<ElementItem> elements = new();
            if (DataExtends.TryGetMapSet(SingleApp.Instance().CurrentWork, element.OwnerId, out var mapSetModel))
            {
                foreach (var item in mapSetModel!.ElementModels.Values)
                {
                    // Only items that mention an endpoint marker are parsed for a quoted id.
                    if (item.ElementInfo.Contains("sEndPoint attachID=") || item.ElementInfo.Contains("eEndPoint attachID="))
                    {
                        if (direction == 0)
                        {
                            int s = item.ElementInfo.IndexOf("sEndPoint attachID=\"") + "sEndPoint attachID=\"".Length;
                            // When the marker is absent, IndexOf gives -1, so s is one less than
                            // the marker length and the id becomes null instead of a substring.
                            string? sId = s < "sEndPoint attachID=\"".Length ? null : item.ElementInfo.Substring(s, item.ElementInfo.IndexOf('"', s) - s);
                            if (sId == element.Id)
                            {
                                elements.Add(item);
                            }
                        }
                        else if (direction == 1)
                        {
                            int e = item.ElementInfo.IndexOf("eEndPoint attachID=\"") + "eEndPoint attachID=\"".Length;
                            string eId = item.ElementInfo.Substring(e, item.ElementInfo.IndexOf('"', e) - e);
                            if (eId == element.Id)
                            {
                                elements.Add(item);
                            }
                        }
                        else
                        {
                            // Both ends are parsed here; a missing marker leaves its id unset, so
                            // only the end that is present can match.
                            int s = item.ElementInfo.IndexOf("sEndPoint attachID=\"") + "sEndPoint attachID=\"".Length;
                            string? sId = s < "sEndPoint attachID=\"".Length ? null : item.ElementInfo.Substring(s, item.ElementInfo.IndexOf('"', s) - s);
                            int e = item.ElementInfo.IndexOf("eEndPoint attachID=\"") + "eEndPoint attachID=\"".Length;
                            string? eId = e < "eEndPoint attachID=\"".Length ? null : item.ElementInfo.Substring(e, item.ElementInfo.IndexOf('"', e) - e);
                            // A connector attached to element at both ends is still added only
                            // once.
                            if (sId == element.Id || eId == element.Id)
                            {
                                elements.Add(item);
                            }
                        }
                    }
                }
            }
            return elements;
        }
    }
}
