/*
 * Creates attached-file items and asks the user to pick a file, for both plain and toolbar
 * creation. When a path comes back, the file name and size are stored, the file is copied into the
 * project under the item's Id, and attach time, author and modified time are filled in. The picker
 * is awaited inside async void methods, so CreateNew returns the item before any file is chosen
 * and the properties arrive later.
 */
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataCreation;

namespace GARVELIO.MelveRel.DataCreation.NonRelational;

public class AttachedFileCreation:NonRelationalDataCreation
{
	public override DataItem CreateNew(string ownerId, string name = "", LogicalMark logicType = LogicalMark.Normal)
	{
		var file = base.CreateNew(ownerId, name);
		SetSpecialProperty(file);
		return file;
	}

	/// <summary>
	/// Unlike SetSpecialProperty, this path also sets Value to the file name, skips the body
	/// property, and marks the tree node edited even when no file was picked.
	/// </summary>
	public override async void SpecialProcessingAfterToolbuttonCreation(DataItem data, IElement element)
	{
		var filePath = await CommonServiceProvider.GetService<IFileOperateService>().OpenFileAsync("请选择文件", "");
		if (!string.IsNullOrEmpty(filePath))
		{
			var file = new FileInfo(filePath);
			data.Value = file.Name;
			data.TrySetDataPropertyValue("file",file.Name);
			// Size is whole kilobytes by integer division: a 2,047-byte file is stored as "1KB",
			// and anything under 1,024 bytes as "0KB".
			data.TrySetDataPropertyValue("size",(file.Length/1024).ToString()+"KB");

			FileOperationService.Instance().CopyFileToProject(FileType.PermanentResource,filePath,data.Id);

			//首次上传后，自动填入文件创建时间、作者
			data.TrySetDataPropertyValue("attachedAt",DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));
			data.TrySetDataPropertyValue("author",Environment.UserName);
			data.TrySetDataPropertyValue("modifiedAt",DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));
		}

		ProductTreeServiceProxyer.Instance().ResetTreeNodeStatus(data, TreeNodeStatus.Edited);
	}

	private async void SetSpecialProperty(DataItem data)
	{
		var filePath = await CommonServiceProvider.GetService<IFileOperateService>().OpenFileAsync("请选择文件", "");
		if (!string.IsNullOrEmpty(filePath))
		{
			var file = new FileInfo(filePath);
			data.TrySetDataPropertyValue("file",file.Name);
			data.TrySetDataPropertyValue("body",file.Name);
			data.TrySetDataPropertyValue("size",(file.Length/1024).ToString()+"KB");
			
			
			FileOperationService.Instance().CopyFileToProject(FileType.PermanentResource,filePath,data.Id);
			
			//首次上传后，自动填入文件创建时间、作者，文件图标
			
			data.TrySetDataPropertyValue("attachedAt",DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));
			data.TrySetDataPropertyValue("author",Environment.UserName);
			data.TrySetDataPropertyValue("modifiedAt",DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));

			// Name, icon and property panel are refreshed because the item was already shown
			// before the picker returned.
			ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(data);
			ProductTreeServiceProxyer.Instance().RefreshTreeNodeImage(data);
			// The node was shown in the property panel before the file was picked.
			GlobalInterfaceController.Instance().MainViewOperate.RefreshPropertyGroup(data);
		}
	}
}
