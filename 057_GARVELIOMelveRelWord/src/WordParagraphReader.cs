/*
 * Reads the body paragraphs of a Word file into a flat list of SubParagraph entries, each with a
 * new GUID, an outline level, a parent ID, text and a dotted number such as "2.1.3".
 * GetParagraphLevel picks the level, and GetParagraphText joins the text. Each heading links to
 * the last earlier entry one level up, and body text (level 9) links to the last heading.
 * getCurrentLevel builds the numbers and keeps its last result in two static fields, which Clear
 * resets before each read; entries are appended to the given list, and parent searches cover all
 * of it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using GARVELIO.MelveRel.CommonClass;

namespace GARVELIO.MelveRel.Word;

public class WordParagraphReader
{
    /// <summary>
    /// Last number handed out, such as "1.2"; it stays "0" until the first heading is numbered.
    /// </summary>
    private static string currentLevel = "0";

    /// <summary>
    /// Outline level of the last numbered heading; 0 means none yet.
    /// </summary>
    private static int currentOutlineLevel = 0;

    public static void GetDocParagraphs(string filePath, ref List<SubParagraph> subParagraph)
    {
        if (string.IsNullOrEmpty(filePath)) { return; }
        // Reached only when a path is given, so each read numbers from "1" however many documents
        // came before.
        Clear();

        using (WordprocessingDocument doc = WordprocessingDocument.Open(filePath, false))
        {
            var mainPart = doc.MainDocumentPart;
            // A file without a main part or a style part adds nothing to the list.
            if (mainPart == null) return;

            var stylesPart = mainPart.StyleDefinitionsPart;
            if (stylesPart == null) return;

            // Paragraph styles keyed by style ID; a repeated ID keeps the last one.
            var styleDictionary = new Dictionary<string, Style>();
            foreach (var para in stylesPart.Styles.Elements<Style>())
            {
                if (para.StyleId != null && para.Type != null &&
                    para.Type.Value == StyleValues.Paragraph)
                {
                    styleDictionary[para.StyleId] = para;
                }
            }

            foreach (var item in doc.MainDocumentPart.Document.Body.Elements<Paragraph>())
            {
                var text = GetParagraphText(item);
                var level = GetParagraphLevel(item, styleDictionary);

                SubParagraph sub = new SubParagraph();
                sub.ID = Guid.NewGuid().ToString();
                sub.OutlineLevel = level;

                // Body text links to the last heading at levels 1 to 8, keeps its text as read and
                // gets no number.
                if (sub.OutlineLevel == 9)
                {
                    var tmpPara = subParagraph
                        .FindLast(o => o.OutlineLevel > 0 && o.OutlineLevel < 9);
                    if (tmpPara != null) { sub.PID = tmpPara.ID; }
                    sub.Text = text;
                }
                else if (sub.OutlineLevel > 1)
                {
                    // A level n heading links to the last entry at level n - 1; if there is none,
                    // as when a document opens at level 3, PID stays null.
                    var tmpPara = subParagraph
                        .FindLast(o => o.OutlineLevel == sub.OutlineLevel - 1);
                    if (tmpPara != null) { sub.PID = tmpPara.ID; }
                    // Empty heading text leaves Text null.
                    if (!String.IsNullOrEmpty(text))
                    {
                        if (text.Contains('.') && char.IsDigit(text[0]) && text.Length >= sub.OutlineLevel + (sub.OutlineLevel - 1))
                        {
                            // Drops a leading number of the form "1.2.": for level 3 this skips 3
                            // + 2 = 5 characters, then any dots left. Only text that starts with a
                            // digit and is at least as long as the skip is cut.
                            sub.Text = text.Substring(sub.OutlineLevel + (sub.OutlineLevel - 1)).TrimStart('.');
                        }
                        else
                        {
                            sub.Text = text;
                        }
                    }
                }
                else if (sub.OutlineLevel == 1)
                {
                    // Level 1 headings are roots, marked by an empty PID rather than null.
                    sub.PID = String.Empty;
                    if (!String.IsNullOrEmpty(text))
                    {
                        if (text.Contains('.') && char.IsDigit(text[0]) && text.Length >= sub.OutlineLevel + (sub.OutlineLevel - 1))
                        {
                            // The skip here is 1 + 0 = 1 character, so "3.Scope" becomes ".Scope"
                            // and then "Scope".
                            sub.Text = text.Substring(sub.OutlineLevel + (sub.OutlineLevel - 1)).TrimStart('.');
                        }
                        else
                        {
                            sub.Text = text;
                        }
                    }
                }

                if (sub.OutlineLevel != 9)
                {
                    sub.ReqLevelName = getCurrentLevel(sub.OutlineLevel);
                }
                else
                {
                    sub.ReqLevelName = String.Empty;
                }

                subParagraph.Add(sub);
            }
        }
    }

    private static string getCurrentLevel(int outlineLevel)
    {
        // Split before any update, so going up works from the parts of the previous number.
        var arr = currentLevel.Split('.').ToList();
        if (currentOutlineLevel != outlineLevel)
        {
            // The first heading gets "1" whatever its level.
            if (currentOutlineLevel == 0) { currentLevel = "1"; }
            else if (currentOutlineLevel > outlineLevel)
            {
                currentLevel = String.Empty;
                // A number with fewer parts than its level (the first heading was below level 1)
                // drops one part for each level it goes up.
                int parts = arr.Count >= outlineLevel ? outlineLevel : Math.Max(1, arr.Count - (currentOutlineLevel - outlineLevel));
                for (int i = 0; i < parts; i++)
                {
                    if (i != parts - 1)
                    {
                        currentLevel += arr[i] + ".";
                    }
                    else
                    {
                        currentLevel += (int.Parse(arr[i]) + 1).ToString();
                    }
                }
            }
            else if (currentOutlineLevel < outlineLevel)
            {
                // Going down appends a single ".1" however many levels are skipped, so "2"
                // followed by a level 3 heading gives "2.1".
                currentLevel = currentLevel.TrimEnd('.') + "." + (1).ToString();
            }
        }
        else
        {
            // At the same level the last part goes up by one, so "1.2" becomes "1.3"; with no dot,
            // LastIndexOf gives -1 and "2" becomes "3".
            int last = int.Parse(currentLevel.Substring(currentLevel.LastIndexOf('.') + 1));
            last++;
            currentLevel = currentLevel.Substring(0, currentLevel.LastIndexOf('.') + 1) + last.ToString();
        }
        currentLevel = currentLevel.TrimEnd('.');
        currentOutlineLevel = outlineLevel;
        return currentLevel;
    }

    /// <summary>
    /// Joins the Text elements directly under the paragraph with the Text elements in its direct
    /// Run children; other child elements are not searched.
    /// </summary>
    private static string GetParagraphText(Paragraph paragraph)
    {
        string text = "";
        foreach (var child in paragraph.ChildElements)
        {
            if (child is Text textElement)
            {
                text += textElement.Text;
            }
            else if (child is Run run)
            {
                foreach (var runChild in run.Elements<Text>())
                {
                    text += runChild.Text;
                }
            }
        }
        return text;
    }

    private static int GetParagraphLevel(Paragraph paragraph, Dictionary<string, Style> styles)
    {
        var paraProps = paragraph.ParagraphProperties;
        if (paraProps != null)
        {
            var outlineLevel = paraProps.GetFirstChild<OutlineLevel>();
            if (outlineLevel != null)
            {
                // A direct outline level is shifted by one, the same as one taken from the
                // style, so the two sources use the same scale; 9 (body text) stays 9.
                return Math.Min((int)outlineLevel.Val + 1, 9);
            }

            // Used only when there is no direct outline level; only the named style is checked,
            // not the styles it is based on.
            var styleId = paraProps.GetFirstChild<ParagraphStyleId>();

            if (styleId != null && styles.TryGetValue(styleId.Val.Value, out var style))
            {
                outlineLevel = style.StyleParagraphProperties?.GetFirstChild<OutlineLevel>();
                if (outlineLevel != null)
                {
                    return (int)outlineLevel.Val + 1;
                }
            }
        }
        // No properties, no outline level in either place, or an unknown style ID all give 9, body
        // text.
        return 9;
    }


    /// <summary>
    /// Restores the starting state, so the next heading numbered gets "1".
    /// </summary>
    internal static void Clear()
    {
        currentLevel = "0";
        currentOutlineLevel = 0;
    }
}
