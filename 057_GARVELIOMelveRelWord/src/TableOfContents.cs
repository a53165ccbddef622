/*
 * Data shapes for a document outline. A TableOfContents entry points to its parent through
 * ParentId and carries a number, caption, level and optional tag. A SubParagraph holds one
 * paragraph's IDs, outline level, style, text and ReqLevelName.
 */
using System;
using System.Text.Json;
using MelveRel.AppFrame.Interface;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using GARVELIO.MelveRel.Interface;

namespace GARVELIO.MelveRel.Word;

[Serializable]
public class TableOfContents
{
    public string Id { get; set; } = null!;

    public string ParentId { get; set; } = null!;

    public string Caption { get; set; } = null!;

    public object? Tag { get; set; }

    public string Number { get; set; } = null!;

    public int Level { get; set; }
}

public class SubParagraph
{
    public string? ID { get; set; }
    public string? PID { get; set; }
    public int OutlineLevel { get; set; }
    public ParagraphStyleId Style { get; set; }
    /// <summary>
    /// Can be set only from within this assembly, as WordParagraphReader does.
    /// </summary>
    public string? Text { get; internal set; }

    public string ReqLevelName { get; set; }
}
