/*
 * Holds a project's descriptive and file metadata as a BaseNode with kind "ProjectServiceNode",
 * serialized at MessagePack keys 3 to 20. The constructor stamps the creator, the modifier and
 * both times from the current environment. ProjectName is the only member that reports edits,
 * through the EventService singleton.
 */
using MessagePack;
using System;
using System.Collections.Generic;

namespace MelveRel.AppFrame.Interface
{
    [Serializable]
    [MessagePackObject(false)]
    public sealed class ProjectServiceNode : BaseNode
    {
        public ProjectServiceNode()
            : base("ProjectServiceNode")
        {
            this.WorkDir = null;
            this.Version = "3.0";
            this.SchemaVersion =null;
            // DateTime.Now is local time, and the two calls may differ by a few ticks. No setter
            // here updates ModifyTime.
            this.CreateTime = DateTime.Now;
            this.ModifyTime = DateTime.Now;
            // Environment.UserName is taken from the process running the constructor, so a node
            // built under another account records that user.
            this.Creater = Environment.UserName;
            this.Modifier = Environment.UserName;
            // Status 0 is whichever ProjectStatus member has the value 0, or an unnamed value if
            // no member does.
            this.Status = 0;
            this.Seed = 0;
            // The lists start empty, while WorkDir, SchemaVersion and ProjectImageFile start null.
            this.ProjectFiles = new List<string>();
            this.ProjectImageFile = null;
            this.ReferFiles = new List<ReferenceFile>();
        }
        #region 属性
        [Key(3)]
        public string ProjectName { 
            get { return _ProjectName; }
            set {
                // The change is raised only when the name actually changes, and before the field
                // is written, so handlers still read the old name. The constructor never sets
                // ProjectName, so construction raises nothing.
                if (value != _ProjectName)
                {
                    EventService.Single().OnObjectChanged(this, nameof(ProjectName), _ProjectName, value, null);
                }
                _ProjectName = value;
            } }
        [Key(4)]
        public string ProjectCaption { get; set; }
        [Key(5)]
        public ProjectPerspective ProjectPerspective { get; set; }
        [Key(6)]
        public int Seed { get; set; }
        [Key(7)]
        public int TemplateKind { get; set; } //0 DSML , 1 RelationMap ,2 Kanban , 3 Table
        [Key(8)]
        public string Version { get; set; }
        [Key(9)]
        public string SchemaVersion { get; set; }
        [Key(10)]
        public ProjectStatus Status { get; set; }
        [Key(11)]
        public string WorkDir { get; set; }
        [Key(12)]
        public string FullName { get; set; }
        [Key(13)]
        public string FilePath { get; set; }
        [Key(14)]
        public string Creater { get; set; }
        [Key(15)]
        public string Modifier { get; set; }
        [Key(16)]
        public DateTime CreateTime { get; set; }
        [Key(17)]
        public DateTime ModifyTime { get; set; }
        [Key(18)]
        public string ProjectImageFile { get; set; }
        [Key(19)]
        public List<string> ProjectFiles { get; set; }
		[Key(20)]
		public List<ReferenceFile> ReferFiles { get; set; }

		private string _ProjectName;
		#endregion
	}
}
