/*
 * Shows log rows in a virtualised control. Each row caches a wrapped TextLayout, its top offset
 * and its height. MeasureOverride lays out all rows again when the width changes by more than a
 * pixel, and reports the total height so a parent ScrollViewer can scroll. The add methods reset
 * the cached width to force that pass. Render draws only the rows in the ScrollViewer's viewport,
 * found by binary search on the offsets, and it draws nothing but the background unless the parent
 * is a ScrollViewer. Pointer handlers turn hits into link clicks, a hand cursor, or a selection of
 * (row, character) endpoints, which CopySelection orders and sends to the clipboard.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.TextFormatting;
using Avalonia.Threading;
using Avalonia.Utilities;
using MelveRel.AppFrame.Interface;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelveRel.Sim.UserControls.LogViewer
{
    // --- Event Args ---
    public class LogLinkClickEventArgs : EventArgs
    {
        public LogLinkClickEventArgs(string uri, string text) { LinkUri = uri; LinkText = text; }
        public string LinkUri { get; }
        public string LinkText { get; }
    }

    // --- Log Row Data ---
    public class LogRow
    {
        /// <summary>
        /// The whole line of text; the link, if any, is located as the first ordinal occurrence of
        /// LinkText inside it.
        /// </summary>
        public string Text { get; set; } = string.Empty;
        
        // ใช้ MsgType กำหนดสีของบรรทัด
        public MsgType Type { get; set; } 
        
        /// <summary>
        /// LinkText must occur in Text to be underlined or clickable; with LinkUri null a click on
        /// it is still consumed but raises no event.
        /// </summary>
        public string? LinkText { get; set; }
        public string? LinkUri { get; set; }
        /// <summary>
        /// Cached layout for one MaxWidth; it is rebuilt when the requested width differs by more
        /// than one pixel.
        /// </summary>
        public TextLayout? Layout { get; set; }
        /// <summary>
        /// Set by MeasureOverride; offsets rise with row index, which the binary search in
        /// FindFirstVisibleIndex depends on.
        /// </summary>
        public double YOffset { get; set; }
        public double Height { get; set; }
    }

    // --- The Viewer Control (Virtualized) ---
    public class FastLogViewer : Avalonia.Controls.Control
    {
        #region Properties
        /// <summary>
        /// Plain CLR properties: changing them does not invalidate anything, and the typeface built
        /// from FontFamily and FontWeight is cached on first use.
        /// </summary>
        public double FontSize { get; set; } = 12;
        public FontFamily FontFamily { get; set; } = FontFamily.Default;
        public FontWeight FontWeight { get; set; } = FontWeight.Normal;
        /// <summary>
        /// Gap added below every row, the last one included.
        /// </summary>
        public double LineSpacing { get; set; } = 5;

        private readonly List<LogRow> _rows = new(1000);
        private Typeface? _typeface; // Cache for Typeface
        /// <summary>
        /// Width used by the last full layout pass; resetting it to 0 forces a new pass for any
        /// width above 1.
        /// </summary>
        private double _lastUpdateWidth;

        public event EventHandler<LogLinkClickEventArgs>? LinkClicked;
        public event EventHandler<PointerPressedEventArgs>? RightClick;
        
        // Brush พื้นหลังของ Control นี้ (ถ้าต้องการ)
        public IBrush ControlBackground { get; set; } = Brushes.Transparent; 
        #endregion

        #region Selection State
        private readonly IBrush _selectionBrush = new SolidColorBrush(Colors.DodgerBlue, 0.4);
        /// <summary>
        /// Selection is an anchor (start) and a moving end, each a row index plus character index;
        /// -1 means no selection, and start may come after end when dragging upward.
        /// </summary>
        private int _selectionStartRow = -1;
        private int _selectionStartIndex = -1;
        private int _selectionEndRow = -1;
        private int _selectionEndIndex = -1;
        private bool _isSelecting;
        #endregion
        
        public FastLogViewer()
        {
            Focusable = true;
        }
        /// <summary>
        /// Becomes true on any left press on a row, even without dragging, when the range is still
        /// empty.
        /// </summary>
        public bool HasSelection => _selectionStartRow != -1 && _selectionEndRow != -1;
        // --- Helpers ---
        private void EnsureTypeface()
        {
            // สร้าง Typeface เพียงครั้งเดียว
            if (_typeface == null)
            {
                _typeface = new Typeface(FontFamily, FontStyle.Normal, FontWeight);
            }
        }

        // --- Data API ---
        public void AddLogLine(string text, MsgType type, string? linkText = null, string? linkUri = null)
        {
            _rows.Add(new LogRow
            {
                Text = text,
                Type = type,
                LinkText = linkText,
                LinkUri = linkUri,
                YOffset = 0, 
                Height = 0
            });
            // Resetting the width makes the next measure recompute offsets for every row; existing
            // layouts are reused when the width is unchanged.
            _lastUpdateWidth = 0; // Force Recalc
            InvalidateMeasure();
            InvalidateVisual();
        }
        
        /// <summary>
        /// Tuple items are text, message type, link text and link URI; the whole batch triggers a
        /// single invalidation.
        /// </summary>
        public void AddLogLines(IEnumerable<(string, MsgType, string?, string?)> lines)
        {
            foreach(var l in lines)
            {
                _rows.Add(new LogRow { Text = l.Item1, Type = l.Item2, LinkText = l.Item3, LinkUri = l.Item4, YOffset = 0, Height = 0 });
            }
            _lastUpdateWidth = 0;
            InvalidateMeasure();
            InvalidateVisual();
        }

        #region Rendering & Layout
        protected override Size MeasureOverride(Size availableSize)
        {
            EnsureTypeface();

            // An unbounded width, as under horizontal scrolling, falls back to 800.
            double width = double.IsInfinity(availableSize.Width) ? 800 : Math.Max(1, availableSize.Width);
            
            if (_rows.Count == 0) return new Size(width, 0);

            // Stacks rows top to bottom; heights 16 and 32 with spacing 5 give offsets 0 and 21.
            if (Math.Abs(_lastUpdateWidth - width) > 1) 
            {
                _lastUpdateWidth = width;
                double y = 0;
                foreach (var row in _rows)
                {
                    var layout = GetOrCreateLayout(row, width);
                    row.YOffset = y;
                    row.Height = layout.Height;
                    y += row.Height + LineSpacing;
                }
            }
            
            var lastRow = _rows[^1];
            // Total height is the last row's bottom plus spacing: 21 + 32 + 5 = 58 in the same
            // example.
            return new Size(width, lastRow.YOffset + lastRow.Height + LineSpacing);
        }

        public override void Render(DrawingContext context)
        {
            // 1. Background
            context.FillRectangle(ControlBackground, Bounds.WithX(0).WithY(0));

            // The visible area comes from the parent ScrollViewer's offset and viewport size.
            var scroller = Parent as ScrollViewer;
            if (scroller == null) return;

            var viewport = new Rect(scroller.Offset.X, scroller.Offset.Y, scroller.Viewport.Width, scroller.Viewport.Height);
            
            // Starts at the row that reaches the viewport top and stops at the first row starting
            // below its bottom.
            int startIdx = FindFirstVisibleIndex(viewport.Top);
            if (startIdx == -1) return;

            for (int i = startIdx; i < _rows.Count; i++)
            {
                var row = _rows[i];
                if (row.YOffset > viewport.Bottom) break;

                // Bounds.Width can differ from the measured width; if it does by more than a pixel
                // the layout and Height are rebuilt here while offsets stay as measured.
                var layout = GetOrCreateLayout(row, Bounds.Width);
                
                // The highlight is painted before the text so glyphs stay on top of it.
                DrawRowSelection(context, i, row, layout);
                
                layout.Draw(context, new Point(0, row.YOffset));
            }
        }

        private void DrawRowSelection(DrawingContext context, int rowIndex, LogRow row, TextLayout layout)
        {
            if (_selectionStartRow == -1 || _selectionEndRow == -1) return;

            int start = _selectionStartRow;
            int end = _selectionEndRow;
            int startIdx = _selectionStartIndex;
            int endIdx = _selectionEndIndex;

            // Orders the endpoints so a backward drag is treated like a forward one, matching
            // CopySelection.
            if (start > end || (start == end && startIdx > endIdx)) {
                (start, end) = (end, start);
                (startIdx, endIdx) = (endIdx, startIdx);
            }

            if (rowIndex < start || rowIndex > end) return;

            // First row is highlighted from the anchor index, last up to the end index, middle
            // rows fully; rows 2 to 4 with indexes 3 and 5 give row 2 from 3 to its end, row 3
            // whole, row 4 characters 0 to 5.
            int selStart = (rowIndex == start) ? startIdx : 0;
            int selEnd = (rowIndex == end) ? endIdx : row.Text.Length;

            if (selEnd > selStart)
            {
                // Hit-test rectangles are relative to the row layout, so they are shifted down by
                // the row's offset.
                var rects = layout.HitTestTextRange(selStart, selEnd - selStart);
                foreach (var r in rects)
                    context.FillRectangle(_selectionBrush, r.WithY(r.Y + row.YOffset));
            }
        }
        #endregion

        #region Layout Logic
        private TextLayout GetOrCreateLayout(LogRow row, double width)
        {
            EnsureTypeface();
            var tf = _typeface ?? new Typeface(FontFamily, FontStyle.Normal, FontWeight);

            var constrainedWidth = Math.Max(1, width);
            // Reusing the layout unless the width moved by more than a pixel keeps scrolling from
            // re-shaping text.
            if (row.Layout == null || Math.Abs(row.Layout.MaxWidth - constrainedWidth) > 1)
            {
                List<ValueSpan<TextRunProperties>>? runs = null;

                if (row.LinkText != null)
                {
                    // Only the first occurrence is styled; text "open file.txt" with link
                    // "file.txt" underlines 8 characters from index 5 in blue.
                    int idx = row.Text.IndexOf(row.LinkText, StringComparison.Ordinal);
                    if (idx >= 0)
                    {
                        var underline = new TextDecorationCollection { new TextDecoration { Location = TextDecorationLocation.Underline, Stroke = Brushes.Blue, StrokeThickness = 1 } };
                        var linkProps = new GenericTextRunProperties(tf, FontSize, underline, Brushes.Blue);
                        runs = new List<ValueSpan<TextRunProperties>> { new ValueSpan<TextRunProperties>(idx, row.LinkText.Length, linkProps) };
                    }
                }

                // สีตาม MsgType ผ่าน GetBrush()
                row.Layout = new TextLayout(
                    text: row.Text,
                    typeface: tf,
                    fontSize: FontSize,
                    foreground: GetBrush(row.Type), 
                    textAlignment: TextAlignment.Left,
                    textWrapping: TextWrapping.Wrap,
                    maxWidth: constrainedWidth,
                    textStyleOverrides: runs
                );
                
                row.Height = row.Layout.Height;
            }
            return row.Layout;
        }
        #endregion

        #region Input Handling
        protected override void OnPointerMoved(PointerEventArgs e)
        {
            var p = e.GetPosition(this);
            // Also used as a row-at-point lookup: a point in the gap between rows maps to the next
            // row, and a point below the last row maps to the last one.
            var idx = FindFirstVisibleIndex(p.Y);
            bool hand = false;

            if (_isSelecting)
            {
                // While dragging, the end point follows the pointer; hit testing resolves the
                // nearest character even outside the text.
                if (idx >= 0 && idx < _rows.Count)
                {
                    var row = _rows[idx];
                    var hit = row.Layout?.HitTestPoint(new Point(p.X, p.Y - row.YOffset));
                    if (hit != null)
                    {
                        _selectionEndRow = idx;
                        _selectionEndIndex = hit.Value.CharacterHit.FirstCharacterIndex;
                        InvalidateVisual();
                    }
                }
            }
            else
            {
                if (idx >= 0 && idx < _rows.Count)
                {
                    var row = _rows[idx];
                    // Hover needs the point inside the row's vertical span, so the gap below a row
                    // shows the I-beam.
                    if (p.Y >= row.YOffset && p.Y <= row.YOffset + row.Height && row.Layout != null)
                    {
                        var hit = row.Layout.HitTestPoint(new Point(p.X, p.Y - row.YOffset));
                        if (hit.IsInside && !string.IsNullOrEmpty(row.LinkText))
                        {
                            int linkIdx = row.Text.IndexOf(row.LinkText, StringComparison.Ordinal);
                            // The hand cursor shows only over characters inside the link span.
                            if (hit.CharacterHit.FirstCharacterIndex >= linkIdx && 
                                hit.CharacterHit.FirstCharacterIndex < linkIdx + row.LinkText.Length)
                                hand = true;
                        }
                    }
                }
                Cursor = hand ? new Cursor(StandardCursorType.Hand) : new Cursor(StandardCursorType.Ibeam);
            }
            
            base.OnPointerMoved(e);
        }
        
        protected override void OnPointerPressed(PointerPressedEventArgs e)
        {
            // Taking focus lets OnKeyDown receive Ctrl+C after a click.
            Focus(); 
            var pointer = e.GetCurrentPoint(this);

            // Right presses are passed on without touching the selection.
            if (pointer.Properties.IsRightButtonPressed) 
            {
                RightClick?.Invoke(this, e);
                return;
            }

            var p = e.GetPosition(this);
            var idx = FindFirstVisibleIndex(p.Y);

            if (idx >= 0 && idx < _rows.Count)
            {
                var row = _rows[idx];
                if (row.Layout != null)
                {
                    var hit = row.Layout.HitTestPoint(new Point(p.X, p.Y - row.YOffset));
                    
                    // A click on a link wins over starting a selection and marks the event
                    // handled.
                    if (hit.IsInside && !string.IsNullOrEmpty(row.LinkText))
                    {
                        int linkIdx = row.Text.IndexOf(row.LinkText, StringComparison.Ordinal);
                        if (hit.CharacterHit.FirstCharacterIndex >= linkIdx && 
                            hit.CharacterHit.FirstCharacterIndex < linkIdx + row.LinkText.Length)
                        {
                            if (row.LinkUri != null) LinkClicked?.Invoke(this, new LogLinkClickEventArgs(row.LinkUri, row.LinkText));
                            e.Handled = true;
                            return; 
                        }
                    }

                    if (pointer.Properties.IsLeftButtonPressed)
                    {
                        // Capturing the pointer keeps move and release events coming while the
                        // drag leaves the control.
                        _isSelecting = true;
                        _selectionStartRow = _selectionEndRow = idx;
                        _selectionStartIndex = _selectionEndIndex = hit.CharacterHit.FirstCharacterIndex;
                        e.Pointer.Capture(this);
                        InvalidateVisual();
                    }
                }
            }
            
            base.OnPointerPressed(e);
        }

        protected override void OnPointerReleased(PointerReleasedEventArgs e)
        {
            // Releasing ends the drag but keeps the selection for painting and copying.
            _isSelecting = false;
            e.Pointer.Capture(null);
            base.OnPointerReleased(e);
        }

        /// <summary>
        /// An override cannot return Task, so it is async void and awaits the copy.
        /// </summary>
        protected override async void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // ตรวจสอบ Ctrl + C
            if (e.Key == Key.C && e.KeyModifiers == KeyModifiers.Control)
            {
                // Only the Ctrl modifier alone matches; Ctrl+Shift+C does not.
                await CopySelection();
                e.Handled = true; // บอกว่า Key นี้จัดการแล้ว
            }
        }
        /// <summary>
        /// Builds the selected text from the ordered endpoints and puts it on the clipboard;
        /// nothing happens without a selection.
        /// </summary>
        public async Task CopySelection()
        {
            if (_selectionStartRow == -1 || _selectionEndRow == -1) return;

            // 1. คำนวณ Start/End เพื่อหาบรรทัดบนและบรรทัดล่าง
            int startRow = _selectionStartRow;
            int endRow = _selectionEndRow;
            int startIdx = _selectionStartIndex;
            int endIdx = _selectionEndIndex;

            // สลับถ้าลากย้อนหลัง
            if (startRow > endRow || (startRow == endRow && startIdx > endIdx))
            {
                (startRow, endRow) = (endRow, startRow);
                (startIdx, endIdx) = (endIdx, startIdx);
            }

            // 2. สร้างข้อความที่ต้องการ Copy
            var sb = new System.Text.StringBuilder();
            for (int r = startRow; r <= endRow; r++)
            {
                var rowText = _rows[r].Text;
                // Empty rows add nothing, not even a line break.
                if (string.IsNullOrEmpty(rowText)) continue;

                // Rows "abcdef", "xyz", "12345" with start index 4 and end index 2 give "ef",
                // newline, "xyz", newline, "12".
                if (startRow == endRow)
                {
                    // แถวเดียว: ตัดตั้งแต่ StartIndex ถึง EndIndex
                    sb.Append(rowText.Substring(startIdx, endIdx - startIdx));
                }
                else
                {
                    // หลายแถว
                    if (r == startRow)
                        sb.AppendLine(rowText.Substring(startIdx)); // ข้อความหัว
                    else if (r == endRow)
                        sb.Append(rowText.Substring(0, endIdx)); // ข้อความท้าย
                    else
                        sb.AppendLine(rowText); // บรรทัดเต็มๆ
                }
            }

            string result = sb.ToString();
            if (!string.IsNullOrEmpty(result))
            {
                // 3. ดึง Clipboard จาก TopLevel ของ Control
                var topLevel = TopLevel.GetTopLevel(this);
                // The clipboard comes from the hosting TopLevel, so nothing is copied while the
                // control is not in a window.
                if (topLevel?.Clipboard != null)
                {
                    await topLevel.Clipboard.SetTextAsync(result);
                }
            }
        }
        #endregion

        // Helpers
        private int FindFirstVisibleIndex(double top)
        {
            // Binary search over the ordered offsets, returning the row whose vertical span
            // contains the value.
            int low = 0, high = _rows.Count - 1;
            while (low <= high)
            {
                int mid = low + (high - low) / 2;
                if (_rows[mid].YOffset + _rows[mid].Height < top) low = mid + 1;
                else if (_rows[mid].YOffset > top) high = mid - 1;
                else return mid;
            }
            // With offsets 0 and 21 and heights 16 and 32, a value of 18 falls in the gap and
            // gives 1; 100 also gives 1 after clamping.
            return Math.Clamp(low, 0, Math.Max(0, _rows.Count - 1));
        }

        // Map MsgType -> IBrush
        private IBrush GetBrush(MsgType type)
        {
            // Error and user messages are coloured; every other type is black.
            return type switch
            {
                MsgType.error => Brushes.IndianRed,
                MsgType.user => Brushes.Orange,
                _ => Brushes.Black
            };
        }
        /// <summary>
        /// Clearing rows, selection and cached width makes the next measure report zero height.
        /// </summary>
        public void Clear()
        {
            _rows.Clear();
            _selectionStartRow = -1;
            _selectionEndRow = -1;
            _selectionStartIndex = -1;
            _selectionEndIndex = -1;
            _lastUpdateWidth = 0;

            InvalidateVisual();       // อันนี้สำคัญ เพื่อสั่งวาดใหม่ (ล้าง UI)
            InvalidateMeasure();      // อันนี้สำคัญ เพื่อคำนวณความยาว Scroll ใหม่
        }
    }
}
