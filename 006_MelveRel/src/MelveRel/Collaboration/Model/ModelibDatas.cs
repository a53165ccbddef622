/*
 * Data types for the file library, all serialized by MessagePack under integer keys: a container
 * listing library entities, an access configuration with password and MAC whitelist switches, an
 * uploaded file's name and bytes, and the entity record itself. Each constructor sets every string
 * to empty and every collection or array to an empty one, so a new instance can be read without
 * null checks.
 */
using MessagePack;
using System.Collections.Generic;

namespace MelveRel.Collaboration.Model
{
    /// <summary>
    /// 文件库中存储的数据
    /// </summary>
    [MessagePackObject(false)]
    public class ModelibDatas
    {
        public ModelibDatas()
        {
            // A new container holds an empty list, never null.
            AccessDatas = new List<ModelibEntity>();
        }

        /// <summary>
        /// 实体结构列表
        /// </summary>
        [Key(0)]
        public List<ModelibEntity> AccessDatas { get; set; }
    }
    /// <summary>
    /// 文件库配置信息
    /// </summary>
    [MessagePackObject(false)]
    public class ModelibAccessConfig
    {
        public ModelibAccessConfig()
        {
            // Both switches start off, with an empty password and an empty whitelist beside them.
            IsPasswordUsed = false;
            IsWhiteMacUsed = false;
            Password = string.Empty;
            WhiteMacs = new List<string>();
        }
        /// <summary>
        /// 是否启用密码
        /// </summary>
        [Key(0)]
        public bool IsPasswordUsed { get; set; }
        /// <summary>
        /// 是否启用白名单
        /// </summary>
        [Key(1)]
        public bool IsWhiteMacUsed { get; set; }
        /// <summary>
        /// 密码
        /// </summary>
        [Key(2)]
        public string Password { get; set; }
        /// <summary>
        /// 白名单列表
        /// </summary>
        [Key(3)]
        public List<string> WhiteMacs { get; set; }
    }
    /// <summary>
    /// 文件库上传文件信息
    /// </summary>
    [MessagePackObject(false)]
    public class ModelibFileInfo
    {
        public ModelibFileInfo() 
        {
            FileName = string.Empty;
            // A zero-length array rather than null, so FileData.Length is 0 for a new instance.
            FileData = new byte[0];
        }
        /// <summary>
        /// 名称
        /// </summary>
        [Key(0)]
        public string FileName { get; set; }
        /// <summary>
        /// 数据
        /// </summary>
        [Key(1)]
        public byte[] FileData { get; set; }
    }
    /// <summary>
    /// 文件库实体
    /// </summary>
    [MessagePackObject(false)]
    public class ModelibEntity
    {
        public ModelibEntity() 
        {
            Id = string.Empty;
            OwnerId = string.Empty;
            Name = string.Empty;
            Description = string.Empty;
            LibType = string.Empty;
            ImageKey = string.Empty;
            // A new entity defaults to the Folder kind, with every string empty, including Id and
            // OwnerId.
            LibKind = ModelibKind.Folder;
            Path = string.Empty;
        }
        /// <summary>
        /// 实体数据ID
        /// </summary>
        [Key(0)]
        public string Id { get; set; }

        /// <summary>
        /// 名字
        /// </summary>
        [Key(1)]
        public string Name { get; set; }

        /// <summary>
        /// 所属实体数据的Id
        /// </summary>
        [Key(2)]
        public string OwnerId { get; set; }

        /// <summary>
        /// 数据类型
        /// </summary>
        [Key(3)]
        public string LibType { get; set; }

        /// <summary>
        /// 图片Id
        /// </summary>
        [Key(4)]
        public string ImageKey { get; set; }

        /// <summary>
        /// 描述信息
        /// </summary>
        [Key(5)]
        public string Description { get; set; }

        /// <summary>
        /// 库的类型
        /// </summary>
        [Key(6)]
        public ModelibKind LibKind { get; set; }

        /// <summary>
        /// 路径
        /// </summary>
        [Key(7)]
        public string Path { get; set; }
    }
}
