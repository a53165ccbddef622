/*
 * Holds the elements of one diagram in a dictionary keyed by element ID, and adding an element
 * whose ID is already present replaces the old entry. A new text element whose parent ID is
 * "Canvas" first evicts an existing text element with that parent, so such texts do not pile up.
 * Remove and Clear dispose the elements they drop, while Add's evictions do not. Clear(false)
 * keeps the element with ID "Canvas" and any text whose AttachID is "Canvas".
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Line;
using Avalonia.Controls;

namespace MelveRel.DiagramMap.Core.Core
{
    /// <summary>
    /// 图元件缓存容器
    /// </summary>
    public sealed class ElementCache
    {
        #region 类型定义

        public class Collection : Collection<ElementCache>
        {
        }

        #endregion

        /// <summary>
        /// The key is the element's ID at the time of Add or UpdateElementID; if an element's ID
        /// changes later, it stays under the old key.
        /// </summary>
        private Dictionary<string, IElement> m_dics;

        public string DiagramID { get; set; }

        public ElementCache(string dgmID)
        {
            DiagramID = dgmID;
            m_dics    = new Dictionary<string, IElement>();
        }

        public void Add(IElement ele)
        {
            if (ele != null)
            {
                if (ele is ITextMeta textMate)
                {
                    //查找是否存在主视图的Canvas文本
                    if (textMate.Parent != null && textMate.Parent.ID == "Canvas")
                    {
                        var tempTextEle = m_dics.Values.FirstOrDefault(s =>
                        {
                            if (s is ITextMeta tempTextMate)
                            {
                                if (tempTextMate.Parent?.ID == "Canvas") return true;
                            }

                            return false;
                        });
                        // The evicted text is only taken out of the dictionary; Dispose is not
                        // called on it, unlike in Remove.
                        if (tempTextEle != null) m_dics.Remove(tempTextEle.ID);
                    }

                }

                // The element that was stored under this key before is not disposed.
                if (m_dics.ContainsKey(ele.ID))
                {
                    m_dics.Remove(ele.ID);
                }

                m_dics.Add(ele.ID, ele);
            }
        }

        /// <summary>
        /// Null or unknown elements are ignored, so Dispose is called only on elements this cache
        /// actually held.
        /// </summary>
        public void Remove(IElement ele)
        {
            if (ele != null && m_dics.ContainsKey(ele.ID))
            {
                m_dics.Remove(ele.ID);
                ele.Dispose();
            }
        }
        

        public List<IElement> GetAllElements()
        {
            return m_dics.Values.ToList();
        }

        /// <summary>
        /// Filters by runtime type, so T may be an interface or a class; the order follows the
        /// dictionary's enumeration.
        /// </summary>
        public List<T> GetAllElements<T>()
        {
            List<T> eleList = new List<T>();
            foreach (var ele in GetAllElements())
            {
                if (ele is T combEle)
                    eleList.Add(combEle);
            }

            return eleList;
        }

        public IElement GetElement(string id)
        {
            if (!string.IsNullOrEmpty(id) && m_dics.ContainsKey(id))
            {
                return m_dics[id];
            }

            return null;
        }

        public void Clear(bool containCanvas)
        {
            if (containCanvas)
            {
                // GetAllElements returns a copied list, so removing entries inside the loop does
                // not break the enumeration of the dictionary.
                foreach (var ele in GetAllElements())
                {
                    Remove(ele);
                }
            }
            else
            {
                foreach (var ele in GetAllElements().Where(s => s.ID != "Canvas"))
                {
                    if (ele is ITextMeta textMeta)
                    {
                        // Text attached to the element with ID "Canvas" is left in place; only
                        // other text is removed.
                        if (textMeta.AttachID == "Canvas")
                        {
                            
                        }
                        else
                        {
                            Remove(ele);
                        }
                    }
                    else
                    {
                        Remove(ele);
                    }
                }
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException when oldID is absent; if newID is already taken, nothing
        /// changes.
        /// </summary>
        public void UpdateElementID(string oldID, string newID)
        {
            var ele = m_dics[oldID];
            if (ele != null && !m_dics.ContainsKey(newID))
            {
                m_dics.Add(newID, ele);
                m_dics.Remove(oldID);
            }
        }

    }

   
}
