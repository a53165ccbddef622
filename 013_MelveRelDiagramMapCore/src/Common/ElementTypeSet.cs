/*
 * Keeps an ordered list of element types in which AddElement lets each TypeID in only once, so the
 * first one added wins. Lookups return the first match or null. GetElementTypes hands out a copied
 * array, so changing that array does not change the set. The removal methods are private, and each
 * removes only the first matching entry.
 */
using MelveRel.DiagramMap.Core.Interface;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveRel.DiagramMap.Core.Common
{
    /// <summary>
    /// 图形类型集合，类型标识相同的元素只保留先添加的。
    /// </summary>
    public class ElementTypeSet
    {

        private List<ElementType> m_entities = new List<ElementType>();

        /// <summary>
        /// 添加图形类型
        /// </summary>
        /// <param name="entity">图形类型</param>
        public void AddElement(ElementType entity)
        {
            // Null is ignored without error, and an entry with an already present TypeID is
            // dropped, leaving the existing one in place.
            if (entity != null)
            {
                ElementType es = m_entities.Find(new Predicate<ElementType>(x => x.TypeID == entity.TypeID));

                if (es == null)
                {
                    m_entities.Add(entity);
                }
            }
        }

        /// <summary>
        /// 添加图形集合
        /// </summary>
        /// <param name="entities">图形集合</param>
        public void AddElements(ElementType[] entities)
        {
            // A null array throws NullReferenceException here; null items inside it are skipped by
            // AddElement.
            foreach (var item in entities)
            {
                AddElement(item);
            }
        }

        /// <summary>
        /// 移除图形类型
        /// </summary>
        /// <param name="name">图形名称</param>
        private void RemoveElement(string name)
        {
            // Matches by Name, not TypeID, so it may pick a different entry than the TypeID
            // lookups would.
            ElementType es = m_entities.Find(new Predicate<ElementType>(x => x.Name == name));

            if (es != null)
            {
                m_entities.Remove(es);
            }
        }

        /// <summary>
        /// 移除图形类型
        /// </summary>
        /// <param name="type">图形类型</param>
        private void RemoveElement(Type type)
        {
            // Compares full type names, so entries without a Type never match; a null argument
            // throws as soon as an entry that has a Type is checked.
            ElementType es = m_entities.Find(new Predicate<ElementType>(s => s.Type != null && s.Type.FullName == type.FullName));

            if (es != null)
            {
                m_entities.Remove(es);
            }
        }

        /// <summary>
        /// 批量移除图形
        /// </summary>
        /// <param name="names">图形名称集合</param>
        private void RemoveElements(params string[] names)
        {
            foreach (var item in names)
            {
                RemoveElement(item);
            }
        }

        /// <summary>
        /// 批量移除图形
        /// </summary>
        /// <param name="types">图形类型集合</param>
        private void RemoveElements(params Type[] types)
        {
            foreach (var item in types)
            {
                RemoveElement(item);
            }
        }

        /// <summary>
        /// 图形类型
        /// </summary>
        /// <param name="typeID"></param>
        /// <returns></returns>
        public ElementType GetElementType(string typeID)
        {
            return m_entities.FirstOrDefault(s => s.TypeID == typeID);
        }

        /// <summary>
        /// 获取图形类型
        /// </summary>
        /// <param name="type">图形类型</param>
        /// <returns></returns>
        public ElementType GetElementType(Type type)
        {
            // Unlike removal by Type, this compares Type objects with == rather than by full name.
            return m_entities.FirstOrDefault(s => s.Type == type);
        }

        /// <summary>
        /// 获取图形集合
        /// </summary>
        /// <returns></returns>
        public ElementType[] GetElementTypes()
        {
            return m_entities.ToArray();
        }

        /// <summary>
        /// 清空
        /// </summary>
        public void Clear()
        {
            m_entities.Clear();
        }
    }
}
