/*
 * Edits one gantt table cell in place with a single TextBox that is created on first use and
 * reused after that, placed on the table's canvas over the cell. SetEditObject opens it; Enter or
 * losing focus calls Commit, and Escape calls SetHide. The table, row and column fields are set
 * only while an edit is open. Commit clears them before writing, so a second trigger for the same
 * edit does nothing.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using System;
using System.Globalization;

namespace MelveRel.Controls.GanttChart.Common
{
    /// <summary>
    /// 单元格文本编辑器：双击单元格时在表格的画布上打开一个文本框，
    /// 回车或失去焦点时把文本（按列类型转换后）写回单元格并通知表格，Esc取消。
    /// </summary>
    public class GanttCellEditor
    {
        private TextBox? m_textBox;
        private GanttTable? m_table;
        private GanttRow? m_row;
        private GanttColumn? m_column;

        /// <summary>
        /// 打开编辑器编辑指定单元格；表格只读时不打开
        /// </summary>
        public void SetEditObject(GanttRow row, GanttColumn col)
        {
            // The row's table model leads to the GanttTable control. A null row, model, control or
            // column, or a read-only table, returns without touching any edit already open.
            var table = row?.Table?.Owner;
            if (table == null || col == null || table.ReadOnly)
                return;

            // Any edit already open is closed without saving before the new cell takes over.
            SetHide();

            m_table = table;
            m_row = row;
            m_column = col;

            // Handlers are attached only when the box is created, so reusing it never adds them
            // twice.
            if (m_textBox == null)
            {
                m_textBox = new TextBox
                {
                    Padding = new Thickness(1),
                    MinHeight = 0,
                    VerticalContentAlignment = Avalonia.Layout.VerticalAlignment.Center,
                };
                m_textBox.KeyDown += TextBox_KeyDown;
                m_textBox.LostFocus += TextBox_LostFocus;
            }

            // The table is drawn scaled by its zoom level; the editor covers the scaled cell.
            double zoom = table.ZoomLevel;
            // For example, at zoom 1.5 a column at X 100 with Width 80 gives a box at left 150
            // that is 120 wide.
            Canvas.SetLeft(m_textBox, col.Rect.X * zoom);
            Canvas.SetTop(m_textBox, row.Rect.Y * zoom);
            m_textBox.Width = col.Width * zoom;
            m_textBox.Height = row.Rect.Height * zoom;
            // A null cell value opens as empty text.
            m_textBox.Text = row[col]?.ToString() ?? string.Empty;

            if (!table.canvas.Children.Contains(m_textBox))
                table.canvas.Children.Add(m_textBox);

            m_textBox.Focus();
            m_textBox.SelectAll();
        }

        /// <summary>
        /// 关闭编辑器，不保存
        /// </summary>
        public void SetHide()
        {
            var table = m_table;
            // Fields are cleared before the box is removed. If removing it raises LostFocus,
            // Commit then finds no open edit and returns.
            m_row = null;
            m_column = null;
            m_table = null;
            if (table != null && m_textBox != null)
                table.canvas.Children.Remove(m_textBox);
        }

        /// <summary>
        /// 保存编辑的文本并关闭编辑器。文本不能转换为列类型时不保存；值未变时不通知。
        /// </summary>
        private void Commit()
        {
            var table = m_table;
            var row = m_row;
            var col = m_column;
            if (table == null || row == null || col == null)
                return;

            string text = m_textBox?.Text ?? string.Empty;
            SetHide();

            object value = text;
            // String, object or untyped columns take the text as it is; other types are converted
            // with the current culture. For an int column, "12" becomes 12, while "abc" throws
            // FormatException and the edit is dropped, with the box already closed.
            if (col.Type != null && col.Type != typeof(string) && col.Type != typeof(object))
            {
                try
                {
                    value = Convert.ChangeType(text, col.Type, CultureInfo.CurrentCulture);
                }
                catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
                {
                    return;
                }
            }

            // Example: an int cell holding 12 committed as "12" gives an equal value, so nothing
            // is written and OnValueChanged is not called.
            if (Equals(row[col], value))
                return;

            row[col] = value;
            table.OnValueChanged(row, col);
        }

        private void TextBox_KeyDown(object? sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                Commit();
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                SetHide();
                e.Handled = true;
            }
        }

        private void TextBox_LostFocus(object? sender, RoutedEventArgs e)
        {
            Commit();
        }
    }
}
