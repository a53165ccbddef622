/*
 * Base class for one property's editor in the property test grid, holding its value and keeping it
 * in step with a dictionary shared by all editors of one view. A subclass builds its control in
 * InstantiatedEditor. Init then supplies the shared dictionary, the schema property and the
 * element ids, InitDefaultValue loads any stored value, and the grid template calls
 * FillEditorContent to show it. Every write through Value runs SetValue, which creates or updates
 * the dictionary entry keyed by the property name, refreshes DisplayValue and sets IsApply from
 * whether the value is empty, and only then raises EditorValueChanged.
 */
using MelveRel.AppFrame.Interface;
using Avalonia.Controls;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using GARVELIO.MelveRel.CommonClass;

namespace GARVELIO.MelveRel.PubControl.Legend.PropertyTestEditors
{
    public abstract class PropertyTestEditor : ReactiveObject
    {
        #region 主要数据结构
        /// <summary>
        /// Raised by the Value setter with the property name and the new value, after the
        /// dictionary entry has been updated.
        /// </summary>
        public event Action<string, object> EditorValueChanged;

        //是否为全局数据源
        public Dictionary<string, PropertyTestInfo> MainDataDic;

        //主要数据类型信息集
        public List<string> ElementTypes;

        //主要数据信息集
        //命令对象集合，用于撤销命令对象集合
        protected string oldValue;
        protected string group;
        protected string name;
        protected string _nameAs;
        protected object newValue;
        protected string _controlType;

        /// <summary>
        /// Cache behind DisplayValue; the getter recomputes it from newValue on every read.
        /// </summary>
        protected List<AdornmentDisplayModel> displayValue;
        protected bool isApply;
        /// <summary>
        /// Set by each subclass's InstantiatedEditor and exposed as EditControl; null until then.
        /// </summary>
        protected Control editCtl;
        protected SchemaPropertyItem _schemaProperty;
        #endregion

        #region 构造函数
        /// <summary>
        /// 实例化编辑器控件
        /// </summary>
        public abstract void InstantiatedEditor();
        #endregion

        /// <summary>
        /// 根据值获取显示内容
        /// </summary>
        public abstract List<AdornmentDisplayModel> GetDisplayValue(object val);

        /// <summary>
        /// 将值填充到编辑控件
        /// </summary>
        public abstract void FillEditorContent(object val);

        #region 重要的数据结构方法

        /// <summary>
        /// 显示的值
        /// </summary>
        public List<AdornmentDisplayModel> DisplayValue
        {
            get
            {
                // Always rebuilt from the current value, so a list assigned through the setter is
                // replaced on the next read; the setter serves to raise the change notification
                // that makes the grid read it again.
                displayValue = GetDisplayValue(newValue);
                return displayValue;
            }
            set => this.RaiseAndSetIfChanged(ref displayValue, value);
        }

        /// <summary>
        /// 该属性是否已经应用
        /// </summary>
        public bool IsApply
        {
            get => isApply;
            set
            {
                this.RaiseAndSetIfChanged(ref isApply, value);
                // Only the flag of an existing entry is changed; a missing entry is created only
                // when the flag turns on, so switching off an editor that has no entry adds
                // nothing. MainDataDic must already be set by Init.
                if (MainDataDic.TryGetValue(Key, out var propInfo))
                {
                    propInfo.IsApply = value;
                }
                else
                {
                    if (value)
                    {
                        MainDataDic[Key] = new PropertyTestInfo()
                        {
                            PropertyName = name,
                            PropertyNameAs = _schemaProperty.NameAs,
                            ElementClass = GetElementClass(_schemaProperty.Control.ControlType),
                            GroupName = Group,
                            IsApply = true,
                            PropertyValue = newValue,
                        };
                    }
                }
            }
        }

        /// <summary>
        /// 该属性所属分组
        /// </summary>
        public string Group
        {
            get => group;
            set
            {
                group = value;
            }
        }

        /// <summary>
        /// 该属性我的分组的顺序值
        /// </summary>
        public int GroupIndex { get; set; }
        /// <summary>
        /// 属性名
        /// </summary>
        public string Name => name;
        /// <summary>
        /// 显示名
        /// </summary>
        public string NameAs
        {
            // Reads the schema property's display name on each access.
            get => GetDisplayNameAs();
            set => _nameAs = value;
        }
        /// <summary>
        /// 编辑管理的快速查询索引Key,是该编辑器所管理属性的属性名的根类型的全名称
        /// </summary>
        public string Key => name;
        /// <summary>
        /// 编辑的值
        /// </summary>
        public object Value
        {
            get => newValue;
            set
            {
                // Order matters: the value is stored, SetValue brings the dictionary and IsApply
                // in line, and only then are listeners told, so a handler reading the dictionary
                // sees the new value.
                newValue = value;
                SetValue();
                EditorValueChanged?.Invoke(name, newValue);
            }
        }
        /// <summary>
        /// 该属性的来源 
        /// </summary>
        public SchemaPropertyItem SchemaProperty
        {
            get => _schemaProperty;
            private set => _schemaProperty = value;
        }
        /// <summary>
        /// 编辑控件
        /// </summary>
        public Control EditControl => editCtl;
        /// <summary>
        /// 控件类型
        /// </summary>
        public string ControlType { get => _controlType; set => _controlType = value; }
        /// <summary>
        /// 若是初始化的时候，数据集有该属性，则获取数据集该属性的值，否则返回对话框的默认值
        /// </summary>
        public virtual void InitDefaultValue()
        {
            // Loads the stored value straight into the field, bypassing SetValue, so no event is
            // raised and no value is written back; IsApply goes through its setter and rewrites
            // the same flag on the entry. A null entry leaves the value as it was. With no entry
            // the value becomes an empty string and no entry is created.
            if (MainDataDic.TryGetValue(Key, out var propInfo))
            {
                if (propInfo != null)
                {
                    newValue = propInfo.PropertyValue;
                    IsApply = propInfo.IsApply;
                }
            }
            else
            {
                newValue = "";
            }
        }
        /// <summary>
        /// 获得editor的值，简易判断是否赋值
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public virtual bool Validate(object val)
        {
            // The base accepts every value.
            return true;
        }
        /// <summary>
        /// 另一种重要的赋值业务，在执行时另一种赋值设置会触发属性集的增加或删除
        /// </summary>
        /// <returns></returns>
        public virtual bool TrySetValue()
        {
            // For this one property name the write step is skipped; both paths report success.
            if (name == "Applied Stereotype")
            {
                return true;
            }
            //属性执行步骤
            SetValue();
            return true;
        }
        #endregion

        #region 实现的逻辑方法
        /// <summary>
        /// 编辑器的初始化方法，该方法用于实例化编辑器，编辑器构造逻辑应当有公共管理类编写
        /// </summary>
        public void Init(Dictionary<string, PropertyTestInfo> dic, SchemaPropertyItem schemaProperty, List<string> ids)
        {
            // Must run before InitDefaultValue, SetValue or IsApply, which all use the dictionary
            // and schema property set here; the schema property's Name becomes Key.
            MainDataDic = dic;
            _schemaProperty = schemaProperty;
            name = schemaProperty.Name;
            ElementTypes = ids;
        }

        /// <summary>
        /// 编辑器赋值的逻辑，是查询表状态更新，而不是在外界执行
        /// </summary>
        public virtual void SetValue()
        {
            if (MainDataDic.Keys.Contains(Key))
            {
                // An existing entry only gets its value updated; a new entry takes its apply flag
                // from the current isApply.
                MainDataDic[Key].PropertyValue = newValue;
            }
            else
            {
                MainDataDic[Key] = new PropertyTestInfo()
                {
                    PropertyName = name,
                    PropertyNameAs = _schemaProperty.NameAs,
                    ElementClass = GetElementClass(_schemaProperty.Control.ControlType),
                    GroupName = Group,
                    IsApply = isApply,
                    PropertyValue = newValue,
                };
            }
            DisplayValue = GetDisplayValue(newValue);
            // The apply flag follows the value: for example "" with isApply true switches IsApply
            // off, and "5" with isApply false switches it on; each switch also writes the flag
            // into the entry created or updated above.
            if (newValue == null || string.IsNullOrEmpty(newValue.ToString()))
            {
                if (isApply)
                {
                    IsApply = false;
                }
            }
            else
            {
                if (!isApply)
                {
                    IsApply = true;
                }
            }
        }

        private string GetDisplayNameAs()
        {
            return _schemaProperty.NameAs;
        }

        /// <summary>
        /// Sorts control type names into five categories, using the same names GetEditorInstance
        /// uses to pick an editor; for example "RealEdit" gives integer_real, and any name not
        /// listed, including null, gives default_.
        /// </summary>
        private ElementClassType GetElementClass(string controlType)
        {
            ElementClassType elementType = ElementClassType.default_;
            switch (controlType)
            {
                case "IntegerEdit":
                case "RealEdit":
                    elementType = ElementClassType.integer_real;
                    break;
                case "BooleanCheckEdit":
                    elementType = ElementClassType.boolean;
                    break;
                case "ComboBoxEdit":
                    elementType = ElementClassType.combo_box;
                    break;
                case "TreestyleSingleSelectEdit":
                case "TreestyleElementTypeSingleSelectEdit":
                case "TreestylePropertySingleSelectEdit":
                case "SingleElementDisplay":
                    elementType = ElementClassType.single_choice_box;
                    break;
                case "TablestylePorpertyVisibilityEdit":
                case "TablestylePropertyUsabilityEdit":
                case "TablestyleDependencyCriteriaMultiSelectEdit":
                case "TreestyleMultiSelectEdit":
                case "TreestyleElementTypeMultiSelectEdit":
                case "TreestylePropertyMultiSelectEdit":
                case "TreestyleDiagramingTypeMultiSelectEdit":
                case "MultiRowEditByAddDelete":
                case "CheckBoxMultiSelectEdit":
                case "MultiElementByAddDelete":
                case "MultiElementDisplay":
                case "DragdropSpeicificationEdit":
                    elementType = ElementClassType.multiple_choice_and_table;
                    break;
                default:
                    elementType = ElementClassType.default_;
                    break;
            }
            return elementType;
        }
        #endregion
    }
}
