/*
 * Png is declared first, so it is the enum's default value and an unset field means PNG.
 */
namespace GARVELIO.MelveRel.ExportHtml
{
    /// <summary>
    /// 导出网页时图表图片的格式
    /// </summary>
    public enum OutputImageType
    {
        Png,
        Svg
    }
}
