/*
 * Renders a rectangle shape in one of two modes: a plain summary box drawn by the base rectangle,
 * or an overview that shows a scaled picture of another diagram named by BingdingDgmID.
 * CreateOverview asks the owning diagram whether that target is a map or a table/matrix. For a
 * map, FillDgmMap loads or builds the target diagram, registers this shape among its Views and
 * notifies it. For a table/matrix, FillTableAndMatrix fetches an image and hands it to
 * SetOverrideImage, which keeps it in m_orimage and derives m_thumbnailImage scaled to the shape's
 * current size. Draw, BorderPointChanged and GetOptimalSize all read those two images, and
 * WriteValueTo/ReadValueFrom persist the binding, mode and representation type.
 */
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Line;
using MelveRel.DiagramMap.Core.Views;
using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using System;
using System.Collections.Generic;

namespace MelveRel.DiagramMap.Core.Model.Shape
{
    public   class ImageSummary:Rectangle
    {
        private ImageType m_imgType = ImageType.Summary;
        private RepresentType m_repType = RepresentType.Map;
        /// <summary>
        /// Margin in scene units added past the element bounds when sizing the shape
        /// (SetCurrElementSize) or a freshly built diagram (SetDiagramSize).
        /// </summary>
        private int m_toEdge = 20;
        /// <summary>
        /// Scale factor last computed by GetThumbnailSize: the smaller of the width and height
        /// ratios.
        /// </summary>
        private Double m_ratio = 0;
        /// <summary>
        /// Full-size source picture; the thumbnail is always regenerated from this rather than from
        /// the previous thumbnail.
        /// </summary>
        private IImage m_orimage = null;
        private IImage m_thumbnailImage = null;
        private int m_autoMaxSize = 500;
        /// <summary>
        /// Height reserved below the table/matrix picture for the caption, both in
        /// FillTableAndMatrix sizing and in GetThumbnailSize.
        /// </summary>
        private int m_captionHeight = 20;
        private string m_bindingDgmID = null;
        /// <summary>
        /// Set for the duration of CreateOverview so that Draw does not start a second overview
        /// build while one is running.
        /// </summary>
        private bool m_startGetImage = false;
        /// <summary>
        /// Scene-space corners of the caption outline last drawn by DrawCaptionBorder; WriteValueTo
        /// stores them as "captionPts".
        /// </summary>
        private List<Point> m_list = new List<Point>();
        public ImageSummary()
            :base()
        {
            DefaultWidth = 100;
            DefaultHeight = 60;
            this.FillPattern.FillColor1 = Colors.White;
            this.FillPattern.FillColor2 = Colors.White;

            Stereotype.VisibleStyle = StereotypeVisibleStyle.ShapeImageAndText;
        }
        public string BingdingDgmID
        {
            get
            {
                return m_bindingDgmID;
            }
            set
            {
                if (m_bindingDgmID != value)
                {
                    m_bindingDgmID = value;
                }
            }
        }
        public RepresentType RepType
        {
            get
            {
                return m_repType;
            }
            set
            {
                if (m_repType != value)
                    m_repType = value;
            }
        }
        public ImageType ImageType
        {
            get
            {
                return this.m_imgType;
            }
            set
            {
                if (this.m_imgType != value)
                {
                    this.m_imgType = value;
                }
            }
        }
        /// <summary>
        /// Overview drawing paints a white background, lazily builds the overview on first draw,
        /// blits the thumbnail at its own pixel size, and for maps adds the caption outline and
        /// text on top.
        /// </summary>
        public override void Draw(DrawingContext graphics, IDiagram dgm)
        {
            if (this.ImageType == ImageType.Summary)
                base.Draw(graphics,  dgm);
            else if (this.ImageType == ImageType.Overview)
            {
                Rect rc = GeoToolkit.GetRect(GetDiagramPos());
                graphics.FillRectangle(Brushes.White, rc);
                // Only builds when nothing is in progress, no thumbnail exists yet and a binding
                // is set; fixSize true keeps the current box size.
                if (!m_startGetImage && m_thumbnailImage == null && !string.IsNullOrEmpty(this.BingdingDgmID) && this.ImageType == ImageType.Overview)
                {
                    CreateOverview(this.BingdingDgmID, true);
                }
                if (this.m_thumbnailImage != null)
                {
                    Point[] ps = this.GetScenePos(false);
                    if (this.BorderPattern.IsDraw)
                        this.DrawBorder(graphics,  dgm, dgm.GetDiagramPtsByScenePts(ps));

                    // The thumbnail is anchored at the top-left corner (ps[0]) and is not
                    // stretched; GetThumbnailSize already fitted it to the box.
                    Point pt = dgm.GetDiagramPtByScenePt(ps[0]);
                    this.m_thumbnailImage.Draw(graphics, new Rect(0, 0, this.m_thumbnailImage.Size.Width, this.m_thumbnailImage.Size.Height), new Rect(pt, m_thumbnailImage.Size));
                }
                if(this.RepType == RepresentType.Map)
                {
                    DrawCaptionBorder(graphics, dgm);
                    DrawText(graphics,  dgm);
                }
            }
        }

        /// <summary>
        /// Draws a tab-shaped outline under the caption text: down the text height, across its
        /// width, a 5-unit diagonal up-right, then straight up to the top edge. Example: top-left
        /// (10,10) with text 40x12 gives (10,23), (50,23), (55,18), (55,10).
        /// </summary>
        private void DrawCaptionBorder(DrawingContext graphics, IDiagram dgm)
        {
            if (this.BorderPattern.IsDraw && TextMeta != null && (!string.IsNullOrEmpty(TextMeta.Text) || !string.IsNullOrEmpty(TextMeta.FormatDescribe)))
            {
                Point[] ps = GetScenePos(false);
                // Infinite width measures the caption as a single unwrapped line.
                Size size = TextMeta.GetTextMetaSize(this.Diagram, Double.PositiveInfinity, true);
                if (size.Width > 0 && size.Height > 0)
                {
                    Point pt1 = new Point(ps[0].X, ps[0].Y + size.Height + 1);
                    Point pt2 = new Point(pt1.X + size.Width, pt1.Y);
                    Point pt3 = new Point(pt2.X + 5, pt2.Y - 5);
                    Point pt4 = new Point(pt3.X, ps[0].Y);

                    Point[] nps = new Point[] { pt1, pt2, pt3, pt4 };

                    Point[] pts = dgm.GetDiagramPtsByScenePts(nps);
                    graphics.DrawLines(this.BorderPattern.Pen, pts);

                    // The cached outline is replaced when it is empty or its first point has
                    // moved, and only then is the diagram asked to store the business data, so
                    // unchanged redraws do not trigger a store.
                    if (m_list.Count == 0 || (m_list[0] != nps[0]))
                    {
                        m_list.Clear();
                        m_list.AddRange(nps);
                        dgm.TriggerBusinessStore(this, false);
                    }
                }
            }
        }
        /// <summary>
        /// After creation, a summary box is made tall enough for a 25-unit band plus 1 unit plus
        /// the wrapped text, an overview is built at full size if a binding exists, and the caption
        /// is made non-editable.
        /// </summary>
        public override void CreatedElement(IDiagram dgm)
        {
            base.CreatedElement(dgm);
            if (TextMeta != null && this.ImageType == ImageType.Summary)
            {
                Point[] ps = base.GetScenePos(false);
                Double textMetaHeight = ps[2].Y - ps[1].Y;
                Size txtMetaSize = TextMeta.GetTextMetaSize(dgm, ps[1].X - ps[0].X, true);
                // Example: text measured at the box width is 30 high and the box is 50 high;
                // 25+1+30 = 56 > 50, so the bottom corners move to top+56.
                if (25 + 1 + (txtMetaSize.Height) >textMetaHeight)
                {
                    ps[2] = new Point(ps[2].X, ps[1].Y + 25 + 1 + txtMetaSize.Height);
                    ps[3] = new Point(ps[3].X, ps[2].Y);
                    dgm.UpdateBorderPoints(this, ps);
                }
            }
            if (!string.IsNullOrEmpty(this.BingdingDgmID) && this.ImageType == ImageType.Overview)
                CreateOverview(this.BingdingDgmID, false);
            if (TextMeta != null)
            {
                dgm.UpdateValue(TextMeta, "AllowToEdit", false, false);
            }
        }

        /// <summary>
        /// Builds the overview for dgmID and picks the representation from the owning diagram's
        /// answer; fixSize is passed through so callers from Draw keep the box size while creation
        /// and mode changes may resize it.
        /// </summary>
        private void CreateOverview(string dgmID, bool fixSize = false)
        {
            m_startGetImage = true;
            // A new target is recorded through the diagram's UpdateValue rather than by setting
            // the field directly.
            if(dgmID != this.BingdingDgmID)
            {
                Diagram.UpdateValue(this, "BingdingDgmID", dgmID, false);
            }
            bool isMap = ((Diagram)Diagram).OnGeRepresentType(dgmID);
            if (isMap)
                this.m_repType = RepresentType.Map;
            else
                this.m_repType = RepresentType.TableOrMartrix;

            switch (this.m_repType)
            {
                case RepresentType.TableOrMartrix:
                    FillTableAndMatrix(dgmID, fixSize);
                    break;
                default:
                    FillDgmMap(dgmID, fixSize);
                    break;
            }
            m_startGetImage = false;
        }
        /// <summary>
        /// Fills a map overview by attaching elements of the target diagram and registering this
        /// shape as one of its views.
        /// </summary>
        private void FillDgmMap(string dgmID, bool fixSize = false)
        {
            Point[] oldps = GetScenePos(false);
            // True when either side still equals the default size, i.e. the box has not been sized
            // to content yet; only then does an already loaded diagram supply elements for
            // resizing.
            bool isNotModel = (oldps[1].X - oldps[0].X) == (base.DefaultWidth) ||
                            (oldps[2].Y - oldps[1].Y) == base.DefaultHeight;
            bool isClose = false;

            IElement[] eles = Array.Empty<IElement>();
            IDiagram dgm = Core.DiagramManager.GetDiagram(dgmID);
            // The target is not loaded, so a temporary DiagramView is built, filled with the
            // target's elements and disposed once it has been notified.
            if (dgm == null)
            {
                dgm = InitDiagram(dgmID);
                // Replaces the ID set by InitDiagram with the bound ID when one is set.
                if (BingdingDgmID != null)
                    dgm.DiagramID = BingdingDgmID;
                eles = GetElementID(dgmID);
                AddElements(dgm, eles);
                isClose = true;
            }
            else
            {
                if (isNotModel)
                {
                    eles = GetElementID(dgmID);
                }

            }
            // Elements fetched from the owner may still point at another diagram; they are
            // re-parented to the one being drawn.
            foreach (IElement child in eles)
            {
                if (child.Diagram != dgm)
                {
                    ((BaseElement)child).Diagram = dgm;
                }
            }
            // With an empty element array SetCurrElementSize returns at once, so a loaded diagram
            // whose box is already sized keeps its size.
            if (!fixSize)
                SetCurrElementSize(eles); 

            if (dgm != null)
            {
                base.VisibleSelectedMark = true;
                if (!dgm.Views.Contains(this))
                    dgm.Views.Add(this);
                ((Diagram)dgm).NotifyDrawImageSummary();
                if (isClose)
                    ((Diagram)dgm).Dispose();
            }
        }

        /// <summary>
        /// Widens the box to the optimal width in overview mode when a source image exists; it
        /// never narrows it and never changes the height.
        /// </summary>
        private void ReCalcuSize()
        {
            if (ImageType == ImageType.Overview && m_orimage != null)
            {
                Point[] ps = GetScenePos(false);
                Size size = GetOptimalSize(OptimalSizeType.None);
                if (ps[1].X - ps[0].X < size.Width)
                {
                    ps[1] = new Point(ps[0].X + size.Width, ps[1].Y);
                    ps[2] = new Point(ps[1].X, ps[2].Y);
                    Diagram.UpdateBorderPoints(this, ps);
                }
 
            }
        }

        /// <summary>
        /// Fetches the table/matrix picture; a null result leaves the previous images untouched.
        /// </summary>
        private void FillTableAndMatrix(string dgmID, bool fixSize)
        {
            IImage orimage = ((Diagram)Diagram).OnGetTableOrMatrix(dgmID);
            if (orimage == null) return;
            Point[] ps = GetScenePos(false);

            double textMetaHeight = ps[2].Y - ps[1].Y;
            if (!fixSize)
            {
                // Only the height is compared, but a mismatch resizes both sides to the image size
                // plus the caption band. Example: a 300x200 image gives a 300x220 box.
                if ((orimage.Size.Height + m_captionHeight) != textMetaHeight)
                {
                    ps[1] = new Point(ps[0].X + orimage.Size.Width, ps[1].Y);
                    ps[2] = new Point(ps[1].X, ps[1].Y + orimage.Size.Height + m_captionHeight);
                    ps[3] = new Point(ps[3].X, ps[2].Y);
                    Diagram.UpdateBorderPoints(this, ps);
                }
            }
            this.SetOverrideImage(orimage,true);
        }
        private IElement[] GetElementID(string dgmID)
        {
            IElement[] eles = base.Diagram.OnGetAllElements(dgmID);
            return eles;
        }
        /// <summary>
        /// Builds an empty view with zero margins to host the target's elements.
        /// </summary>
        private Diagram? InitDiagram(string dgmID)
        {
            DiagramView dgm = new DiagramView();
            dgm.DiagramID = dgmID;
            dgm.DisMargin = new Margin(0, 0, 0, 0);
            return dgm;
        }

        /// <summary>
        /// Attaches, caches and then completes loading in three separate passes, so every element
        /// is attached and in the cache before any LoadCompleted runs; each element must be a
        /// BaseElement or the loop cast throws.
        /// </summary>
        public void AddElements(IDiagram dgm, IElement[] eles)
        {
            if (eles.IsEmpty())
                return;
            foreach (BaseElement child in eles)
            {
                child.DiagramID = dgm.DiagramID;
                child.Diagram = dgm;
                child.VisibleSelectedMark = false;
            }
            foreach (BaseElement child in eles)
            {
                dgm.AddElementToCache(child);
            }
            foreach (IElement child in eles)
            {
                child.LoadCompleted(dgm);
            }
            SetDiagramSize(dgm, eles);
        }

        /// <summary>
        /// Sizes the host diagram to the elements' bounds plus the margin. Example: bounds right
        /// 480.7 and bottom 300 give a 500 x 320 display size, since the int cast truncates before
        /// 20 is added.
        /// </summary>
        private void SetDiagramSize(IDiagram dgm, IElement[] eles)
        {
            Diagram diagram = (Diagram)dgm;
            Rect rc = CommonFun.GetRect(eles);
            diagram.CanvasBackColor = Avalonia.Media.Colors.White;
            diagram.DisplayWidth = (int)rc.Right + this.m_toEdge;
            diagram.DisplayHeight = (int)rc.Bottom + this.m_toEdge;
            diagram.Width = dgm.DisplayWidth;
            diagram.Height = dgm.DisplayHeight;
        }


        /// <summary>
        /// Resizes the box so it spans the elements' bounds measured from the origin plus the
        /// margin, keeping the top-left corner fixed.
        /// </summary>
        private void SetCurrElementSize(IElement[] eles)
        {
            if (eles.IsEmpty())
                return;
            Rect rc = CommonFun.GetRect(eles);
            // With a non-negative left edge the width runs from 0 to Right; with a negative one
            // only the bounds' own width is used. Example: X=50, W=400 gives 450+20 = 470; X=-10,
            // W=400 gives 400+20 = 420.
            if (rc.X < 0)
                rc = rc.WithWidth(rc.Right - rc.Left);
            else
                rc = rc.WithWidth(rc.Right);
            rc = rc.WithWidth(rc.Width + m_toEdge);
            if (rc.Y < 0)
                rc = rc.WithHeight(rc.Bottom - rc.Top);
            else
                rc = rc.WithHeight(rc.Bottom);
            rc = rc.WithHeight(rc.Height + m_toEdge);
            rc = rc.WithX(0);
            rc = rc.WithY(0);
            // Corner order is top-left, top-right, bottom-right, bottom-left; ps[0] stays put and
            // the other three follow the new width and height.
            Point[] ps = GetScenePos(false);
            ps[1] = ps[1].WithX(ps[0].X + rc.Width);
            ps[2] = ps[2].WithX(ps[1].X);
            ps[2] = ps[2].WithY(ps[1].Y + rc.Height);
            ps[3] = ps[3].WithY(ps[2].Y);
            Diagram.UpdateBorderPoints(this, ps);
        }
        /// <summary>
        /// In overview mode the caption sits at the top-left corner at its single-line size instead
        /// of the base layout.
        /// </summary>
        public override Rect GetTextMetaRectangle(IDiagram dgm, ITextMeta txtElem)
        {
            if (this.ImageType == ImageType.Overview)
            {
                Size size = txtElem.GetTextMetaSize(dgm, Double.PositiveInfinity,true);
                Point[] ps = GetScenePos(false);
                return new Rect(ps[0].X, ps[0].Y + 0, size.Width, size.Height);
            }
            else
                return base.GetTextMetaRectangle(dgm, txtElem);
        }
        /// <summary>
        /// A resized overview gets a fresh thumbnail fitted to the new border.
        /// </summary>
        protected override void BorderPointChanged(Point[] oldPs, Point[] newPs)
        {
            base.BorderPointChanged(oldPs, newPs);
            if (this.ImageType == ImageType.Overview)
            {
                this.SetThumbnailImage();
            }
        }
        /// <summary>
        /// Deleting drops the source image, so ReCalcuSize, GetOptimalSize and SetThumbnailImage
        /// stop using it until a new one is set.
        /// </summary>
        public override void DeletedElement(IElement[] eles)
        {
            base.DeletedElement(eles);
            if (m_orimage != null)
            {
                m_orimage = null;
            }
        }
        /// <summary>
        /// Null images are ignored; when setThumbnailImg is true the thumbnail is rebuilt and the
        /// diagram repainted, so Diagram must be set.
        /// </summary>
        public void SetOverrideImage(IImage orimage, bool setThumbnailImg)
        {
            if (orimage == null)
                return;
            if (m_orimage != null)
            {
                m_orimage = null;
            }
            m_orimage = orimage;
            if (setThumbnailImg)
            {
                SetThumbnailImage();
                Diagram.Invalidate();
            }
        }
        /// <summary>
        /// Without a source image the thumbnail is cleared and stays null.
        /// </summary>
        private void SetThumbnailImage()
        {
            if (m_thumbnailImage != null)
            {
                m_thumbnailImage = null;
            }
            if (m_orimage != null)
                m_thumbnailImage = GetThumbnail(m_orimage);
        }

        /// <summary>
        /// Returns null when the fitted size has no area; otherwise renders the source into a new
        /// bitmap.
        /// </summary>
        private IImage GetThumbnail(IImage image)
        {
            Size thumbSize = GetThumbnailSize(image);
            if (thumbSize.Width <= 0 || thumbSize.Height <=0)
                return null;
            Avalonia.Rect rc = new Avalonia.Rect(1, 1, thumbSize.Width,thumbSize.Height);
            // The bitmap is one pixel smaller than the fitted size in each dimension and the
            // source is drawn offset by one pixel; a fitted 200x100 gives a 199x99 bitmap.
            RenderTargetBitmap bmp = new RenderTargetBitmap(new PixelSize((int)thumbSize.Width - 1, (int)thumbSize.Height-1));

            using(var ctx = bmp.CreateDrawingContext())
            {
                ctx.DrawImage(image, new Rect(0, 0, image.Size.Width, image.Size.Height), rc);
            }
            return bmp;
        }
        /// <summary>
        /// Fits the image inside the box less one unit each way, and for tables also less the
        /// caption band, keeping the aspect ratio. Example: box 301x221, table image 600x400:
        /// 300/600 = 0.5 and (221-1-20)/400 = 0.5, so 300x200.
        /// </summary>
        private Size GetThumbnailSize(IImage image)
        {
            Size elemSize = this.Size;
            Double ratioWidth = (1.0 * (elemSize.Width - 1) / image.Size.Width);
            Double ratioHeight = 1.0 * (elemSize.Height - 1 - (m_repType == RepresentType.TableOrMartrix ? m_captionHeight : 0)) / image.Size.Height;
            m_ratio = Math.Min(ratioWidth, ratioHeight);
            // Convert.ToInt32 rounds to the nearest integer, with halves going to the even one.
            return new Size(Convert.ToInt32(1.0 * image.Size.Width * m_ratio), Convert.ToInt32(1.0 * image.Size.Height * m_ratio));

        }
        /// <summary>
        /// Writes the binding only when set, the image type only for overview, the representation
        /// type only outside templates, and the caption points plus a PNG base64 thumbnail only for
        /// an overview whose thumbnail is a Bitmap.
        /// </summary>
        public override void WriteValueTo(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            base.WriteValueTo(entities, isTemplate);
            if (!string.IsNullOrEmpty(BingdingDgmID))
                entities.Add(new EntityDefinition("bindingDgmID", BingdingDgmID));
            if (ImageType == ImageType.Overview)
                entities.Add(new EntityDefinition("imgType", ((int)ImageType).ToString()));
            if (!isTemplate)
                entities.Add(new EntityDefinition("repType", ((int)m_repType).ToString()));
            if (ImageType == ImageType.Overview && m_thumbnailImage is Bitmap bmp)
            {
                // Points are written as "x,y" pairs separated by single spaces; the trailing space
                // is cut off, and an empty list writes an empty string.
                string txtPts = string.Empty;
                foreach (Point pt in m_list)
                {
                    txtPts += pt.X.ToString() + "," + pt.Y.ToString() + " ";
                }
                if (txtPts.Length > 0)
                {
                    txtPts = txtPts.Substring(0, txtPts.Length - 1);
                }
                entities.Add(new EntityDefinition("captionPts", txtPts));

                string strImg = CommonFun.ToBase64(bmp, CommonFun.BitmapFormat.Png);
                if (!string.IsNullOrEmpty(strImg))
                {
                    entities.Add(new EntityDefinition("summaryImg", strImg));
                }
            }
        }
        /// <summary>
        /// Reads back the binding, image type and representation type; non-numeric type values are
        /// skipped and leave the current value.
        /// </summary>
        public override void ReadValueFrom(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            base.ReadValueFrom(entities, isTemplate);
            entities.ReadValueFrom("bindingDgmID", (ed) =>
            {
                    m_bindingDgmID = ed.Value;
            }, !isTemplate);
            entities.ReadValueFrom("imgType", (ed) =>
              {
                  if (int.TryParse(ed.Value, out int intV))
                  {
                      // Any integer is accepted by the cast, including ones that match no named
                      // ImageType.
                      m_imgType = (ImageType)intV;
                  }
              }, !isTemplate);
            entities.ReadValueFrom("repType", (ed) =>
            {
                if (int.TryParse(ed.Value, out int intV))
                    m_repType = (RepresentType)intV;
            }, !isTemplate);
        }

        /// <summary>
        /// After loading, forces the stereotype style back to image-and-text and, only when the
        /// style had to change, widens the box to the caption width plus 2 if the text is wider.
        /// </summary>
        public override void LoadCompleted(IDiagram dgm)
        {
            base.LoadCompleted(dgm);
            if (Stereotype.VisibleStyle != StereotypeVisibleStyle.ShapeImageAndText)
            {
                Stereotype.VisibleStyle = StereotypeVisibleStyle.ShapeImageAndText; 
                if (TextMeta != null)
                {
                    Size txtMetaSize = TextMeta.GetTextMetaSize(true);
                    if (txtMetaSize.Width > this.Size.Width)
                    {
                        Point[] ps = GetScenePos(false);
                        ps[1] = ps[1].WithX(ps[0].X + txtMetaSize.Width + 2);
                        ps[2] = ps[2].WithX(ps[1].X);
                        dgm.UpdateBorderPoints(this, ps);
                        // The caption's border points and cached formatted text are reset so the
                        // text is laid out again for the new width.
                        TextMeta.ResetFormBorderPoints(false);
                        TextMeta.FormattedText = null;
                    }
                }
            }
        }

        /// <summary>
        /// Switching to Summary shows the stereotype and makes the box DefaultWidth wide and 25 +
        /// wrapped text height + 1 tall before the drag-up optimal sizing; switching to Overview
        /// hides it and builds the overview from the binding, falling back to BusinessID.
        /// </summary>
        private void ConvertImageType(ImageType imgType)
        {
            if (imgType == ImageType.Summary)
            {
                SetStereotypeVisibleStyle(StereotypeVisibleStyle.ShapeImageAndText, false);
                Size keepSize = GetOptimalSize(OptimalSizeType.None);
                Point[] ps = GetScenePos(false);
                ps[1] = ps[1].WithX(ps[0].X + DefaultWidth);
                ps[2] = ps[2].WithX(ps[1].X);
                // The text is measured at DefaultWidth - 1 so the height matches the narrowed box.
                Size size = TextMeta.GetTextMetaSize(Diagram, DefaultWidth - 1, true);
                double keepHeight = 25 + size.Height + 1;
                ps[2] = ps[2].WithY(ps[1].Y + keepHeight);
                ps[3] = ps[3].WithY(ps[2].Y);
                Diagram.UpdateBorderPoints(this, ps);
                SetOptimalSize(SetSizeType.DragUp);
            }
            else
            {
                SetStereotypeVisibleStyle(StereotypeVisibleStyle.DoNotDisplay, false);
                if (string.IsNullOrEmpty(this.BingdingDgmID))
                {
                    if (!string.IsNullOrEmpty(BusinessID))
                        CreateOverview(BusinessID, false);
                }
                else
                    CreateOverview(this.BingdingDgmID, false);
            }
            // The owning diagram is told of the mode change only when a binding is set, with true
            // for Overview.
            if (Diagram != null && BingdingDgmID != null)
                ((Diagram)Diagram).OnOverviewImageTypeChanged(BingdingDgmID, this, imgType == ImageType.Overview);
        }

        /// <summary>
        /// Update type 39 rebinds the shape to the single item's text; type 40 parses the item as a
        /// RepresentType; all other types go to the base class.
        /// </summary>
        protected override void UpdatePropertyValue(IDiagram dgm, ITextMeta[] textMetas, BusinessUpdateContent content)
        {
            if (content.UpdateType == 39)
            {
                // Requires exactly one item with non-empty text, and only issues the update when
                // the ID actually differs.
                if (dgm != null&& content.Items.Count == 1 && !string.IsNullOrEmpty(content.Items[0].Text))
                {
                    if (this.BingdingDgmID != content.Items[0].Text)
                        dgm.UpdateValue(this, "BingdingDgmID", content.Items[0].Text, false);
                }

            }
            else if (content.UpdateType == 40)
            {
                if (!string.IsNullOrEmpty(content.Items[0].Text))
                {
                    if (int.TryParse(content.Items[0].Text, out int intV))
                    {
                        RepresentType repType = (RepresentType)intV;
                        if (this.m_repType != repType)
                            dgm.UpdateValue(this, "RepType", repType, false);
                    }
                }
            }
            else
                base.UpdatePropertyValue(dgm, textMetas, content);
        }

        /// <summary>
        /// All updates of a mode switch are grouped between BeginCommandSet and EndCommandSet; the
        /// final border rectangle is recorded as "ImgRc" after conversion and text reset so it
        /// reflects the resized box.
        /// </summary>
        public void SetImageType(ImageType type)
        {
            Diagram.BeginCommandSet();
            Diagram.UpdateValue(this, "ImageType", type, false);
            ConvertImageType(type);
            ResetAllTextMetasBorderPoints(Diagram, true);
            TextMeta.FormattedText = null;
            Diagram.UpdateValue(this, "ImgRc", this.GetSceneRectangle(), false);
            Diagram.EndCommandSet();
            Diagram.Invalidate();
        }
        /// <summary>
        /// Sets the binding field directly rather than through UpdateValue, and rebuilds the
        /// overview only in overview mode.
        /// </summary>
        public  void UpdateSourceDiagramID(string dgmID)
        {
            BingdingDgmID = dgmID;
            if(this.ImageType == ImageType.Overview)
                CreateOverview(dgmID,false);
        }
        /// <summary>
        /// For an overview with a source image: the image size, plus the caption band for tables,
        /// widened to the caption's single-line width plus 10. Example: table image 300x200 with a
        /// 350-wide caption gives 360x220.
        /// </summary>
        public override Size GetOptimalSize(OptimalSizeType type = OptimalSizeType.None, double cwidth = 0)
        {
            if (this.ImageType == ImageType.Overview
                    && m_orimage != null)
            {
                Size size = m_orimage.Size;
                if (m_repType == RepresentType.TableOrMartrix)
                    size = size.WithHeight(size.Height + m_captionHeight);
                if (Diagram != null)
                {
                    size = size.WithWidth(Math.Max(TextMeta.GetTextMetaSize(Diagram, Double.PositiveInfinity, true).Width + 10, size.Width));
                }
                return size;
            }
            else
            {
                // Otherwise the caption size plus small padding, never below the default 100x60.
                Size txtsize = TextMeta.GetTextMetaSize(true);
                double neww= Math.Max(txtsize.Width + 2, DefaultWidth);
                double newh = Math.Max(txtsize.Height + 3, DefaultHeight);
                return new Size(neww, newh);
            }
          
        }

        /// <summary>
        /// Text changes with a non-empty format description may widen an overview box through
        /// ReCalcuSize.
        /// </summary>
        protected override void OnTextChanged(string oldText, string newText)
        {
            base.OnTextChanged(oldText, newText);
            if (!string.IsNullOrEmpty(TextMeta.FormatDescribe))
            {
                ReCalcuSize();
            }
        }

        /// <summary>
        /// Undoing a delete rebuilds a map overview so its attached elements and size follow the
        /// restored state.
        /// </summary>
        public override void UndoCommand(ICommand cmd)
        {
            base.UndoCommand(cmd);
            if (cmd is Core.DeleteCommand)
            {
                if (this.ImageType == ImageType.Overview)
                {
                    if (RepType == RepresentType.Map)
                        FillDgmMap(this.BingdingDgmID, false);
                }
            }
        }
        public override void RedoCommand(ICommand cmd)
        {
            base.RedoCommand(cmd);
        }
        /// <summary>
        /// In overview mode clamps a corner drag so the box never shrinks below the caption box
        /// plus 20 each way; growing drags pass unchanged, and only the first moved point's index
        /// is checked.
        /// </summary>
        protected override Point GetDeltaPt(MovedElement movEle, Point[] ps, Point deltaPt)
        {
            if(this.ImageType == ImageType.Summary)
            {
                return base.GetDeltaPt(movEle, ps, deltaPt);
            }
            else
            {
                Size size = GetMinSizeWhenOverview();
                Double dw = ps[1].X - ps[0].X;
                Double dh = ps[2].Y - ps[1].Y;
                // Top-left corner: positive X or Y shrinks the box. Example: width 200, minimum
                // 120, dx 100 leaves 100 < 120, so dx becomes 80.
                if (movEle.MovedPoints[0].Index == 0)
                {
                    if(deltaPt.X>0)
                    {
                        if (dw - deltaPt.X < size.Width)
                            deltaPt = new Point(dw - size.Width, deltaPt.Y);
                    }
                    if (deltaPt.Y > 0)
                    {
                        if (dh - deltaPt.Y < size.Height)
                            deltaPt = new Point(deltaPt.X, dh - size.Height);
                    }
                }
                else if (movEle.MovedPoints[0].Index == 1)
                {
                    // Top-right corner: negative X shrinks the width, positive Y shrinks the
                    // height.
                    if (deltaPt.X < 0)
                    {
                        if (dw + deltaPt.X < size.Width)
                            deltaPt = new Point(size.Width - dw, deltaPt.Y);
                    }
                    if (deltaPt.Y > 0)
                    {
                        if (dh - deltaPt.Y < size.Height)
                            deltaPt = new Point(deltaPt.X, dh - size.Height);
                    }

                }
                else if (movEle.MovedPoints[0].Index == 2)
                {
                    // Bottom-right corner: negative X or Y shrinks the box, so the delta is raised
                    // to minimum minus current size.
                    if (deltaPt.X < 0)
                    {
                        if (dw + deltaPt.X < size.Width)
                            deltaPt = new Point(size.Width - dw, deltaPt.Y);
                    }
                    if (deltaPt.Y < 0)
                    {
                        if (dh + deltaPt.Y < size.Height)
                            deltaPt = new Point(deltaPt.X, size.Height - dh);
                    }
                }
                else if (movEle.MovedPoints[0].Index == 3)
                {
                    // Bottom-left corner: positive X shrinks the width, negative Y shrinks the
                    // height.
                    if (deltaPt.X > 0)
                    {
                        if (dw - deltaPt.X < size.Width)
                            deltaPt = new Point(dw - size.Width, deltaPt.Y);
                    }
                    if (deltaPt.Y < 0)
                    {
                        if (dh + deltaPt.Y < size.Height)
                            deltaPt = new Point(deltaPt.X, size.Height - dh);
                    }
                }
                return deltaPt;
            }
        }

        /// <summary>
        /// Minimum overview size is the caption's current border box plus 20 in each dimension.
        /// </summary>
        private Size GetMinSizeWhenOverview()
        {
            Point[] ps = TextMeta.GetScenePos(false);
            Size size = new Size(ps[1].X - ps[0].X + 20, ps[2].Y - ps[1].Y + 20);
            return size;
        }
    }
}
