/*
 * Holds the value changes of one recorded step in two orders: insertion order for replaying and
 * reversed order for undoing. Add fills both lists, skipping null, and each property returns a new
 * array, so callers cannot alter the stored lists.
 */
using MelveRel.AppFrame.Interface;

namespace MelveRel.AppFrame.Core
{
    /// <summary>
    /// 记录器
    /// </summary>
    [Serializable]
    public sealed class Recorder
    {
        /// <summary>
        /// 记录内容栈 
        /// </summary>
        private List<ValueChangedEventArgs> lst;

        /// <summary>
        /// 记录内容栈 
        /// </summary>
        private List<ValueChangedEventArgs> reverselst;
       
        /// <summary>
        /// 构造函数
        /// </summary>
        public Recorder()
        {
            lst = new List<ValueChangedEventArgs>();
            reverselst = new List<ValueChangedEventArgs>();
        }

        /// <summary>
        /// 添加记录
        /// </summary>
        /// <param name="value"></param>
        public void Add(ValueChangedEventArgs value)
        {
            if (value != null)
            {
                lst.Add(value);
                // Inserting at the front keeps this list the exact reverse of lst, so undo walks
                // changes newest first; each Insert(0) shifts every existing element.
                reverselst.Insert(0,value);
            }
        }




        /// <summary>
        /// 重做
        /// </summary>
        public ValueChangedEventArgs[] RedoArgs
        {
            get
            {
                return lst.ToArray();
            }
        }


        public ValueChangedEventArgs[] UndoArgs
        {
            get
            {
                return reverselst.ToArray();
            }
        }


    }
}
