/*
 * Small MessagePack containers with integer keys and no base class, holding raw byte payloads,
 * ID-and-name pairs and key-value analysis lists. ProjectByte pairs a byte array with a list of
 * TreeNodeNameEntity items, and DataAnalysisModel holds a version string with a list of
 * DataAnalysisInfo entries.
 */
using MessagePack;
using System.Collections.Generic;

namespace MelveRel.Collaboration.Model
{
    [MessagePackObject(false)]
    public class ProjectByte
    {
        [Key(0)] public byte[] Bytes { get; set; }
        [Key(1)] public List<TreeNodeNameEntity> NameEntities { get; set; }
        /// <summary>
        /// Leaves Bytes and NameEntities unset, so a new instance holds null in both until they are
        /// assigned.
        /// </summary>
        public ProjectByte()
        {
        }
    }

    [MessagePackObject(false)]
    public class BusinessByte
    {
        [Key(0)] public string PackageId { get; set; }
        [Key(1)] public byte[] Bytes { get; set; }
        /// <summary>
        /// Like ProjectByte, this constructor sets nothing, so PackageId and Bytes start null.
        /// </summary>
        public BusinessByte()
        {
        }
    }

    [MessagePackObject(false)]
    public class TreeNodeNameEntity
    {
        [Key(0)]
        public string Id { get; set; }
        [Key(1)]
        public string Name { get; set; }

        public TreeNodeNameEntity()
        {
            Id = string.Empty;
            Name = string.Empty;
        }
    }
    
    [MessagePackObject(false)]
    public class AdditionalInfo
    {
        public AdditionalInfo()
        {
            ProductLibrary = string.Empty;
            // Secret starts at 0 here, the same default that CooperationProjectModel uses for its
            // Secret.
            Secret = 0;
        }

        [Key(0)]
        public string ProductLibrary { get; set; }

        [Key(1)]
        public int Secret { get; set; }
    }

    [MessagePackObject(false)]
    public class BranchAdditional
    {
        public BranchAdditional()
        {
            Name = string.Empty;
            Comment = string.Empty;
        }

        [Key(0)]
        public string Name { get; set; }

        [Key(1)]
        public string Comment { get; set; }
    }

    [MessagePackObject(false)]
    public class DataAnalysisModel
    {
        public DataAnalysisModel()
        {
            Version = string.Empty;
            // The list is created up front, so entries can be added to a new instance without a
            // null check, unlike ProjectByte.NameEntities.
            DataAnalysisInfos = new List<DataAnalysisInfo>();
        }
        [Key(0)]
        public string Version { get; set; }
        [Key(1)]
        public List<DataAnalysisInfo> DataAnalysisInfos { get; set; }
    }

    [MessagePackObject(false)]
    public class DataAnalysisInfo
    {
        public DataAnalysisInfo()
        {
            Id = string.Empty;
            Name = string.Empty;
            Value = string.Empty;
        }
        [Key(0)]
        public string Id { get; set; }
        [Key(1)]
        public string Name { get; set; }
        [Key(2)]
        public string Value { get; set; }
    }
}
