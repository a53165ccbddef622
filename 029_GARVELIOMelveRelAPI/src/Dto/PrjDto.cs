/*
 * Defines the data shapes the API exchanges. They are a validated request for creating a project,
 * a property record with grouping and control-type fields, a view of a model element's incoming
 * and outgoing relations, and the integer error codes that handlers put into error responses.
 * CreateProjectDto relies on DataAnnotations attributes, so its Required and Range rules only take
 * effect where a validator runs over it. The error codes are grouped into blocks by thousands, and
 * each value is unique across the class.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace GARVELIO.MelveRel.API.Dto;

/// <summary>
/// 创建新项目
/// </summary>
public class CreateProjectDto
{
    /// <summary>
    /// 项目名称
    /// </summary>  
    [Required(ErrorMessage = "项目名称不能为空")]
    public string ProjectName { get; set; }

    /// <summary>
    /// 项目路径
    /// </summary>
    [Required (ErrorMessage = "项目路径不能为空")]
    public string ProjectPath {get; set;}

    /// <summary>
    /// 项目类型
    /// </summary>
    [Range(0, 7, ErrorMessage = "项目类型只能设置0到7")]
    [DefaultValue(0)]
    public int ProjectType {get; set;}
    
    /// <summary>
    /// 项目描述
    /// </summary>
    public string? ProjectDescription {get; set;}
}

/// <summary>
/// properties data
/// </summary>
[Serializable]
public class DataItemProperty
{
    public string Id { get; set; }
    
    public string Name { get; set; }

    public string Caption { get; set; }

    /// <summary>
    /// Typed as object so a property can carry any kind of value; readers must check or cast the
    /// runtime type before using it.
    /// </summary>
    public object Value { get; set; }

    public string Group { get; set; }

    public int GroupIndex { get; set; }

    public string ControlType { get; set; }

    public string SchemaId { get; set; }

    public bool IsAdditional { get; set; }

    public string AdditionalTarget { get; set; }

}

/// <summary>
/// Splits an element's relations into two lists: those pointing into it and those going out of it.
/// </summary>
public class DataRelationView
{
    /// <summary>
    /// Both lists are created here so a new view can be filled without null checks; the public
    /// setters still let callers replace them.
    /// </summary>
    public DataRelationView()
    {
        IncomingRelatedElements = new List<RelationElement>();
        OutgoingRelatedElements = new List<RelationElement>();
    }

    /// <summary>
    /// 输入
    /// </summary>
    public List<RelationElement> IncomingRelatedElements { get; set; }

    /// <summary>
    /// 输出
    /// </summary>
    public List<RelationElement> OutgoingRelatedElements { get; set; }

}

public class RelationElement
{
    /// <summary>
    /// Both ids are nullable, so an entry may hold either id, both or neither.
    /// </summary>
    public string? relatedElementId { get; set; }
    public string? relationShipId { get; set; }
}

/// <summary>
/// Codes are grouped by block: 1xxx for project operations, 2xxx for model items, 3xxx for diagram
/// shapes, 4xxx for export, paths and tables, and 6xxx for authentication. Exceptions in the
/// diagram handlers use 500 instead of any of these.
/// </summary>
public class ErrorCode
{
    /// <summary>
    /// 项目ID不正确或不存在
    /// </summary>
    public const int PrjIDErr = 1001;
    /// <summary>
    /// Project-level failures, from opening, saving and closing to merging.
    /// </summary>
    public const int GetModelViewFail = 1002;
    public const int CurrentProjectIsNull = 1003;
    public const int CloseProjectFail = 1004;
    public const int SaveProjectFail = 1005;
    public const int CreateProjectFail = 1006;
    public const int OpenProjectFail = 1007;
    public const int MergeFail = 1008;
    /// <summary>
    /// The diagram handlers also return ModelIDErr when the diagram id itself is not found in the
    /// current work.
    /// </summary>
    public const int ModelIDErr = 2000;
    public const int GetModelErr = 2001;
    public const int ExistSameName = 2002;
    public const int CloseDiagramFail = 2003;
    public const int OpenDiagramFail = 2004;
    public const int GetChildrenFail = 2005;
    public const int FileDataEmpty = 2006;
    public const int ImportReqFail = 2007;
    public const int ModelIsNotPackage = 2008;
    public const int EditRequirementIdFail = 2009;
    public const int ModelIsNotRequirement = 2010;
    public const int CreateModelFail = 2011;
    public const int SearchFail = 2012;

    /// <summary>
    /// xmi生成失败
    /// </summary>
    public const int ExportXmiFail = 4001;
    /// <summary>
    /// Continues the 4xxx block after ExportXmiFail.
    /// </summary>
    public const int PathIsNotExist = 4002;
    public const int ModelIsNotTable = 4003;
    /// <summary>
    /// 设置端口失败
    /// </summary>
    public const int ShowPortFail = 3001;
    /// <summary>
    /// TreeDropHandlers returns DragDropFail when the diagram's DragDrop call reports false.
    /// </summary>
    public const int DragDropFail = 3002;
    /// <summary>
    /// ShowAllPortsHandlers and TreeDropHandlers return ShapeIDErr when no element on the diagram
    /// has the requested shape id.
    /// </summary>
    public const int ShapeIDErr = 3003;
    /// <summary>
    /// 未包含认证头
    /// </summary>
    public const int HeaderErr = 6001;
    /// <summary>
    /// ApiKey认证失败
    /// </summary>
    public const int ApiKeyErr = 6003;
    /// <summary>
    /// 包含认证头但不是Bearer格式
    /// </summary>
    public const int NeedBearFormat = 6002;
}
