/*
 * Undo and redo over recorded value changes. Record takes each change, and the ExcuteAction and
 * UndoAction delegates are the hooks that reapply or revert one change.
 */
using System;

namespace MelveRel.AppFrame.Interface
{
    public interface IRecordService
    {
        void Start();

        void Stop();

        void Redo();

        void Undo();

        void Clear();

        void Record(ValueChangedEventArgs value);

        Action<ValueChangedEventArgs> ExcuteAction { get; set; }
        Action<ValueChangedEventArgs> UndoAction { get; set; }
    }
}
