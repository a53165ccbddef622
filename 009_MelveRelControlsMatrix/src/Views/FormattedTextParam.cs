/*
 * Pairs a row node and a column node with an Avalonia FormattedText for the given text, using the
 * font settings in MatrixControl.Param, centered and trimmed with a word ellipsis.
 */
using MelveRel.Controls.Matrix.Models;
using Avalonia.Media;

namespace MelveRel.Controls.Matrix.Views;

public class FormattedTextParam
{
    public MatrixTreeNode RowNode { get; }
    public MatrixTreeNode ColNode { get; }
    public FormattedText   FormattedText { get; }
    public FormattedTextParam(MatrixTreeNode rd, MatrixTreeNode cd, string text)
    {
        RowNode = rd;
        ColNode = cd;
       
        // Param is read only here, so an instance keeps the font name and size in effect when it
        // was built.
        var tf = new Typeface(MatrixControl.Param.FontName);
        FormattedText = new FormattedText(
            text, 
            System.Globalization.CultureInfo.InvariantCulture,
            FlowDirection.LeftToRight, 
            tf, 
            MatrixControl.Param.FontSize,
            MatrixControl.Param.FontBrush)
        {
            TextAlignment = TextAlignment.Center,
            Trimming = TextTrimming.WordEllipsis
        };
    }
}
