/*
 * Reads and writes either the text or one attribute of a single node in an XML file, with the node
 * chosen by an XPath expression. Each Try method loads the file afresh and selects the first
 * matching node. It reports failure through a false result and an error message instead of
 * throwing. The writing methods save the whole document back to the same path. The plain Get and
 * Set methods wrap the Try methods and drop the error text. All Try methods share one static lock,
 * so within this process their file accesses run one at a time.
 */
using System;
using System.Xml;

namespace BelreVan.ScriptExcute.Component
{
    /// <summary>
    ///     Xml文件操作相关类
    /// </summary>
    public sealed class XmlCore
    {
        /// <summary>
        /// This lock object is shared by every reading and writing method. It serialises the load,
        /// modify and save sequence, so two writers in this process cannot overwrite each other's
        /// changes.
        /// </summary>
        private static object obj = new object();

        #region 获取

        /// <summary>
        ///     获取节点值
        /// </summary>
        /// <param name="filePathName">Xml文件路径名称</param>
        /// <param name="xSingleNodePath">XPath样式的单节点Xml路径（例：根节点/子节点）</param>
        /// <param name="value">节点值</param>
        /// <param name="errInfo">错误信息</param>
        /// <returns>True -- 获取成功；False -- 获取失败</returns>
        public static bool TryGetNodeValue(string filePathName, string xSingleNodePath, out string value,
            out string errInfo)
        {
            // This stays false unless a node is found, so every error path returns false.
            bool blnRes = false;
            lock (obj)
            {
                // Both outputs start as null. On success errInfo stays null, and on failure value
                // stays null.
                value = null;
                errInfo = null;
                try
                {
                    var xmlDoc = new XmlDocument();
                    // The file is loaded before the path is checked. A missing or malformed file
                    // therefore reports its load error even when the path is empty.
                    xmlDoc.Load(filePathName);
                    if (string.IsNullOrEmpty(xSingleNodePath))
                    {
                        errInfo = "xSingleNodePath不能为空";
                    }
                    else
                    {
                        // SelectSingleNode returns only the first match, so root/item on a file
                        // with three item nodes yields the first one. An invalid XPath throws, and
                        // the catch block reports it through errInfo.
                        XmlNode xn = xmlDoc.SelectSingleNode(xSingleNodePath);
                        if (xn != null)
                        {
                            // InnerText joins the text of all descendants. For a node with child
                            // elements, the value is their concatenated text and not their markup.
                            value = xn.InnerText;
                            blnRes = true;
                        }
                        else
                        {
                            errInfo = xSingleNodePath + "节点未找到";
                        }
                    }
                }
                catch (Exception e)
                {
                    // Load errors, XPath errors and any other exceptions become the error text,
                    // and the method returns false.
                    errInfo = e.Message;
                }
            }
            return blnRes;
        }

        /// <summary>
        ///     获取节点属性值
        /// </summary>
        /// <param name="filePathName">Xml文件路径名称</param>
        /// <param name="xSingleNodePath">XPath样式的单节点Xml路径（例：根节点/子节点）</param>
        /// <param name="attName">属性名称</param>
        /// <param name="value">节点属性值</param>
        /// <param name="errInfo">错误信息</param>
        /// <returns>True -- 获取成功；False -- 获取失败</returns>
        public static bool TryGetNodeAttributeValue(string filePathName, string xSingleNodePath, string attName,
            out string value, out string errInfo)
        {
            bool blnRes = false;
            lock (obj)
            {
                value = null;
                errInfo = null;
                try
                {
                    var xmlDoc = new XmlDocument();
                    xmlDoc.Load(filePathName);
                    if (string.IsNullOrEmpty(xSingleNodePath))
                    {
                        errInfo = "xSingleNodePath不能为空";
                    }
                    else
                    {
                        XmlNode xn = xmlDoc.SelectSingleNode(xSingleNodePath);
                        if (xn != null)
                        {
                            // The attribute is looked up by its exact name. If the XPath selects a
                            // node without an attribute collection, such as a text node, this line
                            // throws and the error ends up in errInfo.
                            XmlAttribute xa = xn.Attributes[attName];
                            if (xa != null)
                            {
                                value = xa.Value;
                                blnRes = true;
                            }
                            else
                            {
                                // A node without the named attribute produces this message rather
                                // than an exception.
                                errInfo = xSingleNodePath + "节点的" + attName + "属性未找到";
                            }
                        }
                        else
                        {
                            errInfo = xSingleNodePath + "节点未找到";
                        }
                    }
                }
                catch (Exception e)
                {
                    errInfo = e.Message;
                }
            }
            return blnRes;
        }

        /// <summary>
        ///     获取节点值
        /// </summary>
        /// <param name="filePathName">Xml文件路径名称</param>
        /// <param name="xSingleNodePath">XPath样式的单节点Xml路径（例：根节点/子节点）</param>
        /// <returns>返回节点值或者NULL</returns>
        public static string GetNodeValue(string filePathName, string xSingleNodePath)
        {
            string value;
            string err;
            // Every failure returns null, so a missing node cannot be told apart from an empty
            // path or a load error. An existing empty node returns an empty string.
            if (TryGetNodeValue(filePathName, xSingleNodePath, out value, out err))
                return value;
            return null;
        }

        /// <summary>
        ///     获取节点属性值
        /// </summary>
        /// <param name="filePathName">Xml文件路径名称</param>
        /// <param name="xSingleNodePath">XPath样式的单节点Xml路径（例：根节点/子节点）</param>
        /// <param name="attName">属性名称</param>
        /// <returns>返回节点属性值或者NULL</returns>
        public static string GetNodeAttributeValue(string filePathName, string xSingleNodePath, string attName)
        {
            string value;
            string err;
            // As with GetNodeValue, null covers every failure, and the error text is dropped.
            if (TryGetNodeAttributeValue(filePathName, xSingleNodePath, attName, out value, out err))
                return value;
            return null;
        }

        #endregion 获取

        #region 设置

        /// <summary>
        ///     设置节点值
        /// </summary>
        /// <param name="filePathName">Xml文件路径名称</param>
        /// <param name="xSingleNodePath">XPath样式的单节点Xml路径（例：根节点/子节点）</param>
        /// <param name="value">节点值</param>
        public static void SetNodeValue(string filePathName, string xSingleNodePath, string value)
        {
            string err;
            // The success flag and the error text are discarded. A missing file or node leaves the
            // file unchanged and gives the caller no signal.
            TrySetNodeValue(filePathName, xSingleNodePath, value, out err);
        }

        /// <summary>
        ///     设置节点属性值
        /// </summary>
        /// <param name="filePathName">Xml文件路径名称</param>
        /// <param name="xSingleNodePath">XPath样式的单节点Xml路径（例：根节点/子节点）</param>
        /// <param name="attName">属性名称</param>
        /// <param name="value">节点属性值</param>
        public static void SetNodeAttributeValue(string filePathName, string xSingleNodePath, string attName,
            string value)
        {
            string err;
            // As with SetNodeValue, failures are silent, and the file is only written when both
            // the node and the attribute exist.
            TrySetNodeAttributeValue(filePathName, xSingleNodePath, attName, value, out err);
        }

        /// <summary>
        ///     设置节点值
        /// </summary>
        /// <param name="filePathName">Xml文件路径名称</param>
        /// <param name="xSingleNodePath">XPath样式的单节点Xml路径（例：根节点/子节点）</param>
        /// <param name="value">节点值</param>
        /// <param name="errInfo">错误信息</param>
        /// <returns>True -- 设置成功；False -- 设置失败</returns>
        public static bool TrySetNodeValue(string filePathName, string xSingleNodePath, string value, out string errInfo)
        {
            bool blnRes = false;
            lock (obj)
            {
                errInfo = null;
                try
                {
                    // The document is reloaded inside the lock just before editing, so the save
                    // keeps changes written earlier through this class.
                    var xmlDoc = new XmlDocument();
                    xmlDoc.Load(filePathName);
                    if (string.IsNullOrEmpty(xSingleNodePath))
                    {
                        errInfo = "xSingleNodePath不能为空";
                    }
                    else
                    {
                        XmlNode xn = xmlDoc.SelectSingleNode(xSingleNodePath);
                        if (xn != null)
                        {
                            // Setting InnerText replaces all child nodes of the target with a
                            // single text node, so any child elements are removed.
                            xn.InnerText = value;
                            // Save rewrites the whole file at the same path. It runs only when the
                            // node exists, so a failed lookup never touches the file.
                            xmlDoc.Save(filePathName);
                            blnRes = true;
                        }
                        else
                        {
                            errInfo = xSingleNodePath + "节点未找到";
                        }
                    }
                }
                catch (Exception e)
                {
                    // Errors from Save, such as a read-only file, also end up here. blnRes stays
                    // false because it is set only after the save succeeds.
                    errInfo = e.Message;
                }
            }
            return blnRes;
        }

        /// <summary>
        ///     设置节点属性值
        /// </summary>
        /// <param name="filePathName">Xml文件路径名称</param>
        /// <param name="xSingleNodePath">XPath样式的单节点Xml路径（例：根节点/子节点）</param>
        /// <param name="attName">属性名称</param>
        /// <param name="value">节点属性值</param>
        /// <param name="errInfo">错误信息</param>
        /// <returns>True -- 设置成功；False -- 设置失败</returns>
        public static bool TrySetNodeAttributeValue(string filePathName, string xSingleNodePath, string attName,
            string value, out string errInfo)
        {
            bool blnRes = false;
            lock (obj)
            {
                errInfo = null;
                try
                {
                    var xmlDoc = new XmlDocument();
                    xmlDoc.Load(filePathName);
                    if (string.IsNullOrEmpty(xSingleNodePath))
                    {
                        errInfo = "xSingleNodePath不能为空";
                    }
                    else
                    {
                        XmlNode xn = xmlDoc.SelectSingleNode(xSingleNodePath);
                        if (xn != null)
                        {
                            // Only an existing attribute is changed. A missing attribute is
                            // reported and never created.
                            XmlAttribute xa = xn.Attributes[attName];
                            if (xa != null)
                            {
                                xa.Value = value;
                                // The file is written only after the attribute value has been
                                // replaced in memory, and blnRes becomes true only if that write
                                // succeeds.
                                xmlDoc.Save(filePathName);
                                blnRes = true;
                            }
                            else
                            {
                                errInfo = xSingleNodePath + "节点的" + attName + "属性未找到";
                            }
                        }
                        else
                        {
                            errInfo = xSingleNodePath + "节点未找到";
                        }
                    }
                }
                catch (Exception e)
                {
                    // Load, XPath, attribute lookup and save errors all become the error text
                    // here.
                    errInfo = e.Message;
                }
            }
            return blnRes;
        }

        #endregion 设置
    }
}
