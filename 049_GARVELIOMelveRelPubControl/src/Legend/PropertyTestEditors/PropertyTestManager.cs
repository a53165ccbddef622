/*
 * Creates the editor object for a property. GetEditorInstance picks a concrete PropertyTestEditor
 * from the control type string, with one entry-point special case, and has it build its control;
 * the caller still has to call Init. A second, reflection-based path keeps a static registry of
 * editor types, which the constructor passes to RegistEditor with this assembly only while the
 * registry is empty. CreateEditor arranges the registered types into a tree rooted at object and
 * instantiates the editor registered under the full name of the node matching the entity type.
 * Instance returns one shared manager created on first call, while CreateNewEditorInstance returns
 * a separate one sharing the same static registry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GARVELIO.MelveRel.CommonClass;

namespace GARVELIO.MelveRel.PubControl.Legend.PropertyTestEditors
{
    /// <summary>
    /// Node of the type tree built by CreateEditor; Parent is only assigned when IsChildNode moves
    /// a node under another.
    /// </summary>
    internal class PropertyTestTypeTreeNode
    {
        public PropertyTestTypeTreeNode Parent { get; set; }
        public Type Type { get; }
        public PropertyTestTypeTreeNode(Type type)
        {
            this.Type = type;
        }

        public List<PropertyTestTypeTreeNode> Children { get; } = new();
    }

    public partial class PropertyTestManager
    {
        private static PropertyTestManager _instance;

        public static PropertyTestManager Instance()
        {
            if (_instance == null)
            {
                _instance = new PropertyTestManager();
            }
            return _instance;
        }

        public static PropertyTestManager CreateNewEditorInstance()
        {
            return new PropertyTestManager();
        }

        public PropertyTestManager()
        {
            // The registry is static, so only a manager constructed while it is empty triggers
            // registration; later managers reuse it.
            if (!EditTypeDicts.Any())
            {
                RegistEditor(GetType().Assembly);
            }
        }

        private static readonly Dictionary<string, Type> EditTypeDicts = new Dictionary<string, Type>();
        #region 节点树Parent to Child

        /// <summary>
        /// 是否是子节点
        /// </summary>
        /// <param name="childType"></param>
        /// <param name="parentType"></param>
        /// <returns></returns>
        private static bool IsChildNode(PropertyTestTypeTreeNode parentNode, PropertyTestTypeTreeNode childNode)
        {
            //parent尝试创建的时候判断是否为子类
            if (childNode.Type.IsSubclassOf(parentNode.Type))
            {
                //将node.type作为根节点往下构建
                parentNode.Children.Add(childNode);
                //搜索原有节点，是否childtype为它的子类
                var oldParentNode = FindTreeNode(parentNode.Parent, childNode.Type);
                // When a node of the child's type other than parentNode is reachable from
                // parentNode's parent, that node is moved under the new child node.
                if (oldParentNode != null)
                {
                    //如果原来父节点不是传进来的node的话，进行移除；否则的话，不用移除
                    if (oldParentNode != parentNode)
                    {
                        //原父节点老的节点需要移除
                        oldParentNode.Parent.Children.Remove(oldParentNode);
                        childNode.Children.Add(oldParentNode);
                        oldParentNode.Parent = childNode;
                    }
                }
                // True whenever the child type derives from parentNode's type; otherwise nothing
                // is attached and false is returned.
                return true;
            }
            return false;
        }

        /// <summary>
        /// Searches from root: first root itself, then everything reachable through root's Parent,
        /// then root's children depth-first, each child checked before its own subtree. A null root
        /// or a type with no node gives null.
        /// </summary>
        private static PropertyTestTypeTreeNode FindTreeNode(PropertyTestTypeTreeNode root, Type type)
        {
            //如果index是0的话，说明root是空
            if (root == null)
            {
                return null;
            }
            if (root.Type == type)
            {
                return root;
            }
            var tempNode = FindTreeNode(root.Parent, type);
            if (tempNode != null)
            {
                return tempNode;
            }
            //根据逻辑，进行树的构造，广度搜索找节点
            if (root != null)
                foreach (var item in root.Children)
                {
                    if (item.Type == type)
                    {
                        return item;
                    }
                    else
                    {
                        var node = FindTreeNode(item, type);
                        if (node != null)
                        {
                            return node;
                        }
                    }
                }
            return null;
        }

        #endregion

        public PropertyTestEditor CreateEditor(Type entityType)
        {
            // The tree is rebuilt on every call, starting from a lone object node.
            var root = new PropertyTestTypeTreeNode(typeof(object));
            foreach (var item in EditTypeDicts)
            {
                // Keys are resolved with Type.GetType here and the final lookup uses
                // Type.FullName, so registry keys are type full names.
                Type type = Type.GetType(item.Key);
                var children = FindTreeNode(root, type);
                // A registered type already in the tree keeps its node and its registry entry is
                // rewritten with the resolved type; a type not yet in the tree is attached under
                // the root, if it derives from object, but only while no node for entityType
                // exists yet.
                if (children == null)
                {
                    //通过查找父类，判断是否存在需要查找的类型
                    Type matchType = entityType;
                    var match = FindTreeNode(root, matchType);
                    if (match == null)
                    {   //根据逻辑，进行树的构造，递归找节点
                        PropertyTestTypeTreeNode tempNode = new PropertyTestTypeTreeNode(type);
                        //是否存在父子关系
                        //父关系创建时如果判断到子关系，直接添加，
                        //子关系创建时如果判断到最近的可能的父类则直接添加到头结点
                        //父类准备添加时判断如果已经被其子类添加到头结点则切换父结点直接在添加，否则直接创建挂载到头节点
                        //子类寻找父类，从相近依次寻找，属性选对话框构造节点树

                        IsChildNode(root, tempNode);
                    }
                    continue;
                }
                EditTypeDicts[item.Key] = type;
            }
            // The tree holds only the root and registered types, so a match exists only when
            // entityType is one of them or is object itself; for example typeof(object) matches
            // the root and then needs an entry keyed "System.Object".
            var treeNode = FindTreeNode(root, entityType);
            PropertyTestEditor tempEditorNode;
            if (treeNode != null && EditTypeDicts.TryGetValue(treeNode.Type.FullName, out var editorType))
            {
                // A new editor is created on each call with its parameterless constructor, and its
                // control is not built here; null is returned when no node or no registry entry is
                // found.
                tempEditorNode = Activator.CreateInstance(editorType) as PropertyTestEditor;
                return tempEditorNode;
            }
            return null;
        }

        public PropertyTestEditor GetEditorInstance(string propertyString, string controlType, string entryPoint)
        {
            PropertyTestEditor editor = null;
            // Only for this entry point do these six property names get the multi-element editor,
            // whatever controlType is.
            if (entryPoint == "TablestyleDependencyCriteriaMultiSelectEdit")
            {
                #region 添加对话框内部新增特殊处理"计算"

                if (propertyString == "Algorithm" || propertyString == "Result Type" || propertyString == "Algorithm Arguments" ||
                    propertyString == "Results Arguments" || propertyString == "Elements" || propertyString == "Before one For each element")
                {
                    editor = new PropertyTestMultiElementSelectEditor();
                    editor.InstantiatedEditor();
                    return editor;
                }

                #endregion
            }
            #region 原有属性自定义控件构造
            // These tests match substrings, so any control type containing "MultiSelectEdit", such
            // as "TreestyleMultiSelectEdit", is handled here and not by the switch below.
            if (controlType.Contains("DateTimeEdit"))
            {
                editor = new PropertyTestDateTimeEditor();
                editor.InstantiatedEditor();
            }
            else if (controlType.Contains("MultiSelectEdit"))
            {
                editor = new PropertyTestMultiElementSelectEditor();
                editor.InstantiatedEditor();
            }
            else
            {
                switch (controlType)
                {
                    case "PathEdit":
                        editor = new PropertyTestPathSelectEditor();
                        editor.InstantiatedEditor();
                        break;
                    case "ColorPicker":
                        editor = new PropertyTestColorPickEditor();
                        editor.InstantiatedEditor();
                        break;
                    case "BooleanCheckEdit":
                        editor = new PropertyTestBooleanEditor();
                        editor.InstantiatedEditor();
                        break;
                    // Both numeric control types share the digits-only text editor.
                    case "IntegerEdit":
                    case "RealEdit":
                        editor = new PropertyTestIntegerEditor();
                        editor.InstantiatedEditor();
                        break;
                    case "ComboBoxEdit":
                        editor = new PropertyTestComboBoxEditor();
                        editor.InstantiatedEditor();
                        break;
                    case "SingleElementDisplay":
                    case "TreestylePropertySingleSelectEdit":
                    case "TreestyleElementTypeSingleSelectEdit":
                    case "TreestyleSingleSelectEdit":
                        editor = new PropertyTestTreestyleSingleSelectEditor();
                        editor.InstantiatedEditor();
                        break;
                    case "DragdropSpeicificationEdit":
                    case "MultiElementByAddDelete":
                    case "MultiElementDisplay":
                        editor = new PropertyTestMultiElementSelectEditor();
                        editor.InstantiatedEditor();
                        break;
                    case "TablestylePorpertyVisibilityEdit":
                        editor = new PropertyTestMultiElementSelectEditor();
                        editor.InstantiatedEditor();
                        break;
                    case "MultiRowEditByAddDelete":
                        editor = new PropertyTestMultiElementSelectEditor();
                        editor.InstantiatedEditor();
                        break;
                    case "CheckBoxMultiSelectEdit":
                        editor = new PropertyTestMultiElementSelectEditor();
                        editor.InstantiatedEditor();
                        break;
                    case "TablestylePropertyUsabilityEdit":
                        editor = new PropertyTestMultiElementSelectEditor();
                        editor.InstantiatedEditor();
                        break;
                    case "TreestylePropertyMultiSelectEdit":
                        editor = new PropertyTestMultiElementSelectEditor();
                        editor.InstantiatedEditor();
                        break;
                    case "TreestyleMultiSelectEdit":
                    case "TreestyleElementTypeMultiSelectEdit":
                    case "TreestyleDiagramingTypeMultiSelectEdit":
                    case "TablestyleDependencyCriteriaMultiSelectEdit":
                        editor = new PropertyTestMultiElementSelectEditor();
                        editor.InstantiatedEditor();
                        break;
                    // An unknown control type returns null, which GetDataItemSchemaPropertyEx
                    // skips.
                    default:
                        break;
                }
            }

            #endregion
            return editor;
        }
    }
}
