/*
 * Holds the label, name and line-style text for a panel that edits either an operation or a
 * parameter. Setting IsParameter switches the label text and hides the extra controls for
 * parameters, and each OperationName assignment is passed on to the OperationNameChanged callback.
 */
using System;
using ReactiveUI;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Interface;

namespace GARVELIO.MelveRel.PubControl.DependencyCriteria.CriteriaViewModel
{
    /// <summary>
    /// 操作名称和样式 视图模型
    /// </summary>
    public class UcOperationNameAndStyleViewModel: ViewModelBase
    {
        #region 字段
        /// <summary>
        /// Invoked with the new name on every OperationName assignment, even an unchanged one; may
        /// be null.
        /// </summary>
        public Action<string> OperationNameChanged;
        public Action<DataStyleEntity> StyleDataChanged;
        string _BlockCaption;
        string _OperationName;
        string _LineStyleName;
        bool _IsVisibleControl;
        bool _IsParameter;
        DataStyleEntity _Style;
        #endregion

        #region 属性
        public string BlockCaption
        { 
            get { return _BlockCaption; } 
            set { this.RaiseAndSetIfChanged(ref _BlockCaption, value); }
        }
        public string OperationName
        {
            get { return _OperationName; }
            set { 
                this.RaiseAndSetIfChanged(ref _OperationName, value);
                // Runs after the notification regardless of whether the value actually changed.
                txt_OperName_EditValueChanged(value);
            }
        }
        public string LineStyleName
        {
            get { return _LineStyleName; }
            set { this.RaiseAndSetIfChanged(ref _LineStyleName, value); }
        }
        public bool IsVisibleControl
        {
            get { return _IsVisibleControl; }
            set { this.RaiseAndSetIfChanged(ref _IsVisibleControl, value); }
        }

        /// <summary>
        /// Write-only switch: true shows the parameter label and hides the extra controls, false
        /// shows the operation label and the controls.
        /// </summary>
        public bool IsParameter
        {
            set {
                _IsParameter = value;
                if(value)
                {
                    BlockCaption = "参数名称:";
                }
                else
                {
                    BlockCaption = "操作名称:";
                }
                IsVisibleControl = !value;
            }
        }

        /// <summary>
        /// Plain property without change notification, so bound views are not told when it is
        /// replaced.
        /// </summary>
        public DataStyleEntity Style
        {
            get { return _Style; }
            set { _Style = value; }
        }
        #endregion

        #region 构造函数
        /// <summary>
        /// Starts in operation mode with the default line style name, the same state as IsParameter
        /// set to false.
        /// </summary>
        public UcOperationNameAndStyleViewModel()
        { 
            IsVisibleControl = true;
            LineStyleName = "实线";
            BlockCaption = "操作名称:";
        }
        #endregion
        #region

        private void txt_OperName_EditValueChanged(string newValue)
        {
            if (OperationNameChanged != null)
            {
                OperationNameChanged(newValue);
            }
        }
        #endregion

    }
}
