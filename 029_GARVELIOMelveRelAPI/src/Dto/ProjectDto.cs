/*
 * Plain data shapes with settable properties and no logic: ProjectDto describes a project returned
 * by the API, and ReqDataEntity holds one requirement row.
 */
namespace GARVELIO.MelveRel.API
{
    /// <summary>
    /// 工程信息（openApi/project 返回）
    /// </summary>
    public class ProjectDto
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string DirPath { get; set; }
        public string FullPath { get; set; }
        /// <summary>
        /// Both times are kept as strings exactly as supplied; nothing here parses or checks their
        /// format.
        /// </summary>
        public string CreateTime { get; set; }
        public string UpdateTime { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// 是否为协同（在线）工程
        /// </summary>
        public bool Online { get; set; }
    }

    /// <summary>
    /// 需求 Excel 中的一行：id、Name、Text、Owner（所属需求的 id，空为顶层）
    /// </summary>
    public class ReqDataEntity
    {
        /// <summary>
        /// Rows can refer to each other through ReqId, because another row's ReqOwner names it.
        /// </summary>
        public string ReqId { get; set; }
        public string ReqName { get; set; }
        public string ReqDescription { get; set; }
        public string ReqOwner { get; set; }
    }
}
