/*
 * Defines the data contracts and the MagicOnion service interface that both sides of the Modelib
 * communication use. Each class is a MessagePack object whose Key numbers fix where each property
 * sits in the serialized array, so both peers must agree on them. Every constructor fills strings
 * with empty values and lists and arrays with new instances, so a fresh object has no null
 * members. Calls report their outcome as CooperationResult, or as CooperationResult<T> when they
 * also carry a typed payload.
 */
using System.Collections.Generic;
using MagicOnion;
using MessagePack;

namespace MelveRel.Modelib.Common
{
    [System.Serializable]
    public enum ResultFlag
    {
        /// <summary>
        /// Success, 成功, Correct, Ok and Successful all equal True (1), so they cannot be told apart
        /// once stored or sent, and Enum.ToString on that value may print any of them; NotAllowed
        /// (-2) is the only extra distinct value.
        /// </summary>
        False = -1,
        Error = 0,
        True = 1,

        // Named by the parts that use them.
        Success = True,
        成功 = True,
        Correct = True,
        Ok = True,
        NotAllowed = -2,
        Successful = True
    }

    [MessagePackObject]
    public sealed class CooperationResult
    {
        /// <summary>
        /// Error is 0, the same as default(ResultFlag), so a result whose flag is never set reads
        /// as an error and not as a success.
        /// </summary>
        public CooperationResult() { Flag = ResultFlag.Error; MsgValue = string.Empty; }

        [Key(0)]
        public ResultFlag Flag { get; set; }

        [Key(1)]
        public string MsgValue { get; set; }
    }

    [MessagePackObject]
    public sealed class CooperationResult<T> where T : class, new()
    {
        /// <summary>
        /// Same starting state as the non-generic result; Target stays null until a payload is
        /// assigned.
        /// </summary>
        public CooperationResult() { Flag = ResultFlag.Error; MsgValue = string.Empty; Target = null; }

        [Key(0)]
        public ResultFlag Flag { get; set; }

        [Key(1)]
        public string MsgValue { get; set; }

        [Key(2)]
        public T Target { get; set; }
    }

    public interface ICommunicationService : IService<ICommunicationService>
    {
        /// <summary>
        /// Each call is a unary MagicOnion request answered by a CooperationResult, and the three
        /// calls with a type argument also return a payload in Target.
        /// </summary>
        UnaryResult<CooperationResult> TryLogIn(string userName, string password);
        UnaryResult<CooperationResult<ModelibAccessConfig>> TryGetModelibServerAccessConfig();
        UnaryResult<CooperationResult<ModelibDatas>> TryGetModelibDatas();
        UnaryResult<CooperationResult> TryUpdateModelibAccessConfig(ModelibAccessConfig config);
        UnaryResult<CooperationResult> TryUpdateModelibDatas(ModelibDatas datas);
        UnaryResult<CooperationResult> TryAccess(string password, List<string> macs);
        UnaryResult<CooperationResult> TryDeleteFile(string fileName);
        UnaryResult<CooperationResult> TryUploadFile(ModelibFileInfo data);
        UnaryResult<CooperationResult<ModelibFileInfo>> TryDownloadFile(string fileName);
    }

    public enum ModelibKind
    {
        /// <summary>
        /// Folder, Model and DB take 0, 1 and 2; the names after them are aliases, so 库 and Sys
        /// equal DB (2), 模型 equals Model (1), and SoftTextured equals 测试 (3).
        /// </summary>
        Folder,
        Model,
        DB,

        // Named by the parts that use them.
        测试 = 3,
        库 = DB,
        模型 = Model,
        // The library page's group roots and sub-groups are what its management makes as 测试 and 库.
        SoftTextured = 测试,
        Sys = 库
    }

    [MessagePackObject]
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
            LibKind = ModelibKind.Folder;
            Path = string.Empty;
        }

        /// <summary>
        /// Key numbers, not declaration or constructor order, set the position on the wire: Name is
        /// element 1 and OwnerId element 2, and renumbering a key breaks reading data written with
        /// the old numbers.
        /// </summary>
        [Key(0)]
        public string Id { get; set; }

        [Key(1)]
        public string Name { get; set; }

        [Key(2)]
        public string OwnerId { get; set; }

        [Key(3)]
        public string LibType { get; set; }

        [Key(4)]
        public string ImageKey { get; set; }

        [Key(5)]
        public string Description { get; set; }

        [Key(6)]
        public ModelibKind LibKind { get; set; }

        [Key(7)]
        public string Path { get; set; }
    }

    [MessagePackObject]
    public class ModelibDatas
    {
        public ModelibDatas()
        {
            AccessDatas = new List<ModelibEntity>();
        }

        [Key(0)]
        public List<ModelibEntity> AccessDatas { get; set; }
    }

    [MessagePackObject]
    public class ModelibAccessConfig
    {
        public ModelibAccessConfig()
        {
            IsPasswordUsed = false;
            IsWhiteMacUsed = false;
            Password = string.Empty;
            WhiteMacs = new List<string>();
            AdminPassword = string.Empty;
        }

        [Key(0)]
        public bool IsPasswordUsed { get; set; }

        [Key(1)]
        public bool IsWhiteMacUsed { get; set; }

        [Key(2)]
        public string Password { get; set; }

        [Key(3)]
        public string AdminPassword { get; set; }

        [Key(4)]
        public List<string> WhiteMacs { get; set; }
    }

    [MessagePackObject]
    public class ModelibFileInfo
    {
        public ModelibFileInfo()
        {
            FileName = string.Empty;
            // An empty array rather than null, so FileData.Length can be read on a new instance.
            FileData = new byte[0];
        }

        [Key(0)]
        public string FileName { get; set; }

        [Key(1)]
        public byte[] FileData { get; set; }
    }
}
