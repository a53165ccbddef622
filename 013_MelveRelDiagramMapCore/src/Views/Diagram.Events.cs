using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Core;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;
using MelveRel.DiagramMap.Core.Model.Line;
using MelveRel.DiagramMap.Core.Model.Text;
using Legend = MelveRel.DiagramMap.Core.Model.Shape.Legend;
using SkiaSharp;
namespace MelveRel.DiagramMap.Core.Views
{
    public partial class Diagram : UserControl, IDiagram, IDiagramProperty, IDiagramFun, IDisposable
    {
        public event Action<ElementArgs> CreateEnd;
        public event Action<ElementArgs> DeletingElement;
        public event Action<ElementArgs> DeletedElement;
        public event Action<ElementArgs> ModifiedElement;
        public event Func<IElement, bool> AllowSelfAloneExist;
        public event Func<IElement, IElement, AttachType> AllowToAttach;
        public event Func<IShape, string, string, bool> AllowAttachIDChanged;
        public event Action<IShape, string, string> AttachIDChanged;
        public event Action<string> CreatingElementTypeChanged;
        public event Action<IElement[], bool?> SelectedElement;
        public event Action<IElement> DoubleClickedElement;

        public event Func<ITextMeta, bool> AllowMoveShapeTextMeta;
        public event Func<IElement[], PermissionType, bool> GetElementPermissionType;
        public event Func<string, bool> GetCreatePermissionType;

        public event Func<IElement, string, bool> NameChanging;
        public event Action<IElement> NameChanged;
        public event Action<IElement> TextChanged;
        public event Func<IElement, bool> GetEditType;
        public event Func<ConnectingLineEventArgs, bool> AllowConnLine;
        public event Func<string, bool> AllowCreateAloneLine;
        public event Action OperStartNotfiy;
        public event Action<TriggerBusinessOperType> OperEndNotfiy;
        public event Action<IElement, Point> ClickClassLeftMark;
        public event Action<IElement, Point> ClickedClassRightMark;
        public event Action<IElement, object> AddCompartmentDefaultValue;
        public event Action<IElement, Point> ClickedGotoMark;
        public event Action DiagramParamChanged;
        public event Action LoadDiagramCompleted;
        public event Func<ILine, LineAcessType> GetLineAcessType;
        public event Action<InsertInfo> StoreInsertInfoToBusiness;
        public event Func<InsertInfo, bool> AllowDropShapeToLine;
        public event Func<InsertInfo, InsertType> GetShapeInsertType;
        public event Func<IElement, IDataObject, bool> AllowDragDropData;
        public event Action<DragDragMsg> DragDropData;
        public event Action<DragEventArgs> DragEnterData;
        public event Func<string, string> GetElementImageFile;
        public event Action<IElement[]> ModifySeqElement;
        public event Action<MouseNotifyType> NotifyMouseOperToBusiness;
        public event Action<double> ZoomChanged;
        public event Action<ICommand> CommandTrigger;
        public event Func<IElement, bool> AddElemWhenMerge;
        public event Func<IElement, bool> DeletedElemWhenMerge;
        public event Action<IEndPoint, IElement> LineEndPointChanged;
        public event Action<string, ImageSummary, bool> OverviewImageTypeChanged;
        public event Func<string, IImage> GetTableOrMatrix;
        public event Func<string, bool> GetRepresentType;
        public event Func<string, IElement[]> GetAllElements;
        public event Func<Size> GetVisibleSize;
        public event Action<IElement, ILine, Point, bool> TempLineTargetClicked;
        public event Func<string, string> GetTableFieldValue;
        public event Func<IElement, string[], string[]> GetStereotypeConversion;
        public event Func<IElement, string[], string[]> GetTranslateText;
        public event Func<IElement, int, string> GetTranslateCompartment;
        public event Action<IElement, IElement> AttachReturn;
        public event Action<TextArea> FormatTextNotify;
        public event Func<string, bool, bool, string[]> GetLineConnInfo;
        public event Action<IElement> ConvertElementComplete;
        public event Action<Legend> AddSysLegendItem;
        public event Action<bool> UpdateSaveMark;

        private bool AllowCreatingElement(BaseCreatingParam param)
        {
            // The host is asked only when the creating parameter has TriggerBusiness set. A
            // handler vetoes creation by setting IsCancel on the argument, and every other case
            // allows it.
            if (this.CreatingElement != null && param.TriggerBusiness)
            {
                CreateParamArg args = new CreateParamArg(param);
                this.CreatingElement(args);
                return !args.IsCancel;
            }
            return true;
        }

        public void OnCreatedElement(IElement[] eles, bool isCopyPaste = false, Dictionary<string, string> dics = null)
        {
            // Sets m_reCalcuSegments when the batch holds at least one ILine. This happens before
            // the handler check, so it also runs when nobody is subscribed.
            if (eles.FirstOrDefault(s => s is ILine) != null)
                m_reCalcuSegments = true;
            if (this.CreatedElement != null)
            {
                // Replaces a null dictionary with an empty one, so handlers always receive a
                // non-null Dicts.
                if (dics == null)
                    dics = new Dictionary<string, string>(0);
                ElementArgs args = new ElementArgs(eles) { IsCopyPaste = isCopyPaste, Dicts = dics };
                this.CreatedElement(args);
            }
        }

        public void OnCreatedEnd(IElement[] eles, bool isCopyPaste = false, Dictionary<string, string> dics = null)
        {
            // Uses the same line check and null-dictionary handling as OnCreatedElement, but
            // raises CreateEnd instead of CreatedElement.
            if (eles.FirstOrDefault(s => s is ILine) != null)
                m_reCalcuSegments = true;
            if (this.CreateEnd != null)
            {
                if (dics == null)
                    dics = new Dictionary<string, string>(0);
                ElementArgs args = new ElementArgs(eles) { IsCopyPaste = isCopyPaste, Dicts = dics };
                this.CreateEnd(args);
            }
        }

        private bool OnDeletingElement(IElement[] eles, bool triggerBusiness)
        {
            // If triggerBusiness is false, or no handler is subscribed, deletion goes ahead
            // without asking. It returns false only when a handler set IsCancel.
            if (this.DeletingElement != null && triggerBusiness)
            {
                ElementArgs args = new ElementArgs(eles);
                this.DeletingElement(args);
                return args.IsCancel == false;
            }
            return true;
        }

        private void OnDeletedElement(IElement[] eles, bool triggerBusiness)
        {
            if (this.DeletedElement != null && triggerBusiness)
            {
                ElementArgs args = new ElementArgs(eles);
                this.DeletedElement(args);
                // The overview image summary is refreshed only inside this branch. A delete with
                // triggerBusiness false, or with no handler, does not refresh it.
                NotifyDrawImageSummary();
            }
        }

        public void OnModifiedElement(IElement[] eles)
        {
            // The flag is set on every call, whatever kind of element changed and whether or not a
            // handler exists.
            m_reCalcuSegments = true;
            if (this.ModifiedElement != null)
            {
                // A batch holding just the canvas, or just a text meta whose parent is the canvas,
                // is not reported and does not refresh the summary. For example, [canvas] is
                // dropped, but [canvas, shape] is raised with both elements.
                if (eles.Length == 1 && (eles[0] is Model.Shape.Canvas || eles[0] is ITextMeta textMeta && textMeta.Parent is Model.Shape.Canvas))
                    return;
                ElementArgs args = new ElementArgs(eles);
                this.ModifiedElement(args);
                NotifyDrawImageSummary();
            }
        }

        private bool OnAllowSelfAloneExist(IElement ele)
        {
            // The checks run in order and the first match decides. A shape that refuses to stand
            // alone gives false, AttachText gives false and AloneText gives true. Only after these
            // does the host decide, and the default is true.
            if (ele is IShape shape && !shape.AllowSelfAloneExist())
            {
                return false;
            }
            else if (ele is MelveRel.DiagramMap.Core.Model.Text.AttachText)
                return false;
            else if (ele is MelveRel.DiagramMap.Core.Model.Text.AloneText)
                return true;
            if (this.AllowSelfAloneExist != null)
            {
                return this.AllowSelfAloneExist(ele);
            }
            return true;
        }

        private AttachType OnAllowToAttach(IElement currElem, IElement parentElem)
        {
            // The shape-level vetoes apply only when both elements are shapes. If either side
            // refuses, the result is Move rather than None, so the element is moved instead of
            // attached.
            if (currElem is IShape currShape && parentElem is IShape parentShpae)
            {
                if (!parentShpae.AllowAttachBy(currShape))
                {
                    return AttachType.Move;
                }
                if (!currShape.AllowAttachTo(parentShpae))
                {
                    return AttachType.Move;
                }
            }
            if (this.AllowToAttach != null)
            {
                // The host answers with its own kinds; the canvas acts on None, Move, Attach and AttachReturn.
                return this.AllowToAttach(currElem, parentElem) switch { AttachType.OnlyAttach or AttachType.AttachAndConnection => AttachType.Attach, AttachType.NotAttach => AttachType.None, AttachType.ConnectionOnly => AttachType.Move, var answer => answer };
            }
            // With no host handler, shapes that passed both checks, and any pairing that involves
            // a non-shape, attach.
            return AttachType.Attach;
        }

        private void OnSelectedElement(IElement[] eles, bool? isLeftClick)
        {
            this.SelectedElement?.Invoke(eles, isLeftClick);
        }

        private bool OnAllowMoveShapeTextMeta(ITextMeta textMeta)
        {
            // A movable text meta on a port is allowed without asking the host. Otherwise a
            // subscribed handler overrides the text's own AllowMove flag, and only without a
            // handler do AllowMove or AloneText decide.
            if (textMeta.AllowMove && textMeta.Parent is IPort)
                return true;
            else if (this.AllowMoveShapeTextMeta != null)
                return this.AllowMoveShapeTextMeta(textMeta);
            else if (textMeta.AllowMove)
                return true;
            else if (textMeta is AloneText)
                return true;
            return false;
        }

        public bool OnGetElementPermissionOperation(IElement[] eles, PermissionType type)
        {
            if (this.GetElementPermissionType == null)
            {
                return true;
            }
            return this.GetElementPermissionType(eles, type);
        }

        public bool OnGetCreatePermissionType(string typeID)
        {
            if (this.GetCreatePermissionType != null)
            {
                return this.GetCreatePermissionType(typeID);
            }
            return true;
        }
        private void OnCreatingParamChanged(CreateingParam oldCreateParam, CreateingParam newCreateParam)
        {
            // The TriggerBusiness flag comes from the new parameter, or from the old one when
            // creation is cancelled (new is null), and defaults to true when both are null. For
            // example, an old parameter with TriggerBusiness false and a null new one sends no
            // notification.
            bool triggerBusiness = true;
            if (newCreateParam == null)
            {
                if (oldCreateParam != null)
                {
                    triggerBusiness = oldCreateParam.TriggerBusiness;
                }
            }
            else
            {
                if (newCreateParam != null)
                    triggerBusiness = newCreateParam.TriggerBusiness;
            }
            if (triggerBusiness && this.CreatingElementTypeChanged != null)
            {
                // A null new parameter is reported to the host as "ESC" instead of a type ID.
                this.CreatingElementTypeChanged(newCreateParam == null ? "ESC" : newCreateParam.TypeID);
            }
        }

        public bool OnNameChanging(IElement ele, string newName)
        {
            if (this.NameChanging != null)
                return this.NameChanging(ele, newName);
            return true;
        }

        public void OnNameChanged(IElement ele)
        {
            this.NameChanged?.Invoke(ele);
        }

        public void OnTextChanged(IElement ele)
        {
            this.TextChanged?.Invoke(ele);
        }

        public bool OnGetEditType(IElement ele)
        {
            if (this.GetEditType != null)
            {
                return this.GetEditType(ele);
            }
            return false;
        }

        public bool OnAllowConnLine(IElement srcElem, IElement trgElem, ILine line, Point scenePos, bool iStart)
        {
            // m_connLine caches the host's verdict for one source, target and line triple, so
            // repeated calls while dragging over the same pair ask the host only once. Any change
            // in the three replaces the cache. iStart is not part of the key, so a change in
            // iStart alone reuses the cached verdict.
            if ((m_connLine == null || m_connLine.SrcElem != srcElem || m_connLine.TrgElem != trgElem) || m_connLine.Line != line)
                m_connLine = new ConnLineInfo(srcElem, trgElem, line);

            // When a target exists, only the target is checked, as an end (false). Otherwise the
            // source is checked as a start (true). If both are null, no element check runs.
            if (trgElem != null)
            {
                if (!trgElem.AllowConnLine(line, false))
                    return false;
            }
            else if (srcElem != null && !srcElem.AllowConnLine(line, true))
                return false;

            // When the caller passes ExtendClass.EmptyPoint, the position is derived from the last
            // mouse point m_movePoint through GetScenePtByDiagramPt.
            Point posDgm = scenePos == ExtendClass.EmptyPoint ? GetScenePtByDiagramPt(m_movePoint) : scenePos;

            if (trgElem != null)
            {
                // Unlike the host verdict, these element and line checks are not cached, so they
                // run again on every call.
                if (!line.AllowCreatedLine(this, posDgm, trgElem, false))
                    return false;
            }
            else if (srcElem != null && !line.AllowCreatedLine(this, posDgm, srcElem, true))
                return false;

            // AllowConn uses -1 for not asked yet, 1 for allowed and 0 for denied. It is filled
            // once per cached triple.
            if (m_connLine.AllowConn == -1)
            {
                bool allow = AllowConnLineFromSrcToTrg(srcElem, trgElem, line, iStart);
                m_connLine.AllowConn = allow ? 1 : 0;
            }
            return m_connLine.AllowConn == 1;
        }

        private bool AllowConnLineFromSrcToTrg(IElement srcElem, IElement trgElem, ILine line, bool iStart)
        {
            // The argument object is built even when no handler is subscribed, in which case the
            // connection is allowed.
            var args = new ConnectingLineEventArgs(srcElem, trgElem, line, iStart);
            if (this.AllowConnLine != null)
                return this.AllowConnLine(args);
            return true;
        }

        private bool OnAllowCreateAloneLine(string typeID)
        {
            if (this.AllowCreateAloneLine != null)
                return this.AllowCreateAloneLine(typeID);
            return true;
        }

        public void OnTriggerBusinessOperStart()
        {
            this.OperStartNotfiy?.Invoke();
        }
        public void OnCommandTrigger(ICommand cmd)
        {
            // The command is logged only when it was actually handed to a subscriber and LogRecord
            // is on. A null command, or no handler, skips both.
            if (cmd != null && this.CommandTrigger != null)
            {
                this.CommandTrigger(cmd);
                if (LogRecord)
                    LogRecording(cmd);
            }
        }
        public void OnTriggerBusinessOperEnd(TriggerBusinessOperType operType)
        {
            this.OperEndNotfiy?.Invoke(operType);
        }

        public void OnClickClassLeftMark(IElement ele, Point screenPt)
        {
            this.ClickClassLeftMark?.Invoke(ele, screenPt);
        }
        public void OnClickedClassRightMark(IElement ele, Point screenPt)
        {
            this.ClickedClassRightMark?.Invoke(ele, screenPt);
        }

        public void OnAddCompartmentDefaultValue(IElement ele, object part)
        {
            this.AddCompartmentDefaultValue?.Invoke(ele, part);
        }

        /// <summary>
        /// The compartment default-value action is offered only while a handler is subscribed.
        /// </summary>
        public bool AllowAddCompartmentDefaultValue() => this.AddCompartmentDefaultValue != null;

        public bool OnVisibleGotoMark()
        {
            // The goto mark is shown only while a ClickedGotoMark handler is subscribed.
            return this.ClickedGotoMark != null;
        }
        public void OnClickedGotoMark(IElement ele, Point point)
        {
            if (this.ClickedGotoMark != null)
                this.ClickedGotoMark(ele, point);
        }

        public void OnDiagramParamChanged()
        {
            // The notification is suppressed when TriggerBusinessNotify is off, and while an undo
            // command is being applied.
            if (this.DiagramParamChanged != null && this.TriggerBusinessNotify && !this.IsOperatingUndoCommand)
                this.DiagramParamChanged();
        }
        public LineAcessType OnGetLineAcessType(ILine line)
        {
            if (this.GetLineAcessType != null)
            {
                return this.GetLineAcessType(line);
            }
            return LineAcessType.Forward;
        }

        public IImage GetElemImage(string typeID)
        {
            if (this.GetElementImageFile != null)
            {
                // No handler, or a null or empty path from the host, yields null. Otherwise the
                // file is loaded through CommonFun.LoadBitMapToSvgImage.
                string imgFile = this.GetElementImageFile(typeID);
                if (!string.IsNullOrEmpty(imgFile))
                {
                    return CommonFun.LoadBitMapToSvgImage(imgFile);
                }
            }
            return null;
        }

        public void OnModifySeqElement(IElement[] eles)
        {
            this.ModifySeqElement?.Invoke(eles);
        }

        private void OnNotifyMouseOperToBusiness(MouseNotifyType type)
        {
            this.NotifyMouseOperToBusiness?.Invoke(type);
        }

        public void OnLineEndPointChanged(IEndPoint ep, IElement oldAttach)
        {
            // A null endpoint is never forwarded to the host.
            if (ep != null)
            {
                this.LineEndPointChanged?.Invoke(ep, oldAttach);
            }
        }

        //更新画图概要图片
        public void OnOverviewImageTypeChanged(string dgmID, ImageSummary elem, bool isOverviewMap)
        {
            this.OverviewImageTypeChanged?.Invoke(dgmID, elem, isOverviewMap);
        }

        //获取
        public IImage OnGetTableOrMatrix(string diagramID)
        {
            if (this.GetTableOrMatrix != null)
                return this.GetTableOrMatrix(diagramID);
            return null;
        }
        //获取是否创建Represent模式的参数
        public bool OnGeRepresentType(string tableMapID)
        {
            if (this.GetRepresentType != null)
                return this.GetRepresentType(tableMapID);
            // With no handler, Represent mode is assumed to be on.
            return true;
        }

        //获取指定标签页的所有图元
        public IElement[] OnGetAllElements(string diagramID)
        {
            if (this.GetAllElements != null)
                return this.GetAllElements(diagramID);
            // An empty array is returned rather than null, so callers can enumerate the result
            // directly.
            return Array.Empty<IElement>();
        }

        public void OnCreatingElementTypeChanged(string type)
        {
            if (this.CreatingElementTypeChanged != null)
                this.CreatingElementTypeChanged(type);
        }

        public void OnAttachIDChanged(IShape shape, string oldPID, string newPID)
        {
            // string.Compare treats two nulls as equal and compares case-sensitively. Identical
            // IDs therefore raise nothing, and IDs that differ only in letter case are reported as
            // a change.
            if (string.Compare(oldPID, newPID) != 0)
            {
                this.AttachIDChanged?.Invoke(shape, oldPID, newPID);
            }
        }
        //获取TableOrMatrix指定的表格或者Matrix指定的数据是否值      
        public string OnGetTableFieldValue(string fieldName)
        {
            if (this.GetTableFieldValue != null)
            {
                return this.GetTableFieldValue(fieldName);
            }
            return null;
        }

        private void OnAttachReturn(IElement srcElem, IElement trgElem)
        {
            if (this.AttachReturn != null)
            {
                this.AttachReturn(srcElem, trgElem);
            }
        }
        public void OnFormatTextNotify(TextArea area)
        {
            if (this.FormatTextNotify != null)
            {
                this.FormatTextNotify(area);
            }
        }

        public string[] OnGetLineConnInfo(string lineID, bool both, bool isSrc)
        {
            if (this.GetLineConnInfo != null)
            {
                return this.GetLineConnInfo(lineID, both, isSrc);
            }
            // With no handler, an empty array is returned rather than null.
            return Array.Empty<string>();
        }

        //当自动添加为系统图例时
        public void OnAddSysLegendItem(Legend legend)
        {
            if (this.AddSysLegendItem != null)
                this.AddSysLegendItem(legend);
        }
        //更新是否出现更新标志
        public void OnUpdateSaveMark(bool update)
        {
            if (this.UpdateSaveMark != null)
                this.UpdateSaveMark(update);
        }

        //当期连接点或图元ID发生改变时
        public bool OnAllowAttachIDChanged(IShape shape, string oldAttachID, string newAttachID)
        {
            // Equal IDs are allowed without consulting the host. This uses ordinal string
            // equality.
            if (this.AllowAttachIDChanged != null && oldAttachID!=newAttachID)
            {
                return this.AllowAttachIDChanged(shape, oldAttachID, newAttachID);
            }
            return true;
        }
        //获取除了画布外的图元
        public List<IElement> GetAllElement(bool containCanvas = false)
        {
            //使用用户内存所有Diag为资源
            List<IElement> eles = DiagramCache.GetAllElements(this.DiagramID);
            // The canvas is removed by reference, and only the first text meta parented to it is
            // removed. Any further canvas text metas stay in the list.
            if (!containCanvas && this.m_canvas != null)
            {
                eles.Remove(this.m_canvas);
                IElement remv = eles.FirstOrDefault(s => s is ITextMeta t && t.Parent == this.m_canvas);
                if (remv != null)
                    eles.Remove(remv);
            }
            return eles;
        }
        public List<T> GetAllElement<T>(bool containCanvas = false)
        {
            //使用用户内存所有Diag为资源
            List<T> eles = DiagramCache.GetAllElements<T>(this.DiagramID);
            // This overload filters by the ID "Canvas" rather than by reference and ignores text
            // metas parented to the canvas. It also drops any item that is not an IElement. With
            // containCanvas true, the cache result is returned unfiltered.
            if (!containCanvas)
                eles = eles.Where(s =>
                {
                    var ele = s as IElement;
                    return ele != null && ele.ID != "Canvas";
                }).ToList();
            return eles;
        }

        //通过ID获取指定的图元
        public IElement GetElement(string id)
        {
            return DiagramCache.GetElement(this.DiagramID, id);
        }
        public HitTest OnHitTest(Point scenePt, MouseState state)
        {
            // The canvas is included, so it can be returned as a hit when nothing else matches.
            var eles = GetAllElement(true);

            // Lines are tested before shapes, in cache order, and the first line that reports a
            // hit wins. A line over a shape therefore takes priority.
            foreach (var s in eles.Where(s => s is ILine).Where(s => s.Visible))
            {
                HitTest qr = OnHitTest(s, scenePt, state);
                if (qr != null)
                    return qr;
            }

            // AttachText elements are excluded from the shape pass.
            var shapes = eles.Where(s => s.Visible && s is IShape && !(s is Model.Text.AttachText)).ToList().Get<IShape, IElement>();

            var slist = shapes.ToList();
            // Shapes are ordered by ElementAreaComparer before testing, so the area order decides
            // which of several overlapping shapes is hit. Sorting is skipped when there is at most
            // one shape.
            if (slist.Count > 1)
                slist.Sort(new ElementAreaComparer(true));
            foreach (var s in slist)
            {
                if (s.Visible)
                {
                    HitTest qr = OnHitTest(s, scenePt, state);
                    if (qr != null)
                        return qr;
                }
            }

            // Null means neither a visible line nor a visible shape reported a hit at this point.
            return null;
        }

        public HitTest OnHitTest(IElement ele, Point scenePt, MouseState state)
        {
            // Shapes go to the shape overload, and lines run their own hit test against this
            // diagram. Invisible elements, and elements that are neither, return null.
            if (ele is IShape s && s.Visible)
            {
                return OnHitTest(s, scenePt, state);
            }
            else if (ele is ILine l && l.Visible)
            {
                return l.OnHitTest(this, scenePt, state);
            }
            return null;
        }
    }
}
