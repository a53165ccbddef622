/*
 * Dialog window for editing element numbering that either keeps or reverts changes when it closes.
 * The OK button sets the view model's IsSaveOperator flag. It then asks the product tree to update
 * each node whose schema property no longer matches the item's PropertyId, and closes with OK.
 * Cancel clears the flag and closes. When the flag is false, the Closing handler writes each rule
 * item's PropertyId back into its data item and applies or removes the custom numbering held in
 * ChangedRuleDataItems.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using Ursa.Controls;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.PubControl.ReqIdEdit.ReqIdViewModel;

namespace GARVELIO.MelveRel.PubControl.ReqIdEdit.ReqIdView;

public partial class ElementNumberingEditView : ReactiveWindow<ElementNumberingEditViewModel>
{
    public ElementNumberingEditView()
    {
        InitializeComponent();
    }
    /// <summary>
    /// Only this constructor subscribes to Closing, so a window built with the parameterless one
    /// never runs the revert logic.
    /// </summary>
    public ElementNumberingEditView(ElementNumberingEditViewModel vm)
    {
        InitializeComponent();
        ViewModel = vm;

        this.Closing += ElementNumberingEditView_Closing;
    }

    private void ElementNumberingEditView_Closing(object? sender, Avalonia.Controls.WindowClosingEventArgs e)
    {
        try
        {
            // Closing fires for OK, for Cancel and for any other close, such as the title-bar
            // button, so only the flag decides whether changes are reverted.
            if (ViewModel != null && !ViewModel.IsSaveOperator) //取消操作
            {
                //1.处理编号规则
                var ruleDataItems = this.ViewModel.DataTableViewModel.RuleDataItems;
                foreach (var item in ruleDataItems)
                {
                    DataItem di = null;
                    if(DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork,item.DataId,out di))
                    {
                        global::MelveRel.AppFrame.Interface.DataProperty dp = null;
                        // A missing property leaves the data item untouched; a write happens only
                        // when the stored value differs, and the tree node name is then refreshed
                        // to match.
                        if (ExtendMethodService.TryGetDataProperty(di, ViewModel.SchemaProperty.Name, out dp) && dp.Value != item.PropertyId)
                        {
                            ExtendMethodService.TrySetDataPropertyValue(di, ViewModel.SchemaProperty.Name, item.PropertyId);
                            //保存结果写化树，解决生成元素编号结果不一致有问题
                            ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(di);
                        }
                    }
                }
                // Emptying the list after the revert means the same items are not processed again
                // if this handler runs a second time.
                ruleDataItems?.Clear();

                //2.处理自定义编号，若有改变编号
                var changedRuleDataItems = ViewModel.DataTableViewModel.ChangedRuleDataItems;

                if (changedRuleDataItems != null)
                {
                    foreach (var item in changedRuleDataItems)
                    {
                        DataItem di = null;
                        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, item.DataId, out di))
                        {
                            // A null or empty Tag means custom numbering is dropped: the custom
                            // data is blanked and the NumberOwner stereotype removed; otherwise
                            // the Tag text is stored as the custom numbering data.
                            if (string.IsNullOrEmpty(item.Tag?.ToString()))
                            {
                                string schemaIdStereotype = CustomizationExtend.ToStereotypeId("NumberOwner");
                                ExtendMethodService.TrySetDataPropertyValue(di, "customNumberingData", "");  //设置custNumberingData为空
                                global::MelveRel.AppFrame.Interface.DataProperty dp = null;
                                //移除NumberOwner
                                if (ExtendMethodService.TryGetDataProperty(di, "Applied Stereotype", out dp))
                                {
                                    var appliedStereotypes = dp.Value.ToListBySplit(';')?.ToList();
                                    if (appliedStereotypes != null)
                                    {
                                        // List.Remove drops only the first match, so for a value
                                        // "A;N;B" where N is the NumberOwner id the result joined
                                        // back is "A;B", while a repeated N would leave one copy.
                                        appliedStereotypes.Remove(schemaIdStereotype);
                                        ExtendMethodService.TrySetDataPropertyValue(di, "Applied Stereotype", string.Join(";", appliedStereotypes));
                                    }
                                }
                            }
                            else
                            {
                                ExtendMethodService.TrySetDataPropertyValue(di, "customNumberingData", item.Tag?.ToString());
                            }
                        }
                    }
                }
            }
        }catch(Exception ex)
        {
            // Any exception is written to the console and swallowed; Cancel is not set on the
            // event, so the window still closes.
            Console.WriteLine("ElementNumberingEditView_Closing异常:"+ex.Message);
        }
    }

    private void Button_Click_OK(object sender, RoutedEventArgs e)
    {
        var btn = sender as Button;
        if (btn != null)
        {
            if (ViewModel != null)
            {
                // Set before Close below, because Close raises Closing, which reads this flag and
                // skips the revert when it is true.
                this.ViewModel.IsSaveOperator = true;

                //1.处理编号规则
                var ruleDataItems = this.ViewModel.DataTableViewModel.RuleDataItems;
                foreach (var item in ruleDataItems)
                {
                    DataItem di = null;
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, item.DataId, out di))
                    {
                        //获取属性值
                        string value = string.Empty;
                        DataProperty dp = null;
                        // If the property is missing, the value stays empty, so any non-empty
                        // PropertyId counts as a change and triggers ModifyTreeNode.
                        if (ExtendMethodService.TryGetDataProperty(di, ViewModel.SchemaProperty.Name, out dp))
                        {
                            value = dp.Value;
                        }
                        if(value != item.PropertyId)
                        {
                            ProductTreeServiceProxyer.Instance().ModifyTreeNode(di);
                        }
                    }
                }
                ruleDataItems?.Clear();
            }


            this.Close(DialogResult.OK);
        }
    }

    private void Button_Click_Cancel(object sender, RoutedEventArgs e)
    {
        var btn = sender as Button;
        if (btn != null)
        {
            if (ViewModel != null) 
            {
                // With the flag false, the Close below makes the Closing handler revert rule
                // values and apply the changed custom numbering.
                this.ViewModel.IsSaveOperator = false;
            }
            this.Close(DialogResult.Cancel);
        }
    }
}
