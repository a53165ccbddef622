/*
 * Contract for a container that creates, finds, adds, activates, removes and retitles
 * IBaseChildItem views, looked up by ID string and optionally placed in a new group.
 */
using System;
using System.Collections.Generic;

namespace MelveRel.AppFrame.UI.Interface
{
    public interface ITabbedContainer
    {
        IBaseChildItem CreateNew(Type type);

        /// <summary>
        /// The parameterless overload returns an array, while the Type overload returns a List.
        /// </summary>
        IBaseChildItem[] FindAllBaseChildForm();

        List<IBaseChildItem> FindAllBaseChildForm(Type type);

        IBaseChildItem FindBaseChildForm(string id);

        IBaseChildItem GetActivatedForm();

        void AddBaseChildForm(IBaseChildItem frm, bool inNewGroup = false);

        void AddBaseChildFormInNewGrougp(IBaseChildItem frm);

        void RemoveBaseChildForm(IBaseChildItem frm);

        void RemoveAllExcept(IBaseChildItem frm);

        bool IsExist(string id);

        void ActivatedChildForm(IBaseChildItem frm, bool inNewGroup = false);

        void RemoveAll();

        void UpdateFormText(IBaseChildItem frm);
    }
}
