/*
 * Declares a data-access contract where each query or write is described by a
 * DataBaseOperateModel; lookups return FirstModel records or typed arrays, while single writes
 * report success as a bool and raw SQL strings are also accepted.
 */
using System;

namespace MelveRel.Collaboration.Model
{
   public interface IDAL
    {
        FirstModel FindBy(DataBaseOperateModel entity);

        FirstModel[] FindAll(DataBaseOperateModel entity);

        T[] FindAll<T>(DataBaseOperateModel entity);

        bool Insert(DataBaseOperateModel entity);

        bool Update(DataBaseOperateModel entity);
        bool Delete(DataBaseOperateModel entity);

        /// <summary>
        /// 使用事务批量执行
        /// </summary>
        /// <param name="entities"></param>
        void BatchExecute(DataBaseOperateModel[] entities);

        string GetModelTableName(Type type);

        bool ExecuteSql(string sql);

        int GetMaxID(string sql);

    }

}
