/*
 * Carries one data operation: its DataOpertationTypes kind and the old and new data values, all
 * fixed at construction through private setters. Either value may be null, and nothing here checks
 * it against the operation kind.
 */
using System;
namespace MelveRel.AppFrame.Interface
{
    /// <summary>
    /// 数据操作事件
    /// </summary>
    [Serializable]
    public sealed class ValueChangedEventArgs : EventArgs
    {
        public ValueChangedEventArgs(DataOpertationTypes opertationType, object oldValue, object newValue)
        {
            OpertationType = opertationType;
            OldDataValue = oldValue;
            NewDataValue = newValue;
        }
        #region 属性
        public DataOpertationTypes OpertationType { get; private set; }
        public object OldDataValue { get; private set; }
        public object NewDataValue { get; private set; }
        #endregion

    }
}
