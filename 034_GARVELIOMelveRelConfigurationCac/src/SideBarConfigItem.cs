/*
 * Groups the diagram objects shown under one side bar node with that node's id and name; nothing
 * here creates the list, so it stays null until a caller assigns it.
 */
using MelveRel.AppFrame.Interface;
using System;
using System.Collections.Generic;

namespace GARVELIO.MelveRel.ConfigurationCache
{
    public class SideBarConfigItem
    {
        #region PublicProperty

        /// <summary>
        /// SideBar中元素所在的节点ID
        /// </summary>
        public String SideBarId
        { get; set; }

        /// <summary>
        /// SideBar中元素所在的节点名称
        /// </summary>
        public String SideBarName
        { get; set; }

        /// <summary>
        /// SideBar中的元素集合
        /// </summary>
        public List<DiagramObject> DiagramObjects
        { get; set; }
        #endregion
    }


}
