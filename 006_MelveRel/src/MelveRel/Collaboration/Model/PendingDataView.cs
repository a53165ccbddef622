/*
 * Collects a project's pending changes before submission, grouped by kind: business models, data
 * items, relations, map sets and project images, each split into added, modified or deleted. The
 * data item, relation and map set groups map a string key to a list of items, which lets
 * GetChangedBusiness gather every key with a pending change; the business model groups hold one
 * model per key or a plain list of keys, and the image groups map a key to a byte array. The
 * constructor fills every collection so ClearView, IsEmpty and GetChangedBusiness can run on a new
 * instance, and the class is marked for both MessagePack, with integer keys 0 to 13, and runtime
 * serialization.
 */
using MelveRel.AppFrame.Interface;
using MessagePack;
using MessagePack.Formatters;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveRel.Collaboration.Model
{
    /// <summary>
    /// 待提交数据项
    /// </summary>
    [Serializable]
    [MessagePackObject(false)]
    public class PendingDataView
    {
        public PendingDataView()
        {
            // ProjectId is the only member ClearView does not reset, so a cleared view stays tied
            // to its project.
            ProjectId = string.Empty;
            AddBussinessModels = new Dictionary<string, BusinessModel>();
            ModifyBussinessModels = new Dictionary<string, BusinessModel>();
            DeleteBussinessModels = new List<string>();
            AddDataItems = new Dictionary<string, List<DataItem>>();
            ModifyDataItems = new Dictionary<string, List<DataItem>>();
            DeleteDataItems = new Dictionary<string, List<DataItem>>();
            AddRelations = new Dictionary<string, List<DataRelation>>();
            DeleteRelations = new Dictionary<string, List<DataRelation>>();
            AddMapsetModels = new Dictionary<string, List<MapSetModel>>();
            ModifyMapsetModels = new Dictionary<string, List<MapSetModel>>();
            DeleteMapsetModels = new Dictionary<string, List<MapSetModel>>();
            // Image changes are stored as raw bytes per key; among the methods here, only
            // ClearView touches these two dictionaries.
            ModifyProjectImages = new Dictionary<string, byte[]>();
            DeleteProjectImages = new Dictionary<string, byte[]>();
        }
        /// <summary>
        /// 项目ID
        /// </summary>
        [Key(0)]
        public string ProjectId { get; set; }
        /// <summary>
        /// 增加的业务模型
        /// </summary>
        [Key(1)]
        public Dictionary<string, BusinessModel> AddBussinessModels { get; set; }
        /// <summary>
        /// 修改的业务模型
        /// </summary>
        [Key(2)]
        public Dictionary<string, BusinessModel> ModifyBussinessModels { get; set; }
        /// <summary>
        /// 删除的业务模型
        /// </summary>
        [Key(3)]
        public List<string> DeleteBussinessModels { get; set; }
        /// <summary>
        /// 增加的数据项
        /// </summary>
        [Key(4)]
        public Dictionary<string, List<DataItem>> AddDataItems { get; set; }
        /// <summary>
        /// 修改的数据项
        /// </summary>
        [Key(5)]
        public Dictionary<string, List<DataItem>> ModifyDataItems { get; set; }
        /// <summary>
        /// 删除的数据项
        /// </summary>
        [Key(6)]
        public Dictionary<string, List<DataItem>> DeleteDataItems { get; set; }
        /// <summary>
        /// 增加的关联关系
        /// </summary>
        [Key(7)]
        public Dictionary<string, List<DataRelation>> AddRelations { get; set; }
        /// <summary>
        /// 删除的关联关系
        /// </summary>
        [Key(8)]
        public Dictionary<string, List<DataRelation>> DeleteRelations { get; set; }
        /// <summary>
        /// 增加的映射集
        /// </summary>
        [Key(9)]
        public Dictionary<string, List<MapSetModel>> AddMapsetModels { get; set; }
        /// <summary>
        /// 修改的映射集
        /// </summary>
        [Key(10)]
        public Dictionary<string, List<MapSetModel>> ModifyMapsetModels { get; set; }
        /// <summary>
        /// 删除的映射集
        /// </summary>
        [Key(11)]
        public Dictionary<string, List<MapSetModel>> DeleteMapsetModels { get; set; }
        /// <summary>
        /// 编辑的项目图片
        /// </summary>
        [Key(12)]
        public Dictionary<string, byte[]> ModifyProjectImages { get; set; }
        /// <summary>
        /// 删除的项目图片
        /// </summary>
        [Key(13)]
        public Dictionary<string, byte[]> DeleteProjectImages { get; set; }
        /// <summary>
        /// 清空变更视图
        /// </summary>
        public void ClearView()
        {
            // Empties all thirteen collections in place, keeping the same instances; any
            // collection that has been set to null makes this throw NullReferenceException.
            this.AddBussinessModels.Clear();
            this.ModifyBussinessModels.Clear();
            this.DeleteBussinessModels.Clear();
            this.AddDataItems.Clear();
            this.ModifyDataItems.Clear();
            this.DeleteDataItems.Clear();
            this.AddRelations.Clear();
            this.DeleteRelations.Clear();
            this.AddMapsetModels.Clear();
            this.ModifyMapsetModels.Clear();
            this.DeleteMapsetModels.Clear();
            this.ModifyProjectImages.Clear();
            this.DeleteProjectImages.Clear();
        }
        /// <summary>
        /// 判断变更视图是否为空
        /// </summary>
        /// <returns></returns>
        public bool IsEmpty()
        {
            // Adds the key counts of the eight data item, relation and map set dictionaries and
            // returns true when the sum is zero; business model and image changes are not counted.
            // A key counts even if its list is empty, so AddRelations holding one key with an
            // empty list gives a sum of 1 and the result false.
            return (this.AddDataItems.Count + this.ModifyDataItems.Count + this.DeleteDataItems.Count +
               this.AddRelations.Count + this.DeleteRelations.Count +
               this.AddMapsetModels.Count + this.ModifyMapsetModels.Count + this.DeleteMapsetModels.Count) <= 0 ? true: false;
        }
        /// <summary>
        /// 获取视图中的发生变更的所有业务模型
        /// </summary>
        /// <returns></returns>
        public List<string> GetChangedBusiness()
        {
            // Visits the same eight dictionaries as IsEmpty, in declaration order, and keeps each
            // key once, at its first appearance; the business model and image groups are not read.
            List<string> allBussiness = new List<string>();
            foreach (string bussinessKey in this.AddDataItems.Keys)
            {
                // Exists is a linear scan, so each duplicate check costs time in proportion to the
                // keys already gathered.
                if (!allBussiness.Exists(o=>o == bussinessKey))
                    allBussiness.Add(bussinessKey);
            }
            foreach (string bussinessKey in this.ModifyDataItems.Keys)
            {
                if (!allBussiness.Exists(o=>o == bussinessKey))
                    allBussiness.Add(bussinessKey);
            }
            foreach (string bussinessKey in this.DeleteDataItems.Keys)
            {
                if (!allBussiness.Exists(o=>o == bussinessKey))
                    allBussiness.Add(bussinessKey);
            }
            foreach (string bussinessKey in this.AddRelations.Keys)
            {
                if (!allBussiness.Exists(o=>o == bussinessKey))
                    allBussiness.Add(bussinessKey);
            }
            foreach (string bussinessKey in this.DeleteRelations.Keys)
            {
                if (!allBussiness.Exists(o=>o == bussinessKey))
                    allBussiness.Add(bussinessKey);
            }
            foreach (string bussinessKey in this.AddMapsetModels.Keys)
            {
                if (!allBussiness.Exists(o=>o == bussinessKey))
                    allBussiness.Add(bussinessKey);
            }
            foreach (string bussinessKey in this.ModifyMapsetModels.Keys)
            {
                if (!allBussiness.Exists(o=>o == bussinessKey))
                    allBussiness.Add(bussinessKey);
            }
            foreach (string bussinessKey in this.DeleteMapsetModels.Keys)
            {
                if (!allBussiness.Exists(o=>o == bussinessKey))
                    allBussiness.Add(bussinessKey);
            }
            // Example: AddDataItems with key A and DeleteRelations with keys B and A give [A, B],
            // since A is already present when DeleteRelations is visited; an empty view gives an
            // empty list, not null.
            return allBussiness;
        }
    }
}
