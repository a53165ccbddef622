/*
 * Defines public string constants used as shared keys. Apart from one entry, each value is the
 * same text as its identifier, and as const values they are inlined into callers when compiled.
 */
namespace GARVELIO.MelveRel.CommonClass;

public class UIStereotypeConst
{
    public const string Inactive = "Inactive";

    public const string Vertical = "Vertical";

    public const string Frame = "Frame";

    public const string Text = "Text";

    public const string Button = "Button";

    public const string Label = "Label";

    public const string CheckBox = "CheckBox";

    public const string RadioButton = "RadioButton";

    public const string TextArea = "TextArea";

    public const string GroupBox = "GroupBox";

    public const string Panel = "Panel";

    public const string ScrollPanel = "ScrollPanel";

    public const string ProgressBar = "ProgressBar";

    public const string Slider = "Slider";

    public const string SimulationConfig = "SimulationConfig";

    public const string NestedUIConfig = "NestedUIConfig";

    public const string RuntimeValue = "RuntimeValue";

    public const string SignalInstance = "SignalInstance";

    public const string ExecutionEvent = "ExecutionEvent";

    public const string OperationCall = "OperationCall";

    public const string BehaviorCall = "BehaviorCall";

    public const string UI = "UI";

    public const string TimelineChart = "TimelineChart";

    public const string TimeSeriesChart = "TimeSeriesChart";

    public const string Histogram = "Histogram";

    /// <summary>
    /// Unlike the other entries, this value is not the identifier and is written in non-Latin
    /// characters, so comparisons must use the constant; the identifier's name will not match it.
    /// </summary>
    public const string SimulationSceneDiagram = "仿真场景图";

    public const string ImageSwitcher = "ImageSwitcher";

    public const string ActiveImage = "ActiveImage";
}
