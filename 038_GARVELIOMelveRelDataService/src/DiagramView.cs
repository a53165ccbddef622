/*
 * Groups one diagram record with its graphic elements, data items and relations into a single
 * [Serializable] object, so the whole view can be stored or passed as one unit.
 */
namespace GARVELIO.MelveRel.DataService;

using System;
using System.Collections.Generic;
using GARVELIO.MelveRel.CommonClass;

[Serializable]
public class DiagramView
{
    public SerializableDataItem? Diagram
    {
        get;
        set;
    }

    public List<SerializableElementItem> Graphics
    {
        get;
        set;
    }

    public List<SerializableDataItem> DataItems 
    { 
        get; 
        set; 
    }

    public List<SerializableDataItem> DataRelations
    {
        get;
        set;
    }

    /// <summary>
    /// All three lists start empty, so callers can add to them at once; Diagram stays null until it
    /// is assigned.
    /// </summary>
    public DiagramView()
    {
        Graphics = new List<SerializableElementItem>();
        DataItems = new List<SerializableDataItem>();
        DataRelations = new List<SerializableDataItem>();
    }
}
