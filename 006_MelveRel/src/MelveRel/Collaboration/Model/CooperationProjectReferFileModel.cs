/*
 * Referenced-file record for a project, with no base class, serialized by MessagePack at keys 0 to
 * 12. The default constructor empties every string and clears IsPreset and IsCooperate, while
 * IsReadOnly alone is set to true by a property initializer, so a new instance is read-only unless
 * changed.
 */
using MessagePack;

namespace MelveRel.Collaboration.Model
{
    [MessagePackObject(false)]
    public class CooperationProjectReferFileModel
    {     
        public CooperationProjectReferFileModel()
        {
            Id = string.Empty;
            ProjectId = string.Empty;
            Key=string.Empty;
            Caption=string.Empty;
            FullPath=string.Empty;
            RefPath=string.Empty;
            IsPreset=false;
            TemporaryWorkDir=string.Empty;
            MetaModel = string.Empty;
            ModelVersion = string.Empty;
            ModelFile = string.Empty;
            IsCooperate = false;
        }

        [Key(0)]
        public string Id { get; set; }

        [Key(1)]
        public string ProjectId { get; set; }

        /// <summary>
        /// The property is named Key, the same as the attribute; in attribute position the name
        /// still resolves to MessagePack's KeyAttribute, so the neighbouring [Key(n)] lines are
        /// unaffected.
        /// </summary>
        [Key(2)]
        public string Key { get; set; }

        [Key(3)]
        public string Caption { get; set; }

        [Key(4)]
        public string FullPath { get; set; }

        [Key(5)]
        public string RefPath { get; set; }

        [Key(6)]
        public bool IsPreset { get; set; }

        [Key(7)]
        public string TemporaryWorkDir { get; set; }

        [Key(8)]
        public string MetaModel { get; set; }

        [Key(9)]
        public string ModelVersion { get; set; }

        [Key(10)]
        public string ModelFile { get; set; }

        [Key(11)]
        public bool IsReadOnly { get; set; } = true;
        [Key(12)]
        public bool IsCooperate { get; set; }
    }
}
