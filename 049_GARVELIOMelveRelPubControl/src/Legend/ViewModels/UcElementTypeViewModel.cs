/*
 * Edits an element type condition. InitData copies an assigned condition, or default values, into
 * bindable properties and resolves its element ids to names. Those ids and names are kept in
 * _elementTypeDic and joined into the ElementType text. SelectTypeCommand opens a multi-selection
 * dialog seeded with the current ids and replaces the map and the text with the dialog's result.
 * Reading ElementTypeCondition builds a fresh condition from the current values, so assign it
 * before calling InitData and read it after editing.
 */
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Text;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.PubControl.Views;
using GARVELIO.MelveRel.PubControl.ViewModels;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using GARVELIO.MelveRel.CommonClass;

namespace GARVELIO.MelveRel.PubControl.Legend.ViewModels
{
    /// <summary>
    /// 元素类型视图模型
    /// </summary>
    public class UcElementTypeViewModel:ViewModelBase
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public UcElementTypeViewModel()
        {
            SelectTypeCommand = ReactiveCommand.Create(SelectType);
        }
        /// <summary>
        /// 元素类型对象
        /// </summary>
        private ElementTypeCondition _elementTypeCondition;

        /// <summary>
        /// 元素类型对象
        /// </summary>
        public ElementTypeCondition ElementTypeCondition
        {
            // The getter does not return the assigned object. It builds a new condition each time
            // from the current properties and _elementTypeDic.
            get { return getElementTypeCondition(); }
            set { _elementTypeCondition = value; }
        }

        private string operationName;

        public string OperationName
        {
            get { return operationName; }
            set { this.RaiseAndSetIfChanged(ref operationName, value); }
        }

        private string elementType;

        public string ElementType
        {
            get { return elementType; }
            set { this.RaiseAndSetIfChanged(ref elementType, value); }
        }

        private bool includeSubtypes;

        public bool IncludeSubtypes
        {
            get { return includeSubtypes; }
            set { this.RaiseAndSetIfChanged(ref includeSubtypes, value); }
        }
        private bool _includeCustomTypes;

        public bool IncludeCustomTypes
        {
            get { return _includeCustomTypes; }
            set { this.RaiseAndSetIfChanged(ref _includeCustomTypes, value); }
        }

        /// <summary>
        /// Maps element id to display name. Its keys become ElementIdList when the condition is
        /// read back.
        /// </summary>
        private Dictionary<string, string> _elementTypeDic = new Dictionary<string, string>();

        /// <summary>
        /// 蹭图标页面初始化数据
        /// </summary>
        public void InitData()
        {
            List<string> idList = new List<string>();
            // Without an assigned condition, the name gets a default, IncludeSubtypes is set to
            // true, and IncludeCustomTypes keeps its current value.
            if (_elementTypeCondition != null)
            {
                OperationName = _elementTypeCondition.TaggedValue.Value;
                IncludeSubtypes = _elementTypeCondition.IncludeSubtypes;
                IncludeCustomTypes=_elementTypeCondition.IncludeCustomTypes;
                idList = _elementTypeCondition.ElementIdList;
            }
            else
            {
                OperationName = "类型选择";
                IncludeSubtypes = true;
            }
            SetElementType(idList);
        }

        private void SetElementType(List<string> ids)
        {
            // A null list makes the null-conditional comparison false, so null and empty both
            // clear the text and the map.
            if (ids?.Count > 0)
            {
                Dictionary<string, string> elementDic = new Dictionary<string, string>();
                StringBuilder sb = new StringBuilder();
                foreach (string id in ids)
                {
                    //类型名称
                    if (!elementDic.ContainsKey(id))
                    {
                        // Looks in the current work's schema data first and falls back to its data
                        // items. An id found in neither place is left out of both the text and the
                        // map, so it also drops out of a later ElementTypeCondition read.
                        SchemaDataItem schemaType = SingleApp.Instance().CurrentWork.SchemaMode.SchemaDatas.Find(o => o.Id == id);
                        if (schemaType != null)
                        {
                            elementDic.Add(id, schemaType.Name);
                            sb.Append(schemaType.Name);
                            // Every name is followed by a separator, so ids resolving to A and B
                            // give the text A;B; with a trailing semicolon.
                            sb.Append(";");
                        }
                        else
                        {
                            //有可能是自定义的一些类型
                            if (SingleApp.Instance().CurrentWork.TryGetDataItem(id, out DataItem dataItem))
                            {
                                elementDic.Add(id, dataItem.Value);
                                sb.Append(dataItem.Value);
                                sb.Append(";");
                            }
                        }
                    }
                }
                ElementType = sb.ToString();
                _elementTypeDic = elementDic;
            }
            else
            {
                ElementType = "";
                _elementTypeDic = new Dictionary<string, string>();
            }
        }
        /// <summary>
        /// 获取标记图标的元素类型
        /// </summary>
        private ElementTypeCondition getElementTypeCondition()
        {
            ElementTypeCondition elementTypeCondition = new ElementTypeCondition
            {
                TaggedValue = { Key = "name", Value = OperationName },
                IncludeCustomTypes = IncludeCustomTypes,
                IncludeSubtypes = IncludeSubtypes
            };
            List<string> strIds = new List<string>();
            if (_elementTypeDic?.Count > 0)
            {
                // Only the ids are carried into the condition. The names are rebuilt from the ids
                // by InitData.
                strIds = _elementTypeDic.Select(o => o.Key).ToList();
            }
            elementTypeCondition.ElementIdList = strIds;
            return elementTypeCondition;
        }
        /// <summary>
        /// 选择元素类型
        /// </summary>
        public ReactiveCommand<Unit, Unit> SelectTypeCommand { get; set; }
        private async void SelectType()
        {
            // Seeds the dialog with the ids currently selected.
            ElementTypeMultiSelectionView view=new ElementTypeMultiSelectionView(new ElementTypeMultiSelectionViewModel()
            {
                SelectedDataIds = _elementTypeDic.Keys.ToList()
            });
            view.Title = "选择元素类型";
            // Uses the main window as the owner under the classic desktop lifetime, otherwise
            // null, and waits for an id-to-name dictionary.
            var result=await view.ShowDialog<Dictionary<string,string>>(Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop? desktop.MainWindow:null);
            // A null result leaves the selection unchanged. Otherwise the map is replaced
            // wholesale, and string.Join gives A;B with no trailing separator.
            if (result!=null)
            {
                ElementType = string.Join(";", result.Values);
                _elementTypeDic = result;
            }
            
        }
    }
}
