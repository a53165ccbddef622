/*
 * Turns separator-delimited query results into XML fragments, and parses plain-text replies and
 * change logs from module operations. Each Create* method splits one record on "--", checks the
 * exact field count, and writes one element whose children come from WriteXmlElement. The
 * Create*List methods split on ";" and pass each record through CreateXmlList, which wraps the
 * returned fragments in a list root. The two-argument ParseTimeStapModuleResult chains
 * ParseElementMod, GetObjectsModifiedAfter and GroupModificationsById to report, per object ID,
 * its value at a cutoff time and its last value after it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace GARVELIO.MelveRel.Doors.Base;

/// <summary>
/// Holds only static members and two nested record classes, with no mutable shared state, so its
/// methods can be called in any order.
/// </summary>
public class XMLOper
{
    /// <summary>
    /// Records in a list are split on ";" and the fields within a record on "--". Both are arrays
    /// because they feed the string.Split(string[], StringSplitOptions) overload.
    /// StringSplitOptions.None keeps empty pieces, so field positions stay fixed.
    /// </summary>
    private static readonly string[] RECORD_SEPARATOR = { ";" };
    private static readonly string[] FIELD_SEPARATOR = { "--" };
    
    // XmlWriter辅助方法
    private static void WriteXmlElement(XmlTextWriter writer, string tagName, string content)
    {
        // A null, empty or whitespace field produces no child element at all rather than an empty
        // tag, so readers must treat a missing child as an empty value. WriteString escapes
        // characters such as & and < in the content.
        if (!string.IsNullOrWhiteSpace(tagName) && !string.IsNullOrWhiteSpace(content))
        {
            writer.WriteStartElement(tagName);
            writer.WriteString(content);
            writer.WriteEndElement();
        }
    }
    
    #region PLM创建专工程
    #region 常量
    /// <summary>
    /// CreateItem and CreateItemList reuse the Module tags, so item output has the same shape as
    /// module output with fewer children.
    /// </summary>
    private const string PROJECT_LIST_TAG = "ProjectList";
    private const string PROJECT_TAG = "Project";
    private const string PROJECT_ID_TAG = "ProjectID";
    private const string PROJECT_NAME_TAG = "ProjectName";
    
    private const string MODULE_LIST_TAG = "ModuleList";
    private const string MODULE_TAG = "Module";
    private const string MODULE_ID_TAG = "ModuleID";
    private const string MODULE_NAME_TAG = "ModuleName";
    private const string MODULE_FULL_NAME_TAG = "ModuleFullName";
    private const string MODULE_TYPE_TAG = "ModuleType";
    private const string MODULE_VERSION_TAG = "ModuleVer";
    private const string CREATE_BY_TAG = "CreateBy";
    private const string CREATE_ON_TAG = "CreateOn";
    private const string DESCRIPTION_TAG = "Description";
    private const string MODIFIED_BY_TAG = "ModifiedBy";
    private const string MODIFIED_ON_TAG = "ModifiedOn";
    private const string PREFIX_TAG = "Prefix";
    private const string IS_BASELINE_TAG = "IsBaseline";
    
    private const string OBJECT_LIST_TAG = "ObjectList";
    private const string OBJECT_TAG = "Object";
    private const string OBJECT_ID_TAG = "ObjectID";
    private const string OBJECT_NAME_TAG = "ObjectName";
    private const string OBJECT_LEVEL_TAG = "ObjectLevel";
    private const string OBJECT_NUMBER_TAG = "ObjectNumber";
    private const string OBJECT_TEXT_TAG = "ObjectText";
    
    private const string BASELINE_LIST_TAG = "BaselineList";
    private const string BASELINE_TAG = "Baseline";
    private const string BASELINE_MAJOR_TAG = "Major";
    private const string BASELINE_MINOR_TAG = "Minor";
    private const string BASELINE_SUFFIX_TAG = "Suffix";
    private const string BASELINE_USER_TAG = "User";
    private const string BASELINE_DATE_TAG = "Date";
    private const string BASELINE_ANNOTATION_TAG = "Annotation";
    #endregion
    /// <summary>
    /// 创建工程
    /// </summary>
    /// <param name="queryResult"></param>
    /// <returns></returns>
    public static string CreateProject(string queryResult)
    {
        using StringWriter stringWriter = new StringWriter();
        using XmlTextWriter writer = new XmlTextWriter(stringWriter);
        // Blank input yields an empty string, which CreateXmlList writes as nothing, so a trailing
        // ";" in a list produces no empty element.
        if (string.IsNullOrWhiteSpace(queryResult))
        {
            return string.Empty;
        }
        string[] projectInfo = queryResult.Split(FIELD_SEPARATOR, StringSplitOptions.None);
        // The record must split into exactly two fields, ID then name. For example, "P1--Alpha"
        // gives <Project><ProjectID>P1</ProjectID><ProjectName>Alpha</ProjectName></Project>. Any
        // other count, including a value that itself contains "--", drops the whole record.
        if (projectInfo.Length != 2) return string.Empty;
        // No XML declaration is written, so the result is a bare fragment that CreateXmlList can
        // insert with WriteRaw.
        writer.WriteStartElement(PROJECT_TAG);
        WriteXmlElement(writer, PROJECT_ID_TAG, projectInfo[0]);
        WriteXmlElement(writer, PROJECT_NAME_TAG, projectInfo[1]);
        writer.WriteEndElement();
        return stringWriter.ToString();
    }
    /// <summary>
    /// 创建模块
    /// </summary>
    /// <param name="queryResult"></param>
    /// <returns></returns>
    public static string CreateModule(string queryResult)
    {
        using StringWriter stringWriter = new StringWriter();
        using XmlTextWriter writer = new XmlTextWriter(stringWriter);
        if (string.IsNullOrWhiteSpace(queryResult))
        {
            return string.Empty;
        }
        string[] moduleInfo = queryResult.Split(FIELD_SEPARATOR, StringSplitOptions.None);
        // Eleven positional fields are required: ID, name, creator, version, created time,
        // modifier, modified time, type, description, prefix, and a version to compare against.
        // The eleventh is not emitted itself.
        if (moduleInfo.Length != 11) return string.Empty;
        
        writer.WriteStartElement(MODULE_TAG);
        WriteXmlElement(writer, MODULE_ID_TAG, moduleInfo[0]);
        WriteXmlElement(writer, MODULE_NAME_TAG, moduleInfo[1]);
        WriteXmlElement(writer, CREATE_BY_TAG, moduleInfo[2]);
        WriteXmlElement(writer, MODULE_VERSION_TAG, moduleInfo[3]);
        WriteXmlElement(writer, CREATE_ON_TAG, moduleInfo[4]);
        WriteXmlElement(writer, MODIFIED_BY_TAG, moduleInfo[5]);
        WriteXmlElement(writer, MODIFIED_ON_TAG, moduleInfo[6]);
        WriteXmlElement(writer, MODULE_TYPE_TAG, moduleInfo[7]);
        WriteXmlElement(writer, DESCRIPTION_TAG, moduleInfo[8]);
        WriteXmlElement(writer, PREFIX_TAG, moduleInfo[9]);
        // IsBaseline is an exact, case-sensitive string comparison of field 10 with the version in
        // field 3. For example, "1.2" against "1.2" gives "true", while "1.20" against "1.2" gives
        // "false". The value is never blank, so this child is always written.
        WriteXmlElement(writer, IS_BASELINE_TAG, moduleInfo[10] == moduleInfo[3] ? "true" : "false");
        writer.WriteEndElement();
        return stringWriter.ToString();
    }
    /// <summary>
    /// 创建项
    /// </summary>
    /// <param name="queryResult"></param>
    /// <returns></returns>
    public static string CreateItem(string queryResult)
    {
        using StringWriter stringWriter = new StringWriter();
        using XmlTextWriter writer = new XmlTextWriter(stringWriter);
        if (string.IsNullOrWhiteSpace(queryResult))
        {
            return string.Empty;
        }
        string[] moduleInfo = queryResult.Split(FIELD_SEPARATOR, StringSplitOptions.None);
        // Four positional fields map to ID, name, creator and created time, written under a Module
        // element.
        if (moduleInfo.Length != 4) return string.Empty;
        
        writer.WriteStartElement(MODULE_TAG);
        WriteXmlElement(writer, MODULE_ID_TAG, moduleInfo[0]);
        WriteXmlElement(writer, MODULE_NAME_TAG, moduleInfo[1]);
        WriteXmlElement(writer, CREATE_BY_TAG, moduleInfo[2]);
        WriteXmlElement(writer, CREATE_ON_TAG, moduleInfo[3]);
        writer.WriteEndElement();
        return stringWriter.ToString();
    }

    public static string CreateObject(string queryResult)
    {
        using StringWriter stringWriter = new StringWriter();
        using XmlTextWriter writer = new XmlTextWriter(stringWriter);
        if (string.IsNullOrWhiteSpace(queryResult))
        {
            return string.Empty;
        }
        string[] objectInfo = queryResult.Split(FIELD_SEPARATOR, StringSplitOptions.None);
        // Fields are positional (ID, level, number, name, text), and the children are written in
        // that same order.
        if (objectInfo.Length != 5) return string.Empty;
        
        writer.WriteStartElement(OBJECT_TAG);
        WriteXmlElement(writer, OBJECT_ID_TAG, objectInfo[0]);
        WriteXmlElement(writer, OBJECT_LEVEL_TAG, objectInfo[1]);
        WriteXmlElement(writer, OBJECT_NUMBER_TAG, objectInfo[2]);
        WriteXmlElement(writer, OBJECT_NAME_TAG, objectInfo[3]);
        WriteXmlElement(writer, OBJECT_TEXT_TAG, objectInfo[4]);
        writer.WriteEndElement();
        return stringWriter.ToString();
    }
    /// <summary>
    /// 创建基线
    /// </summary>
    /// <param name="queryResult"></param>
    /// <returns></returns>
    public static string CreateBaseline(string queryResult)
    {
        using StringWriter stringWriter = new StringWriter();
        using XmlTextWriter writer = new XmlTextWriter(stringWriter);

        if (string.IsNullOrWhiteSpace(queryResult))
        {
            return string.Empty;
        }

        string[] baselineInfo = queryResult.Split(FIELD_SEPARATOR, StringSplitOptions.None);
        // Six positional fields: major, minor, suffix, user, date and annotation. A blank suffix
        // or annotation simply omits that child.
        if (baselineInfo.Length != 6) return string.Empty;
        
        writer.WriteStartElement(BASELINE_TAG);
        WriteXmlElement(writer, BASELINE_MAJOR_TAG, baselineInfo[0]);
        WriteXmlElement(writer, BASELINE_MINOR_TAG, baselineInfo[1]);
        WriteXmlElement(writer, BASELINE_SUFFIX_TAG, baselineInfo[2]);
        WriteXmlElement(writer, BASELINE_USER_TAG, baselineInfo[3]);
        WriteXmlElement(writer, BASELINE_DATE_TAG, baselineInfo[4]);
        WriteXmlElement(writer, BASELINE_ANNOTATION_TAG, baselineInfo[5]);
        writer.WriteEndElement();
        return stringWriter.ToString();
    }
    /// <summary>
    /// 工程列表
    /// </summary>
    /// <param name="queryResult"></param>
    /// <returns></returns>
    public static string CreateProjectList(string queryResult)
    {
        return CreateXmlList(queryResult, PROJECT_LIST_TAG, CreateProject);
    }
    /// <summary>
    /// 模块列表
    /// </summary>
    /// <param name="queryResult"></param>
    /// <returns></returns>
    public static string CreateModuleList(string queryResult)
    {
        return CreateXmlList(queryResult, MODULE_LIST_TAG, CreateModule);
    }
    /// <summary>
    /// 模块列表
    /// </summary>
    /// <param name="queryResult"></param>
    /// <returns></returns>
    public static string CreateItemList(string queryResult)
    {
        // Item records get the same ModuleList root as modules, so the two lists cannot be told
        // apart by their root tag alone.
        return CreateXmlList(queryResult, MODULE_LIST_TAG, CreateItem);
    }
    /// <summary>
    /// 项列表
    /// </summary>
    /// <param name="queryResult"></param>
    /// <returns></returns>
    public static string CreateObjectList(string queryResult)
    {
        return CreateXmlList(queryResult, OBJECT_LIST_TAG, CreateObject);
    }
    /// <summary>
    /// 创建基线列表
    /// </summary>
    /// <param name="queryResult"></param>
    /// <returns></returns>
    public static string CreateBaselineList(string queryResult)
    {
        return CreateXmlList(queryResult, BASELINE_LIST_TAG, CreateBaseline);
    }
    private static string CreateXmlList(string queryResult,string rootTag, Func<string, string> itemCreator)
    {
        using StringWriter stringWriter = new StringWriter();
        using XmlTextWriter xmlTextWriter = new XmlTextWriter(stringWriter);
        // queryResult must not be null, since it is split without a blank check and null throws
        // NullReferenceException here. An empty string yields one empty record and so a root
        // element with no children.
        string[] itemInfos = queryResult.Split(RECORD_SEPARATOR, StringSplitOptions.None);
        xmlTextWriter.WriteStartElement(rootTag);
        // WriteRaw inserts each fragment unescaped because the creators already produced escaped
        // markup. A record rejected by its creator returns an empty string and adds nothing. For
        // example, "P1--Alpha;bad;P2--Beta" yields a ProjectList with two Project children.
        foreach (var item in itemInfos) xmlTextWriter.WriteRaw(itemCreator(item));
        xmlTextWriter.WriteEndElement();
        return stringWriter.ToString();
    }
    #endregion

    #region 创建模块
    /// <summary>
    /// 解析创建模块结果
    /// </summary>
    /// <param name="retResult"></param>
    /// <returns></returns>
    public static bool ParseCreateModuleResult(string retResult)
    {
        if (string.IsNullOrEmpty(retResult)) return false;
        // Only the first ";"-separated segment counts, compared exactly with no trimming.
        // "true;M12" gives true, while " true" or "True" gives false.
        return retResult.Split(RECORD_SEPARATOR, StringSplitOptions.None)[0] == "true";
    }
    #endregion
    
    #region 查看时间戳
    /// <summary>
    /// 解析时间戳
    /// </summary>
    /// <param name="retResult"></param>
    /// <returns></returns>
    public static string ParseTimeStapModuleResult(string retResult)
    {
        string modID = string.Empty;
        // MinValue is the start of the running maximum below. With no parsable $Start line, the
        // result carries MinValue formatted as the time.
        DateTime timeStamp = DateTime.MinValue;
        if (string.IsNullOrEmpty(retResult))
        {
            return string.Empty;
        }
        using StringReader stringReader = new StringReader(retResult);
        string? line;
        while ((line = stringReader.ReadLine()) is not null)
        {
            string trimmedLine = line.Trim();
            if (trimmedLine.StartsWith("ModID:"))
            {
                // Replacing "--" with "-" before splitting on '-' turns "ModID:12--Name:X" into
                // two parts. A line with any other part count, such as an ID or name containing
                // '-', is ignored and modID keeps its previous value.
                string[] modIDInfo = trimmedLine.Replace("--", "-").Split('-');
                if (modIDInfo.Length == 2)
                {
                    // The ID is the text after the first colon of the first part. When several
                    // valid ModID lines appear, the last one wins.
                    modID = modIDInfo[0].Split(':')[1].Trim();
                }
            }
            else if (trimmedLine.StartsWith("$Start"))
            {
                string[] timeInfo = trimmedLine.Replace("--", "-").Split('-');
                // Only the third part is parsed as a time, and lines where it does not parse are
                // skipped.
                if (timeInfo.Length > 2 && DateTime.TryParse(timeInfo[2].Trim(), out DateTime timee))
                {
                    // The >= test keeps the latest time seen, with ties replacing the held value.
                    // The result is therefore the maximum over all $Start lines regardless of
                    // their order.
                    if (timee.CompareTo(timeStamp) >= 0)
                    {
                        timeStamp = timee;
                    }
                }
            }
        }
        // The output is the ID, " $ ", then the time in yyyy-MM-dd HH:mm:ss form. An empty modID
        // still yields the separator.
        return $"{modID} $ {timeStamp.ToString("yyyy-MM-dd HH:mm:ss")}";
    }
    /// <summary>
    /// 设置可编辑
    /// </summary>
    /// <param name="retResult"></param>
    /// <returns></returns>
    public static bool ParseSetModuleWrite(string retResult)
    {
        if (string.IsNullOrEmpty(retResult)) return false;
        // Success means the reply, after trimming whitespace, is exactly the lowercase word
        // "true". Any other text, including "True", gives false.
        return retResult.Trim() == "true";
    }
    /// <summary>
    /// 设置只读
    /// </summary>
    /// <param name="retResult"></param>
    /// <returns></returns>
    public static bool ParseSetModuleRight(string retResult)
    {
        if (string.IsNullOrEmpty(retResult)) return false;
        // Uses the same test as ParseSetModuleWrite: the trimmed reply must equal "true".
        return retResult.Trim() == "true";
    }
    /// <summary>
    /// 时间戳回滚
    /// </summary>
    /// <param name="retResult"></param>
    /// <returns></returns>
    public static bool RollBackTimeStampModule(string oldTimeStamp,string retResult)
    {
        if (string.IsNullOrEmpty(retResult)) return false;
        // The reply is judged with the same trimmed, case-sensitive "true" test as the other reply
        // parsers.
        return retResult.Trim() == "true";
    }
    public static string ParseTimeStapModuleResult(string oldTimeStamp,string retResult)
    {
        // The log is parsed into per-object change records. A blank log gives no items and reaches
        // the empty-result return below.
        ElementMod resultMod = ParseElementMod(retResult);
        if (resultMod is null)
        {
            return string.Empty;
        }
        // oldTimeStamp must be text DateTime.Parse accepts under the current culture, such as the
        // yyyy-MM-dd HH:mm:ss form produced by the one-argument overload; otherwise a
        // FormatException propagates.
        DateTime resultMoldDatetime = DateTime.Parse(oldTimeStamp);
        // Collects the IDs with at least one record strictly later than the cutoff. If there are
        // none, there is nothing to report.
        var modifiedObjects = GetObjectsModifiedAfter(resultMod, resultMoldDatetime);
        if (modifiedObjects.Count == 0)
        {
            return string.Empty;
        }
        // Records before and after the cutoff are grouped together by ID, each list in log order.
        var groupedModifications = GroupModificationsById(resultMod);
        if (groupedModifications is null || groupedModifications.Count == 0)
        {
            return string.Empty;
        }
        // Only ids with at least one record after the cutoff survive this loop. Each keeps its
        // latest record at or before the cutoff and its latest record after it.
        List<string> idsToRemove = new List<string>();
        foreach (var id in groupedModifications.Keys)
        {
            if (!modifiedObjects.Contains(id))
            {
                idsToRemove.Add(id);
                continue;
            }
            var records = groupedModifications[id];
            var keptAfter = false;
            var keptBefore = false;
            // Walking backward reaches the last after-cutoff record and the last
            // at-or-before-cutoff record in log order first. It also means RemoveAt(i) shifts only
            // entries already visited. For example, records t1, t2 (at or before the cutoff) and
            // t3, t4 (after) leave t2 then t4.
            for (var i = records.Count - 1; i >= 0; i--)
            {
                if (records[i].Datetime > resultMoldDatetime)
                {
                    if (keptAfter) records.RemoveAt(i); else keptAfter = true;
                }
                else
                {
                    if (keptBefore) records.RemoveAt(i); else keptBefore = true;
                }
            }
            if (records.Count == 0)
            {
                idsToRemove.Add(id);
            }
        }
        // Removal waits until after the loop so the dictionary is not changed while its Keys are
        // being enumerated.
        foreach (var id in idsToRemove)
        {
            groupedModifications.Remove(id);
        }
        
        var modTimeChange = new StringBuilder();
        foreach (var id in groupedModifications.Keys)
        {   
            // Each ID becomes a block of "id:" followed by an OldValue line and a NewValue line,
            // each ended by AppendLine's newline.
            modTimeChange.AppendLine($"{id}:");
            var records = groupedModifications[id];
            // With two survivors in log order, both lines take NewValue fields. In the t2/t4
            // example, OldValue prints t2's NewValue and NewValue prints t4's.
            if (records.Count == 2)
            {
                modTimeChange.Append("OldValue: ").AppendLine(records[0].NewValue);
                modTimeChange.Append("NewValue: ").AppendLine(records[1].NewValue);
            }
            else if (records.Count == 1)
            {
                // A single survivor after the cutoff means the ID had no record at or before it,
                // so OldValue is left blank.
                if (records[0].Datetime > resultMoldDatetime)
                {
                    modTimeChange.AppendLine("OldValue: ");
                    modTimeChange.Append("NewValue: ").AppendLine(records[0].NewValue);
                }
                else
                {
                    modTimeChange.Append("OldValue: ").AppendLine(records[0].NewValue);
                    modTimeChange.AppendLine("NewValue: ");
                }
            }
        }
        return modTimeChange.ToString();
    }
    #endregion

    #region 执行各种操作
    public static bool ParseOperationModule(string retResult)
    {
        if (string.IsNullOrEmpty(retResult)) return false;
        return retResult.Trim() == "true";        
    }
    #endregion

    #region 辅助方法
    /// <summary>
    /// Reads a change log line by line. "ModID:" lines set the module ID and full name, while
    /// "$Start" headers either record module creation or open one change record whose body lines
    /// are consumed up to "$End". A blank log returns an empty ElementMod, never null.
    /// </summary>
    private static ElementMod ParseElementMod(string logText)
    {
        ElementMod elementMod = new ElementMod();
        if (string.IsNullOrEmpty(logText))
        {
            return elementMod;
        }
        using StringReader stringReader = new StringReader(logText);
        string? line;
        while ((line = stringReader.ReadLine()) != null)
        {
            string trimmedLine = line.Trim();
            if (trimmedLine.StartsWith("ModID:"))
            {
                string[] modIDInfo = trimmedLine.Replace("--", "-").Split('-');
                if (modIDInfo.Length == 2)
                {
                    // Each value is taken after the first colon of its part, so
                    // "ModID:12--Name:Door" gives ID "12" and ModFullName "Door". The second part
                    // must contain a colon, or indexing throws IndexOutOfRangeException.
                    elementMod.ID = modIDInfo[0].Split(':')[1].Trim();
                    elementMod.ModFullName = modIDInfo[1].Split(':')[1].Trim();
                }
            }
            else if (trimmedLine.StartsWith("$Start"))
            {
                string[] timeOpUser = trimmedLine.Replace("--", "-").Split('-');
                // A usable header has exactly four '-' parts: the marker, author, time and
                // operation type. Other headers are skipped, and their body lines are then only
                // checked against the two prefixes above.
                if (timeOpUser.Length == 4)
                {
                    // A createModule entry sets the module's author and creation time instead of
                    // adding a change record. A failed time parse leaves CreateDateTime at its
                    // default.
                    if (timeOpUser[3].Trim() == "createModule")
                    {
                        elementMod.Author = timeOpUser[1].Trim();
                        if (DateTime.TryParse(timeOpUser[2].Trim(), out var dateTime))
                        {
                            elementMod.CreateDateTime = dateTime;
                        }
                    }
                    else
                    {
                        ElementObject elementObject = new ElementObject
                        {
                            Author = timeOpUser[1].Trim(),
                            OptType = timeOpUser[3].Trim()
                        };
                        // An unparsable time leaves Datetime at DateTime.MinValue, so the record
                        // counts as at or before any cutoff.
                        if (DateTime.TryParse(timeOpUser[2].Trim(), out var dateTime))
                        {
                            elementObject.Datetime = dateTime;
                        }
                        string? valueLine;
                        string pendingValue = string.Empty;
                        // 0: OldValue, 1: NewValue, -1: 无
                        int pendingTarget = -1;
                        // The inner loop reads from the same reader, so the outer loop resumes
                        // after the "$End" line. If the text ends first, the record is still added
                        // with whatever was read.
                        while ((valueLine = stringReader.ReadLine()) != null && !valueLine.Trim().StartsWith("$End"))
                        {
                            string valueText = valueLine.Trim();
                            if (valueText.StartsWith("absNo"))
                            {
                                // The ID is the text between the first and second colon. A line
                                // starting with absNo but having no colon throws
                                // IndexOutOfRangeException.
                                elementObject.ID = valueText.Split(':')[1].Trim();
                            }
                            else if (valueText.StartsWith("$ValueAttrName:"))
                            {
                                elementObject.AttrName = valueText.Split(':')[1].Trim();
                            }
                            else if (valueText.StartsWith("$OldValue("))
                            {
                                pendingTarget = 0;
                                pendingValue = valueText.Substring("$OldValue(".Length);
                                // A value opened and closed on one line has only its final ")"
                                // removed, so "$OldValue(abc)" gives "abc". Otherwise,
                                // pendingTarget remembers which field the following lines
                                // continue.
                                if (valueText.EndsWith(")"))
                                {
                                    pendingValue = pendingValue.Substring(0, pendingValue.Length - 1);
                                    elementObject.OldValue = ParseRtf(pendingValue);
                                    pendingTarget = -1;
                                    pendingValue = string.Empty;
                                }
                            }
                            else if (valueText.StartsWith("$NewValue("))
                            {
                                pendingTarget = 1;
                                pendingValue = valueText.Substring("$NewValue(".Length);
                                if (valueText.EndsWith(")"))
                                {
                                    pendingValue = pendingValue.Substring(0, pendingValue.Length - 1);
                                    elementObject.NewValue = ParseRtf(pendingValue);
                                    pendingTarget = -1;
                                    pendingValue = string.Empty;
                                }
                            }
                            else if (valueText.EndsWith(")") && pendingTarget >= 0)
                            {
                                // The closing line is joined after a CRLF and every trailing ")"
                                // is stripped. For example, "$NewValue(first" followed by
                                // "second)" gives "first\r\nsecond". A closing line that is only
                                // ")" adds nothing.
                                string lastPart = valueText.TrimEnd(')');
                                if (lastPart.Length > 0)
                                {
                                    pendingValue = pendingValue + "\r\n" + lastPart;
                                }
                                pendingValue = pendingValue.TrimEnd(')');
                                string parsedValue = ParseRtf(pendingValue);
                                if (pendingTarget == 0)
                                {
                                    elementObject.OldValue = parsedValue;
                                }
                                else if (pendingTarget == 1)
                                {
                                    elementObject.NewValue = parsedValue;
                                }
                                pendingTarget = -1;
                                pendingValue = string.Empty;
                            }
                            else if (pendingTarget >= 0)
                            {
                                // Middle lines are joined with CRLF. Each was trimmed first, so
                                // indentation inside a value is not kept. Unmatched lines with no
                                // pending value are ignored.
                                pendingValue = pendingValue + "\r\n" + valueText;
                            }
                        }
                        // The record is added even when no absNo line gave it an ID. Such records
                        // are later skipped by GroupModificationsById and GetObjectsModifiedAfter.
                        elementMod.Items.Add(elementObject);
                    }
                }
            }
        }
        return elementMod;
    }

    /// <summary>
    /// Parsed module log: identity and creation data from the ModID and createModule lines, plus
    /// one ElementObject per other change entry, in log order. Items starts as an empty list.
    /// </summary>
    public class ElementMod
    {
        public string ID { get; set; }
        public string ModFullName { get; set; }
        public string Author { get; set; }
        public DateTime CreateDateTime { get; set; }
        public List<ElementObject> Items { get; set; } = new List<ElementObject>();
    }

    /// <summary>
    /// One change entry: ID from its absNo line, AttrName from $ValueAttrName, and the values from
    /// $OldValue(...) and $NewValue(...). Fields stay null, and Datetime stays MinValue, when their
    /// lines are absent or unparsable.
    /// </summary>
    public class ElementObject
    {
        public string Author { get; set; }
        public DateTime Datetime { get; set; }
        public string OptType { get; set; }
        public string ID { get; set; }
        public string AttrName { get; set; }
        public string OldValue { get; set; }
        public string NewValue { get; set; }
    }
    /// <summary>
    /// Null, empty, or text not starting with "{\rtf" after trimming is returned unchanged, so
    /// plain values pass through as written.
    /// </summary>
    private static string ParseRtf(string rtfText)
    {
        if (string.IsNullOrEmpty(rtfText) || !rtfText.Trim().StartsWith("{\\rtf"))
        {
            return rtfText;
        }
        try
        {
            Console.WriteLine("这里有问题");
            return "这里有问题";
          
        }
        catch (Exception)
        {
            return rtfText;
        }
    }
    
        private static Dictionary<string, List<ElementObject>> GroupModificationsById(ElementMod elementMod)
    {
        var groupedModifications = new Dictionary<string, List<ElementObject>>();
        // A null module or item list gives an empty dictionary. Otherwise items with an ID are
        // grouped, each list keeping log order, which the backward walk in
        // ParseTimeStapModuleResult relies on.
        if (elementMod?.Items == null)
        {
            return groupedModifications;
        }

        foreach (var item in elementMod.Items)
        {
            if (string.IsNullOrEmpty(item.ID))
                continue;
            if (!groupedModifications.ContainsKey(item.ID))
            {
                groupedModifications.Add(item.ID, new List<ElementObject>());
            }
            groupedModifications[item.ID].Add(item);
        }
        return groupedModifications;
    }

    private static List<string> GetObjectsModifiedAfter(ElementMod elementMod, DateTime cutoffTime)
    {
        var modifiedObjects = new List<string>();
        if (elementMod?.Items == null)
        {
            return modifiedObjects;
        }

        foreach (var item in elementMod.Items)
        {
            // The test is strictly later than the cutoff, so a record exactly at the cutoff counts
            // as unchanged, matching the > test used when trimming records. Each ID is listed
            // once, in order of its first later record.
            if (item.Datetime > cutoffTime)
            {
                if (!string.IsNullOrEmpty(item.ID) && !modifiedObjects.Contains(item.ID))
                {
                    modifiedObjects.Add(item.ID);
                }
            }
        }
        return modifiedObjects;
    }
    #endregion
}
