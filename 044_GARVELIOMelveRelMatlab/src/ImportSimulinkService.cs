/*
 * Imports a Simulink archive into the current project as a block with one property or port per
 * interface port. ImportSimulinkModel extracts the archive to a temp folder named after the model.
 * LoadSimulinkXml then reads the root-level Inport and Outport elements of
 * simulink/graphicalInterface.xml and shows them in an options dialog. If the dialog returns true,
 * it creates the block, its properties and any interface blocks, copies the source file into the
 * project and marks the project changed. The private methods rely on the owner id, work service
 * and source file name that ImportSimulinkModel stores in fields first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Linq;
using Avalonia;
using Avalonia.Controls;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core.Singleton;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using BelreVan.ScriptExcute.Fmu;
using GARVELIO.MelveRel.Extend;

namespace GARVELIO.MelveRel.Matlab
{
    public class ImportSimulinkService
    {
        string _ownerId;
        ICurrentService currentService;
        string sourceFileName;

        public async Task ImportSimulinkModel(string ownerId, string fileName)
        {
            this._ownerId = ownerId;       
            this.sourceFileName = fileName;
            string modelName = Path.GetFileNameWithoutExtension(fileName);
            // For a file such as C:\models\Pump.slx, modelName is Pump and the archive is
            // extracted to Pump under the user's temp folder, so imports of same-named models
            // share one folder.
            string oldName = Path.Combine(Path.GetTempPath(), modelName );
            currentService = SingleApp.Instance().CurrentWork;

            // ZipExtractToDirectory reports no failure back, so LoadSimulinkXml is awaited whether
            // or not extraction worked.
            ZipExtractToDirectory(fileName,oldName);
            await LoadSimulinkXml(oldName, modelName);
        }

        private void ZipExtractToDirectory(string sourceArchiveFileName,  string destinationDirectoryName)
        {
            try
            {
                // Removing an earlier extraction recursively keeps stale files from a previous
                // import of the same model name out of the folder.
                if (Directory.Exists(destinationDirectoryName))
                {
                    Directory.Delete(destinationDirectoryName, true);                  
                }
                // When Decompress returns false, the folder is left unhidden and the method simply
                // returns.
                if (!ZipHelper.Decompress(sourceArchiveFileName, destinationDirectoryName))
                {
                    return;
                }
                // Applied to a directory path, this marks the extraction folder itself as hidden.
                File.SetAttributes(destinationDirectoryName,FileAttributes.Hidden);
                DirectoryInfo sourceDirectory = new DirectoryInfo(destinationDirectoryName);
                var filesInfo = sourceDirectory.GetFiles();
            }
            catch (Exception)
            {
                
            }   
        }

        private async Task LoadSimulinkXml(string fileName, string modelName)
        {        
            // A missing XML file makes XDocument.Load throw here; nothing in this class catches
            // it, so the exception reaches the caller of ImportSimulinkModel.
            XDocument xdoc = XDocument.Load(Path.Combine(fileName, @"simulink/graphicalInterface.xml"));

            // Elements returns only direct children of the root, so nested ports are not picked
            // up.
            var inports = xdoc.Root.Elements("Inport");
            var outports = xdoc.Root.Elements("Outport");
            List<ModelView> modelList = new List<ModelView>();
            // Inports are added before outports, and that order is kept both in the dialog and in
            // the order properties are created; an element without a Name attribute throws here.
            foreach(var inport in inports )
            {
                ModelView model = new ModelView()
                {
                    Direction = "in",
                    Name = inport.Attribute("Name").Value
                };
                modelList.Add(model);
            }
            foreach (var outport in outports)
            {
                ModelView model = new ModelView()
                {
                    Direction = "out",
                    Name = outport.Attribute("Name").Value
                };
                modelList.Add(model);
            }
            var newModel = new SimulinkImportOptionsModel
            {
                BlockName = modelName,
                DataSource = new ObservableCollection<ModelView>(modelList)
            };
            // The dialog's collection holds the same ModelView instances as modelList, so changes
            // made to them, such as AsPort, are seen later by CreateProperty.
            var dialog = new SimulinkImportOptions(newModel);
            // Only a classic desktop lifetime provides a main window; otherwise no dialog is shown
            // and nothing is imported.
            var mainWindow = (Application.Current?.ApplicationLifetime as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime)?.MainWindow;
            if (mainWindow != null)
            {
                var result = await dialog.ShowDialog<bool>(mainWindow);
                if (result)
                {
                    // The block must exist first because every property and port is created with
                    // block.Id as its parent.
                    var block = CreateBlock(modelName, CustomizationExtend.ToSchemaId("Block"));
                    CreateProperty(block, modelList);
                    // The copied file is associated with the new block through its id.
                    FileOperationService.Instance().CopyFileToProject(FileType.Simulink, this.sourceFileName, block.Id);
                    GlobalInterfaceController.Instance().MainViewOperate?.SetProjectStatus(ProjectStatus.Changed);
                }
            }            
        }

        /// <summary>
        /// Creates the instance under the owner id, names it, tags it with the SimulinkBlock
        /// stereotype, stores blockName in its modelName property and adds it to the product tree.
        /// </summary>
        private DataItem CreateBlock(string blockName, string schemaId)
        {
            BusinessModel model;
            currentService.TryGetPackageOwner(this._ownerId, out model);
            var block = currentService.CreateInstance(schemaId, this._ownerId);
            block.Value = blockName;
            // The block is added under the owner's package only when that lookup succeeded.
            if (currentService.TryGetPackageOwner(this._ownerId, out model))
            {
                currentService.AddNew(model.Id, block);
            }
            currentService.TryAttachExtraStereotypes(block, CustomizationExtend.ToStereotypeId("SimulinkBlock"));
            ExtendMethodService.TrySetDataPropertyValue(block, "modelName",blockName);
            ProductTreeServiceProxyer.Instance().AddTreeNode(block, TreeOperate.Create);

            return block;
        }

        /// <summary>
        /// Builds the type for a proxy port: a block named after the port, created through
        /// CreateBlock, holding one FlowProperty of the same name typed Real. The returned block's
        /// id becomes the proxy port's type.
        /// </summary>
        private DataItem CreateInterfaceBlock(ModelView model)
        {
            var block = CreateBlock(model.Name, CustomizationExtend.ToSchemaId("InterfaceBlock"));
            var dataProperty = currentService.CreateInstance(CustomizationExtend.ToSchemaId("FlowProperty"), block.Id);
            dataProperty.Value = model.Name;
            var strType = SchemaExtends.GetTypeValueByName(currentService, "Real", false);
            ExtendMethodService.TrySetDataPropertyValue(dataProperty, "type", strType);
            BusinessModel ownerModel;
            if (currentService.TryGetPackageOwner(this._ownerId, out ownerModel))
            {
                currentService.AddNew(ownerModel.Id, dataProperty);
            }
            ProductTreeServiceProxyer.Instance().AddTreeNode(dataProperty, TreeOperate.Create);
            return block;
        }
        private void CreateProperty(DataItem block, List<ModelView> modelViews)
        {
            foreach (ModelView model in modelViews)
            {
                DataItem item = null;
                // FlowPort and any unlisted enum value both produce a FlowPort.
                switch (model.AsPort)
                {
                    case AsPortEnum.None:
                        item = currentService.CreateInstance(CustomizationExtend.ToSchemaId("ValueProperty"), block.Id);
                        break;
                    case AsPortEnum.ProxyPort:
                        item = currentService.CreateInstance(CustomizationExtend.ToSchemaId("ProxyPort"), block.Id);
                        var interfaceBlock = CreateInterfaceBlock(model);
                        ExtendMethodService.TrySetDataPropertyValue(item, "type",interfaceBlock.Id);
                        break;
                    case AsPortEnum.FlowPort:
                    default:
                        item = currentService.CreateInstance(CustomizationExtend.ToSchemaId("FlowPort"), block.Id);
                        break;
                }
                item.Value = model.Name;


                // Proxy ports already carry the interface block id as their type, so typing them
                // Real here would overwrite it.
                if (model.AsPort != AsPortEnum.ProxyPort)
                {
                    var strType = SchemaExtends.GetTypeValueByName(currentService, "Real", false);
                    ExtendMethodService.TrySetDataPropertyValue(item, "type", strType);
                }
                // Direction is the in or out string set while reading the XML.
                ExtendMethodService.TrySetDataPropertyValue(item, "direction", model.Direction);

                BusinessModel ownerModel;
                // The item is added under the owner's package only when that lookup succeeds; it
                // is added to the tree either way.
                if (currentService.TryGetPackageOwner(this._ownerId, out ownerModel))
                {
                    currentService.AddNew(ownerModel.Id, item);
                }
                ProductTreeServiceProxyer.Instance().AddTreeNode(item, TreeOperate.Create);
            }
        }
        
    }
    /// <summary>
    /// Holds one interface port as shown in the import dialog. The import code sets only Direction
    /// and Name; the constructor supplies the other defaults.
    /// </summary>
    public class ModelView
    {
        public ModelView()
        {
            Check = true;
            // With this default, a port whose AsPort is left unchanged is created as a FlowPort
            // typed Real.
            AsPort = AsPortEnum.FlowPort;
            InterfaceBlock = "None";
        }
        public bool Check { get; set; }
        public string Direction { get; set; }

        public string Name { get; set; }

        public string Type { get; set; }

        public string Description { get; set; }

        public AsPortEnum AsPort { get; set; }

        public string InterfaceBlock { get; set; }
    }
}
