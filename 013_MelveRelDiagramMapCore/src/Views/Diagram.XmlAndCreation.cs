/*
 * Saves the diagram's own settings (zoom, size, grid, border, colours, port sizes, stereotype,
 * version and canvas caption) into a collection of named entities, and restores them from one. It
 * also builds new shapes and lines from creating parameters. Each creation goes through the same
 * steps: check that creation is allowed, build the bare element (with template style, identity and
 * reflected properties, then cached), attach its main text meta, and gather any cascade elements.
 * The diagram is then expanded and the elements are returned as an array. Line creation then
 * adjusts end points and the start/end exchange state kept on the diagram.
 */
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Line;
using MelveRel.DiagramMap.Core.Model.Shape;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace MelveRel.DiagramMap.Core.Views
{
    public partial class Diagram : UserControl, IDiagram, IDiagramProperty, IDiagramFun, IDisposable
    {
        #region Interface methods and events implementation

        #region IDiagramProperty

        #region Write & Read to Xml properties

        /// <summary>
        /// Each setting becomes one named entry holding its value as a string. ReadValueFrom reads
        /// these entries back under the same key spellings, so changing a key here breaks reading
        /// of saved diagrams. Colours are written as the decimal form of their 32-bit value.
        /// </summary>
        public void WriteValueTo(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            entities.Add(new EntityDefinition("diagramID", m_diagramID));
            entities.Add(new EntityDefinition("zoomLevel", ZoomLevel.ToString()));
            entities.Add(new EntityDefinition("location", DisMargin.ToLeft + "," + DisMargin.ToTop));
            entities.Add(new EntityDefinition("displayWidth", DisplayWidth.ToString()));
            entities.Add(new EntityDefinition("displayHeight", DisplayHeight.ToString()));
            entities.Add(new EntityDefinition("showGrid", ShowGrid.ToString()));
            entities.Add(new EntityDefinition("SnapShapesToGrid", SnapShapesToGrid.ToString()));
            entities.Add(new EntityDefinition("snapPathsToGrid", SnapPathsToGrid.ToString()));
            entities.Add(new EntityDefinition("GridSize", GridSize.ToString()));

            entities.Add(new EntityDefinition("showBorder", ShowBorder.ToString()));
            entities.Add(new EntityDefinition("lineWidth", BorderSize.ToString()));
            entities.Add(new EntityDefinition("lineColor", BorderColor.ToUInt32().ToString()));
            entities.Add(new EntityDefinition("autoAdjustsize", AutoAdjustsize.ToString()));
            entities.Add(new EntityDefinition("cornerRound", IsCornerRound.ToString()));
            entities.Add(new EntityDefinition("fillColor", CanvasBackColor.ToUInt32().ToString()));
            // Port sizes are written only when PortSize differs from 16. When ReadValueFrom finds
            // neither port key, it puts PortSize back to 16, so the two methods must keep the same
            // default.
            if (ConstantDefine.PortSize != 16)
            {
                entities.Add(new EntityDefinition("portSize", ConstantDefine.PortSize.ToString()));
                entities.Add(new EntityDefinition("maxPortSize", ConstantDefine.MaxPortSize.ToString()));
            }

            // The nested-bar and move-dependent-message flags are written only when true, so a
            // diagram that does not use them carries no entry for them.
            bool hasBarNestedProperty = GetMsgBarNestedProperty();
            if (hasBarNestedProperty) entities.Add(new EntityDefinition("NestedBar", hasBarNestedProperty.ToString()));
            bool hasMoveProperty = GetMsgMoveProperty();
            if (hasMoveProperty) entities.Add(new EntityDefinition("MoveDependMsg", hasMoveProperty.ToString()));

            entities.Add(new EntityDefinition("allowLineIntersect", AllowLineIntersectPattern.ToString()));
            //stereotype
            if (Stereotype != null && Stereotype.Names.IsNotEmpty())
            {
                // The stereotype is written as a parent entry, and its own values are written into
                // that entry's child collection. It is skipped when there are no names.
                var stereEntities = new EntityDefinition("stereotype", "stereotype");
                entities.Add(stereEntities);
                Stereotype.WriteValueTo(stereEntities.Entities, isTemplate);
            }

            // When Version is empty the version entity is written as "3.0". A diagram that already
            // has a Version writes that value.
            if (string.IsNullOrEmpty(Version))
            {
                entities.Add(new EntityDefinition("version", "3.0"));
            }
            else
            {
                entities.Add(new EntityDefinition("version", Version));
            }

            if (Canvas != null && Canvas.TextMeta != null)
            {
                // When the caption has a non-empty FormatDescribe, that string is stored as the
                // caption with isJson True. Otherwise the plain Text is stored, if there is any,
                // with isJson False.
                string describe = Canvas.TextMeta.FormatDescribe;
                bool isJson = !string.IsNullOrEmpty(describe);
                if (isJson && !string.IsNullOrEmpty(describe))
                    entities.Add(new EntityDefinition("caption", describe));
                else
                    if (!string.IsNullOrEmpty(Canvas.TextMeta.Text))
                    entities.Add(new EntityDefinition("caption", Canvas.TextMeta.Text));

                entities.Add(new EntityDefinition("isJson", isJson.ToString()));
                // The caption size and its border points are saved next to the text.
                // GetPointString packs the points as "x,y" pairs separated by semicolons.
                var size = ElementExtend.GetTextMetaSize(Canvas.TextMeta, true);
                entities.Add(new EntityDefinition("captionSize", size.Width + "," + size.Height));
                entities.Add(new EntityDefinition("capbp", GetPointString(Canvas.GetCaptionBorderPoints(this))));
            }
        }

        /// <summary>
        /// Joins the points as "x,y;" and then cuts the last semicolon. For example, (1,2) and
        /// (3,4) give "1,2;3,4". An empty array returns null, not an empty string.
        /// </summary>
        private string GetPointString(Point[] ps)
        {
            string result = null;
            if (ps.Length > 0)
            {
                foreach (var p in ps)
                {
                    result += p.X + "," + p.Y + ";";
                }
                result = result.Substring(0, result.Length - 1);
            }
            return result;
        }

        /// <summary>
        /// Restores the settings written by WriteValueTo, key by key. Several boolean settings go
        /// straight to their backing fields and skip their property setters. Only the zoom, border
        /// and stereotype handlers also update attached state.
        /// </summary>
        public void ReadValueFrom(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            entities.ReadValueFrom("diagramID", ed =>
            {
                DiagramID = ed.Value;
            }, true);

            entities.ReadValueFrom("zoomLevel", ed =>
            {
                // An unparsable value or a zero leaves value at 0, which becomes zoom 1.0. Nothing
                // happens when the zoom already matches. When it changes, SetDiagramSize runs
                // inside the ZoomChanged check, so it runs only if that event has a subscriber.
                double.TryParse(ed.Value, out var value);
                if (value == 0) value = 1.0;
                double currZoom = m_zoomLevel;
                if (currZoom != value)
                {
                    m_zoomLevel = value;
                    if (ZoomChanged != null)
                    {
                        ZoomChanged?.Invoke(m_zoomLevel);
                        SetDiagramSize();
                    }
                }
            }, true);

            entities.ReadValueFrom("displayWidth", ed =>
            {
                int value = 1;
                int.TryParse(ed.Value, out value);
                DisplayWidth = value;
            }, true);

            entities.ReadValueFrom("displayHeight", ed =>
            {
                if (int.TryParse(ed.Value, out int value)) DisplayHeight = value;
            }, true);

            entities.ReadValueFrom("showGrid", ed =>
            {
                // If the text does not parse as a bool, the current grid flag stays as it is.
                if (bool.TryParse(ed.Value, out var value)) m_showGrid = value;
            }, true);

            entities.ReadValueFrom("SnapShapesToGrid", ed =>
            {
                if (bool.TryParse(ed.Value, out var value)) m_snapShapesToGrid = value;
            }, true);

            entities.ReadValueFrom("snapPathsToGrid", ed =>
            {
                if (bool.TryParse(ed.Value, out var value)) m_snapPathsToGrid = value;
            }, true);

            entities.ReadValueFrom("GridSize", ed =>
            {
                int.TryParse(ed.Value, out int value);
                GridSize = value;
            }, true);

            entities.ReadValueFrom("showBorder", ed =>
            {
                // The border flag also drives whether the canvas draws its border pattern and
                // whether its caption text is visible. This keeps those two in step with the flag.
                bool.TryParse(ed.Value, out var value);
                m_showBorder = value;
                if (Canvas != null)
                {
                    Canvas.BorderPattern.IsDraw = value;
                    Canvas.TextMeta.Visible = value;
                }
            }, true);

            entities.ReadValueFrom("lineWidth", ed =>
            {
                // A missing number or one that does not parse gives a border width of 1.
                if (int.TryParse(ed.Value, out int value)) BorderSize = value; else BorderSize = 1;
            }, true);

            entities.ReadValueFrom("lineColor", ed =>
            {
                // Colours may be stored as signed or unsigned 32-bit decimals. A negative int
                // keeps its bit pattern through the cast, so "-1" gives 0xFFFFFFFF. Values above
                // int.MaxValue fail the int parse and are read as uint instead.
                if (int.TryParse(ed.Value, out int value))
                {
                    if (value < 0)
                    {
                        BorderColor = Color.FromUInt32((uint)(value & 0xFFFFFFFF));
                    }
                    else
                    {
                        if (uint.TryParse(ed.Value, out var color)) BorderColor = Color.FromUInt32(color);
                    }
                }
                else
                {
                    if (uint.TryParse(ed.Value, out var color)) BorderColor = Color.FromUInt32(color);
                }
            }, true);

            entities.ReadValueFrom("autoAdjustsize", ed =>
            {
                bool.TryParse(ed.Value, out var value);
                AutoAdjustsize = value;
            }, true);

            entities.ReadValueFrom("cornerRound", ed =>
            {
                bool.TryParse(ed.Value, out var value);
                IsCornerRound = value;
            }, true);

            entities.ReadValueFrom("fillColor", ed =>
            {
                // Uses the same signed/unsigned handling as lineColor. A value that parses as
                // neither int nor uint leaves the background colour unchanged.
                if (int.TryParse(ed.Value, out int value))
                {
                    if (value < 0)
                        CanvasBackColor = Color.FromUInt32((uint)(value & 0xFFFFFFFF));
                    else
                    {
                        if (uint.TryParse(ed.Value, out var color)) CanvasBackColor = Color.FromUInt32(color);
                    }
                }
                else
                {
                    if (uint.TryParse(ed.Value, out var color)) CanvasBackColor = Color.FromUInt32(color);
                }
            }, true);

            entities.ReadValueFrom("NestedBar", ed =>
            {
                bool.TryParse(ed.Value, out var value);
                SetMsgBarNestedProperty(value);
            }, true);

            entities.ReadValueFrom("MoveDependMsg", ed =>
            {
                bool.TryParse(ed.Value, out var value);
                SetMsgMoveProperty(value);
            }, true);

            entities.ReadValueFrom("allowLineIntersect", ed =>
            {
                bool.TryParse(ed.Value, out var value);
                m_allowLineIntersectPattern = value;
            }, true);

            // Records whether either port key was read, so the default can be put back when a
            // saved diagram has neither.
            bool exist = false;
            entities.ReadValueFrom("portSize", ed =>
            {
                if (int.TryParse(ed.Value, out var value))
                {
                    ConstantDefine.PortSize = value;
                    exist = true;
                }
            }, true);

            entities.ReadValueFrom("maxPortSize", ed =>
            {
                if (int.TryParse(ed.Value, out var value))
                {
                    ConstantDefine.MaxPortSize = value;
                    exist = true;
                }
            }, true);

            if (!exist)
            {
                ConstantDefine.PortSize = 16;
            }

            // The stereotype is loaded into the diagram's Stereotype and then copied to the canvas
            // stereotype, names and visible style. Unlike every other key, this call passes
            // !isTemplate as its final argument.
            entities.ReadValueFrom("stereotype", ed =>
            {
                if (Stereotype != null)
                {
                    Stereotype.ReadValueFrom(ed.Entities, isTemplate);
                    if (Canvas != null)
                    {
                        Canvas.Stereotype.Names = Stereotype.Names;
                        Canvas.Stereotype.VisibleStyle = Stereotype.VisibleStyle;
                    }
                }
            }, !isTemplate);

            entities.ReadValueFrom("version", ed =>
            {
                Version = ed.Value;
            }, true);
        }

        #endregion Write & Read to Xml properties

        #endregion IDiagramProperty

        #region IDiagramFun

        #region TextEditor

        /// <summary>
        /// The editor is created on first access and then reused for the life of the diagram.
        /// </summary>
        public TextEditor TextEditor
        {
            get
            {
                m_textEditor ??= new TextEditor(this);
                return m_textEditor;
            }
        }

        private void AddTextEditor(ITextMeta txtMeta)
        {
            AddTextEditor(txtMeta, null);
        }

        /// <summary>
        /// Opens in-place editing only when the diagram allows updates and neither the text meta
        /// nor its parent is read-only. A null key becomes "" before it is passed on.
        /// </summary>
        private void AddTextEditor(ITextMeta txtMeta, string pressedKey)
        {
            if (!IsAllowOperationDgm(PermissionType.Update)) return;

            if (txtMeta.ReadOnly || (txtMeta.Parent != null && txtMeta.Parent.ReadOnly))
                return;

            pressedKey ??= "";
            TextEditor.AddTextEditorToDgm(txtMeta, pressedKey);
        }

        /// <summary>
        /// Moving keyboard focus to the diagram itself is how the editor is hidden here.
        /// </summary>
        public void HideEditor()
        {
            this.Focus();
        }

        #endregion TextEditor

        #region elements creating methods
        /**basic element creating*/

        private IElement CreateElementBaseParam(BaseCreatingParam param)
        {
            IElement result = null;
            if (param.Type != null)
            {
                // A concrete Type takes priority. TypeID with BaseTypeID is used only when Type is
                // null. With neither set, nothing is created and null is returned.
                result = CreateElement(param.Type);
            }
            else if (param.TypeID != null)
            {
                result = CreateElement(param.TypeID, param.BaseTypeID);
            }

            if (result != null)
            {
                // The element is marked as Creating and styled from the template before any caller
                // value is applied. Because of this order, the values given in param override the
                // template.
                result.ElementState = ElementState.Creating;
                SetElementStyleByTemplate(result);

                // An empty ID keeps whatever ID the created element already has. BusinessID, Name,
                // Text and Tag are always copied, even when null.
                if (!string.IsNullOrEmpty(param.ID)) result.ID = param.ID;
                result.BusinessID = param.BusinessID;
                result.Name = param.Name;
                result.Text = param.Text;
                result.Tag = param.Tag;

                //set user defined property
                if (param.InitProperty.Count > 0)
                {
                    AssignPropertyValue(result, param.InitProperty);
                }

                // The element enters the cache here, before the caller has checked its end points
                // or position.
                AddElementToCache(result);
            }

            return result;
        }

        /// <summary>
        /// Returns the created element first, then its main text meta if one was made, then any
        /// cascade elements. An empty array means creation was refused or the builder returned
        /// null. ExpandDiagram runs only after everything exists, so the diagram is sized to
        /// include the new elements.
        /// </summary>
        private IElement[] CreateElement(Func<IElement> createPureElement, BaseCreatingParam param)
        {
            bool isAllow = AllowCreatingElement(param);
            if (!isAllow) return Array.Empty<IElement>();

            IElement element = createPureElement.Invoke();
            if (element != null)
            {
                ITextMeta txtMeta = CreateTextMeta(element, param.MainTextID);

                // Only shapes go through parent expansion and stereotype-image handling. Lines
                // skip this step.
                if (element is IShape shape) ProcessExpandAndSterotype(shape);

                var elements = element.CreatCascadeElementWhenCreatingElement();

                var list = new List<IElement>(2) { element };
                if (txtMeta != null) list.Add(txtMeta);
                if (elements != null) list.AddRange(elements);

                ExpandDiagram();

                return list.ToArray();
            }
            else
            {
                return Array.Empty<IElement>();
            }
        }

        /// <summary>
        /// create text meta with default parameter
        /// </summary>
        private ITextMeta CreateTextMeta(IElement parent, string textID)
        {
            // Only elements that support text (ITextOper) get a main text meta. The meta starts at
            // the center point with the parent's Name and Text.
            if (parent is ITextOper textOper)
            {
                bool byMoveHandle = false;
                ITextMeta txtMeta = CreateAttachTextInner(parent, textID, parent.Name, parent.Text, TextMetaType.Main,
                    StandardPointType.Center, byMoveHandle, false, null);
                if (txtMeta != null)
                {
                    // Text on lines is aligned to the near side, and the template style is applied
                    // after that.
                    if (textOper is ILine) textOper.TextMeta.HorAlign = StringAlignment.Near;
                    SetTextMetaStyleByTemplate(parent, txtMeta);
                    parent.CreatedMainTextMeta(txtMeta);
                    // When the new text is not empty, its border points are worked out again and
                    // the cached FormattedText is cleared. Both are then rebuilt for the current
                    // text. Text on a port is made movable.
                    if (!string.IsNullOrEmpty(txtMeta.Text))
                    {
                        if (txtMeta.Parent is IPort) txtMeta.AllowMove = true;
                        txtMeta.ResetFormBorderPoints(false);
                        txtMeta.FormattedText = null;
                    }

                    // A shape with text may be enlarged so the measured text fits inside it.
                    if (parent is IShape shape && !string.IsNullOrEmpty(shape.Text))
                    {
                        SetShapeRectangle(shape, txtMeta);
                    }
                }

                return txtMeta;
            }
            else return null;
        }

        internal IElement[] CreateShapeElementInner(ShapeCreatingParam param)
        {
            return CreateElement(() => CreatePureShape(param), param);
        }

        private IShape CreatePureShape(ShapeCreatingParam param)
        {
            if (CreateElementBaseParam(param) is not IShape result) return null;

            if (!string.IsNullOrEmpty(param.AttachID))
            {
                result.AttachID = param.AttachID;
            }

            if (!string.IsNullOrEmpty(param.AttachIDSec))
            {
                result.AttachIDSec = param.AttachIDSec;
            }

            // With no points given, or when the shape does not allow drag-sizing, the shape takes
            // param.Size (unless it is EmptySize) and is centered on CenterPt. Otherwise the given
            // points form its border directly.
            if (param.Points.Length == 0 || !result.AllowDragSizeWhenCreating)
            {
                if (param.Size != ExtendClass.EmptySize)
                {
                    result.DefaultWidth = Convert.ToInt32(param.Size.Width);
                    result.DefaultHeight = Convert.ToInt32(param.Size.Height);
                }

                Point po = param.CenterPt;
                result.SetBorderPos(po);
            }
            else
            {
                result.AddBorderPoint(param.Points, false);
            }

            // Tells the parent that an attached child has been placed, so the parent can react to
            // the new position.
            if (!string.IsNullOrEmpty(param.AttachID))
            {
                if (result.Parent is IShape parent) parent.OnAttachElementPositionChanged(result);
            }

            return result;
        }

        private void ProcessExpandAndSterotype(IShape shape)
        {
            // A shape that is attached and allowed to expand its parent is moved inside the
            // parent's range, and the parent is then grown to hold it.
            if (shape.AllowExpandParentWhenAttach && !string.IsNullOrEmpty(shape.AttachID))
                SetElementToParentRange(shape);

            if (shape is ShapeMeta shapeMeta && shapeMeta.Stereotype != null
                && (shapeMeta.Stereotype.VisibleStyle == StereotypeVisibleStyle.ShapeImage
                    || shapeMeta.Stereotype.VisibleStyle == StereotypeVisibleStyle.ShapeImageAndText))
            {
                SetImageWhenVisStyleIsImage(shape);
            }
        }

        private void SetShapeRectangle(IShape shape, ITextMeta txtMeta)
        {
            // Applies to shapes with text other than ports, and to ports that are not simple
            // ports.
            bool flag = (shape != null && !string.IsNullOrEmpty(shape.Text) && shape is not Port) ||
                     (shape is Port port && !port.IsSimplePort);
            if (flag)
            {
                // Measures the text with no width limit, so the text is laid out on one line per
                // paragraph before the size is compared with the shape.
                Size newSize = MeasureString(txtMeta, double.PositiveInfinity);

                double width = newSize.Width;
                double height = newSize.Height;

                bool shapeSizeChanged;
                // The target size is the larger of the text size and the shape's optimal size
                // (when it auto-resizes or wraps) or its current size. The shape is only ever
                // grown here, never shrunk.
                if (shape.AutoResize || shape.AllowWrap)
                {
                    Size osSize = shape.GetOptimalSize(OptimalSizeType.None, 0);

                    //resize bounds
                    width = Math.Max(osSize.Width, width);
                    height = Math.Max(osSize.Height, height);
                }
                else
                {
                    var size = shape.Size;

                    width = Math.Max(size.Width, width);
                    height = Math.Max(size.Height, height);
                }
                newSize = new Size(width, height);

                shapeSizeChanged = false;

                width = newSize.Width;
                // The scene points are used as corners: width is sp[1].X - sp[0].X and height is
                // sp[2].Y - sp[1].Y. For example, a shape 100 wide at x=0 with text 120 wide gets
                // sp[1].X and sp[2].X set to 120. The left edge stays where it is.
                var sp = shape.GetScenePos();
                if (width > sp[1].X - sp[0].X)
                {
                    sp[1] = new Point(sp[0].X + newSize.Width, sp[1].Y);
                    sp[2] = new Point(sp[1].X, sp[2].Y);
                    shapeSizeChanged = true;
                }

                height = newSize.Height;
                if (height > sp[2].Y - sp[1].Y)
                {
                    sp[2] = new Point(sp[2].X, sp[1].Y + newSize.Height);
                    sp[3] = new Point(sp[3].X, sp[2].Y);
                    shapeSizeChanged = true;
                }

                // Changed corners are passed through GetRevisePoint before they are applied. The
                // text border is then rebuilt and its cached formatted text is cleared, so both
                // match the new size.
                if (shapeSizeChanged)
                {
                    sp = (shape.GetRevisePoint(sp));

                    shape.AddBorderPoint(sp, false);
                    txtMeta.ResetFormBorderPoints(true);
                    txtMeta.FormattedText = null;
                }
            }
        }

        private void SetElementToParentRange(IShape shape)
        {
            if (shape.Parent is IShape parentShape)
            {
                ModifyShapeLocation(shape, parentShape);

                ExpandParentShape(shape, parentShape);
            }
        }

        /// <summary>
        /// Pushes the child right and down until its top-left corner is at least
        /// ToAttachElemEdgeDistance inside the parent's top-left. For example, with a parent left
        /// of 100, a distance of 10 and a child left of 105, dx is 5. Every point moves by 5, which
        /// keeps the shape's size. Children that are already far enough inside are not moved.
        /// </summary>
        private void ModifyShapeLocation(IShape currShape, IShape parentShape)
        {
            double dx = 0, dy = 0;
            Point[] currPos = currShape.GetScenePos();

            Point[] parentPos = parentShape.GetScenePos();

            if (currPos[0].X < parentPos[0].X + currShape.ToAttachElemEdgeDistance) dx = parentPos[0].X + currShape.ToAttachElemEdgeDistance - currPos[0].X;
            if (currPos[0].Y < parentPos[0].Y + currShape.ToAttachElemEdgeDistance) dy = parentPos[0].Y + currShape.ToAttachElemEdgeDistance - currPos[0].Y;

            if (dx != 0 || dy != 0)
            {
                for (int i = 0; i < currPos.Length; i++)
                {
                    currPos[i] = new Point(currPos[i].X + dx, currPos[i].Y + dy);
                }

                UpdateBorderPoints(currShape, currPos);
            }
        }

        /// <summary>
        /// Sets public properties by name through reflection. Keys that match no property are
        /// ignored. A value whose type does not fit the property makes SetValue throw.
        /// </summary>
        private void AssignPropertyValue(IElement ele, Dictionary<string, object> initProperty)
        {
            if (initProperty != null)
            {
                foreach (var iniP in initProperty)
                {
                    PropertyInfo pri = ele.GetType().GetProperty(iniP.Key);
                    if (pri != null)
                    {
                        pri.SetValue(ele, iniP.Value, null);
                    }
                }
            }
        }

        private void SetImageWhenVisStyleIsImage(IShape shape)
        {
        }

        internal IElement[] CreateLineElementInner(LineCreatingParam param)
        {
            // After the line is created, its end-point positions are settled. A pending start/end
            // exchange is applied to the line. The exchange flag is cleared unless creation
            // continues.
            var lst = CreateElement(() => CreatePureLine(param), param);

            if (lst.IsNotEmpty() && lst[0] is ILine line)
            {
                InferPointAndEndPointInfo(line);
                if (m_startEndExchanged) line.StartEndExchange(false);
                if (!ContinueCreating) SetLineStartEndExchange(false);
                // Lines with text get the border points of all their text metas rebuilt once the
                // end points are final.
                if (!string.IsNullOrEmpty(line.Text))
                {
                    ((ITextOper)line).ResetAllTextMetasBorderPoints(this);
                }
            }

            return lst;
        }

        private ILine CreatePureLine(LineCreatingParam param)
        {
            if (CreateElementBaseParam(param) is not ILine result)
            {
                return null;
            }

            // Without a ready end point, one is built from the source element and start point.
            // GetConnPoint is asked first for a port connection. When no connection point is
            // found, the method returns null and creation yields an empty result.
            if (param.Start == null)
            {
                /**first try find connect line on ports*/
                Point sp = GetConnPoint(param.SourceID, param.StartPoint, param.Points, true);
                if (sp == ExtendClass.EmptyPoint) return null;

                result.Start = CreateEndPoint(result, param.SourceID, true, sp);
            }
            else
            {
                result.Start = CreateEndPoint(result, param.Start);
            }

            if (param.End == null)
            {
                /**first try find connect line on ports*/
                Point sp = GetConnPoint(param.TargetID, param.EndPoint, param.Points, false);
                if (sp == ExtendClass.EmptyPoint) return null;

                result.End = CreateEndPoint(result, param.TargetID, false, sp);
            }
            else result.End = CreateEndPoint(result, param.End);

            // The points are assigned after both ends are set.
            result.Points = param.Points;

            return result;
        }

        private void InferPointAndEndPointInfo(ILine line)
        {
            // BorderNo -1 with Distance 0 means that end point has no stored position on a border.
            // In that case, rectangular lines with an attached end are converted to rectangular
            // routing. Other line types have each end set from its temporary point, when one is
            // set, and then have their stored positions cleared.
            if ((line.Start.BorderNo == -1 && line.Start.Distance == 0)
                || (line.End.BorderNo == -1 && line.End.Distance == 0))
            {
                if (line.LineType == LineType.Rectangular)
                {
                    if (line.End.AttachElem != null)
                    {
                        ((MelveRel.DiagramMap.Core.Model.Line.Line)line).ConvertRectangular();
                    }
                }
                else
                {
                    if (line.Start.GetTempPoint() != ExtendClass.EmptyPoint) ((MelveRel.DiagramMap.Core.Model.Line.Line)line).LineTypeOper.SetEndPoint(line.Start, line.Start.GetTempPoint());
                    if (line.End.GetTempPoint() != ExtendClass.EmptyPoint) ((MelveRel.DiagramMap.Core.Model.Line.Line)line).LineTypeOper.SetEndPoint(line.End, line.End.GetTempPoint());
                    line.ClearEndPointPosition();
                }
            }
            else
            {
                // When both ends have stored positions, non-rectangular lines still have them
                // cleared. Rectangular lines keep theirs.
                if (line.LineType != LineType.Rectangular) line.ClearEndPointPosition();
            }
        }

        #endregion elements creating methods
        #endregion IDiagramFun
        #endregion Interface methods and events implementation
    }
}
