/*
 * Keeps a bounded history of undoable commands behind one lazily created instance with room for
 * 1,000,000 commands. Register appends a command without running it and discards any undone
 * commands; Undo moves the newest done command to the undone stack after calling its Undo, and
 * Redo moves it back after calling Execute. The two Get methods peek at the next command for each
 * direction without moving it.
 */
namespace MelveRel.AppFrame.Core
{
    [Serializable]
    public sealed class HistoryCommandPool
    {
        /// <summary>
        /// 撤销命令集合
        /// </summary>
        private Stack<AbstractHistoryCommand> undidStack;
        /// <summary>
        /// 最大命令数
        /// </summary>
        private int maxCommandCount;

        /// <summary>
        /// 重做命令集合
        /// </summary>
        private Deque<AbstractHistoryCommand> didDeque;

        /// <summary>
        /// 命令总数
        /// </summary>
        public int TotalCommandCount
        {
            get { return didDeque.Count; }
        }

        /// <summary>
        /// 撤销命令数
        /// </summary>
        public int UndidCommandCount
        {
            get { return undidStack.Count; }
        }

        /// <summary>
        /// 已完成命令数
        /// </summary>
        public int DidCommandCount
        {
            get { return didDeque.Count; }
        }    

        private static HistoryCommandPool _inst;
        private HistoryCommandPool(int maxCommandCount)
        {
            this.maxCommandCount = maxCommandCount;
            didDeque= new Deque<AbstractHistoryCommand>(maxCommandCount);
            undidStack = new Stack<AbstractHistoryCommand>();
        }

        /// <summary>
        /// 注册命令
        /// </summary>
        /// <param name="command"></param>
        public  void Register(AbstractHistoryCommand command)
        {
                // Clearing the undone stack first means a new command ends the redo branch. When
                // the done list is full the head is removed before the tail is added; with
                // capacity 3 and [A,B,C], registering D gives [B,C,D].
                this.undidStack.Clear();
                if (this.didDeque.Count == this.maxCommandCount)
                {
                    this.didDeque.RemoveHead();

                }
                this.didDeque.AddTail(command);
        }

        /// <summary>
        /// 撤销
        /// </summary>
        public void Undo()
        {
            // An empty history makes Undo a no-op, so callers need not check counts first.
            if (this.didDeque.Count == 0)
            {
                return;
            }

           // The command leaves the done list before its Undo runs, so if Undo throws it is not
           // pushed to the undone stack.
           AbstractHistoryCommand command= didDeque.RemoveTail();
                command.Undo();
                this.undidStack.Push(command);
        }

        /// <summary>
        /// 重做
        /// </summary>
        public void Redo()
        {
            if (this.undidStack.Count == 0)
            {
                return;
            }

            // Likewise the command is popped before Execute runs, so if Execute throws it is in
            // neither collection.
            AbstractHistoryCommand command = this.undidStack.Pop();
                command.Execute();
                this.didDeque.AddTail(command);
        }

        /// <summary>
        /// 获取最顶层的Undo命令
        /// </summary>
        /// <returns></returns>
        public AbstractHistoryCommand GetTopUndoCommand()
        {
            if (this.didDeque.Count > 0)
            {
                return this.didDeque.GetTail();
            }
            return null;
        }

        /// <summary>
        /// 获取最顶层的Redo命令
        /// </summary>
        /// <returns></returns>
        public AbstractHistoryCommand GetTopRedoCommand()
        {
            if (this.undidStack.Count > 0)
            {
                return this.undidStack.Peek();
            }
            return null;
        }

        /// <summary>
        /// 接口实现
        /// </summary>
        /// <returns></returns>
        public static HistoryCommandPool Single()
        {
            // Created on first call and kept for the process; Clear resets its contents rather
            // than replacing it.
            if (_inst == null)
            {
                _inst = new HistoryCommandPool(1000000);
            }
            return _inst;
        }

        /// <summary>
        /// 重置
        /// </summary>
        public void Clear()
        {
            this.undidStack.Clear();
            this.didDeque.Clear();
        }
    }
}
