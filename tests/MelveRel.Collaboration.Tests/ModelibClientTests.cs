/*
 * Tests the model library view model's group tree and the model list filtered from a ModelibDatas
 * set. Loaded builds six entries: one SoftTextured root, two Sys groups and three models. It also
 * changes the app-wide current work before creating the view model, so these tests share that
 * singleton state. The tree takes only the group kinds, while the list filters models by the
 * selected group and the search text.
 */
using System.Reflection;
using GARVELIO.MelveRel.Modelib.ViewModels;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.ResourceService;
using MelveRel.AppFrame.Interface;
using MelveRel.Modelib.Common;
using Xunit;

namespace MelveRel.Collaboration.Tests
{
    /// <summary>045's model library view: the group tree and the model list built from the server's ModelibDatas.</summary>
    public class ModelibClientTests
    {
        private static ModelibViewModel Loaded()
        {
            var datas = new ModelibDatas();
            // Ownership: root holds sys and m3, and sys holds sub, m1 and m2. Only the
            // SoftTextured and Sys entries become group nodes.
            datas.AccessDatas.AddRange(new[]
            {
                new ModelibEntity { Id = "root", Name = "机电", LibKind = ModelibKind.SoftTextured },
                new ModelibEntity { Id = "sys", OwnerId = "root", Name = "电机系统", LibKind = ModelibKind.Sys },
                new ModelibEntity { Id = "sub", OwnerId = "sys", Name = "驱动", LibKind = ModelibKind.Sys },
                new ModelibEntity { Id = "m1", OwnerId = "sys", Name = "直流电机", LibKind = ModelibKind.Model },
                new ModelibEntity { Id = "m2", OwnerId = "sys", Name = "交流电机", LibKind = ModelibKind.Model },
                new ModelibEntity { Id = "m3", OwnerId = "root", Name = "直流电源", LibKind = ModelibKind.Model },
            });
            // Group nodes are typed as packages, so the current work needs the Package metaclass.
            var work = (CurrentService)SingleApp.Instance().CurrentWork;
            // The schema item id ml-package is the KindID that the group nodes are expected to
            // carry.
            var schemas = new SchemaModelItem();
            schemas.SchemaDatas.Add(new SchemaDataItem { Id = "ml-package", Name = "Package", NameAs = "Package", Properties = new List<SchemaPropertyItem>() });
            work.ChangeSchema(schemas);
            work.ChangeCustomization(new CustomizationMode());
            // The view model takes its data only from the server (InitModelibData); the test hands it over as that call does.
            var vm = new ModelibViewModel();
            // Reflection depends on the private member names. After a rename, GetField or
            // GetMethod returns null and the null-forgiving call throws NullReferenceException.
            typeof(ModelibViewModel).GetField("ModelibDatas", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(vm, datas);
            typeof(ModelibViewModel).GetMethod("InitGroupData", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(vm, null);
            return vm;
        }

        [Fact]
        public void GroupTree_RootsAreSoftTextured_SysEntriesHangBelowTheirOwner()
        {
            var vm = Loaded();

            var root = Assert.Single(vm.GroupItems);
            Assert.Equal("机电", root.Name);
            Assert.Equal("ml-package", root.KindID);
            // Models under root such as m3 do not appear as subnodes; only the Sys group does.
            var sys = Assert.Single(root.SubNodes);
            Assert.Equal("电机系统", sys.Name);
            Assert.Equal("驱动", Assert.Single(sys.SubNodes).Name);
        }

        [Fact]
        public void ModelList_FiltersByTheSelectedGroupAndTheSearchText()
        {
            var vm = Loaded();

            // Worked example: m1 and m2 sit under sys, and m1 and m3 contain the search text. Only
            // m1 meets both conditions, so group and text filters combine.
            vm.SelectedItem = vm.GroupItems[0].SubNodes[0];
            vm.SearchText = "直流";

            Assert.Equal(new[] { "m1" }, vm.ModelibItems.Select(o => o.Id));
        }
    }
}
