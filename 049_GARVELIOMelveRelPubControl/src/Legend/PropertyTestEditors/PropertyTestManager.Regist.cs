/*
 * Fills EditTypeDicts with every concrete PropertyTestEditor subclass in the given assembly, keyed
 * by full type name, so a later registration under the same name overwrites an earlier one.
 */
using System;
using System.Linq;
using System.Reflection;

namespace GARVELIO.MelveRel.PubControl.Legend.PropertyTestEditors
{
    public partial class PropertyTestManager
    {
        /// <summary>
        /// 注册程序集中所有可实例化的属性实验编辑器，键为编辑器类型全名
        /// </summary>
        private static void RegistEditor(Assembly assembly)
        {
            foreach (Type type in assembly.GetTypes().Where(t => !t.IsAbstract && t.IsSubclassOf(typeof(PropertyTestEditor))))
            {
                EditTypeDicts[type.FullName] = type;
            }
        }
    }
}
