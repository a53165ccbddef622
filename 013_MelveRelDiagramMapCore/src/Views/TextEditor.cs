using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Controls;
using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.Core.Views
{
    /// <summary>
    /// 图表上的就地文字编辑：在文字所在位置放一个编辑框，编辑框失去焦点或回车（文字不接收回车时）
    /// 时把新文字交给图表，Esc 放弃修改
    /// </summary>
    public class TextEditor
    {
        private readonly Diagram m_dgm;
        private EditableTextBox m_box;
        private ITextMeta m_meta;
        private string m_originalText;

        public TextEditor(Diagram dgm)
        {
            m_dgm = dgm;
        }

        /// <summary>
        /// 正在编辑的文字
        /// </summary>
        public ITextMeta EditingText => m_meta;

        /// <summary>
        /// 开始编辑文字。pressedKey 不为空时（由按键触发编辑）编辑框的文字以该键开始，
        /// 否则为文字当前内容。已在编辑的文字先提交
        /// </summary>
        public void AddTextEditorToDgm(ITextMeta txtMeta, string pressedKey)
        {
            if (txtMeta == null) return;
            Close(true);

            var host = m_dgm.ParentCanvas;
            if (host == null) return;

            Point[] scenePs = txtMeta.GetScenePos(false);
            if (scenePs == null || scenePs.Length == 0) return;
            Rect rc = GeoToolkit.GetRect(m_dgm.GetDiagramPtsByScenePts(scenePs));

            m_meta = txtMeta;
            // The box opens on the name that Close writes back (a property's text shows name : Type[1]).
            var named = txtMeta.TextType != TextMetaType.Constraint ? (txtMeta.IsMainText ? txtMeta.Parent : txtMeta) : null;
            m_originalText = !string.IsNullOrEmpty(named?.Name) ? named.Name : txtMeta.Text ?? string.Empty;
            m_box = new EditableTextBox
            {
                Text = string.IsNullOrEmpty(pressedKey) ? m_originalText : pressedKey,
                WordWrap = true,
                AutoGrow = true,
                MinWidth = System.Math.Max(rc.Width, 20),
                MinHeight = System.Math.Max(rc.Height, 16),
            };
            var font = txtMeta.FontPattern;
            if (font != null)
            {
                if (!string.IsNullOrEmpty(font.FontName)) m_box.FontFamily = new FontFamily(font.FontName);
                if (font.FontSize > 0) m_box.FontSize = font.FontSize * m_dgm.ZoomLevel;
                m_box.FontStyle = font.FontStyle;
                if (font.IsBold) m_box.FontWeight = FontWeight.Bold;
            }
            Canvas.SetLeft(m_box, rc.X);
            Canvas.SetTop(m_box, rc.Y);
            m_box.LostFocus += OnLostFocus;
            m_box.AddHandler(InputElement.KeyDownEvent, OnKeyDown, Avalonia.Interactivity.RoutingStrategies.Tunnel);
            host.Children.Add(m_box);
            // The editor can take the focus only once the box is laid out (its template applied).
            // The selection and the caret, like the focus, wait for it.
            var box = m_box;
            box.Loaded += (_, _) =>
            {
                box.Editor.TextArea.Focus();
                if (!string.IsNullOrEmpty(pressedKey))
                    box.Editor.CaretOffset = box.Editor.Text?.Length ?? 0;
                else
                    box.Editor.SelectAll();
            };
        }

        /// <summary>
        /// 结束编辑；commit 为 true 且文字有变化时把新文字写回
        /// </summary>
        public void Close(bool commit)
        {
            var box = m_box;
            var meta = m_meta;
            if (box == null) return;
            m_box = null;
            m_meta = null;
            box.LostFocus -= OnLostFocus;
            box.RemoveHandler(InputElement.KeyDownEvent, OnKeyDown);
            m_dgm.ParentCanvas?.Children.Remove(box);

            string text = box.Text ?? string.Empty;
            if (commit && meta != null && text != m_originalText)
            {
                // One undo step. A typed name reaches the host through NameChanging/NameChanged, which check
                // and store it: a shape's main text names its shape, a label names itself. A constraint text
                // (an action's body) is text, not a name.
                m_dgm.OnTriggerBusinessOperStart();
                if (meta.TextType != TextMetaType.Constraint)
                    m_dgm.TriggerNameChanged(meta.IsMainText ? meta.Parent : meta, text, true);
                else
                {
                    m_dgm.SetElementText(meta, text, text);
                    // The host stores typed text in the model from the diagram's TextChanged event.
                    if (meta.Text == text) m_dgm.OnTextChanged(meta);
                }
                m_dgm.OnTriggerBusinessOperEnd(TriggerBusinessOperType.名称修改);
            }
            m_dgm.Invalidate();
        }

        private void OnLostFocus(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            // Focus moving inside the box (from the border to the inner editor) is not an end.
            if (m_box != null && m_box.IsKeyboardFocusWithin) return;
            Close(true);
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close(false);
                e.Handled = true;
            }
            else if (e.Key == Key.Enter && m_meta != null && !m_meta.ReceiveEnterKey && (e.KeyModifiers & KeyModifiers.Shift) == 0)
            {
                Close(true);
                e.Handled = true;
            }
        }
    }
}
