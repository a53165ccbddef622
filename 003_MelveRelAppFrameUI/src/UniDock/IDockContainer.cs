/*
 * Dock-based counterpart of ITabbedContainer with the same find, activate and remove members over
 * IBaseChildItem. Here both FindAllBaseChildForm overloads return a List, and adding takes a group
 * ID and show flag instead of a bool.
 */
using System;
using System.Collections.Generic;
using MelveRel.AppFrame.UI.Interface;

namespace MelveRel.AppFrame.UI.UniDock
{
    public interface IDockContainer
    {
        IBaseChildItem CreateNew(Type type);

        List<IBaseChildItem> FindAllBaseChildForm();

        List<IBaseChildItem> FindAllBaseChildForm(Type type);

        IBaseChildItem FindBaseChildForm(string id);

        IBaseChildItem GetActivatedForm();

        /// <summary>
        /// Parameters and defaults line up with IBaseChildItem.ShowMe(newGroupId, isShow).
        /// </summary>
        void AddBaseChildForm(IBaseChildItem frm, string newGroupId = "", bool isShow = true);

        void RemoveBaseChildForm(IBaseChildItem frm);

        void RemoveAllExcept(IBaseChildItem frm);

        bool IsExist(string id);

        void ActivatedChildForm(IBaseChildItem frm, bool inNewGroup = false);

        void RemoveAll();

        void UpdateFormText(IBaseChildItem frm);

        /// <summary>
        /// 设置子窗体状态
        /// </summary>
        void SetChildFormsState(bool allowClose, params string[] ids);
    }
}
