namespace MelveRel.AppFrame.Interface
{
    /// <summary>
    /// （来源）约束子
    /// </summary>
    public enum SchemaOrigin
    {
        /// <summary>
        /// Members have no explicit values, so the declaration order fixes their numbers.
        /// </summary>
        UML,
        MelveRel,
        SysML,
        UPDM,
        SoaML,
        UAF,
        Enum,
        Extra,
        // Other names of the origins above: the standard UML metaclasses, the profile
        // stereotypes and the stereotypes that extension projects add.
        Standard = UML,
        Std = UML,
        UMLRoot = UML,
        Metaclass = UML,
        Stereotype = SysML,
        ExtendStereotype = Extra,
        // UML30: the origin that the model import resolves "Service" with; None: no origin, so no
        // schema item matches it and the lookup takes its no-preference path.
        UML30 = UML,
        None = -1,
        // UML2: the UML metaclasses (FindMetaClass offers them as metaclasses). SysDev: the product's
        // own profile, read beside SysML for tag properties. User: the user-defined elements that
        // CurrentService builds from a project's own data with origin 7 (Extra).
        UML2 = UML,
        SysDev = MelveRel,
        User = Extra,
        // StudioMvp, Rose, BaseSchema: further names of the UML base schema, used for UML metaclasses
        // (Package, Parameter, State...) and compared with GetDomainCategoryBy's result.
        StudioMvp = UML,
        Rose = UML,
        BaseSchema = UML,
        Base = UML,
        // Further names that callers pass to ToSchemaId/ToStereotypeId or compare with
        // GetDomainCategoryBy: the UML metaclasses (State, Port, Package, Pin, Slot...) ...
        System = UML,
        General = UML,
        Uml = UML,
        OMG = UML,
        Original = UML,
        Origin = UML,
        ORIGIN = UML,
        FML = UML,
        Native = UML,
        Self = UML,
        FrameSelf = UML,
        BasedOn = UML,
        BuiltIn = UML,
        BuildIn = UML,
        SCHEMA_BUILTIN = UML,
        SystemDefined = UML,
        rosetta = UML,
        UMLPackage = UML,
        Custom = UML,
        Customize = UML,
        AF = UML,
        Inherent = UML,
        Universal = UML,
        Architecture = UML,
        ArtSmart = UML,
        Artifact = UML,
        SpecificWork = UML,
        Default = UML,
        Model = UML,
        DCom = UML,
        IN_APP = UML,
        Studio = UML,
        Intrinsic = UML,
        Metadata = UML,
        // ... the SysML stereotypes (Block, Requirement, ItemFlow, ConstraintProperty, PartProperty)...
        Map = SysML,
        SYSTEM = SysML,
        MainSys = SysML,
        CreationToolset = SysML,
        OMG_SysML = SysML,
        使用命名空间 = SysML,
        UPDM_1 = UPDM,
        // ... the product's own profile, and the stereotypes of the extension profiles (ReqIF,
        // tagged-value and customization stereotypes).
        melverel = MelveRel,
        Customization = Extra,
        ReqIF = Extra,
        TaggerValue = Extra,

        // Named by the parts that use them.
        InformURL = 8,
        Meta = 9,
        GW = 10,
        Common = 11,
        Unknown = 12,
        DataSchema = 13,
        Global = 14,
        Graphical = 15,
        Local = 16,
        Official = 17,
        Project = 18,
        Standard1 = 19,
        Doors = 20,
        Gw = GW
    }
}
