using Avalonia.Headless.XUnit;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.Interface.DataCreation;
using MelveRel.Sim.Interfaces.Models;
using Xunit;

namespace GARVELIO.MelveRel.App.Tests;

public class CompiledBlockPartsTests
{
    /// <summary>
    /// 编译仿真 + 模型编译 on a block with parts pump : Pump and tank : Tank and an 内部块图: the run builds an instance
    /// of each part under the block's, and the block's instance shows its IBD.
    /// </summary>
    [AvaloniaFact]
    public async Task A_block_with_two_parts_and_its_ibd_builds_the_parts_and_shows_the_ibd()
    {
        var root = await ValidationRunTests.LoadStudioWithNewProject("CompiledBlockParts");
        var plant = ValidationRunTests.Create("Block", root.Id);
        var pump = ValidationRunTests.Create("Block", root.Id);
        var tank = ValidationRunTests.Create("Block", root.Id);
        var ibd = DataCreationService.GetService<IDiagramingDataCreation>(SysMLDiagramingConst.SysMLIBDDiagram).CreateNew(plant.Id, "");
        ValidationRunTests.SetProperty(ValidationRunTests.Create("PartProperty", plant.Id), "type", pump.Id);
        ValidationRunTests.SetProperty(ValidationRunTests.Create("PartProperty", plant.Id), "type", tank.Id);

        var instance = (await SimulationMenusTests.Compile(SimulationMenusTests.Main(), plant)).SimulationInstance;

        Assert.Equal(new[] { pump.Id, tank.Id }, instance.SubInstances.Select(s => s.Element.Id));
        Assert.Equal((ExecutionType.CompositeStructure, ibd.Id), (instance.Type, instance.MapSetModel?.SourceId));
    }
}
