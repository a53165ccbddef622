/*
 * Prepares a solver for an IDE project. Build looks up the project file for the calculation's
 * model item and reads the installation path of the IDE tool from the tool integration settings.
 * It succeeds only when both the file and the path are present. Run returns an empty dictionary
 * and Interrupt does nothing. WriteItem writes one XML Item element with name and value
 * attributes.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.Engine.SchedulingEngine.DC;
using MelveRel.Engine.SchedulingEngine.Interfaces;
using MelveRel.Engine.SchedulingEngine.Models;
using System.Collections.Generic;
using System.Xml;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;

namespace MelveRel.Sim.ScriptSolver;

public class IdeSolver : ISolver
{
    private string? _ideProjectPath;
    private string? _systemPath;
    private readonly List<ContextParameter> _parameters = [];

    public required CalculationModel Calculate { get; set; }

    public bool Build()
    {

        GetIdeFilePath();
        // Any missing link (no view, no entity list, or no entity with that tool name) leaves the
        // path null, and Build then returns false.
        _systemPath = ToolIntegrationService.Instance().IntegrationView?.IntegrationEntities
            ?.Find(o => o.ToolName == "SyswareIDE")
            ?.Path;
        if (string.IsNullOrWhiteSpace(_systemPath))
            return false;
        // This check comes after the tool path, so a missing tool fails Build even when the
        // project file was found.
        if(string.IsNullOrWhiteSpace(_ideProjectPath))
            return false;
        return true;
    }
    public Dictionary<string, object> Run(Engine.SchedulingEngine.MQ.CalculationMessage msg)
    {
        // Run does no work and returns an empty map whatever message it gets.
        Dictionary<string, object> resultDictionary = new Dictionary<string, object>() { };

        return resultDictionary;
    }

    public void Interrupt()
    {
    }

    private void WriteItem(XmlWriter writer, string name, string value)
    {
        // Writes an empty Item element with name and value attributes, and XmlWriter escapes the
        // attribute text.
        writer.WriteStartElement("Item");
        writer.WriteAttributeString("name", name);
        writer.WriteAttributeString("value", value);
        writer.WriteEndElement();
    }
    private void GetIdeFilePath()
    {
        DataItem? dataItem = null;
        // Uses the same lookup as the FMU solver's plain-key branch: the type's item when the
        // instance has a type property, otherwise the instance itself.
        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, Calculate.Key, out var instanceDataItem))
        {
            if (instanceDataItem.TryGetDataProperty("type", out var property))
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, property.Value, out var item))
                {
                    dataItem = item;
                }
            }
            else
            {
                dataItem = instanceDataItem;
            }
            // If the "type" lookup fails, no project path is set and Build fails.
            if (dataItem == null)
                return;
            // The project file is found through the file service by model id and the .ide
            // extension.
            _ideProjectPath = FileOperationService.Instance().GetFilePathBy(FileType.Model, dataItem!.Id, ".ide");


        }
    }
}
