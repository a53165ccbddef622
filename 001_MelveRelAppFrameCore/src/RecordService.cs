/*
 * Groups value changes into undoable steps and replays them through caller-supplied callbacks,
 * behind one lazily created instance. Between Start and Stop, Record buffers each change; Stop
 * packs the buffer into a Recorder and appends it to the done steps, at most 50 of them. Undo
 * takes the newest step, passes each change in reverse order to UndoAction and keeps the step for
 * Redo, which passes the changes in original order to ExcuteAction and returns the step.
 */
using MelveRel.AppFrame.Interface;
using System;

namespace MelveRel.AppFrame.Core
{
    public sealed class RecordService : IRecordService
    {
        private static IRecordService inst = null;

        /// <summary>
        /// 接口实现
        /// </summary>
        /// <returns></returns>
        public static IRecordService Single()
        {
            if(inst == null)
            {
                inst = new RecordService();
            }
            return inst;
        }
        /// <summary>
        /// 是否正在记录
        /// </summary>
        private bool isRecording = false;
        /// <summary>
        /// 最大步骤记录数
        /// </summary>
        private int MaxCount = 50;
        /// <summary>
        /// 记录步骤
        /// </summary>

        private List<ValueChangedEventArgs> lst = null;
        private Stack<Recorder> undoStack= null;
        private Deque<Recorder> redoDeque = null;
    

        /// <summary>
        /// 构造
        /// </summary>
        RecordService()
        {
            lst = new List<ValueChangedEventArgs>();
            undoStack = new Stack<Recorder>();
            redoDeque = new Deque<Recorder>(MaxCount);
        }


        /// <summary>
        /// Set by the caller through the interface; while either is null, Undo and Redo still move
        /// steps between collections but apply nothing.
        /// </summary>
        Action<ValueChangedEventArgs> IRecordService.ExcuteAction { get; 
            set;}
        Action<ValueChangedEventArgs> IRecordService.UndoAction { get; 
            set;}

        /// <summary>
        /// 清空
        /// </summary>
        void IRecordService.Clear()
        {
            // Clearing also ends any recording, discarding the buffered changes rather than
            // turning them into a step.
            isRecording = false;
            lst.Clear();
            undoStack.Clear();
            redoDeque.Clear();
        }

        /// <summary>
        /// 记录更改
        /// </summary>
        /// <param name="value"></param>
        void IRecordService.Record(ValueChangedEventArgs value)
        {
            
            // Changes reported while not recording are dropped, not queued.
            if (isRecording)
            {
                  lst.Add(value);
            }
           
        }

        /// <summary>
        /// 开始记录
        /// </summary>
        void IRecordService.Start()
        {
            if (!isRecording)
            {
                isRecording = true;              
            }
        }

        /// <summary>
        /// 暂停记录
        /// </summary>
        void IRecordService.Stop()
        {
            if (isRecording)
            {
                isRecording = false;
                // A Start/Stop pair with no changes records nothing and leaves both collections
                // untouched. Example: Start, Record a, Record b, Stop gives one step whose changes
                // undo as b, a and redo as a, b.
                if (lst.Count > 0)
                {
                    Recorder recorder = new Recorder();
                    foreach(var item in  lst.ToArray())
                    {
                        recorder.Add(item);
                    }
                    // When 50 steps are held the head is removed first, dropping the oldest step.
                    if (redoDeque.Count == MaxCount)
                    {
                        redoDeque.RemoveHead();

                    }
                    // A new step clears undoStack, so earlier undone steps are no longer
                    // available to Redo.
                    undoStack.Clear();
                    redoDeque.AddTail(recorder);
                    lst.Clear();
                }
            }
        }

        /// <summary>
        /// 撤销
        /// </summary>
        void IRecordService.Undo()
        {
            if (redoDeque.Count > 0)
            {
                var rd = redoDeque.RemoveTail();
                foreach(var item  in rd.UndoArgs)
                {
                    (this as IRecordService).UndoAction?.Invoke
                        (item);
                }

                undoStack.Push(rd);
            }
        }

        /// <summary>
        /// 重做
        /// </summary>
        void IRecordService.Redo()
        {
            if (undoStack.Count > 0)
            {
                var ud = undoStack.Pop();
                foreach (var item in ud.RedoArgs)
                {
                    (this as IRecordService).ExcuteAction?.
                        Invoke(item);
                }
                redoDeque.AddTail(ud);
            }
        }

    }
}
