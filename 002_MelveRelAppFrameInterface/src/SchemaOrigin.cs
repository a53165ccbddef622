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
        User = Extra
    }
}
