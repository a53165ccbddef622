/*
 * Lists the kinds of external file kept with a project, as plain enum values.
 */
namespace GARVELIO.MelveRel.DataService
{
    /// <summary>
    /// 随工程保存的外部文件类别（决定文件在工程目录下的存放位置）
    /// </summary>
    public enum FileType
    {
        附件,
        PermanentResource,
        Simulink,
        MatlabFile,
        OpenModelicaFile,
        Json,
        BinaryData,
        Model,
    }
}
