namespace GARVELIO.MelveRel.UI
{
    /// <summary>
    /// DataProperty.State 的取值：0 元类属性，1 构造型(扩展)指定的属性，2 派生规格的属性
    /// (见 001 的 MetaclassBuilder / StereotypeBuilder / ExtendedModelBuilder)。
    /// </summary>
    public static class ArtDataStatus
    {
        public const int Metaclass = 0;
        public const int ExtSpecified = 1;
        public const int Derived = 2;
    }
}
