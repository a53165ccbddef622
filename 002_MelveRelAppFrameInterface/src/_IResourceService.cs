/*
 * Writable counterparts of the resource services. _IFileResourceService adds writing and deleting
 * files beside reading. Most of the others add a WriteTo that saves a model object to a named
 * file, pairing with the reads of their read-only sibling. Some extend both the writable file base
 * and that sibling, others only one of them.
 */
using System.Collections.Generic;
using System.Security;
using System.Text;

namespace MelveRel.AppFrame.Interface
{
    public interface _IFileResourceService : IResourceService
    {
        /// <summary>
        /// WriteAllText and Delete are what set this apart from IFileResourceService; ReadAllText
        /// is redeclared so the interface stands without that one.
        /// </summary>
        [SecuritySafeCritical]
        void WriteAllText(string path, string contents, Encoding encoding);

        [SecuritySafeCritical]
        string ReadAllText(string path, Encoding encoding);

        [SecuritySafeCritical]
        void Delete(string path);
    }

    public interface _IAttachResourceService : _IFileResourceService
    {
        Dictionary<string, string> Resources { get; set; }
    }

    /// <summary>
    /// Declares the same members as IAuxiliaryResourcesService, which it extends, with no setters
    /// added.
    /// </summary>
    public interface _IAuxiliaryResourcesService : IAuxiliaryResourcesService
    {
        List<string> SearchPatterns { get; }

        ProjectInstance this[string key] { get; }

        List<ProjectInstance> AuxiliaryProjects { get; }

        ProjectInstance ReadAuxiliaryResources(string prjPath);
    }

    /// <summary>
    /// Extends only _IFileResourceService, not ICustomizaitonResourceService, so it lacks ReadFrom
    /// and SearchPatterns.
    /// </summary>
    public interface _ICustomizaitonResourceService : _IFileResourceService
    {
        void WriteTo(CustomizationMode mode, string fileName);
    }

    /// <summary>
    /// Extends the read-only IFileResourceService rather than IMetaDiagramResourceService. WriteTo
    /// takes object, so a single method serves every diagram-resource type the readers return.
    /// </summary>
    public interface _IMetaDiagramResourceService : IFileResourceService
    {
        void WriteTo(object mode, string fileName);
    }

    /// <summary>
    /// Joins the writable file base with the read-only node-order service, so one implementation
    /// reads, writes and deletes files, and reads and writes order modes.
    /// </summary>
    public interface _INodeOrderFileResourceService : _IFileResourceService, INodeOrderFileResourceService
    {
        void WriteTo(OrderMode mode, string fileName);
    }

    /// <summary>
    /// Its parent IPerspectiveResourceService already extends _IFileResourceService, so this only
    /// adds WriteTo.
    /// </summary>
    public interface _IPerspectiveResourceService : IPerspectiveResourceService
    {
        void WriteTo(PerspectiveItem mode, string fileName);
    }

    public interface _ISchemaFileResourceService : _IFileResourceService, ISchemaFileResourceService
    {
        /// <summary>
        /// These setters sit beside ISchemaFileResourceService's getters of the same names; one
        /// read-write property per name satisfies both.
        /// </summary>
        List<string> SearchPatterns { get; set; }

        SchemaModelItem this[string key] { get; set; }

        void WriteTo(SchemaModelItem mode, string fileName);
    }

    public interface _IValidationResourceService : _IFileResourceService, IValidationResourceService
    {
        void WriteTo(ValidationSuite mode, string fileName);
    }

    /// <summary>
    /// Extends only the writable file base, not IYamlStringFileResourceService, so SerializeObject
    /// is declared again here. DeserializeObject comes in a generic form and an object-returning
    /// form.
    /// </summary>
    public interface _IYamlStringFileResourceService : _IFileResourceService
    {
        string SerializeObject(object value);

        T DeserializeObject<T>(string value);

        object DeserializeObject(string value);
    }
}
