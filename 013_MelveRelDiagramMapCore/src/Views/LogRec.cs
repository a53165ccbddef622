/*
 * Records diagram edits as a text log and replays such a log onto a Diagram. Each line is a
 * two-character tag followed by JSON: s+ for shape creation, l+ for line creation, p+ for a
 * property change, d+ for deletion, and cu and cr for undo and redo, which carry only the
 * command's CmdID. LogRecord, UndoRecord and RedoRecord flatten an AggregatedCommand into one line
 * per command. On replay, GetAllCommand parses every line into CommandOper entries first,
 * resolving cu/cr lines against entries already parsed, and LogLoad then plays those entries one
 * by one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection.Metadata;
using System.Threading.Tasks;
using Avalonia;
using Newtonsoft.Json;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Core;
using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.Core.Views
{
    /// <summary>
    /// Built with either a writer for recording or a reader for replay; the other stream stays
    /// null, so writes do nothing and parsing returns an empty list.
    /// </summary>
    public class LogRec
    {
        private StreamWriter m_sw;
        private StreamReader m_sr;

        private List<ICommand> m_commands = new List<ICommand>();
        public LogRec(StreamWriter sw)
        {
            m_sw = sw;
        }
        public LogRec(StreamReader sr)
        {
            m_sr = sr;
        }

        /// <summary>
        /// Dispatches on the concrete command type; a command of any type not tested here writes
        /// nothing.
        /// </summary>
        public void LogRecord(ICommand cmd)
        {
            PropertyCommand pc = cmd as PropertyCommand;
            if (pc != null)
            {
                RecordCmd(pc);
                return;
            }
            PropertySetCommand psc = cmd as PropertySetCommand;
            if (psc != null)
            {
                RecordCmd(psc);
                return;
            }
            DeleteCommand dc = cmd as DeleteCommand;
            if (dc != null)
            {
                RecordCmd(dc);
                return;
            }
            CreateShapeCommand csc = cmd as CreateShapeCommand;
            if (csc != null)
            {
                RecordCmd(csc);
                return;
            }
            CreateLineCommand clc = cmd as CreateLineCommand;
            if (clc != null)
            {
                RecordCmd(clc);
                return;
            }
            CreateTextCommand ctc = cmd as CreateTextCommand;
            if (ctc != null)
            {
                RecordCmd(ctc);
                return;
            }

            // An aggregate is flattened: its children are logged in order, recursively, and no
            // line is written for the aggregate itself.
            AggregatedCommand ac = cmd as AggregatedCommand;
            if (ac != null)
            {
                foreach (ICommand ac1 in ac.Commands)
                {
                    LogRecord(ac1);
                }
            }

        }
        private void RecordCmd(PropertyCommand pyCmd)
        {
            // OwnerName records which sub-object owns the property, so that GetObjectByOwnerName
            // can find the same sub-object on replay.
            PropertyRecord record = new PropertyRecord()
            {
                Description = pyCmd.Description,
                DgmID = pyCmd.Diagram?.DiagramID,
                OwnerName = GetOwnerName(pyCmd.Element, pyCmd.Owner),
                EleID = pyCmd.Element.ID,
                OldValue = pyCmd.OldValue,
                NewValue = pyCmd.NewValue,
                PropertyName = pyCmd.PropertyName,
                CmdID = pyCmd.CmdID
            };
            string str = "p+" + JsonConvert.SerializeObject(record);
            m_sw?.WriteLine(str);
        }
        /// <summary>
        /// Maps the property owner to a name that GetObjectByOwnerName reverses; any other owner,
        /// such as the element itself, yields null, and OperCommand_p_add skips records whose
        /// OwnerName is null.
        /// </summary>
        private string GetOwnerName(IElement ele, object owner)
        {
            string ownerName = null;
            IEndPoint ep = owner as IEndPoint;
            if (ep != null)
            {
                ownerName = ep.IsInput ? "Start" : "End";
            }
            else if (owner is Stereotype)
            {
                ownerName = "Stereotype";
            }
            else if (owner is LinePattern)
            {
                ownerName = "Border";
            }
            else if (owner is FillPattern)
            {
                ownerName = "Fill";
            }
            else if (owner is FontPattern)
            {
                // A FontPattern owner is told apart by whether it is the element's stereotype font
                // or the element's own font.
                if (ele.Stereotype.FontPattern == owner)
                    ownerName = "Stereotype.Font";
                else
                    ownerName = "Font";
            }
            return ownerName;
        }
        private void RecordCmd(PropertySetCommand pyCmd)
        {
            // PropertyNames, OldValues and NewValues are read as parallel arrays; one p+ line is
            // written per property, and all of them share the command's CmdID.
            for (int i = 0; i < pyCmd.PropertyNames.Length; i++)
            {
                PropertyRecord record = new PropertyRecord()
                {
                    Description = pyCmd.Description,
                    DgmID = pyCmd.Diagram?.DiagramID,
                    OwnerName = GetOwnerName(pyCmd.Element, pyCmd.Owner),
                    EleID = pyCmd.Element.ID,
                    OldValue = pyCmd.OldValues[i],
                    NewValue = pyCmd.NewValues[i],
                    PropertyName = pyCmd.PropertyNames[i],
                    CmdID = pyCmd.CmdID
                };
                string str = "p+" + JsonConvert.SerializeObject(record);
                m_sw?.WriteLine(str);
            }
        }
        /// <summary>
        /// Only the IDs of all affected elements are stored; replay looks each one up in the
        /// diagram again.
        /// </summary>
        private void RecordCmd(DeleteCommand delCmd)
        {
            DeleteRecord record = new DeleteRecord()
            {
                Ids = delCmd.AllElems.Select(s => s.ID).ToArray()
            };
            record.CmdID = delCmd.CmdID;
            string str = "d+" + JsonConvert.SerializeObject(record);
            m_sw?.WriteLine(str);
        }
        private void RecordCmd(CreateShapeCommand createShapeCmd)
        {
            ShapeCreatingParam param = createShapeCmd.Param;
            param.CmdID = createShapeCmd.CmdID;
            // When exactly two elements were created, their IDs are written into the param as ID
            // and MainTextID; OperCommand_s_add later passes this param to a new
            // CreateShapeCommand.
            if (createShapeCmd.NewElems.Length == 2)
            {
                param.ID = createShapeCmd.NewElems[0].ID;
                param.MainTextID = createShapeCmd.NewElems[1].ID;
            }
            string str = "s+" + JsonConvert.SerializeObject(param);
            m_sw?.WriteLine(str);
        }
        private void RecordCmd(CreateLineCommand createLineCmd)
        {
            LineCreatingParam param = createLineCmd.Param;
            param.CmdID = createLineCmd.CmdID;
            string str = "l+" + JsonConvert.SerializeObject(param);
            m_sw?.WriteLine(str);
        }
        private void RecordCmd(CreateTextCommand createTextCmd)
        {
        }
        /// <summary>
        /// Children of an aggregate are written in reverse order, the order in which they are
        /// undone; each leaf writes only its CmdID under the cu tag.
        /// </summary>
        public void UndoRecord(ICommand cmd)
        {
            if (cmd is AggregatedCommand aggCmd)
            {
                for (int i = aggCmd.Commands.Count - 1; i >= 0; i--)
                {
                    UndoRecord(aggCmd.Commands[i]);
                }
                return;
            }
            RedoUndoRecord record = new RedoUndoRecord()
            {
                CmdID = cmd.CmdID
            };
            string str = "cu" + JsonConvert.SerializeObject(record);
            m_sw?.WriteLine(str);
        }
        /// <summary>
        /// Mirrors UndoRecord, but walks the children forwards and tags each line cr.
        /// </summary>
        public void RedoRecord(ICommand cmd)
        {
            if (cmd is AggregatedCommand aggCmd)
            {
                foreach (ICommand ic in aggCmd.Commands)
                {
                    RedoRecord(ic);
                }
                return;
            }
            RedoUndoRecord record = new RedoUndoRecord()
            {
                CmdID = cmd.CmdID
            };
            string str = "cr" + JsonConvert.SerializeObject(record);
            m_sw?.WriteLine(str);
        }
        /// <summary>
        /// Declared async void, so callers cannot await playback. The whole log is parsed before
        /// any command runs; each entry is then applied, the diagram is invalidated, and playback
        /// pauses 500 ms, so 10 entries take about 5 seconds.
        /// </summary>
        public async void LogLoad(Diagram dgm)
        {
            List<CommandOper> cmds = GetAllCommand(dgm);
            foreach (CommandOper cmd in cmds)
            {
                if (cmd.Command != null)
                {
                    // Do and Redo both call Execute; Undo calls Revert on the same command
                    // instance that the earlier entry created.
                    if (cmd.CommandType == CommandType.Do)
                        cmd.Command.Execute();
                    else if (cmd.CommandType == CommandType.Undo)
                        cmd.Command.Revert();
                    else if (cmd.CommandType == CommandType.Redo)
                        cmd.Command.Execute();

                    dgm.Invalidate();
                    await Task.Delay(500);
                }
            }
        }
        private List<CommandOper> GetAllCommand(Diagram dgm)
        {
            List<CommandOper> cmds = new List<CommandOper>();
            if (m_sr == null)
                return cmds;
            string lineStr;
            // Reads until the end of the stream or the first blank or whitespace-only line, which
            // ends the loop so later lines are never read; lines with an unknown tag add nothing.
            do
            {
                CommandOper cmd = null;
                lineStr = m_sr.ReadLine();
                if (lineStr != null && lineStr.Trim().Length > 0)
                {
                    // A non-blank line shorter than two characters makes Substring throw.
                    string strContent = lineStr.Substring(2);
                    string typeStr = lineStr.Substring(0, 2);
                    switch (typeStr)
                    {
                        case "s+":
                            cmd = OperCommand_s_add(dgm, strContent);
                            break;
                        case "l+":
                            cmd = OperCommand_l_add(dgm, strContent);
                            break;
                        case "p+":
                            cmd = OperCommand_p_add(dgm, strContent);
                            break;
                        case "d+":
                            cmd = OperCommand_d_add(dgm, strContent);
                            break;
                        case "cu":
                            cmd = OperCommand_undo(dgm, strContent, cmds);
                            break;
                        case "cr":
                            cmd = OperCommand_redo(dgm, strContent, cmds);
                            break;
                    }
                }
                if (cmd != null)
                    cmds.Add(cmd);
            } while (lineStr != null && lineStr.Trim() != "");
            // The reader is closed after this pass, so a second call would read from a closed
            // reader.
            m_sr.Close();
            return cmds;
        }
        private CommandOper OperCommand_s_add(Diagram dgm, string str)
        {
            ShapeCreatingParam param = JsonConvert.DeserializeObject<ShapeCreatingParam>(str);
            if (param != null)
                return new CommandOper(new CreateShapeCommand(dgm, param), CommandType.Do);
            return null;
        }
        private CommandOper OperCommand_l_add(Diagram dgm, string str)
        {
            LineCreatingParam param = JsonConvert.DeserializeObject<LineCreatingParam>(str);
            if (param != null)
                return new CommandOper(new CreateLineCommand(dgm, param), CommandType.Do);
            return null;
        }
        private CommandOper OperCommand_p_add(Diagram dgm, string str)
        {
            PropertyRecord record = JsonConvert.DeserializeObject<PropertyRecord>(str);
            if (record != null && record.EleID != null)
            {
                // The element is looked up while the log is being parsed, before LogLoad executes
                // any parsed command. A record whose element, OwnerName, PropertyName or NewValue
                // is missing yields no entry.
                IElement ele = dgm.GetElement(record.EleID);
                if (ele != null && record.OwnerName != null && record.PropertyName != null && record.NewValue != null)
                {
                    object owner = GetObjectByOwnerName(ele, record.OwnerName);
                    // The logged NewValue is converted according to the property name before it is
                    // handed to a new PropertyCommand.
                    object value = ConvertObjectByPropertyName(record.PropertyName, record.NewValue);
                    return new CommandOper(new PropertyCommand(ele, owner, record.PropertyName, value), CommandType.Do);
                }
            }
            return null;
        }
        private CommandOper OperCommand_d_add(Diagram dgm, string str)
        {
            DeleteRecord record = JsonConvert.DeserializeObject<DeleteRecord>(str);
            if (record == null || record.Ids == null)
                return null;
            List<IElement> ids = new List<IElement>();
            // IDs not found in the diagram are dropped; a DeleteCommand is still returned even if
            // none are found.
            foreach (string id in record.Ids)
            {
                IElement ele = dgm.GetElement(id);
                if (ele != null)
                    ids.Add(ele);
            }
            return new CommandOper(new DeleteCommand(dgm, false, ids.ToArray()), CommandType.Do);
        }
        private CommandOper OperCommand_undo(Diagram dgm, string str, List<CommandOper> list)
        {
            RedoUndoRecord param = JsonConvert.DeserializeObject<RedoUndoRecord>(str);
            if (param != null)
            {
                // Resolves to the earliest already-parsed entry with the same CmdID, so a cu line
                // that comes before the command's own line yields nothing; the undo entry reuses
                // that command object rather than creating a new one.
                CommandOper cmd = list.FirstOrDefault(s => s.Command?.CmdID == param.CmdID);
                if (cmd != null)
                {
                    ICommand cc = cmd.Command;
                    if (cc != null)
                    {
                        return new CommandOper(cc, CommandType.Undo);
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Uses the same lookup as OperCommand_undo and tags the reused command as a redo.
        /// </summary>
        private CommandOper OperCommand_redo(Diagram dgm, string str, List<CommandOper> list)
        {
            RedoUndoRecord param = JsonConvert.DeserializeObject<RedoUndoRecord>(str);
            if (param != null)
            {
                CommandOper cmd = list.FirstOrDefault(s => s.Command?.CmdID == param.CmdID);
                if (cmd != null)
                {
                    ICommand cc = cmd.Command;
                    if (cc != null)
                    {
                        return new CommandOper(cc, CommandType.Redo);
                    }
                }
            }
            return null;
        }
        public async Task DelayAsync(int ms)
        {
            await Task.Delay(ms);
        }
        /// <summary>
        /// Queues Invalidate on the Avalonia UI thread and completes once that call has run.
        /// </summary>
        public async Task RefreshAsync(Diagram dgm)
        {
            await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
            {
                dgm.Invalidate();
            });
        }

        /// <summary>
        /// Reverses GetOwnerName: Start and End select a line's endpoints, and Border selects a
        /// line's LinePattern or a shape's BorderPattern. An unknown name, or a name that does not
        /// fit the element's type, falls back to the element itself.
        /// </summary>
        private object GetObjectByOwnerName(IElement ele, string ownerName)
        {
            if (ownerName == "Start")
            {
                if (ele is ILine lin)
                    return lin.Start;
            }
            else if (ownerName == "End")
            {
                if (ele is ILine lin)
                    return lin.End;
            }
            else if (ownerName == "Stereotype")
            {
                return ele.Stereotype;
            }
            else if (ownerName == "Border")
            {
                if (ele is ILine lin)
                    return lin.LinePattern;
                if (ele is IShape shape)
                    return shape.BorderPattern;
            }
            else if (ownerName == "Fill")
            {
                if (ele is IShape shape)
                    return shape.FillPattern;
            }
            else if (ownerName == "Font")
            {
                if (ele is ITextMeta tm)
                    return tm.FontPattern;
            }
            else if (ownerName == "Stereotype.Font")
            {
                return ele.Stereotype.FontPattern;
            }
            return ele;
        }
        /// <summary>
        /// For Points, the value's string form is parsed as a Point[]; for any property name
        /// containing Color, it is parsed as an Avalonia Color; all other values pass through
        /// unchanged.
        /// </summary>
        private object ConvertObjectByPropertyName(string propertyName, object value)
        {
            if (propertyName == "Points")
            {
                Point[] points = JsonConvert.DeserializeObject<Point[]>(value.ToString());
                return points;
            }
            if (propertyName.Contains("Color"))
            {
                Avalonia.Media.Color color = JsonConvert.DeserializeObject<Avalonia.Media.Color>(value.ToString());
                return color;
            }
            return value;
        }
    }
}
