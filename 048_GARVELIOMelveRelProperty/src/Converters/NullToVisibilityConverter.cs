namespace GARVELIO.MelveRel.Property.Converters
{
    /// <summary>
    /// 有值（非 null、非空串）时可见：038 的转换器，以本部件界面所用的名称提供
    /// </summary>
    public class NullToVisibilityConverter : GARVELIO.MelveRel.DataService.Converters.NullToVisibilityConverter
    {
    }
}
