/*
 * Undoable property edits done by reflection on an owner object. The element passed in is only
 * reported through GetOperElement. The constructor reads the current value of each named property
 * as the old value. Execute writes the new value and Revert writes the old one back, each looking
 * the property up again by name on the owner's runtime type. PropertyCommand handles one property;
 * PropertySetCommand handles parallel lists of names and new values matched by index.
 */
namespace MelveRel.DiagramMap.Core.Core
{
    using MelveRel.DiagramMap.Core.Interface;
    using System.Reflection;

    /// <summary>
    /// 属性编辑命令-主要用来进行撤销和重做
    /// <para>继承自：<see cref="MelveRel.DiagramMap.Core.Core.Command"/></para>
    /// </summary>
    public class PropertyCommand : Command
    {
        private object m_oldValue;
        private object m_newValue;
        private IElement m_ele;
        private object m_owner;
        private string m_propertyName;

        /// <summary>
        /// 原来的值
        /// </summary>
        public object OldValue { get { return m_oldValue; } }

        /// <summary>
        /// 新值
        /// </summary>
        public object NewValue { get { return m_newValue; } }

        /// <summary>
        /// 所属图元
        /// </summary>
        public IElement Element { get { return m_ele; } }

        /// <summary>
        /// 属性名称
        /// </summary>
        public string PropertyName { get { return m_propertyName; } }

        /// <summary>
        /// 拥有者
        /// </summary>
        public object Owner { get { return m_owner; } }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="ele">图元</param>
        /// <param name="owner">拥有者</param>
        /// <param name="propertyName">属性名称</param>
        /// <param name="newValue">属性新值</param>
        public PropertyCommand(IElement ele, object owner, string propertyName, object newValue)
        {
            SetDescription("属性 " + propertyName + " 修改");
            m_ele = ele;
            m_owner = owner;
            m_propertyName = propertyName;
            m_newValue = newValue;
            if (m_owner != null)

            {
                // The old value is captured at construction, so the command must be built before
                // the property changes. A missing property or a null owner leaves it null.
                PropertyInfo pInfo = m_owner.GetType().GetProperty(propertyName);
                if (pInfo != null)
                {
                    m_oldValue = pInfo.GetValue(owner, null);
                }

            }
        }

        /// <summary>
        /// 执行
        /// </summary>
        public override void Execute()
        {
            if (m_owner == null) return;
            PropertyInfo pInfo = m_owner.GetType().GetProperty(m_propertyName);
            if (pInfo == null)
                return;
            object value = pInfo.GetValue(m_owner, null);
            // This compares references, so a boxed value type always counts as different and is
            // written again. Equal strings that are distinct objects are rewritten too.
            if (value != m_newValue)
            {
                pInfo.SetValue(m_owner, m_newValue);
            }
        }

        /// <summary>
        /// 撤销
        /// </summary>
        public override void Revert()
        {
            if (m_owner == null) return;
            PropertyInfo pInfo = m_owner.GetType().GetProperty(m_propertyName);
            if (pInfo == null)
                return;
            object oldValue = pInfo.GetValue(m_owner, null);
            // This compares with Equals, so the old value is written only when it differs by
            // value. For example, a current 5 and a stored 5 skip the write.
            if ((oldValue == null && m_oldValue != null) || (oldValue != null && !oldValue.Equals(m_oldValue)))
            {
                pInfo.SetValue(m_owner, m_oldValue);
            }
        }

        /// <summary>
        /// 获得该命令所操作的对象
        /// </summary>
        /// <returns>IElement</returns>
        public override IElement[] GetOperElement()
        {
            // A one-item array that holds null when no element was given.
            return new IElement[] { m_ele };
        }
    }

    /// <summary>
    /// 属性编辑命令-主要用来进行撤销和重做
    /// <para>继承自：<see cref="MelveRel.DiagramMap.Core.Core.Command"/></para>
    /// </summary>
    public class PropertySetCommand : Command
    {
        private string[] m_propertyNames;
        private object[] m_oldValues;
        private object[] m_newValues;

        private IElement m_ele;
        private object m_owner;

        /// <summary>
        /// 所属图元
        /// </summary>
        public IElement Element { get { return m_ele; } }

        /// <summary>
        /// 拥有者
        /// </summary>
        public object Owner { get { return m_owner; } }

        /// <summary>
        /// 属性名称
        /// </summary>
        public string[] PropertyNames { get { return m_propertyNames; } }

        /// <summary>
        /// 老值
        /// </summary>
        public object[] OldValues { get { return m_oldValues; } }

        /// <summary>
        /// 新值
        /// </summary>
        public object[] NewValues { get { return m_newValues; } }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="ele">图元</param>
        /// <param name="owner">拥有者</param>
        /// <param name="propertyNames">属性名称集</param>
        /// <param name="newValues">新值集</param>
        public PropertySetCommand(IElement ele, object owner, string[] propertyNames, object[] newValues)
        {
            m_ele = ele;
            m_owner = owner;
            m_propertyNames = propertyNames;
            m_newValues = newValues;
            // Old values are indexed like the names and the new values. newValues must not be null
            // and needs at least as many items as propertyNames, or the loops index past its end.
            m_oldValues = new object[newValues.Length];

            // Joins the names with commas, then drops the last comma: {"Width","Height"} gives
            // "Width,Height," and then "Width,Height". An empty name array makes Substring throw
            // ArgumentOutOfRangeException.
            string name = "";
            foreach (string ss in propertyNames)
            {
                name = name + ss + ",";
            }
            name = name.Substring(0, name.Length - 1);
            SetDescription("属性 " + name + " 修改");

            if (m_owner != null)
            {
                for (int i = 0; i < propertyNames.Length; i++)
                {
                    PropertyInfo pInfo = m_owner.GetType().GetProperty(propertyNames[i]);
                    if (pInfo != null)
                    {
                        object oldVaule = pInfo.GetValue(owner, null);
                        // A property that is missing or currently null keeps the array's default
                        // null as its old value.
                        if (oldVaule != null)
                            m_oldValues[i] = oldVaule;
                    }
                }
            }
        }

        /// <summary>
        /// 执行
        /// </summary>
        public override void Execute()
        {
            if (m_owner == null) return;
            // Each property is set on its own. A missing name is skipped and the rest still run.
            // The same reference comparison as in PropertyCommand.Execute decides whether to
            // write.
            for (int i = 0; i < m_propertyNames.Length; i++)
            {
                object newValue = m_newValues[i];
                PropertyInfo pInfo = m_owner.GetType().GetProperty(m_propertyNames[i]);
                if (pInfo == null)
                    continue;
                object value = pInfo.GetValue(m_owner, null);
                if (value != newValue)
                {
                    pInfo.SetValue(m_owner, newValue, null);
                }
            }
        }

        /// <summary>
        /// 撤销
        /// </summary>
        public override void Revert()
        {
            if (m_owner == null) return;
            // Restores in the same forward order as Execute, comparing by Equals against the
            // values captured at construction.
            for (int i = 0; i < m_propertyNames.Length; i++)
            {
                object oldValue = m_oldValues[i];
                PropertyInfo pInfo = m_owner.GetType().GetProperty(m_propertyNames[i]);
                if (pInfo == null)
                    continue;
                object value = pInfo.GetValue(m_owner, null);
                if ((value == null && oldValue != null) || (value != null && !value.Equals(oldValue)))
                {
                    pInfo.SetValue(m_owner, oldValue, null);
                }
            }
        }

        /// <summary>
        /// 获得该命令所操作的对象
        /// </summary>
        /// <returns>IElement</returns>
        public override IElement[] GetOperElement()
        {
            return new IElement[] { m_ele };
        }
    }
}
