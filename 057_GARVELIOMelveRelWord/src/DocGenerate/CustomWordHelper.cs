/*
 * Builds detached Open XML WordprocessingML elements that a caller inserts into a document body:
 * numbered caption paragraphs, page breaks, table-of-contents fields, bordered tables, inline
 * pictures and multi-line text paragraphs. It also reads a custom paragraph attribute. Each
 * builder is a static method that creates and returns a fresh element tree, and no state is shared
 * between calls, so the methods can be called in any order. The caption and TOC builders emit Word
 * fields whose displayed results only become current when the fields are updated in the word
 * processor. The picture builder expects the caller to have already added the image part and to
 * pass its relationship id.
 */
using System;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Drawing;
using DocumentFormat.OpenXml.Drawing.Wordprocessing;
using DocumentFormat.OpenXml.Office2010.Drawing;
using DocumentFormat.OpenXml.Wordprocessing;
using System.Data;
using Break = DocumentFormat.OpenXml.Wordprocessing.Break;
using Picture = DocumentFormat.OpenXml.Drawing.Pictures.Picture;
using Table = DocumentFormat.OpenXml.Wordprocessing.Table;
using TableCell = DocumentFormat.OpenXml.Wordprocessing.TableCell;
using Text = DocumentFormat.OpenXml.Wordprocessing.Text;
using Paragraph = DocumentFormat.OpenXml.Wordprocessing.Paragraph;
using ParagraphProperties = DocumentFormat.OpenXml.Wordprocessing.ParagraphProperties;
using Run = DocumentFormat.OpenXml.Wordprocessing.Run;
using TableProperties = DocumentFormat.OpenXml.Wordprocessing.TableProperties;
using TableRow = DocumentFormat.OpenXml.Wordprocessing.TableRow;
using TopBorder = DocumentFormat.OpenXml.Wordprocessing.TopBorder;
using BottomBorder = DocumentFormat.OpenXml.Wordprocessing.BottomBorder;
using LeftBorder = DocumentFormat.OpenXml.Wordprocessing.LeftBorder;
using RightBorder = DocumentFormat.OpenXml.Wordprocessing.RightBorder;
using InsideHorizontalBorder = DocumentFormat.OpenXml.Wordprocessing.InsideHorizontalBorder;
using InsideVerticalBorder = DocumentFormat.OpenXml.Wordprocessing.InsideVerticalBorder;
using NonVisualGraphicFrameDrawingProperties = DocumentFormat.OpenXml.Drawing.Wordprocessing.NonVisualGraphicFrameDrawingProperties;

namespace GARVELIO.MelveRel.Word.DocGenerate
{

    /// <summary>
    /// Static helpers only; nothing is cached, so every returned element is new and can be appended
    /// to exactly one parent.
    /// </summary>
    public class CustomWordHelper
    {
        public static string GetParagraphCustomId(global::DocumentFormat.OpenXml.Wordprocessing.Paragraph paraData)
        {
            // The default is the empty string, not null, so a paragraph without the attribute
            // yields "" and callers can test with string.IsNullOrEmpty.
            var result = string.Empty;
            // The existence check runs before GetAttribute, so a paragraph lacking the attribute
            // returns the empty string instead of reaching the lookup. The check matches on local
            // name only, while the read uses the main WordprocessingML namespace.
            if (paraData.GetAttributes().ToList().Exists(o => o.LocalName == "CustomParaId"))
            {
                result = paraData.GetAttribute("CustomParaId", "http://schemas.openxmlformats.org/wordprocessingml/2006/main").Value;
            }
            return result;
        }
        //创建段落
        public static global::DocumentFormat.OpenXml.Wordprocessing.Paragraph AddCaption(string value, int number, string caption)
        {
            // Produces one centered paragraph reading label, sequence number, space, caption. For
            // example, value "图", number 3 and caption "流程" display "图3 流程", with the field
            // instruction "SEQ 图 \* ARABIC". Because value is pasted into the instruction, a space
            // inside it would become part of the field code.
            global::DocumentFormat.OpenXml.Wordprocessing.Paragraph paragraph = new global::DocumentFormat.OpenXml.Wordprocessing.Paragraph();
            global::DocumentFormat.OpenXml.Wordprocessing.ParagraphProperties paragraphProperties1 = new global::DocumentFormat.OpenXml.Wordprocessing.ParagraphProperties();
            // KeepNext keeps the caption on the same page as the element that follows it, so a
            // caption is not stranded at the bottom of a page.
            global::DocumentFormat.OpenXml.Wordprocessing.KeepNext keepNext1 = new global::DocumentFormat.OpenXml.Wordprocessing.KeepNext();
            global::DocumentFormat.OpenXml.Wordprocessing.Justification justification1 = new global::DocumentFormat.OpenXml.Wordprocessing.Justification() { Val = JustificationValues.Center };

            paragraphProperties1.Append(keepNext1);
            paragraphProperties1.Append(justification1);

            // Preserve keeps any leading or trailing spaces in value. Without it, that whitespace
            // can be dropped when the text is read back.
            Run run1 = new Run(new global::DocumentFormat.OpenXml.Wordprocessing.Text(value) { Space = SpaceProcessingModeValues.Preserve });

            // SEQ counts the fields with this identifier in document order. Word recomputes the
            // number on field update and replaces the cached result.
            SimpleField simpleField1 = new SimpleField() { Instruction = "SEQ " + value + " \\* ARABIC" };

            // This run is the field's cached result, shown until fields are updated. Passing the
            // expected ordinal makes the number correct even before any update.
            Run run2 = new Run(new global::DocumentFormat.OpenXml.Wordprocessing.Text(number.ToString()));

            // The single-space run separates the number from the caption text. Space=Preserve is
            // needed because a whitespace-only text element would otherwise be treated as empty.
            Run run3 = new Run(new global::DocumentFormat.OpenXml.OpenXmlElement[] { new global::DocumentFormat.OpenXml.Wordprocessing.Text() { Text = " ", Space = SpaceProcessingModeValues.Preserve } });

            // The caption run is tagged with Chinese language settings for Latin, East Asian and
            // bidirectional text, so proofing treats the caption as Chinese.
            Run run4 = new Run(new global::DocumentFormat.OpenXml.OpenXmlElement[] { new global::DocumentFormat.OpenXml.Wordprocessing.RunProperties(new global::DocumentFormat.OpenXml.Wordprocessing.Languages() { Val = "zh-Cn", EastAsia = "zh-CN", Bidi = "zh-CN" }), new global::DocumentFormat.OpenXml.Wordprocessing.Text(caption) });

            // run2 goes inside the simple field so it becomes the field's displayed result.
            // Paragraph properties are appended first because pPr must be the paragraph's first
            // child, and the remaining appends fix the reading order label–number–space–caption.
            simpleField1.Append(run2);
            paragraph.Append(paragraphProperties1);
            paragraph.Append(run1);
            paragraph.Append(simpleField1);
            paragraph.Append(run3);
            paragraph.Append(run4);

            return paragraph;
        }
        //插入换页符
        public static global::DocumentFormat.OpenXml.Wordprocessing.Paragraph CreateBreakPage()
        {
            // The page break sits in a run inside its own paragraph, so whatever is appended after
            // this paragraph starts on a new page.
            return new global::DocumentFormat.OpenXml.Wordprocessing.Paragraph(new global::DocumentFormat.OpenXml.OpenXmlElement[] { new global::DocumentFormat.OpenXml.Wordprocessing.Run(new global::DocumentFormat.OpenXml.OpenXmlElement[] { new global::DocumentFormat.OpenXml.Wordprocessing.Break() { Type = global::DocumentFormat.OpenXml.Wordprocessing.BreakValues.Page } }) });
        }

        //创建目录
        public static SdtBlock CreateToc()
        {
            return new SdtBlock(new OpenXmlElement[] { new SdtProperties(new OpenXmlElement[] { new global::DocumentFormat.OpenXml.Wordprocessing.RunProperties(new global::DocumentFormat.OpenXml.Wordprocessing.Languages() { Val = "zh-CN" }), new global::DocumentFormat.OpenXml.Wordprocessing.SdtId() { Val = 2056960014 }, new global::DocumentFormat.OpenXml.Wordprocessing.SdtContentDocPartObject(new global::DocumentFormat.OpenXml.Wordprocessing.DocPartGallery() { Val = "Table of Contents" }, new global::DocumentFormat.OpenXml.Wordprocessing.DocPartUnique()) }), new SdtContentBlock(new OpenXmlElement[] { new Paragraph(new OpenXmlElement[] { new global::DocumentFormat.OpenXml.Wordprocessing.ParagraphProperties(new global::DocumentFormat.OpenXml.Wordprocessing.ParagraphStyleId() { Val = "TOC" }, new global::DocumentFormat.OpenXml.Wordprocessing.Justification() { Val = global::DocumentFormat.OpenXml.Wordprocessing.JustificationValues.Center }), new Run(new global::DocumentFormat.OpenXml.Wordprocessing.RunProperties(new global::DocumentFormat.OpenXml.Wordprocessing.Languages() { Val = "zh-CN" }, new global::DocumentFormat.OpenXml.Wordprocessing.RunFonts() { Ascii = "宋体", HighAnsi = "宋体", EastAsia = "宋体" }, new global::DocumentFormat.OpenXml.Wordprocessing.FontSize() { Val = "32" }), new global::DocumentFormat.OpenXml.Wordprocessing.Text("目录")) }), new Paragraph(new OpenXmlElement[] { new Run(new OpenXmlElement[] { new global::DocumentFormat.OpenXml.Wordprocessing.RunProperties(new OpenXmlElement[] { new global::DocumentFormat.OpenXml.Wordprocessing.Bold(), new global::DocumentFormat.OpenXml.Wordprocessing.BoldComplexScript(), new global::DocumentFormat.OpenXml.Wordprocessing.Languages() { Val = "zh-CN" } }), new global::DocumentFormat.OpenXml.Wordprocessing.FieldChar() { FieldCharType = global::DocumentFormat.OpenXml.Wordprocessing.FieldCharValues.Begin } }), new Run(new OpenXmlElement[] { new global::DocumentFormat.OpenXml.Wordprocessing.RunProperties(new OpenXmlElement[] { new global::DocumentFormat.OpenXml.Wordprocessing.Bold(), new global::DocumentFormat.OpenXml.Wordprocessing.BoldComplexScript(), new global::DocumentFormat.OpenXml.Wordprocessing.Languages() { Val = "zh-CN" }, new global::DocumentFormat.OpenXml.Wordprocessing.RunFonts() { Ascii = "宋体", HighAnsi = "宋体", EastAsia = "宋体" } }), new global::DocumentFormat.OpenXml.Wordprocessing.FieldCode() { Space = global::DocumentFormat.OpenXml.SpaceProcessingModeValues.Preserve, Text = " TOC \\o \"1-3\" \\h \\z \\u " } }), new Run(new OpenXmlElement[] { new global::DocumentFormat.OpenXml.Wordprocessing.RunProperties(new OpenXmlElement[] { new global::DocumentFormat.OpenXml.Wordprocessing.Bold(), new global::DocumentFormat.OpenXml.Wordprocessing.BoldComplexScript(), new global::DocumentFormat.OpenXml.Wordprocessing.Languages() { Val = "zh-CN" } }), new global::DocumentFormat.OpenXml.Wordprocessing.FieldChar() { FieldCharType = global::DocumentFormat.OpenXml.Wordprocessing.FieldCharValues.Separate } }), new Run(new OpenXmlElement[] { new global::DocumentFormat.OpenXml.Wordprocessing.RunProperties(new OpenXmlElement[] { new global::DocumentFormat.OpenXml.Wordprocessing.Bold(), new global::DocumentFormat.OpenXml.Wordprocessing.BoldComplexScript(), new global::DocumentFormat.OpenXml.Wordprocessing.Languages() { Val = "zh-CN" } }), new global::DocumentFormat.OpenXml.Wordprocessing.FieldChar() { FieldCharType = global::DocumentFormat.OpenXml.Wordprocessing.FieldCharValues.End } }) }) }) });
        }

        //创建目录
        public static Paragraph CreateSimpleTOC()
        {
            // A lighter TOC without a content control or fonts. The "目录" run and the field runs
            // share this single centered paragraph, so the heading and the field result start in
            // the same paragraph.
            Paragraph p = new Paragraph(new Run(new Text("目录"))) { ParagraphProperties = new ParagraphProperties(new Justification { Val = JustificationValues.Center }) };
            FieldChar fldBegin = new FieldChar() { FieldCharType = FieldCharValues.Begin };
            FieldChar fldSeparate = new FieldChar() { FieldCharType = FieldCharValues.Separate };
            FieldChar fldEnd = new FieldChar() { FieldCharType = FieldCharValues.End };
            // Each field character gets its own run. The four runs must be appended in the order
            // begin, code, separate, end, or the field is malformed.
            Run beginRun = new Run(new OpenXmlElement[] { fldBegin });
            Run separateRun = new Run(new OpenXmlElement[] { fldSeparate });
            Run endRun = new Run(new OpenXmlElement[] { fldEnd });
            // Same switches as CreateToc, with no padding spaces around the instruction text.
            Run fieldCodeRun = new Run(new global::DocumentFormat.OpenXml.Wordprocessing.FieldCode("TOC \\o \"1-3\" \\h \\z \\u") { Space = SpaceProcessingModeValues.Preserve });
            p.Append(beginRun);
            p.Append(fieldCodeRun);
            p.Append(separateRun);
            p.Append(endRun);
            return p;
        }


        //创建表格
        public static Table CreateTableOfWord(DataTable table)
        {

            // Converts a DataTable into a bordered table with one header row built from the column
            // names and one row per DataRow. Every cell is plain, unstyled text.
            Table table1 = new Table();

           
            // The width is 100% of the available text width (type Pct), and the table is centered
            // on the page.
            var tableProperties = new TableProperties();
            tableProperties.Append(new TableWidth() { Width = "100%", Type = TableWidthUnitValues.Pct });
            tableProperties.Append(new TableJustification { Val = TableRowAlignmentValues.Center });
            // Every outer and inner border is a single line of size 4. Border sizes are eighths of
            // a point, so the lines are half a point wide.
            tableProperties.TableBorders = new TableBorders
            {
                TopBorder = new TopBorder { Val = BorderValues.Single, Size = 4 },
                BottomBorder = new BottomBorder { Val = BorderValues.Single, Size = 4 },
                LeftBorder = new LeftBorder { Val = BorderValues.Single, Size = 4 },
                RightBorder = new RightBorder { Val = BorderValues.Single, Size = 4 },
                InsideHorizontalBorder = new InsideHorizontalBorder { Val = BorderValues.Single, Size = 4 },
                InsideVerticalBorder = new InsideVerticalBorder { Val = BorderValues.Single, Size = 4 }
            };
            table1.Append(tableProperties);

           
            var headerRow = new TableRow();
            // Header cells follow table.Columns order, and the data rows below use that same order
            // so columns line up. The header row has no bold or repeat-on-each-page setting.
            foreach (DataColumn column in table.Columns)
            {
                headerRow.Append(new TableCell(
                    new Paragraph(new Run(new Text(column.ColumnName)))));
            }
            table1.Append(headerRow);

           
            // A DataTable with no rows still yields a table containing only the header row.
            foreach (DataRow row in table.Rows)
            {
                var dataRow = new TableRow();
                foreach (DataColumn column in table.Columns)
                {
                    // A DBNull value turns into "" through ToString, giving an empty cell. Line
                    // breaks inside a value stay inside one Text element and are not converted to
                    // Break elements, unlike in CreateParagraphOfText.
                    var cellValue = row[column.ColumnName]?.ToString();
                    // Each cell wraps its text in a paragraph because a table cell must contain at
                    // least one paragraph.
                    dataRow.Append(new TableCell(
                        new Paragraph(new Run(new Text(cellValue)))));
                }
                table1.Append(dataRow);
            }


            return table1;
        }
        //在WordprocessingDocument文档创建图片

        //创建图片，处理isShowBorder边框
        //cx图片宽度
        //cy图片高度
        public static Drawing DrawIamge(string parId, bool isShowBorder, long cx = 5274310, long cy = 2966720,
                    string borderColor = "3CB371")
        {
            // Builds an inline DrawingML picture sized cx by cy in EMUs (914400 per inch, 360000
            // per cm). The defaults 5274310 × 2966720 give about 14.65 cm × 8.24 cm. The returned
            // Drawing must be placed in a Run by the caller.
            Drawing drawing = new Drawing();
            // A new GUID on each call gives every picture a distinct display name.
            var uuidNo = Guid.NewGuid().ToString(); //图片名  随机获取
            // Inline placement with zero wrap distances makes the picture sit in the text line
            // like a large character.
            var inline1 = new Inline() { DistanceFromTop = (UInt32Value)0U, DistanceFromBottom = (UInt32Value)0U, DistanceFromLeft = (UInt32Value)0U, DistanceFromRight = (UInt32Value)0U };
            var extent1 = new Extent() { Cx = cx, Cy = cy };
            // The effect extent reserves room outside the frame for the outline so it is not
            // clipped. These values are fixed and do not change with the outline width or
            // isShowBorder.
            var effectExtent1 = new EffectExtent() { LeftEdge = 19050L, TopEdge = 19050L, RightEdge = 21590L, BottomEdge = 24130L };
            var docProperties1 = new DocProperties() { Id = 1U, Name = uuidNo };
            var nonVisualGraphicFrameDrawingProperties1 = new NonVisualGraphicFrameDrawingProperties();
            // NoChangeAspect locks the aspect ratio when the picture is resized in the editor.
            var graphicFrameLocks1 = new GraphicFrameLocks() { NoChangeAspect = true };
            graphicFrameLocks1.AddNamespaceDeclaration("a", "http://schemas.openxmlformats.org/drawingml/2006/main");

            nonVisualGraphicFrameDrawingProperties1.Append(graphicFrameLocks1);
            var graphic1 = new Graphic();
            graphic1.AddNamespaceDeclaration("a", "http://schemas.openxmlformats.org/drawingml/2006/main");

            // This URI tells the consumer that the graphic data holds a pic:pic picture element.
            var graphicData1 = new GraphicData() { Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture" };

            var picture1 = new Picture();
            picture1.AddNamespaceDeclaration("pic", "http://schemas.openxmlformats.org/drawingml/2006/picture");
            var nonVisualPictureProperties1 = new DocumentFormat.OpenXml.Drawing.Pictures.NonVisualPictureProperties();
            // The non-visual properties reuse the GUID name from DocProperties, so the frame and
            // the picture carry the same name.
            var nonVisualDrawingProperties1 = new DocumentFormat.OpenXml.Drawing.Pictures.NonVisualDrawingProperties() { Id = 1U, Name = uuidNo };
            var nonVisualPictureDrawingProperties1 = new DocumentFormat.OpenXml.Drawing.Pictures.NonVisualPictureDrawingProperties();

            nonVisualPictureProperties1.Append(nonVisualDrawingProperties1);
            nonVisualPictureProperties1.Append(nonVisualPictureDrawingProperties1);

            var blipFill1 = new DocumentFormat.OpenXml.Drawing.Pictures.BlipFill();
            // Embed must be the relationship id of an image part already attached to the part that
            // will contain this drawing. That part holds the actual image bytes.
            var blip1 = new DocumentFormat.OpenXml.Drawing.Blip() { Embed = parId, CompressionState = DocumentFormat.OpenXml.Drawing.BlipCompressionValues.Print };

            var blipExtensionList1 = new BlipExtensionList();
            var blipExtension1 = new BlipExtension() { Uri = "{28A0092B-C50C-407E-A947-70E740481C1C}" };



            // The a14 extension stores useLocalDpi=false on the blip and needs its own namespace
            // declaration to serialize.
            var useLocalDpi1 = new UseLocalDpi() { Val = false };
            useLocalDpi1.AddNamespaceDeclaration("a14", "http://schemas.microsoft.com/office/drawing/2010/main");

            blipExtension1.Append(useLocalDpi1);

            blipExtensionList1.Append(blipExtension1);

            blip1.Append(blipExtensionList1);

            // Stretch with an empty fill rectangle scales the image to fill the whole cx × cy
            // frame, so passing sizes with a different ratio distorts the image.
            var stretch1 = new DocumentFormat.OpenXml.Drawing.Stretch();
            var fillRectangle1 = new DocumentFormat.OpenXml.Drawing.FillRectangle();

            stretch1.Append(fillRectangle1);

            blipFill1.Append(blip1);
            blipFill1.Append(stretch1);

            var shapeProperties1 = new DocumentFormat.OpenXml.Drawing.Pictures.ShapeProperties();

            var transform2D1 = new DocumentFormat.OpenXml.Drawing.Transform2D();
            var offset1 = new DocumentFormat.OpenXml.Drawing.Offset() { X = 0L, Y = 0L };
            // The shape extents take the same cx and cy as the inline Extent, keeping the layout
            // box and the picture shape the same size.
            var extents1 = new DocumentFormat.OpenXml.Drawing.Extents() { Cx = cx, Cy = cy };

            transform2D1.Append(offset1);
            transform2D1.Append(extents1);

            var presetGeometry1 = new DocumentFormat.OpenXml.Drawing.PresetGeometry() { Preset = DocumentFormat.OpenXml.Drawing.ShapeTypeValues.Rectangle };
            var adjustValueList1 = new DocumentFormat.OpenXml.Drawing.AdjustValueList();

            presetGeometry1.Append(adjustValueList1);


            // An outline width of 19000 EMU is about 1.5 pt (12700 EMU per point). When
            // isShowBorder is false, the outline gets no fill child.
            var outline1 = new DocumentFormat.OpenXml.Drawing.Outline() { Width = 19000 };
            if (isShowBorder)
            {
                var solidFill1 = new DocumentFormat.OpenXml.Drawing.SolidFill();
                // borderColor must be six hex digits in RRGGBB form without a leading '#', as
                // RgbColorModelHex expects.
                var rgbColorModelHex1 = new DocumentFormat.OpenXml.Drawing.RgbColorModelHex() { Val = borderColor };
                solidFill1.Append(rgbColorModelHex1);
                outline1.Append(solidFill1);
            }


            // The shape properties are appended in schema order: transform, geometry, outline.
            // Append keeps whatever order it is given, so this sequence matters.
            shapeProperties1.Append(transform2D1);
            shapeProperties1.Append(presetGeometry1);
            shapeProperties1.Append(outline1);


            picture1.Append(nonVisualPictureProperties1);
            picture1.Append(blipFill1);
            picture1.Append(shapeProperties1);

            graphicData1.Append(picture1);

            graphic1.Append(graphicData1);

            // The inline children follow the schema sequence extent, effectExtent, docPr,
            // cNvGraphicFramePr, graphic. Reordering them produces XML the word processor may
            // reject.
            inline1.Append(extent1);
            inline1.Append(effectExtent1);
            inline1.Append(docProperties1);
            inline1.Append(nonVisualGraphicFrameDrawingProperties1);
            inline1.Append(graphic1);

            drawing.Append(inline1);
            return drawing;
        }

        public static global::DocumentFormat.OpenXml.Wordprocessing.Paragraph CreateParagraphOfText(string text)
        {
            // Keeps a multi-line string in a single paragraph by giving each line its own run and
            // starting every run after the first with a line break. For example, "a\r\nb" becomes
            // run(Text "a") followed by run(Break, Text "b"). An empty string gives one run with
            // empty text.
            var par = new Paragraph();
            // "\r\n" is listed before "\n" so a CRLF pair is consumed whole rather than leaving a
            // stray '\r' at the end of a line. A lone '\r' does not split the text.
            var lines = text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            foreach (var line in lines)
            {
                var run = new Run();
                // HasChildren is false only while the first run is built, so that run gets no
                // leading break and each later run gets exactly one.
                if (par.HasChildren) run.AppendChild(new Break());
                var txt = new Text(line);
                run.AppendChild(txt);
                par.AppendChild(run);
            }
            return par;
        }

        public static global::DocumentFormat.OpenXml.Wordprocessing.Table CreateTestTableOfWord()
        {
            // Returns a fixed 3-column table with a header row and three data rows of placeholder
            // text. Its properties match CreateTableOfWord, so it can be used to check table
            // layout without a DataTable.
            global::DocumentFormat.OpenXml.Wordprocessing.Table table1 = new global::DocumentFormat.OpenXml.Wordprocessing.Table();

            global::DocumentFormat.OpenXml.Wordprocessing.TableProperties tableProperties1 = new global::DocumentFormat.OpenXml.Wordprocessing.TableProperties();
            // The width, centering and half-point single borders are the same as in
            // CreateTableOfWord. Changing one method's appearance does not change the other.
            tableProperties1.Append(new global::DocumentFormat.OpenXml.Wordprocessing.TableWidth() { Width = "100%", Type = global::DocumentFormat.OpenXml.Wordprocessing.TableWidthUnitValues.Pct });
            tableProperties1.Append(new global::DocumentFormat.OpenXml.Wordprocessing.TableJustification { Val = global::DocumentFormat.OpenXml.Wordprocessing.TableRowAlignmentValues.Center });
            tableProperties1.TableBorders = new global::DocumentFormat.OpenXml.Wordprocessing.TableBorders
            {
                TopBorder = new global::DocumentFormat.OpenXml.Wordprocessing.TopBorder { Val = global::DocumentFormat.OpenXml.Wordprocessing.BorderValues.Single, Size = 4 },
                BottomBorder = new global::DocumentFormat.OpenXml.Wordprocessing.BottomBorder { Val = global::DocumentFormat.OpenXml.Wordprocessing.BorderValues.Single, Size = 4 },
                LeftBorder = new global::DocumentFormat.OpenXml.Wordprocessing.LeftBorder { Val = global::DocumentFormat.OpenXml.Wordprocessing.BorderValues.Single, Size = 4 },
                RightBorder = new global::DocumentFormat.OpenXml.Wordprocessing.RightBorder { Val = global::DocumentFormat.OpenXml.Wordprocessing.BorderValues.Single, Size = 4 },
                InsideHorizontalBorder = new global::DocumentFormat.OpenXml.Wordprocessing.InsideHorizontalBorder { Val = global::DocumentFormat.OpenXml.Wordprocessing.BorderValues.Single, Size = 4 },
                InsideVerticalBorder = new global::DocumentFormat.OpenXml.Wordprocessing.InsideVerticalBorder { Val = global::DocumentFormat.OpenXml.Wordprocessing.BorderValues.Single, Size = 4 }
            };
            table1.Append(tableProperties1);

            // 添加表头行
            var headerRow = new global::DocumentFormat.OpenXml.Wordprocessing.TableRow();
            headerRow.Append(new global::DocumentFormat.OpenXml.Wordprocessing.TableCell(new global::DocumentFormat.OpenXml.Wordprocessing.Paragraph(new global::DocumentFormat.OpenXml.Wordprocessing.Run(new global::DocumentFormat.OpenXml.Wordprocessing.Text("表头1")))));
            headerRow.Append(new global::DocumentFormat.OpenXml.Wordprocessing.TableCell(new global::DocumentFormat.OpenXml.Wordprocessing.Paragraph(new global::DocumentFormat.OpenXml.Wordprocessing.Run(new global::DocumentFormat.OpenXml.Wordprocessing.Text("表头2")))));
            headerRow.Append(new global::DocumentFormat.OpenXml.Wordprocessing.TableCell(new global::DocumentFormat.OpenXml.Wordprocessing.Paragraph(new global::DocumentFormat.OpenXml.Wordprocessing.Run(new global::DocumentFormat.OpenXml.Wordprocessing.Text("表头3")))));
            // The header row is appended before the data rows, and each row must have three cells
            // to match its column count.
            table1.Append(headerRow);

            // 添加一些数据行
            var dataRow1 = new global::DocumentFormat.OpenXml.Wordprocessing.TableRow();
            dataRow1.Append(new global::DocumentFormat.OpenXml.Wordprocessing.TableCell(new global::DocumentFormat.OpenXml.Wordprocessing.Paragraph(new global::DocumentFormat.OpenXml.Wordprocessing.Run(new global::DocumentFormat.OpenXml.Wordprocessing.Text("数据1")))));
            dataRow1.Append(new global::DocumentFormat.OpenXml.Wordprocessing.TableCell(new global::DocumentFormat.OpenXml.Wordprocessing.Paragraph(new global::DocumentFormat.OpenXml.Wordprocessing.Run(new global::DocumentFormat.OpenXml.Wordprocessing.Text("数据2")))));
            dataRow1.Append(new global::DocumentFormat.OpenXml.Wordprocessing.TableCell(new global::DocumentFormat.OpenXml.Wordprocessing.Paragraph(new global::DocumentFormat.OpenXml.Wordprocessing.Run(new global::DocumentFormat.OpenXml.Wordprocessing.Text("数据3")))));
            table1.Append(dataRow1);

            var dataRow2 = new global::DocumentFormat.OpenXml.Wordprocessing.TableRow();
            dataRow2.Append(new global::DocumentFormat.OpenXml.Wordprocessing.TableCell(new global::DocumentFormat.OpenXml.Wordprocessing.Paragraph(new global::DocumentFormat.OpenXml.Wordprocessing.Run(new global::DocumentFormat.OpenXml.Wordprocessing.Text("数据4")))));
            dataRow2.Append(new global::DocumentFormat.OpenXml.Wordprocessing.TableCell(new global::DocumentFormat.OpenXml.Wordprocessing.Paragraph(new global::DocumentFormat.OpenXml.Wordprocessing.Run(new global::DocumentFormat.OpenXml.Wordprocessing.Text("数据5")))));
            dataRow2.Append(new global::DocumentFormat.OpenXml.Wordprocessing.TableCell(new global::DocumentFormat.OpenXml.Wordprocessing.Paragraph(new global::DocumentFormat.OpenXml.Wordprocessing.Run(new global::DocumentFormat.OpenXml.Wordprocessing.Text("数据6")))));
            table1.Append(dataRow2);

            var dataRow3 = new global::DocumentFormat.OpenXml.Wordprocessing.TableRow();
            dataRow3.Append(new global::DocumentFormat.OpenXml.Wordprocessing.TableCell(new global::DocumentFormat.OpenXml.Wordprocessing.Paragraph(new global::DocumentFormat.OpenXml.Wordprocessing.Run(new global::DocumentFormat.OpenXml.Wordprocessing.Text("数据7")))));
            dataRow3.Append(new global::DocumentFormat.OpenXml.Wordprocessing.TableCell(new global::DocumentFormat.OpenXml.Wordprocessing.Paragraph(new global::DocumentFormat.OpenXml.Wordprocessing.Run(new global::DocumentFormat.OpenXml.Wordprocessing.Text("数据8")))));
            dataRow3.Append(new global::DocumentFormat.OpenXml.Wordprocessing.TableCell(new global::DocumentFormat.OpenXml.Wordprocessing.Paragraph(new global::DocumentFormat.OpenXml.Wordprocessing.Run(new global::DocumentFormat.OpenXml.Wordprocessing.Text("数据9")))));
            table1.Append(dataRow3);

            // The table contains one header row and three data rows, nine data cells in total.
            return table1;
        }
    }
}
