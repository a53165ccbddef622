/*
 * Collects string constants, mostly short camelCase words, along with integer defaults and limits
 * for sizes, icon layout, border indexes and region indexes. The class holds no state and no
 * methods; every member is a const field read by name. C# copies const values into each place that
 * uses them at compile time, so a change here reaches other assemblies only after they are
 * rebuilt. Several names share one value, and some values differ from their names, so the text
 * itself is what counts when strings are compared.
 */
namespace MelveRel.DiagramMap.GarleRen.Common;
public class MDLConstDefine
{
    public const string Description = "description";
    // 图形需要的IDs
    public const string RequireId = "requireId";

    /// <summary>
    /// 可视放大框
    /// </summary>
    public const string VisMaxBox = "visMaxBox";
    /// <summary>
    /// 可视缩小框
    /// </summary>
    public const string VisMinBox = "visMinBox";
    public const string Value = "value";
    public const string MaxValue = "maxValue";
    public const string MinValue = "minValue";
    public const string IsVertical = "isVertical";
    public const string IntervalCount = "intervalCount";
    public const string Checked = "checked";
    public const string IsTraditionalButton = "traditional";

    //箭头方向：
    public const string IsReverse = "isReverse";

    /// <summary>
    /// 无聊天框时连线长度
    /// </summary>
    public const string LineLen = "lineLen";

    /// <summary>
    /// 横向间距
    /// </summary>
    public const string HorDis = "horDis";

    /// <summary>
    /// The values read 'extendPoints' and 'extendPoint', so any text matched against them must use
    /// that spelling, not the spelling of the constant names.
    /// </summary>
    public const string ExtentPoints = "extendPoints";
    public const string ExtentPoint = "extendPoint";
    public const string RelatedID = "relatedID";

    /// <summary>
    /// The value is 'showSplitLine', which does not match the constant name.
    /// </summary>
    public const string ShowSeparator = "showSplitLine";
    public const string FirstRegion = "firstRegion";
    public const string LastRegion = "lastRegion";

    /// <summary>
    /// These short values, like 'csp' and 'pid' further down, do not reveal which constant they
    /// belong to, so search for the constant rather than the literal.
    /// </summary>
    public const string TitleWidth = "tw";
    public const string TitleHeight = "th";

    public const string CrossPoint = "csp";
    // 表示当前实体是时间事件
    public const string IsTimeEvent = "isTimeEvent";

    /// <summary>
    /// These are plain integer literals with nothing linking them, so changing DEFAULT_HEIGHT
    /// leaves DEFAULT_HEAD_HEIGHT at 20.
    /// </summary>
    public const int DEFAULT_HEAD_HEIGHT = 20;
    public const int DEFAULT_HEIGHT = 400;
    public const int DEFAULT_WIDTH = 200;

    public const string FirstSublane = "firstSublane";        // 第一个子泳道
    public const string HeadHeight = "headHeight";        // 标题的高度
    public const string PSw = "pSw";
    public const string FirstRegionID = "firstRegionID";      // 起始功能域
    public const string LastRegionID = "lastRegionID";       // 终止功能域

    public const int MIN_HEIGHT = 100;
    public const int MIN_TEXT_WIDTH = 40;
    /// <summary>
    /// This is worked out at compile time as 40 + 20 = 60, so raising MIN_TEXT_WIDTH raises
    /// MIN_WIDTH by the same amount.
    /// </summary>
    public const int MIN_WIDTH = MIN_TEXT_WIDTH + 20;
    public const int WIDTH_MOVE_BUTTON = 10;

    public const string ENTITY_NAME_NEXT = "next";
    public const string ENTITY_NAME_PREV = "prev";
    /// <summary>
    /// The bounds 0 and 3 are both inclusive, so they span four index values.
    /// </summary>
    public const int MAX_BORDER_INDEX = 3;
    public const int MIN_BORDER_INDEX = 0;
    /// <summary>
    /// These give the same strings as Item and Items in the Common Use region, so the two pairs of
    /// names compare equal.
    /// </summary>
    public const string ENTITY_NAME_PROPERTY_ITEM = "item";
    public const string ENTITY_NAME_PROPERTY_ITEMS = "items";
    public const string ENTITY_NAME_READONLY_ITEM = "readonlyItem";
    public const string ENTITY_NAME_READONLY_TEXT_ID = "readonlyTextId";
    public const string ENTITY_NAME_STATE = "state";
    public const string ENTITY_NAME_TEXT_STATE = "textState";
    public const string ENTITY_NAME_TEXT_STATES = "textStates";
    public const string ENTITY_SHOW_ICON = "showIcon";
    /// <summary>
    /// A value of -1 lies below any zero-based order, so it can be told apart from a real one;
    /// Region_DEFAULT_INDEX uses the same -1.
    /// </summary>
    public const int INVALID_STATE_ORDER = -1;
    /// <summary>
    /// The icon metrics are separate literals: ICON_REL_TOP 13 equals ICON_HEIGHT 7 plus
    /// ICON_MARGIN_TOP 6, but editing either one does not update it.
    /// </summary>
    public const int ICON_ELLIPSE_HEIGHT = 7;
    public const int ICON_ELLIPSE_WIDTH = 10;
    public const int ICON_HEIGHT = 7;
    public const int ICON_LINE_WIDTH = 8;
    public const int ICON_MARGIN_BOTTOM = 6;
    public const int ICON_MARGIN_RIGHT = 6;
    public const int ICON_MARGIN_TOP = 6;
    public const int ICON_REL_LEFT = 34;
    public const int ICON_REL_TOP = 13;
    public const int ICON_WIDTH = 28;


    public const string SrcID = "srcID";
    public const string TrgID = "trgID";

    public const string ENTITY_NAME_CASCADED_COMPRESSION = "cascadedCompression";
    public const string COMPRESS_BOTTOM = "compressBottom";
    public const string COMPRESS_TOP = "compressTop";

    public const string REGION_INDEX = "regionIndex";
    public const int Region_DEFAULT_INDEX = -1;
    /// <summary>
    /// The minimums of 30 are half of the 60 defaults.
    /// </summary>
    public const int Region_DEFAULT_HEIGHT = 60;
    public const int Region_DEFAULT_WIDTH = 60;
    public const int Region_MIN_HEIGHT = 30;
    public const int Region_MIN_WIDTH = 30;

    public const string ParentID = "pid";
    /// <summary>
    /// These values repeat the constant names exactly, capitals included, unlike the camelCase
    /// values elsewhere.
    /// </summary>
    public const string LifeLifeExpand = "LifeLifeExpand";
    public const string StartBar = "StartBar";
    public const string EndBar = "EndBar";
    public const string DynFormHorSwHeight = "DynFormHorSwHeight";
    public const string DynCreateClause = "DynCreateClause";
    public const string DynCreateNode = "DynCreateNode";
    //自动排序(line put herein)
    public const string SequenceNum = "SequenceNum";
    public const string FragmentMoveAndMsg = "FragmentMoveAndMsg";
    public const string DefaultLostMsgLen = "defMsgLen";

    public const string ImportFrame = "importFrame";
    public const string Points = "points";
    public const string IsState = "isState";
    public const string RelationName = "relationgName";
    public const string PatternID = "patternID";
    public const string LineColor = "lineColor";
    public const string LineWidth = "lineWidth";
    public const string DashStyle = "dashStyle";
    public const string StartCapType = "startCap";
    public const string EndCapType = "endCap";

    #region Common Use
    public const string Items = "items";
    public const string Item = "item";
    public const string Start = "start";
    public const string End = "end";
    public const string Rect = "rect";
    public const string CaptionInTab = "captionInTab";
    public const string KeyString = "keyStr";
    public const string Rotated = "rotated";
    public const string ShowFork = "showFork";
    public const string OnlyReadText = "idReadonlyText";
    public const string TextID = "textId";
    public const string FacingRight = "facingRight";
    public const string RegionName = "regionName";
    public const string RegionType = "regionType";
    public const string Region = "region";
    public const string RegionID = "regionId";
    public const string Clause = "clause";
    public const string Clauses = "clauses";
    public const string ElseRegionName = "elseRegionName";
    public const string TestRegionName = "testRegionName";
    public const string BodyRegionName = "bodyRegionName";
    public const string SetupRegionName = "setupRegionName";
    public const string ExistLinkSignal = "existLinkSignal";
    public const string DgmGroup = "diagramGroup";
    public const string DgmGroups = "diagramGroups";
    public const string ImageId = "imageId";
    public const string DiagramItem = "diagramItem";
    public const string DiagramItems = "diagramItems";
    /// <summary>
    /// 'Body' and 'Head' are capitalised, unlike the other values in this region, and C# string
    /// equality is case-sensitive by default.
    /// </summary>
    public const string Body = "Body";
    public const string Head = "Head";
    public const string SrcIsSrc = "srcIsSrc";
    public const string TrgIsSrc = "trgIsSrc";
    public const string Width = "width";
    public const string FrozenBottom = "hasFrozenLineBottom";
    public const string MessageSort = "messageSort";
    public const string Else = "else";
    public const string FragmentName = "fragmentName";
    public const string FragmentType = "fragmentType";
    public const string Lifelines = "lifelines";
    public const string Lifeline = "lifeline";
    public const string LifelineId = "lifelineId";
    public const string MsgID = "MsgID";
    public const string LocMsgStart = "LocMsgStart";
    #endregion
}
