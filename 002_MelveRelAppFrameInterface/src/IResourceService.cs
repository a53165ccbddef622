/*
 * Declares the read side of the resource services. Each one extends IResourceService and so has a
 * ResourceDir, and the file-based ones add ReadAllText with an explicit encoding. Several also add
 * SearchPatterns and a ReadFrom method that builds a model object from one file. Their writable
 * counterparts in _IResourceService.cs add WriteTo methods and setters.
 */
using System.Collections.Generic;
using System.Security;
using System.Text;

namespace MelveRel.AppFrame.Interface
{
    public interface IResourceService : IService
    {
        string ResourceDir { get; }
    }

    public interface IFileResourceService : IResourceService
    {
        [SecuritySafeCritical]
        string ReadAllText(string path, Encoding encoding);
    }

    public interface IImageFileResourceService : IFileResourceService
    {
        List<string> SearchPatterns { get;}
        /// <summary>
        /// The indexer returns bytes by key; GetSvgPathBy maps a key to an SVG path string instead.
        /// </summary>
        byte[] this[string key] { get; }
        string GetSvgPathBy(string key);
    }


    public interface ISchemaFileResourceService : IFileResourceService
    {
        List<string> SearchPatterns { get; }

        /// <summary>
        /// The indexer looks a schema up by key; ReadFrom builds one from a file name instead.
        /// </summary>
        SchemaModelItem this[string key] { get; }
        SchemaModelItem ReadFrom(string fileName);
    }

    public interface IAttachResourceService : IFileResourceService
    {
        Dictionary<string, string> Resources { get; }

    }

    /// <summary>
    /// Unlike its siblings, this extends the writable _IFileResourceService, so its contract
    /// already includes WriteAllText and Delete.
    /// </summary>
    public interface IPerspectiveResourceService : _IFileResourceService
    {
        List<string> SearchPatterns { get; }
        PerspectiveItem ReadFrom(string fileName);
    }


    public interface ICustomizaitonResourceService : IFileResourceService
    {
        List<string> SearchPatterns { get; }
        CustomizationMode ReadFrom(string fileName);
    }

    public interface IValidationResourceService : IFileResourceService
    {
        List<string> SearchPatterns { get; }
        ValidationSuite ReadFrom(string fileName);
    }

    public interface IMetaDiagramResourceService : IFileResourceService
    {
        List<string> SearchPatterns { get; }
        /// <summary>
        /// DiagramMode is a property. Tables, matrices, diagrams and Gantt charts each have their
        /// own reader, which returns a separate type per file.
        /// </summary>
        DiagramMode DiagramMode { get; }
        DiagramTable ReadTable(string fileName);
        DiagramMatrix ReadMatrix(string fileName);
        DiagramObject ReadDiagram(string fileName);
        DiagramGantt ReadGantt(string fileName);
    }

    public interface INodeOrderFileResourceService : IFileResourceService
    {
        OrderMode ReadFrom(string fileName);
    }

    /// <summary>
    /// Only serializes. DeserializeObject is declared on _IYamlStringFileResourceService alone.
    /// </summary>
    public interface IYamlStringFileResourceService : IFileResourceService
    {
        string SerializeObject(object value);
    }

    /// <summary>
    /// Extends IResourceService directly rather than IFileResourceService, so it has no
    /// ReadAllText. Projects are reached by key, as a list, or by reading a project path.
    /// </summary>
    public interface IAuxiliaryResourcesService: IResourceService
    {
        List<string> SearchPatterns { get; }

        ProjectInstance this[string key] { get; }

        List<ProjectInstance> AuxiliaryProjects { get; }

        ProjectInstance ReadAuxiliaryResources(string prjPath);

    }

}
