/*
 * Manages the diagram's single table element, lines' simulation animation, the thumbnail view,
 * zoom fitting, several selection helpers and element refactoring. The table is looked up on each
 * call by exact runtime type, then created, refilled, filled in, shown or moved near the right
 * edge of the display. Editing paths wrap their UpdateValue and command calls between
 * BeginCommandSet and EndCommandSet, so each operation is grouped into one command set.
 * Refactoring either applies a target template to the shape in place through CloneElementCommand,
 * or creates a replacement element and moves ports and line endpoints onto it before removing the
 * original.
 */
using MelveRel.DiagramMap.Algorithm;
using MelveRel.DiagramMap.Core.Algorithm;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Controls;
using MelveRel.DiagramMap.Core.Core;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model;
using MelveRel.DiagramMap.Core.Model.Shape;
using MelveRel.DiagramMap.Core.Model.Text;
using MelveRel.DiagramMap.Core.Model.Line;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Threading;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DispatcherPriority = Avalonia.Threading.DispatcherPriority;

namespace MelveRel.DiagramMap.Core.Views
{
    /// <summary>
    /// 图。
    /// </summary>
    public partial class Diagram : UserControl, IDiagram, IDiagramProperty, IDiagramFun, IDisposable
    {
        /// <summary>
        /// 添加表格字段
        /// </summary>
        /// <param name="mfs">字段数组</param>
        public void AddTableField(TableField[] mfs)
        {
            // Creating a new table and refilling an existing one both happen inside this one
            // command set, closed at the end of the method.
            BeginCommandSet();
            // Only an element whose runtime type is exactly DgmTable matches, so subclasses are
            // not found; the first match is used, and the other table methods below look it up the
            // same way.
            DgmTable dgmTable = GetAllElement().FirstOrDefault(s => s.GetType() == typeof(DgmTable)) as DgmTable;
            bool isExist = dgmTable != null;
            if (dgmTable == null)
            {
                // The shared right/bottom edge margin is set to zero while the table shape is
                // created, and restored once creation is done.
                int orig = ConstantDefine.Ele_To_Dgm_Right_Bottom_Edge;
                ConstantDefine.Ele_To_Dgm_Right_Bottom_Edge = 0;
                // The new table starts 100 units left of the display's right edge and 100 units
                // down.
                int x = DisplayWidth - 100;
                int y = 100;
                var mt = FormMapTable(mfs);
                var dic = new Dictionary<string, object>();
                dic.Add("MapTable", mt);
                // The MapTable built from the fields reaches the new shape through InitProperty
                // under the key "MapTable".
                ShapeCreatingParam param = new ShapeCreatingParam(null, null, null, "17", "17", new Point(x, y)) { InitProperty = dic };
                var shs = CreateShapeElement(param);
                if (shs.IsNotEmpty()) dgmTable = shs[0] as DgmTable;
                if (dgmTable != null)
                {
                    // Border points are recomputed against this diagram once the shape exists.
                    dgmTable.ResetBorderPoints(this);
                }
                ConstantDefine.Ele_To_Dgm_Right_Bottom_Edge = orig;
            }
            else
            {
                var mt = FormMapTable(mfs);
                // An existing table gets a freshly built MapTable through UpdateValue, replacing
                // its whole field set rather than merging with the old one.
                UpdateValue(dgmTable, "MapTable", mt, false);
            }
            if (dgmTable != null)
            {
                // borders[1] serves as the right edge; for example, with DisplayWidth 800, margin
                // 10 and a right X of 850, the move is 800 - 10 - 850 = -60, leaving the right
                // edge at 790.
                var borders = dgmTable.GetScenePos(false);
                if (borders[1].X > DisplayWidth)
                {
                    var x = DisplayWidth - ConstantDefine.Ele_To_Dgm_Right_Bottom_Edge - borders[1].X;
                    dgmTable.MoveElement(x, 0);
                }
            }
            EndCommandSet();
        }

        /// <summary>
        /// Builds a new table that keeps the first field for each name, compared with ==; fields
        /// named A, B, A give A, B, and an empty array gives an empty table.
        /// </summary>
        private MapTable FormMapTable(TableField[] mfs)
        {
            MapTable mt = new MapTable();
            foreach (var fd in mfs)
            {
                if (mt.Fields.Any(s => s.Name == fd.Name)) continue;
                mt.AddField(fd);
            }
            return mt;
        }

        /// <summary>
        /// 设置表格字段值
        /// </summary>
        /// <param name="name">字段名</param>
        /// <param name="value">字段值</param>
        public void SetTableFieldValue(string name, string value)
        {
            // Does nothing when there is no table or no field with this name; only the first field
            // with that name is changed.
            DgmTable dgmTable = GetAllElement().FirstOrDefault(s => s.GetType() == typeof(DgmTable)) as DgmTable;
            if (dgmTable != null)
            {
                var mf = dgmTable.MapTable.Fields.FirstOrDefault(s => s.Name == name);
                if (mf != null)
                {
                    // The value is set directly on the field rather than through UpdateValue, and
                    // the redraw is posted to the UI thread at background priority.
                    mf.Value = value;
                    Dispatcher.UIThread.Post(Invalidate, DispatcherPriority.Background);
                }
            }
        }

        /// <summary>
        /// 获取表格是否显示。
        /// </summary>
        public bool GetTableVisible()
        {
            DgmTable dgmTable = GetAllElement().FirstOrDefault(s => s.GetType() == typeof(DgmTable)) as DgmTable;
            if (dgmTable != null)
            {
                // When no table exists the result is false, the same as a hidden table.
                return dgmTable.Visible;
            }
            return false;
        }

        /// <summary>
        /// 设置表格是否显示。
        /// </summary>
        /// <param name="vis">是否显示</param>
        public void SetTableVisible(bool vis)
        {
            DgmTable dgmTable = GetAllElement().FirstOrDefault(s => s.GetType() == typeof(DgmTable)) as DgmTable;
            if (dgmTable != null)
            {
                // UpdateValue is called only when visibility actually changes.
                if (dgmTable.Visible != vis)
                    UpdateValue(dgmTable, "Visible", vis, false);
                // When shown, the table's top-left corner is moved to (DisplayWidth - margin -
                // width, margin); for example, with DisplayWidth 800, margin 10, width 200 and a
                // current corner of (600, 40), the move is (-10, -30).
                if (vis)
                {
                    var border = dgmTable.GetScenePos(false);
                    double offsetX = DisplayWidth - ConstantDefine.Ele_To_Dgm_Right_Bottom_Edge - dgmTable.Size.Width;
                    int offsetY = ConstantDefine.Ele_To_Dgm_Right_Bottom_Edge;
                    var moveXY = new Point(offsetX - border[0].X, offsetY - border[0].Y);
                    if (moveXY != ExtendClass.EmptyPoint)
                    {
                        dgmTable.MoveElement(moveXY.X, moveXY.Y);
                    }
                }
                // Redraw happens whether the table was shown or hidden.
                Invalidate();
            }
        }

        /// <summary>
        /// 表格是否存在。
        /// </summary>
        /// <returns>存在：返回True,否则返回False。</returns>
        public bool TableIsExist()
        {
            DgmTable dgmTable = GetAllElement().FirstOrDefault(s => s.GetType() == typeof(DgmTable)) as DgmTable;
            return dgmTable != null;
        }

        /// <summary>
        /// 翻译元素文字
        /// </summary>
        public void TranslateText()
        {
            // Without the GetTranslateText delegate nothing is translated, not even compartments;
            // compartment names also need GetTranslateCompartment.
            if (GetTranslateText == null) return;
            var lst = GetAllElement().Where(s => s is ITextOper);
            foreach (IElement tto in lst)
            {
                // Stereotype names are replaced only when the translation returns a non-empty
                // result.
                var translatedNames = GetTranslateText(tto, tto.Stereotype.Names);
                if (translatedNames.IsNotEmpty()) tto.SetStereotypeNames(translatedNames);
                if (tto is BaseMetaClass mc)
                {
                    // Compartments are cloned, renamed on the copies, and then swapped in with one
                    // UpdateValue, rather than the live compartments being changed.
                    var tmp = new List<Compartment>();
                    foreach (var cm in mc.Compartments)
                    {
                        tmp.Add(cm.Clone());
                    }
                    bool isTranslate = false;
                    foreach (var cm in tmp)
                    {
                        // Hidden compartments keep their names.
                        if (cm.Visible && GetTranslateCompartment != null)
                        {
                            var translatedTypeName = GetTranslateCompartment(tto, cm.TypeID);
                            if (!string.IsNullOrEmpty(translatedTypeName))
                            {
                                cm.Name = translatedTypeName;
                                isTranslate = true;
                            }
                        }
                    }
                    if (isTranslate)
                    {
                        // The array is written only if at least one compartment name was
                        // translated.
                        UpdateValue(mc, "Compartments", tmp.ToArray());
                    }
                }
            }

            base.InvalidateVisual();
        }

        /// <summary>
        /// 设置 move 模拟动画状态。
        /// </summary>
        /// <param name="lines">相关连线</param>
        /// <param name="simInfo">相关信息</param>
        public void SetSimulationAnimationState(List<ILine> lines, LineSimulationInfo simInfo)
        {
            // Nothing happens for an empty line list or a zero duration or move count; this also
            // keeps the division below from dividing by zero.
            if (lines.IsEmpty() || simInfo.TotalMilliseconds == 0 || simInfo.MoveCount == 0) return;
            var lineInfos = new List<LineInfo>(lines.Count);
            foreach (var l in lines)
            {
                // LineInfo stores each line's original color and width before the color is
                // replaced, so StopSimulationAnimation can restore them.
                var lifo = new LineInfo(l, l.LinePattern.LineColor, l.LinePattern.LineWidth);
                l.IsSimulationAnimationState = true;
                // Each line gets its own clone of the simulation info, so setting its frame index
                // does not touch the caller's object.
                var tmpSimInfo = simInfo.Clone();
                l.SimInfo = tmpSimInfo;
                l.LinePattern.LineColor = simInfo.LineColor;
                lineInfos.Add(lifo);
            }
            // Integer division gives the length of one step; for example, 1000 ms over 30 moves
            // gives 33 ms.
            int interval = simInfo.TotalMilliseconds / simInfo.MoveCount;
            // The timer fires often, but the step comes from the elapsed stopwatch time, so late
            // ticks skip frames instead of stretching the animation.
            DispatcherTimer _timer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(1)
            };
            //record the last index
            var _currentStep = 0;
            _timer.Tick += (_, _) =>
            {
                // _watch is a field of the diagram, restarted below, so the step count is measured
                // from the most recent start; for example, 100 ms elapsed at 33 ms per step gives
                // step 3.
                int step = (int)(_watch.Elapsed.TotalMilliseconds / interval);
                // Work is done only when a new step has been reached and the animation has not yet
                // reached MoveCount.
                if (step > _currentStep && _currentStep < simInfo.MoveCount)
                {
                    _currentStep = step;
                    foreach (var lineInfo in lineInfos)
                    {
                        if (lineInfo.Line.SimInfo is LineSimulationInfo lsi)
                        {
                            lsi.IndexOfSimAnimationFrame = step;
                        }
                    }
                    InvalidateVisual();
                    // On reaching MoveCount the timer stops and every line gets its saved color,
                    // width and normal state back.
                    if (_currentStep >= simInfo.MoveCount)
                    {
                        _timer.Stop();
                        StopSimulationAnimation(lineInfos);
                    }
                }
            };
            _watch.Restart();
            _timer.Start();
        }

        /// <summary>
        /// 停止模拟动画
        /// </summary>
        /// <param name="lineInfos">相关连线</param>
        private void StopSimulationAnimation(List<LineInfo> lineInfos)
        {
            // Restores the width as well as the color, clears the animation flag and drops the
            // per-line simulation info.
            if (lineInfos.IsEmpty()) return;
            foreach (var l in lineInfos)
            {
                l.Line.LinePattern.LineColor = l.LineColor;
                l.Line.LinePattern.LineWidth = l.LineWidth;
                l.Line.IsSimulationAnimationState = false;
                l.Line.SimInfo = null;
            }
        }

        /// <summary>
        /// 改变 画布显示位置。
        /// </summary>
        internal void ThumbMapLocationAndZoomChanged(double x, double y, double zoom)
        {
            // x and y are unscaled diagram coordinates; negative values are clamped to 0, and
            // below they are multiplied by the zoom, so x = 50 at zoom 2 gives an offset of 100.
            if (x < 0) x = 0;
            if (y < 0) y = 0;
            SetZoom(zoom);//此处将缩放移动到前面，因为Zommlevel发生改变对dgm的bounds进行设置，decoratorlayer的大小自动调整，故刷新decoratorlayer的大小，xy才能正确设置
            if (View != null)
            {
                // Layout is updated, measure invalidated and layout updated again, so that the
                // view's size reflects the new zoom before the offset is assigned.
                this.UpdateLayout();
                this.InvalidateMeasure();
                this.UpdateLayout();
                View.Offset = new Vector(x * ZoomLevel, y * ZoomLevel);
            }
        }

        /// <summary>
        /// 绘制缩略图。
        /// </summary>
        internal void DrawThumbnail()
        {
            // Draws only when thumbnail drawing is enabled and a visible thumbnail control exists.
            if (m_drawThumbnail && ThumbnailDgm != null && ThumbnailDgm.IsVisible)
            {
                double _x = 0;
                double _y = 0;
                double _width = 0;
                double _height = 0;
                var _sv = View;
                if (_sv != null)
                {
                    // Offset and viewport are divided by the zoom to turn them from screen pixels
                    // into diagram units; an offset of 200 at zoom 2 becomes 100.
                    _x = _sv.Offset.X / m_zoomLevel;
                    _y = _sv.Offset.Y / m_zoomLevel;
                    _width = _sv.Viewport.Width / m_zoomLevel;
                    _height = _sv.Viewport.Height / m_zoomLevel;
                }
                else
                {
                    // Without a scroll view, the whole control size is treated as the visible
                    // area.
                    _x = 0;
                    _y = 0;
                    _width = this.Width;
                    _height = this.Height;
                }
                var bitmap = CopyThumbnailDgm();
                if (bitmap != null)
                {
                    // The visible rectangle is clamped to the bitmap size, so it never extends
                    // past the captured image.
                    if (_width > bitmap.Size.Width) _width = bitmap.Size.Width;
                    if (_height > bitmap.Size.Height) _height = bitmap.Size.Height;
                    // The background rectangle starts at the diagram margin and spans the display
                    // width and height.
                    Rect backgroud = new Rect(m_margin.ToLeft, m_margin.ToTop, DisplayWidth, DisplayHeight);
                    ThumbnailDgm.SetImage(bitmap, new Rect(_x, _y, _width, _height), backgroud);
                }
            }
        }

        /// <summary>
        /// 切换到以图为单位的显示比例。
        /// </summary>
        public void OptimalRange()
        {
            // The bounds are widened to reach from the origin to the far edge plus the margin; for
            // example, X 50 and width 300 with margin 10 give a width of 360.
            var rect = CommonFun.GetRect(GetAllElement(true).ToArray());
            rect = rect.WithWidth(rect.Width + rect.X + ConstantDefine.Ele_To_Dgm_Right_Bottom_Edge);
            rect = rect.WithHeight(rect.Height + rect.Y + ConstantDefine.Ele_To_Dgm_Right_Bottom_Edge);
            var size = this.Size;
            var w = size.Width;
            var h = size.Height;

            double _l = 1.0 * w / rect.Width;
            double _h = 1.0 * h / rect.Height;

            // The smaller ratio is used so both dimensions fit; a control of 720 x 400 with
            // content of 360 x 400 gives min(2, 1) = 1.
            this.ZoomLevel = Math.Min(_l, _h);
            if (View != null)
            {
                // Scrolling is reset to the origin, because the fitted area is measured from the
                // origin.
                View.Offset = new Vector(0, 0);
            }
            Invalidate();
        }
        
        /// <summary>
        /// 刷新所有线的算法参数，使其相交线的表现行为一致
        /// </summary>
        public async Task ReFormSvgParam()
        {
            // The work runs on the UI thread, and the returned task completes when the reset is
            // done, so callers can await it.
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                // Every element is visited, not only lines; the ones with text get their text
                // border points reset, and each one is passed to TriggerBusinessStore with false.
                foreach (var ele in this.GetAllElement())
                {
                    var to = ele as ITextOper;
                    if (to != null)
                    {
                        to.ResetAllTextMetasBorderPoints(this, true);
                    }
                    TriggerBusinessStore(ele, false);
                }
            });
        }

        /// <summary>
        /// 指定构造型，然后，选中相同的元素
        /// </summary>
        public void SetSelectedElementBySampleSterotype(IElement element)
        {
            // An element without stereotype names leaves the selection untouched.
            if (element.Stereotype.Names.IsEmpty()) return;
            var steNames = element.Stereotype.Names;
            if (GetTranslateText != null)
            {
                // The names are translated when a translator exists, and each candidate's names
                // are translated the same way, so translated forms are compared with each other.
                steNames = GetTranslateText(element, steNames);
            }
            var eles = new List<IElement>();
            foreach (var item in this.GetAllElement().Where(s => s is ITextOper))
            {
                // A candidate matches when it has every name of the sample, possibly with more;
                // the sample element itself is among the candidates.
                var re = IsEqualbyStereotype(steNames, item);
                if (re)
                {
                    eles.Add(item);
                }
            }
            this.SetElementSelected(eles.ToArray());
        }

        /// <summary>
        /// 是否构造性相等
        /// </summary>
        private bool IsEqualbyStereotype(string[] steNames, IElement trg)
        {
            // An empty steNames makes any target match, because the loop never returns false.
            var trgSteNames = trg.Stereotype.Names;
            if (GetTranslateText != null)
            {
                trgSteNames = GetTranslateText(trg, trgSteNames);
            }
            foreach (var item in steNames)
            {
                if (!trgSteNames.Contains(item)) return false;
            }
            return true;
        }

        /// <summary>
        /// Selects the element together with its related elements, plus a shape's lines or the
        /// lines held by a line's endpoints; the list is not de-duplicated.
        /// </summary>
        public void SetSelectedElementByConnection(IElement element)
        {
            var eles = new List<IElement>() { element };
            eles.AddRange(element.GetRelationElement());
            if (element is IShape shape)
            {
                eles.AddRange(shape.GetLines());
            }
            else if (element is ILine line)
            {
                foreach (var item in line.EndPoints)
                {
                    eles.Add(item.Line);
                }
            }
            this.SetElementSelected(eles.ToArray());
        }

        public void SetSelectedAllElement()
        {
            var eles = GetAllElement();
            // Only text-bearing elements and standalone texts are selected, and the Canvas shape
            // is excluded; nothing is called when none qualify.
            var selectElements = eles.Where(s => (s is ITextOper || s is AloneText) && !(s is Model.Shape.Canvas)).ToArray();
            if (selectElements.Length > 0)
                SetElementSelected(selectElements);
        }

        /// <summary>
        /// 元素重构
        /// </summary>
        /// <param name="elem">被重构的元素</param>
        /// <param name="trgTypeID">目标元素类型</param>
        public void ElementRefactor(IElement elem, string trgTypeID)
        {
            // Elements that are neither shapes nor lines are ignored.
            if (elem is IShape shape)
            {
                ElementRefactor(shape, trgTypeID);
            }
            else if (elem is ILine line)
            {
                ElementRefactor(line, trgTypeID);
            }
        }

        /// <summary>
        /// 元素重构
        /// </summary>
        /// <param name="shape">被重构的元素</param>
        /// <param name="trgTypeID">目标元素类型</param>
        private void ElementRefactor(IShape shape, string trgTypeID)
        {
            // The clone is a snapshot taken before any change, so ConvertElementTemplateComplete
            // can read the old stereotype style afterwards; a null clone or an unknown target
            // template stops the method before any change.
            var olditm = shape.Clone();
            if (olditm == null) return;
            var te1 = CustomizationCache.GetTemplate(trgTypeID);
            if (te1 != null)
            {
                BeginCommandSet();
                //删除图标
                if (shape.Icon != null) UpdateValue(shape, "Icon", null);
                //删除图片
                if (shape.Image != null) UpdateValue(shape, "Image", null);

                //构造型要恢复默认
                if (shape.Stereotype.Names.IsNotEmpty()) UpdateValue(shape, shape.Stereotype, "Names", null);

                // The template of the shape's current mark and the target template both go into
                // one command, which converts the shape in place inside the command set.
                var te = CustomizationCache.GetElementEntity(shape.GetMark());
                CloneElementCommand cmd = new CloneElementCommand(shape, te, te1);
                ExecuteCommand(cmd);
                ConvertElementTemplateComplete(olditm, shape);
                EndCommandSet();
                // The completion callback runs after the command set is closed.
                ConvertElementComplete?.Invoke(shape);
            }
        }

        /// <summary>
        /// 重构目标元素类型完全完成
        /// </summary>
        /// <param name="oldElem">原目标元素</param>
        /// <param name="newElem">重构后的目标元素</param>
        protected virtual void ConvertElementTemplateComplete(IElement oldElem, IElement newElem)
        {
            // Shapes take over the old stereotype visible style; lines take over the old line type
            // and key points; a shape paired with a line changes nothing.
            if (oldElem is IShape oldShe && newElem is IShape newShe)
            {
                newShe.SetStereotypeVisibleStyle(oldShe.Stereotype.VisibleStyle);
            }
            else if (oldElem is ILine oldLine && newElem is ILine newLine)
            {
                var pts = oldLine.GetKeyPoints();
                newLine.SetLineType(oldLine.LineType);
                UpdateBorderPoints(newLine, pts);
            }
        }

        /// <summary>
        /// 图形结构构造型重构
        /// </summary>
        /// <param name="shape">图形结构元素</param>
        /// <param name="trgTypeID">目标元素类型</param>
        /// <param name='idChange'>Id改变么</param>
        /// <param name='portDeleted'>端口被删除</param>
        /// <param name='lineDeleted'>连线被删除</param>
        /// <param name='sizeChanged'>图形尺寸改变</param>
        public void ElementRefactor(IShape shape, string trgTypeID, bool idChange, bool portDeleted, bool lineDeleted, bool sizeChanged)
        {
            // With idChange the id is empty, which makes the new element trigger business logic
            // and skips ReplaceID; otherwise the old ID is carried over to the new shape.
            string id = idChange ? string.Empty : shape.ID;
            var ports = new List<Port>();
            var endPoints = new List<IEndPoint>();
            // Ports and endpoints are recorded before the old shape is changed or removed.
            RecordAttachInfo(shape, portDeleted, lineDeleted, ports, endPoints);
            BeginCommandSet();
            //删除图标
            if (shape.Icon != null) UpdateValue(shape, "Icon", null);
            //删除图片
            if (shape.Image != null) UpdateValue(shape, "Image", null);
            //构造型要恢复默认
            if (shape.Stereotype.Names.IsNotEmpty()) UpdateValue(shape, shape.Stereotype, "Names", null);

            var ne = CreateElement(id, shape, trgTypeID, sizeChanged);

            // If the created element is not a shape, nothing is removed, but the icon, image and
            // stereotype changes already made stay in the command set.
            if (ne is IShape newShape)
            {
                UpdateAttachInfo(newShape, ports, endPoints, sizeChanged);
                // The old shape is removed before ReplaceID, so the kept ID is given to the new
                // shape only after the original is gone.
                RemoveElement(idChange, [shape]);
                if (!string.IsNullOrEmpty(id))
                {
                    ReplaceID(newShape, id);
                }
                ConvertElementTemplateComplete(shape, newShape);
            }
            EndCommandSet();
            // The callback receives the original shape object, not the new one.
            ConvertElementComplete?.Invoke(shape);
        }

        /// <summary>
        /// 记录被依附的端口和参与连线
        /// </summary>
        private void RecordAttachInfo(IShape shape, bool portDeleted, bool lineDeleted, List<Port> ports, List<IEndPoint> endPoints)
        {
            // A true flag means those ports or lines are being deleted, so none are recorded for
            // moving.
            if (!portDeleted)
            {
                ports.AddRange(shape.GetAttachElement<Port>());
            }
            if (!lineDeleted)
            {
                endPoints.AddRange(shape.EndPoints);
            }
        }

        /// <summary>
        /// 创建一个元素
        /// </summary>
        private IElement CreateElement(string id, IElement ele, string trgTypeID, bool sizeChanged)
        {
            IElement[] re = null;
            if (ele is IShape shape)
            {
                // With sizeChanged the new shape is placed only by the old center; otherwise it
                // gets the old scene border points and so keeps the same bounds.
                Point[] sp = (sizeChanged ? Array.Empty<Point>() : ele.GetScenePos(false));
                ShapeCreatingParam param;
                if (sizeChanged) param = new ShapeCreatingParam(null, ele.Name, ele.Text, trgTypeID, shape.Center);
                else param = new ShapeCreatingParam(null, ele.Name, ele.Text, trgTypeID, sp);
                // Business logic is triggered only when no ID is being kept.
                param.TriggerBusiness = id == string.Empty;
                re = CreateShapeElement(param);
            }
            else if (ele is ILine line)
            {
                var pts = line.GetKeyPoints();
                // A line is recreated between the same attachments and through the same key
                // points.
                LineCreatingParam param = new LineCreatingParam(null, line.Name, line.Text, trgTypeID, line.Start.AttachID, line.End.AttachID, pts);
                param.TriggerBusiness = id == string.Empty;
                re = CreateLineElement(param);
            }
            // Returns the first created element, or null when the element was neither a shape nor
            // a line.
            return re != null ? re[0] : null;
        }

        /// <summary>
        /// 更新依附信息
        /// </summary>
        private void UpdateAttachInfo(IShape shape, List<Port> ports, List<IEndPoint> endPoints, bool sizeChanged)
        {
            //端口带着依附也一定带着父亲，所以端口一定随父亲一起迁移
            foreach (Port item in ports)
            {
                // Each port is re-attached to the new shape at its current scene position.
                var psp = item.GetScenePos(false);
                item.SetAttachID(shape.ID, psp, true);
            }
            //不考虑依附在连线上的元素，因为依附在连线上的元素没有尺寸大小，也不能设置尺寸大小的
            if (sizeChanged)
            {
                //只有节点改变的话，才存在连线到元素的变更状态。
                var sp = ((IElement)shape).GetScenePos(false);
                foreach (var item in endPoints)
                {
                    // The crossing point is taken before AttachID changes, while the endpoint
                    // still lies on the old shape.
                    var cp = item.GetCrossPoint(false, false);
                    //原图形删除后再删除依附关系，SetUnAttachByParent里会记录节点的borderno,连线反序列化的时候对该borderno值验证
                    UpdateValue(item.Line, item, "AttachID", shape.ID, false);
                    if (item.Line.LineType == LineType.Rectangular)
                    {
                        //计算节点到图形左上交的距离
                        var dis = shape.GetPointDistance(item.BorderNo, cp);
                        if ((item.BorderNo == 0 || item.BorderNo == 2))
                        {
                            if (dis > shape.Size.Width || dis < 0)
                            {
                                dis = (int)shape.Size.Width / 2;
                            }
                        }
                        else
                        {
                            if (dis > shape.Size.Height || dis < 0)
                            {
                                dis = (int)shape.Size.Height / 2;
                            }
                        }
                        UpdateValue(item.Line, item, "Distance", dis, false);
                        // RevisePoint recalculates the endpoint from its updated border distance.
                        item.Line.RevisePoint(item);
                    }
                }
            }
            else
            {
                //不改变尺寸大小，则保持原样
                foreach (var item in endPoints)
                {
                    // When the size is unchanged, only the attachment moves and the endpoint
                    // positions stay as they are.
                    UpdateValue(item.Line, item, "AttachID", shape.ID, false);
                }
            }
        }
    }
}
