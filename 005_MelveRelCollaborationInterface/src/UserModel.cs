using System;
using System.Collections.Generic;

namespace MelveRel.Collaboration.Interface
{
    /// <summary>
    /// 用户模型
    /// </summary>
    [Serializable]
    public class UserModel
    {
        /// <summary>
        /// Rights starts as null rather than empty, and IsHaveRight treats null as holding no
        /// rights.
        /// </summary>
        public UserModel()
        {}

        /// <summary>
        /// 用户登录账户
        /// </summary>
        public string Account { get; set; }

        /// <summary>
        /// 用户的名字
        /// </summary>
        public string Name { get; set; }


        /// <summary>
        /// 用户的代码
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// 是否可以创建团队工程
        /// </summary>
        public bool CreateProjectFlag { get; set; } = false;

        /// <summary>
        /// 系统中主键
        /// </summary>
        public string RealId { get; set; }


        /// <summary>
        /// 拥有的权限
        /// </summary>
        public List<RightItem> Rights { get; set; } = null;
        /// <summary>
        /// Accepts either the right's ID or its display Name, so both the ID "OpenTeamProject" and
        /// its display name match the same entry.
        /// </summary>
        public bool IsHaveRight(string rightName)
        {
            // Only presence in Rights is checked, not the Right value. An entry with Right 0 still
            // returns true.
            if (Rights?.Find(a => a.ID == rightName || a.Name == rightName) == null)
                return false;
            else
                return true;
        }
    }
}
