/*
 * Tests for the UAF frame selection dialog. UafWork seeds the shared work with meta schemas for
 * the Operational and Security domains and one structure package each. It also sets a
 * customization "c:" plus the schema id for each, and a project that carries only a perspective.
 * SelectFrameViewModel builds its tree from these, with the domains as roots and their packages as
 * sub nodes. FrameResult maps a domain customization id to its checked package customization ids.
 * The perspective decides which domains start checked.
 */
using System.Collections.Generic;
using System.Linq;
using Avalonia.Headless.XUnit;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.UI.ViewModels;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.ResourceService;
using MelveRel.AppFrame.Interface;
using Xunit;

namespace GARVELIO.MelveRel.UI.Tests;

public class SelectFrameTests
{
    /// <summary>
    /// A UAF work that knows two domains with one view package each; the other domains and
    /// packages of the definition have no metaclass here.
    /// </summary>
    private static void UafWork(ProjectPerspective perspective)
    {
        var work = (CurrentService)SingleApp.Instance().CurrentWork;
        var schemas = new SchemaModelItem();
        var customizations = new CustomizationMode();
        foreach (var name in new[] { UAFStereotypeConst.Operational, UAFStereotypeConst.OperationalStructurePackage, UAFStereotypeConst.Security, UAFStereotypeConst.SecurityStructurePackage })
        {
            // Every schema is marked as a meta schema; "sf-" prefixes each name to form the schema
            // id.
            schemas.SchemaDatas.Add(new SchemaDataItem { Id = "sf-" + name, Name = name, NameAs = name, Origin = (int)SchemaOrigin.Meta, Properties = new List<SchemaPropertyItem>() });
            customizations.Customizations.Add(new CustomizationItem { Id = "c:sf-" + name, Caption = name, CustomizationTarget = new[] { "sf-" + name } });
        }
        work.ChangeSchema(schemas);
        work.ChangeCustomization(customizations);
        // The project's perspective is the only project setting the frame selection reads here.
        work.ChangeProject(new ProjectInstance { ProjectService = new ProjectServiceNode { Key = "uaf", ProjectPerspective = perspective } });
    }

    [AvaloniaFact]
    public void The_tree_holds_the_known_domains_with_their_packages_all_checked()
    {
        UafWork(ProjectPerspective.Unknown);
        var vm = new SelectFrameViewModel();

        // Only the two domains with a metaclass here appear, in this order.
        Assert.Equal(new[] { "Operational", "Security" }, vm.TreeModelDataSource.Select(o => o.Name));
        Assert.Equal(new[] { "Security Structure Package" }, vm.TreeModelDataSource[1].SubNodes.Select(o => o.Name));
        // With the Unknown perspective both domains start checked, so the result holds two keys.
        Assert.Equal(2, vm.FrameResult.Count);
    }

    [AvaloniaFact]
    public void A_requirements_project_leaves_the_security_domain_out()
    {
        UafWork(ProjectPerspective.Three);
        var vm = new SelectFrameViewModel();

        var result = vm.FrameResult;

        // With perspective Three only Operational is checked at the start.
        Assert.Equal(new[] { "c:sf-Operational" }, result.Keys);
        Assert.Equal(new[] { "c:sf-Operational Structure Package" }, result["c:sf-Operational"]);
    }

    [AvaloniaFact]
    public void Checking_a_domain_checks_its_packages_and_a_lone_package_still_counts()
    {
        UafWork(ProjectPerspective.Three);
        var vm = new SelectFrameViewModel();
        var security = vm.TreeModelDataSource.Single(o => o.Name == "Security");

        security.IsChecked = true;
        // The test sets IsChecked and then calls the change handler itself. Checking the domain
        // also checks its package.
        vm.ModeTreeNodeCheckedChanged(true, security);
        Assert.Equal(new[] { "c:sf-Security Structure Package" }, vm.FrameResult["c:sf-Security"]);

        security.IsChecked = false;
        vm.ModeTreeNodeCheckedChanged(false, security);
        security.SubNodes[0].IsChecked = true;
        // With the domain unchecked and only its package checked, the domain still has an entry
        // listing that package.
        Assert.Equal(new[] { "c:sf-Security Structure Package" }, vm.FrameResult["c:sf-Security"]);
    }
}
