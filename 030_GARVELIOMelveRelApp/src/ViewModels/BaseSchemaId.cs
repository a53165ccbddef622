/*
 * Holds base meta class names as string constants for menu commands. Six come from MetaClassConst
 * and TEST_CASE is a literal. Being const, each value is compiled into the code that uses it.
 */
using MelveRel.AppFrame.Interface;

namespace GARVELIO.MelveRel.App.ViewModels;

/// <summary>
/// 菜单命令用到的基础元类名；ToSchemaId() 把它们换成当前工程里的语义Id。
/// </summary>
public static class BaseSchemaId
{
    public const string PACKAGE = MetaClassConst.Package;
    public const string CLASS = MetaClassConst.Class;
    public const string ACTIVITY = MetaClassConst.Activity;
    public const string STATE_MACHINE = MetaClassConst.StateMachine;
    public const string INTERACTION = MetaClassConst.Interaction;
    public const string INSTANCE_SPECIFICATION = MetaClassConst.InstanceSpecification;
    public const string TEST_CASE = "TestCase";
}
