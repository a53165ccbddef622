/*
 * Code-behind for a difference tree: the filter button opens a context menu that the view model
 * supplies. Double-tapping a node looks up the changed diagram in the view model's difference
 * lists and passes its element lists to the compare controller. A modified node fills both sides,
 * an added node only the new side, and a deleted node only the base side.
 */
using GARVELIO.MelveRel.UI.CompareProjects.ViewModels;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Input;
using System.Linq;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Extend;

namespace GARVELIO.MelveRel.UI.CompareProjects.Views
{
	public partial class UcDifferenceTreeView : UserControl
	{
	    public UcDifferenceTreeView()
	    {
	        InitializeComponent();
	    }

	    /// <summary>
	    /// 过滤按钮的响应事件
	    /// </summary>
	    /// <param name="sender"></param>
	    /// <param name="e"></param>
	    private void btnFilter_Click(object? sender, RoutedEventArgs e)
	    {
	        // The menu is anchored to the clicked button, and a sender that is not a Button does
	        // nothing.
	        if(sender is Button btn)
	        {
	            (DataContext as UcDifferenceTreeViewModel).GetContextMenu().Open(btn);
	        }
	    }

	    /// <summary>
	    /// 比较节点
	    /// </summary>
	    /// <param name="sender"></param>
	    /// <param name="e"></param>
	    private void Border_DoubleTapped(object? sender, TappedEventArgs e)
	    {
	        var border = sender as Border;
	        // The tapped node comes from the Border's own data context, the tree item, while the
	        // view model comes from the control's data context.
	        var nodeValue = border.DataContext as DifferentNodeEntity;
	        var ds=DataContext as UcDifferenceTreeViewModel;
	        if(nodeValue != null && ds != null)
	        {
	            // Both lists start as null, and a side left null means that side of the comparison
	            // has no diagram.
	            System.Collections.Generic.List<global::MelveRel.AppFrame.Interface.ElementItem>? baseElement = null;
	            System.Collections.Generic.List<global::MelveRel.AppFrame.Interface.ElementItem>? newElement = null;
	            global::MelveRel.AppFrame.Interface.DataItem? modifiedItem = null;
	            if(nodeValue.DifferentType==DifferentType.Modify)
	            {
	                // Only modified items whose diagram changed match here; any other modified node
	                // finds nothing and the double-click opens no comparison.
	                var currentMap = ds.DifferenceView.ModifyItems.Find(o => o.Id==nodeValue.DataId &&((o.ModifyState & ModifyType.MapModify) == ModifyType.MapModify));
	                if(currentMap!=null)
	                {
	                    modifiedItem=currentMap.ModifiedItem;
	                    // Base elements come from BaseItem and new ones from ModifiedItem, so the
	                    // form receives both versions of the same diagram.
	                    baseElement = (currentMap.BaseItem as global::MelveRel.AppFrame.Interface.MapSetModel).ElementModels.Values.ToList();
	                    newElement=(currentMap.ModifiedItem as global::MelveRel.AppFrame.Interface.MapSetModel).ElementModels.Values.ToList();
	                }
	            }
	            else if(nodeValue.DifferentType==DifferentType.Add)
	            {
	                var currentMap = ds.DifferenceView.AddItems.Find(o => o.Id==nodeValue.DataId);
	                // Added items that are not diagrams leave both lists null, so nothing opens.
	                if(currentMap != null && currentMap.GetDataType()==EnumDataType.DiagramMap)
	                {
	                    newElement = (currentMap as global::MelveRel.AppFrame.Interface.MapSetModel).ElementModels.Values.ToList();
	                    modifiedItem = currentMap;
	                }
	            }
	            else if(nodeValue.DifferentType==DifferentType.Delete)
	            {
	                var currentMap = ds.DifferenceView.DeleteItems.Find(o => o.Id==nodeValue.DataId);
	                if(currentMap != null && currentMap.GetDataType()==EnumDataType.DiagramMap)
	                {
	                    baseElement = (currentMap as global::MelveRel.AppFrame.Interface.MapSetModel).ElementModels.Values.ToList();
	                    modifiedItem = currentMap;
	                }
	            }
	            //双击变更的图元进行比较
	            if(baseElement != null || newElement != null)
	            {
	                // For example, a deleted diagram arrives here with baseElement filled and
	                // newElement null.
	                DataService.CompareController.Instance().CompareOperate.OpenForm(modifiedItem, baseElement, newElement);
	            }
	        }
	    }
	}
}
