/*
 * Wraps an AvaloniaEdit TextEditor in a user control. Its styled properties are copied onto the
 * inner editor and a Border, and Text is kept in sync in both directions. When AutoGrow is on,
 * UpdateHeight sets the control's Height from the document's line count and the bottom of the last
 * visual line, clamped by MinLines, MaxLines and MaxHeight, plus the border thickness.
 * Property-change class handlers are registered once, by the first instance constructed, and reach
 * each instance through sender. Text edits, document swaps and editor resizes set IsUpdatingLayout
 * and clear it later through Background-priority dispatcher posts, so callers can tell layout
 * churn apart from real changes.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using AvaloniaEdit;
using AvaloniaEdit.Document;
using AvaloniaEdit.Rendering;
using System;
using System.Linq;

namespace MelveRel.DiagramMap.Core.Controls
{
    public partial class EditableTextBox : UserControl
    {
        /// <summary>
        /// Two-way by default, so a binding receives the edits that OnTextEditorTextChanged pushes
        /// back. The default null is turned into an empty string when it is copied into the editor.
        /// </summary>
        public static readonly StyledProperty<string> TextProperty =
            AvaloniaProperty.Register<EditableTextBox, string>(nameof(Text), defaultValue: null, defaultBindingMode: Avalonia.Data.BindingMode.TwoWay);

        /// <summary>
        /// Copied to the editor's WordWrap. It also decides whether UpdateHeight treats a single
        /// line as exactly one row or measures it as a visual line.
        /// </summary>
        public static readonly StyledProperty<bool> WordWrapProperty =
            AvaloniaProperty.Register<EditableTextBox, bool>(nameof(WordWrap), defaultValue: true);

        public static readonly StyledProperty<bool> IsReadOnlyProperty =
            AvaloniaProperty.Register<EditableTextBox, bool>(nameof(IsReadOnly), defaultValue: false);

        public static readonly StyledProperty<string> WatermarkProperty =
            AvaloniaProperty.Register<EditableTextBox, string>(nameof(Watermark));

        /// <summary>
        /// Defaults to white and is applied to the inner Border by the class handler and the
        /// constructor.
        /// </summary>
        public static readonly StyledProperty<IBrush> BackgroundProperty =
            AvaloniaProperty.Register<EditableTextBox, IBrush>(nameof(Background), Brushes.White);

        public static readonly StyledProperty<IBrush> BorderBrushProperty =
            AvaloniaProperty.Register<EditableTextBox, IBrush>(nameof(BorderBrush), Brushes.Gray);

        /// <summary>
        /// UpdateHeight adds the top plus bottom of this thickness to the measured text height, so
        /// a Thickness of 1 adds 2 pixels.
        /// </summary>
        public static readonly StyledProperty<Thickness> BorderThicknessProperty =
            AvaloniaProperty.Register<EditableTextBox, Thickness>(nameof(BorderThickness), new Thickness(1));

        public string? Text
        {
            get => GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public bool WordWrap
        {
            get => GetValue(WordWrapProperty);
            set => SetValue(WordWrapProperty, value);
        }

        public bool IsReadOnly
        {
            get => GetValue(IsReadOnlyProperty);
            set => SetValue(IsReadOnlyProperty, value);
        }

        public string? Watermark
        {
            get => GetValue(WatermarkProperty);
            set => SetValue(WatermarkProperty, value);
        }

        public IBrush? Background
        {
            get => GetValue(BackgroundProperty);
            set => SetValue(BackgroundProperty, value);
        }

        public IBrush? BorderBrush
        {
            get => GetValue(BorderBrushProperty);
            set => SetValue(BorderBrushProperty, value);
        }

        public Thickness BorderThickness
        {
            get => GetValue(BorderThicknessProperty);
            set => SetValue(BorderThicknessProperty, value);
        }

        /// <summary>
        /// 获取内部的 TextEditor 控件
        /// </summary>
        public TextEditor Editor => TextEditor;

        /// <summary>
        /// Off by default. Changing it at runtime calls SetupAutoGrow or ClearAutoGrow through the
        /// class handler registered in the constructor.
        /// </summary>
        public static readonly StyledProperty<bool> AutoGrowProperty =
            AvaloniaProperty.Register<EditableTextBox, bool>(nameof(AutoGrow), defaultValue: false);

        /// <summary>
        /// Caps the computed height only when it is finite. ClearAutoGrow resets it to infinity, so
        /// a value set earlier is lost when AutoGrow is switched off.
        /// </summary>
        public static readonly StyledProperty<double> MaxHeightProperty =
            AvaloniaProperty.Register<EditableTextBox, double>(nameof(MaxHeight), defaultValue: double.PositiveInfinity);

        /// <summary>
        /// Sets a floor of MinLines times the line height plus the border, applied even when the
        /// document has fewer lines than this.
        /// </summary>
        public static readonly StyledProperty<int> MinLinesProperty =
            AvaloniaProperty.Register<EditableTextBox, int>(nameof(MinLines), defaultValue: 1);

        /// <summary>
        /// When the document has more lines than this, the text height is capped at MaxLines
        /// uniform rows and the vertical scrollbar is switched to Auto.
        /// </summary>
        public static readonly StyledProperty<int> MaxLinesProperty =
            AvaloniaProperty.Register<EditableTextBox, int>(nameof(MaxLines), defaultValue: int.MaxValue);

        /// <summary>
        /// 是否自动增长高度
        /// </summary>
        public bool AutoGrow
        {
            get => GetValue(AutoGrowProperty);
            set => SetValue(AutoGrowProperty, value);
        }

        /// <summary>
        /// 最大高度（当 AutoGrow 为 true 时生效）
        /// </summary>
        public double MaxHeight
        {
            get => GetValue(MaxHeightProperty);
            set => SetValue(MaxHeightProperty, value);
        }

        /// <summary>
        /// 最小行数（当 AutoGrow 为 true 时生效）
        /// </summary>
        public int MinLines
        {
            get => GetValue(MinLinesProperty);
            set => SetValue(MinLinesProperty, value);
        }

        /// <summary>
        /// 最大行数（当 AutoGrow 为 true 时生效）
        /// </summary>
        public int MaxLines
        {
            get => GetValue(MaxLinesProperty);
            set => SetValue(MaxLinesProperty, value);
        }

        /// <summary>
        /// 文本变化事件
        /// </summary>
        public new event EventHandler? TextChanged;
        
        /// <summary>
        /// 标志位：是否正在更新高度，用于防止递归更新
        /// </summary>
        private bool _heightUpdatePending = false;

        /// <summary>
        /// 类处理器只注册一次，由所有实例共享
        /// </summary>
        private static bool _classHandlersRegistered = false;
        
        /// <summary>
        /// 是否正在更新布局，用于防止在更新期间保存状态
        /// </summary>
        public bool IsUpdatingLayout { get; private set; } = false;
        
        /// <summary>
        /// Wires the inner editor's events for this instance and registers the shared class
        /// handlers on the first construction only. It then copies the current property values into
        /// the editor and Border, because the class handlers react only to later changes.
        /// </summary>
        public EditableTextBox()
        {
            // Must run first: it creates TextEditor and Border, which the subscriptions and
            // assignments below use.
            InitializeComponent();
            
            // 订阅内部 TextEditor 的文本变化
            TextEditor.TextChanged += OnTextEditorTextChanged;
            
            // 订阅文档变化，用于处理 AutoGrow
            TextEditor.DocumentChanged += OnDocumentChanged;
            
            // 订阅 TextEditor 的大小变化，用于响应 Canvas 缩放
            TextEditor.SizeChanged += OnTextEditorSizeChanged;

            // 监听属性变化
            if (!_classHandlersRegistered)
            {
            // The flag is static, so every later instance skips this block. The handlers take the
            // instance from sender, so one registration serves all EditableTextBox controls.
            _classHandlersRegistered = true;
            // Writes into the editor only when the text differs. This ends the round trip with
            // OnTextEditorTextChanged, which copies the editor's text back into Text.
            TextProperty.Changed.AddClassHandler<EditableTextBox>((sender, e) =>
            {
                // A null Text clears the editor.
                if (sender.TextEditor != null)
                {
                    var text = e.NewValue as string ?? string.Empty;
                    // Without this check, setting the editor's Text would raise its TextChanged
                    // again and re-enter SetValue on every binding update.
                    if (sender.TextEditor.Text != text)
                    {
                        sender.TextEditor.Text = text;
                    }
                }
                // 如果启用了 AutoGrow，更新高度
                if (sender.AutoGrow)
                {
                    sender.UpdateHeight();
                }
            });

            WatermarkProperty.Changed.AddClassHandler<EditableTextBox>((sender, e) =>
            {
                // Only a string value is passed on, so setting Watermark to null leaves the
                // editor's previous watermark in place.
                if (sender.TextEditor != null && e.NewValue is string watermark)
                {
                    sender.TextEditor.Watermark = watermark;
                }
            });

            WordWrapProperty.Changed.AddClassHandler<EditableTextBox>((sender, e) =>
            {
                if (sender.TextEditor != null && e.NewValue is bool wordWrap)
                {
                    sender.TextEditor.WordWrap = wordWrap;
                }
            });

            IsReadOnlyProperty.Changed.AddClassHandler<EditableTextBox>((sender, e) =>
            {
                if (sender.TextEditor != null && e.NewValue is bool readOnly)
                {
                    sender.TextEditor.IsReadOnly = readOnly;
                }
            });

            BackgroundProperty.Changed.AddClassHandler<EditableTextBox>((sender, e) =>
            {
                // A null brush is not applied, so the Border keeps whatever brush it had before.
                if (sender.Border != null && e.NewValue is IBrush brush)
                {
                    sender.Border.Background = brush;
                }
            });

            BorderBrushProperty.Changed.AddClassHandler<EditableTextBox>((sender, e) =>
            {
                if (sender.Border != null && e.NewValue is IBrush brush)
                {
                    sender.Border.BorderBrush = brush;
                }
            });

            BorderThicknessProperty.Changed.AddClassHandler<EditableTextBox>((sender, e) =>
            {
                if (sender.Border != null && e.NewValue is Thickness thickness)
                {
                    sender.Border.BorderThickness = thickness;
                }
            });

            AutoGrowProperty.Changed.AddClassHandler<EditableTextBox>((sender, e) =>
            {
                if (e.NewValue is bool autoGrow)
                {
                    // Setting the same value again raises no change, so SetupAutoGrow is not
                    // re-run by assigning true twice.
                    if (autoGrow)
                    {
                        sender.SetupAutoGrow();
                    }
                    else
                    {
                        sender.ClearAutoGrow();
                    }
                }
            });
            }

            // 应用初始属性
            if (TextEditor != null)
            {
                // The class handlers fire only on changes, so the values present at construction
                // time are pushed here once.
                TextEditor.WordWrap = WordWrap;
                TextEditor.IsReadOnly = IsReadOnly;
                TextEditor.Watermark = Watermark;
                // 如果 AutoGrow，禁止滚动到文档之外
                if (AutoGrow && TextEditor.Options != null)
                {
                    // Keeps the editor from adding scroll space below the last line, which would
                    // otherwise take part in the height measurement.
                    TextEditor.Options.AllowScrollBelowDocument = false;
                }
            }

            if (Border != null)
            {
                Border.Background = Background;
                Border.BorderBrush = BorderBrush;
                Border.BorderThickness = BorderThickness;
            }
            
            // 如果启用了 AutoGrow，初始化高度监听
            if (AutoGrow)
            {
                // Runs only if AutoGrow is already true at this point, for example when a style
                // has set it.
                SetupAutoGrow();
            }
        }
        
        /// <summary>
        /// When the editor's document is replaced, the TextChanged subscription moves from the old
        /// document to the new one. The new document is hooked only if AutoGrow is true at the
        /// moment of the swap.
        /// </summary>
        private void OnDocumentChanged(object? sender, DocumentChangedEventArgs e)
        {
            // 文档改变时，重新订阅事件并更新高度
            if (AutoGrow && e.NewDocument != null)
            {
                TextDocumentWeakEventManager.TextChanged.AddHandler(e.NewDocument, OnDocumentTextChanged);
            }
            if (e.OldDocument != null)
            {
                // Unhooking the old document stops its later edits from driving this control's
                // height.
                TextDocumentWeakEventManager.TextChanged.RemoveHandler(e.OldDocument, OnDocumentTextChanged);
            }
            if (AutoGrow)
            {
                UpdateHeight();
            }
        }
        
        /// <summary>
        /// Sets IsUpdatingLayout for a document text change and clears it with a single Background
        /// post. That post runs after the Normal-priority height post queued by UpdateHeight.
        /// </summary>
        private void OnDocumentTextChanged(object? sender, EventArgs e)
        {
            // 设置布局更新标志，防止在更新期间保存状态
            IsUpdatingLayout = true;
            try
            {
                if (AutoGrow)
                {
                    UpdateHeight();
                }
            }
            finally
            {
                // 延迟清除标志，确保布局更新完成后再允许保存
                Dispatcher.UIThread.Post(() =>
                {
                    IsUpdatingLayout = false;
                }, DispatcherPriority.Background);
            }
        }
        
        /// <summary>
        /// Called when AutoGrow turns on. The scrollbar is left on Auto here, and UpdateHeight
        /// later switches it to Hidden unless the line count exceeds MaxLines.
        /// </summary>
        private void SetupAutoGrow()
        {
            // 设置 TextEditor 的滚动条为自动
            TextEditor.VerticalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Auto;
            if (TextEditor.Options != null)
            {
                TextEditor.Options.AllowScrollBelowDocument = false;
            }
            
            UpdateHeight();
        }
        
        /// <summary>
        /// Height set to NaN hands sizing back to layout. Scrolling below the document is allowed
        /// again, and the cap is removed.
        /// </summary>
        private void ClearAutoGrow()
        {
            // 恢复 TextEditor 的滚动
            TextEditor.VerticalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Auto;
            if (TextEditor.Options != null)
            {
                TextEditor.Options.AllowScrollBelowDocument = true;
            }
            
            // 清除高度限制
            Height = double.NaN;
            MaxHeight = double.PositiveInfinity;
        }
        
        /// <summary>
        /// 是否正在更新高度，防止在更新高度时触发滚动到光标位置
        /// </summary>
        public bool IsUpdatingHeight 
        { 
            // Reads and writes the same flag as IsUpdatingLayout, so setting or clearing either
            // one affects both.
            get => IsUpdatingLayout;
            private set => IsUpdatingLayout = value;
        }
        
        /// <summary>
        /// Measures the content and sets Height asynchronously. The call returns at once, and the
        /// work runs in a Normal-priority post. While _heightUpdatePending is true, further calls
        /// return early, so a burst of edits queues a single measurement. Example: line height 20,
        /// MinLines 1, MaxLines 5, 8 lines, border 1+1. The text height is capped to 5×20=100, the
        /// target is 102 and the floor is 1×20+2=22, so Height becomes 102 and the scrollbar is set
        /// to Auto. Three unwrapped lines ending at a visual bottom of 60 give 62 and a hidden
        /// scrollbar.
        /// </summary>
        private void UpdateHeight()
        {
            // 如果未启用 AutoGrow 或已有更新在进行中，直接返回
            if (!AutoGrow || _heightUpdatePending)
                return;

            // Reset in the finally of the posted work, not here, so the guard covers the whole
            // time between posting and running.
            _heightUpdatePending = true;
            IsUpdatingHeight = true;

            // 在异步更新前，先保存焦点状态（因为异步更新时焦点可能已经改变）
            bool hadFocus = false;
            try
            {
                // Focus is read now because it may have moved by the time the post runs. Focus on
                // either the editor or its TextArea counts. Any exception is swallowed and leaves
                // the value false.
                hadFocus = (TextEditor?.IsFocused ?? false) || (TextEditor?.TextArea?.IsFocused ?? false);
            }
            catch
            {
            }
            
            Dispatcher.UIThread.Post(() =>
            {
                try
                {
                    // AutoGrow may have been turned off, or the editor may not be built yet,
                    // between posting and running. In that case nothing is measured, and the
                    // finally below still resets both flags.
                    if (!AutoGrow || TextEditor?.Document == null || TextEditor?.TextArea?.TextView == null)
                    {
                        _heightUpdatePending = false;
                        // 注意：不在这里清除 IsUpdatingHeight，在最外层的 finally 中清除
                        return;
                    }

                    var textView = TextEditor.TextArea.TextView;
                    var document = TextEditor.Document;
                    
                    // 获取总行数（包括所有文本，不管是否有滚动）
                    var lineCount = document.LineCount;
                    
                    // 确保至少显示 MinLines 行
                    var actualLines = Math.Max(MinLines, Math.Min(MaxLines, lineCount));

                    // 获取行高
                    var lineHeight = textView.DefaultLineHeight;
                    
                    // 如果行高为0或无效，使用字体大小估算
                    if (lineHeight <= 0)
                    {
                        // Fallback for when the view has not measured a line yet. For example, a
                        // FontSize of 14 gives 16.8. The FontSize used is this control's, not the
                        // editor's.
                        lineHeight = FontSize * 1.2;
                    }

                    // 计算总文本高度
                    double totalTextHeight;
                    // An unwrapped single line uses the default line height, so an empty or one-line
                    // box is exactly one row tall before the MinLines floor.
                    if (lineCount == 1 && !TextEditor.WordWrap)
                    {
                        // 单行时使用行高
                        totalTextHeight = lineHeight;
                    }
                    else
                    {
                        // 多行时：使用文档中最后一行的实际位置来计算总高度
                        // 这个方法可以准确度量所有行的总高度，不受滚动位置影响
                        if (lineCount > 0)
                        {
                            // Document line numbers start at 1, so lineCount addresses the last
                            // line.
                            var lastLine = document.GetLineByNumber(lineCount);
                            if (lastLine != null)
                            {
                                // 获取最后一行的可视化信息
                                var lastVisualLine = textView.GetOrConstructVisualLine(lastLine);
                                // The bottom of the last visual line includes wrapped rows, which
                                // lineCount × lineHeight would miss. For example, a last line at
                                // VisualTop 40 that wraps to two 20-pixel rows gives 80.
                                if (lastVisualLine != null)
                                {
                                    // 最后一行的底部位置 = VisualTop + Height
                                    totalTextHeight = lastVisualLine.VisualTop + lastVisualLine.Height;
                                }
                                else
                                {
                                    // 如果无法获取可视化行，使用估算
                                    totalTextHeight = lineCount * lineHeight;
                                }
                            }
                            else
                            {
                                // Estimate with uniform rows when the last line cannot be fetched.
                                totalTextHeight = lineCount * lineHeight;
                            }
                        }
                        else
                        {
                            // A line count of 0 still reserves one row.
                            totalTextHeight = lineHeight;
                        }
                    }
                    
                    // 如果超过最大行数，限制高度（但仍然保留所有文本，通过滚动查看）
                    if (lineCount > MaxLines)
                    {
                        // The cap uses the uniform line height, not measured wrapped heights. With
                        // 8 lines, MaxLines 5 and height 20 the text area is 100 pixels however
                        // much the lines wrap.
                        totalTextHeight = MaxLines * lineHeight;
                    }

                    // 计算边框高度
                    var borderHeight = BorderThickness.Top + BorderThickness.Bottom;

                    // 设置高度 = 文本高度 + 边框高度
                    var targetHeight = totalTextHeight + borderHeight;

                    // 应用最大高度限制（如果用户设置了）
                    if (MaxHeight < double.PositiveInfinity && targetHeight > MaxHeight)
                    {
                        // MaxHeight is applied before the MinLines floor, so the floor wins when
                        // they conflict. MaxHeight 30 with MinLines 2, line height 20 and border 2
                        // yields 42.
                        targetHeight = MaxHeight;
                    }

                    // 确保至少有 MinLines 行的高度（即使只有一行文本也要显示完整的行空间）
                    var minHeight = MinLines * lineHeight + borderHeight;
                    if (targetHeight < minHeight)
                    {
                        targetHeight = minHeight;
                    }

                    // 直接设置高度，确保立即生效
                    Height = targetHeight;
                    
                    // 当超过最大行数时，显示滚动条，允许查看所有文本
                    if (lineCount > MaxLines)
                    {
                        // Past MaxLines the remaining text is reachable only by scrolling, so the
                        // scrollbar is shown as needed.
                        TextEditor.VerticalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Auto;
                    }
                    else
                    {
                        // When all lines fit, the height already shows everything, so the
                        // scrollbar is hidden.
                        TextEditor.VerticalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Hidden;
                    }
                    
                    // 确保没有滚动到文档之外
                    if (TextEditor.Options != null)
                    {
                        TextEditor.Options.AllowScrollBelowDocument = false;
                    }
                    
                    // 加载完成后重新计算高度并重置滚动位置
                    Dispatcher.UIThread.Post(() =>
                    {
                        // A second pass at Loaded priority repeats the same calculation against
                        // the view as it stands then. Height therefore reflects the visual lines
                        // after the layout that the first assignment causes.
                        if (TextEditor != null && TextEditor.TextArea?.TextView != null)
                        {
                            var view = TextEditor.TextArea.TextView;
                            var doc = TextEditor.Document;
                            if (doc != null)
                            {
                                // 获取总行数
                                var totalLines = doc.LineCount;
                                
                                // 计算总高度（与上面的计算逻辑一致）
                                var lineHeight2 = view.DefaultLineHeight;
                                if (lineHeight2 <= 0)
                                {
                                    lineHeight2 = FontSize * 1.2;
                                }
                                
                                double totalTextHeight2;
                                // Same branches and clamps as the first pass. A change to the
                                // calculation must be made in both places to keep them consistent.
                                if (totalLines == 1 && !TextEditor.WordWrap)
                                {
                                    totalTextHeight2 = lineHeight2;
                                }
                                else if (totalLines > 0)
                                {
                                    var lastLine = doc.GetLineByNumber(totalLines);
                                    if (lastLine != null)
                                    {
                                        var lastVisualLine = view.GetOrConstructVisualLine(lastLine);
                                        if (lastVisualLine != null)
                                        {
                                            totalTextHeight2 = lastVisualLine.VisualTop + lastVisualLine.Height;
                                        }
                                        else
                                        {
                                            totalTextHeight2 = totalLines * lineHeight2;
                                        }
                                    }
                                    else
                                    {
                                        totalTextHeight2 = totalLines * lineHeight2;
                                    }
                                }
                                else
                                {
                                    totalTextHeight2 = lineHeight2;
                                }

                                if (totalLines > MaxLines)
                                {
                                    totalTextHeight2 = MaxLines * lineHeight2;
                                }

                                var borderHeight2 = BorderThickness.Top + BorderThickness.Bottom;
                                var targetHeight2 = totalTextHeight2 + borderHeight2;

                                if (MaxHeight < double.PositiveInfinity && targetHeight2 > MaxHeight)
                                {
                                    targetHeight2 = MaxHeight;
                                }

                                var minHeight2 = MinLines * lineHeight2 + borderHeight2;
                                if (targetHeight2 < minHeight2)
                                {
                                    targetHeight2 = minHeight2;
                                }

                                // This assignment is final unless another UpdateHeight is queued.
                                // The pending guard has already been released by then, so a new
                                // edit can start one.
                                Height = targetHeight2;

                                if (TextEditor.Options != null)
                                {
                                    TextEditor.Options.AllowScrollBelowDocument = false;
                                }
                            }

                            // 如果有意外的滚动偏移，滚动回文档开始
                            if (TextEditor.VerticalOffset > 0 && (doc == null || doc.LineCount <= MaxLines))
                            {
                                // A leftover scroll offset is reset only while all lines fit, or
                                // when there is no document. When the content exceeds MaxLines,
                                // the user's scroll position is kept.
                                TextEditor.ScrollToHome();
                            }
                        }
                    }, Avalonia.Threading.DispatcherPriority.Loaded);
                }
                finally
                {
                    // Released in finally, so an exception during measurement cannot block every
                    // later height update.
                    _heightUpdatePending = false;
                    // 延迟清除 IsUpdatingHeight 标志，确保滚动位置和焦点恢复和其他布局操作完成后再允许保存
                    Dispatcher.UIThread.Post(() =>
                    {
                        // Cleared one Background turn later, after the Loaded pass and the
                        // Input-priority focus restore have had their chance to run.
                        IsUpdatingHeight = false;
                    }, DispatcherPriority.Background);
                    
                    // 如果更新前控件确实有焦点，在布局完成后主动恢复焦点（防止被其他事件抢占）
                    if (hadFocus)
                    {
                        // Posted at Input priority, so it runs ahead of the Background post above,
                        // while IsUpdatingHeight is still true.
                        Dispatcher.UIThread.Post(() =>
                        {
                            try
                            {
                                // Only the TextArea is focused, even if the editor itself held
                                // focus before. Exceptions are swallowed so a failed refocus does
                                // not disturb the dispatcher.
                                if (TextEditor != null && TextEditor.TextArea != null && !TextEditor.TextArea.IsFocused)
                                {
                                    TextEditor.TextArea.Focus();
                                }
                            }
                            catch
                            {
                            }
                        }, DispatcherPriority.Input);
                    }
                }
            }, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Copies editor edits into Text, updates the height, then raises the public TextChanged
        /// event. The flag is cleared after two nested Background posts, which is later than the
        /// single post in OnDocumentTextChanged. This gives queued layout work another dispatcher
        /// turn first.
        /// </summary>
        private void OnTextEditorTextChanged(object? sender, EventArgs e)
        {
            // 设置布局更新标志，防止在更新期间保存状态
            IsUpdatingLayout = true;
            try
            {
                // 更新自己的 Text 属性
                var newText = TextEditor.Text;
                // Skipping equal text avoids a redundant SetValue. When the value does change, the
                // Text class handler finds the editor already equal and writes nothing back.
                if (Text != newText)
                {
                    SetValue(TextProperty, newText);
                }
                // 如果启用了 AutoGrow，更新高度
                if (AutoGrow)
                {
                    UpdateHeight();
                }
                // 触发外部 TextChanged 事件
                TextChanged?.Invoke(this, e);
            }
            finally
            {
                // 延迟清除标志，确保布局更新完成后再允许保存
                Dispatcher.UIThread.Post(() =>
                {
                    // The inner post is queued only when the outer one runs, so the flag outlives
                    // Background work that is already queued.
                    Dispatcher.UIThread.Post(() =>
                    {
                        IsUpdatingLayout = false;
                    }, DispatcherPriority.Background);
                }, DispatcherPriority.Background);
            }
        }
        
        /// <summary>
        /// Resizes, such as those from canvas zoom, do not recompute the height. They only set
        /// IsUpdatingLayout for two Background dispatcher turns, so callers see the size change as
        /// layout activity and not as a content change.
        /// </summary>
        private void OnTextEditorSizeChanged(object? sender, Avalonia.Controls.SizeChangedEventArgs e)
        {
            // 当 TextEditor 大小改变时（比如 Canvas 缩放），不重新计算高度
            // 因为高度应该只由文本内容决定，而不是容器大小
            IsUpdatingLayout = true;
            Dispatcher.UIThread.Post(() =>
            {
                Dispatcher.UIThread.Post(() =>
                {
                    IsUpdatingLayout = false;
                }, DispatcherPriority.Background);
            }, DispatcherPriority.Background);
        }
    }
}
