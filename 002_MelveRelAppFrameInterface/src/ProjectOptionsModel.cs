/*
 * Describes project options as two lists: symbol style items, each with an id, name, group and
 * MapTemplate, and default model property items, each with an id, name and ToolBarDefaultValue
 * list.
 */
using System;
using System.Collections.Generic;

namespace MelveRel.AppFrame.Interface
{
    [Serializable]
    public sealed class ProjectOptionsView
    {
        public ProjectOptionsView()
        {
            // Both lists start empty, so new instances accept additions without a null check; a
            // setter can still replace either list with null.
            SymbolStylesItems = new List<SymbolStylesItem>();
            DefaultModelPropertiesItems = new List<DefaultModelPropertiesItem>();
        }

        public List<SymbolStylesItem> SymbolStylesItems { get; set; }

        public List<DefaultModelPropertiesItem> DefaultModelPropertiesItems { get; set; }
    }

    [Serializable]
    public sealed class SymbolStylesItem
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Group { get; set; }

        public MapTemplate MapTemplate { get; set; }
    }

    [Serializable]
    public sealed class DefaultModelPropertiesItem 
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public List<ToolBarDefaultValue> ToolBarDefaultValue { get; set; }
    }

}
