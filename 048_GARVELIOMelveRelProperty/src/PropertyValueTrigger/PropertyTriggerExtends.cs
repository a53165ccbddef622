/*
 * Extension helpers that read a data item's property value by schema property id and find the
 * project copy of an item's attached file.
 */
using System.IO;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;

namespace GARVELIO.MelveRel.Property
{
    public static class PropertyTriggerExtends
    {
        /// <summary>
        /// 按属性语义Id取属性值（与 TrySetDataPropertyValueBy 相对）
        /// </summary>
        public static bool TryGetDataPropertyValueBy(this DataItem dataItem, string schemaPropertyId, out string value)
        {
            // value is cleared first, so callers see null whenever the lookup fails.
            value = null;
            if (DataExtends.TryGetDataProperty(SingleApp.Instance().CurrentWork, dataItem, schemaPropertyId, out DataProperty dataProperty))
            {
                value = dataProperty.Value;
                return true;
            }
            return false;
        }

        /// <summary>
        /// 附件（AttachedFile）的 file 所指、已拷入工程的文件路径；文件不存在时为空串
        /// （FileSelectEditor 以 CopyFileToProject(FileType.附件, 路径, 数据Id) 拷入）
        /// </summary>
        public static string GetAttachedFilePathBy(this FileOperationService service, DataItem dataItem)
        {
            // An item without a file property, or with an empty file value, never reaches the file
            // system.
            if (dataItem.TryGetDataProperty("file", out DataProperty file) && !string.IsNullOrEmpty(file.Value))
            {
                // The path comes from the attachment file type, the item id and the original
                // file's extension; for example, a value "report.pdf" asks GetFilePathBy for the
                // .pdf path of this item.
                string path = service.GetFilePathBy(FileType.附件, dataItem.Id, Path.GetExtension(file.Value));
                if (File.Exists(path))
                {
                    return path;
                }
            }
            return string.Empty;
        }
    }
}
