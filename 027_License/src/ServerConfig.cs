/*
 * Serializable login settings for three kinds of server connection. Each constructor fills in
 * defaults so that no string or list starts as null. The remember flags sit next to the values
 * they govern, but these classes never clear an Account or Password when its flag is false.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace License
{
    [Serializable]
    public class ModelibServerConfig
    {
        public ModelibServerConfig()
        {
            RememberIP = false;
            RememberPassword = false;
            IPAddress = String.Empty;
            // Empty strings rather than null, so the properties can be read without a null check.
            Password = String.Empty;
        }

        /// <summary>
        /// 是否记住密码
        /// </summary>
        public bool RememberPassword { get; set; }

        /// <summary>
        /// 是否记住服务器地址
        /// </summary>
        public bool RememberIP { get; set; }

        /// <summary>
        /// 密码
        /// </summary>
        public String Password { get; set; }

        /// <summary>
        /// 服务器IP地址
        /// </summary>
        public String IPAddress { get; set; }
    }

    [Serializable]
    public class ModelibAdminConfig
    {
        public ModelibAdminConfig()
        {
            RememberAccount = false;
            Account = String.Empty;
        }
        /// <summary>
        /// 是否记住账号
        /// </summary>
        public bool RememberAccount { get; set; }

        /// <summary>
        /// 账号
        /// </summary>
        public String Account { get; set; }
    }

    [Serializable]
    public class CooperationServerConfig
    {
        public CooperationServerConfig()
        {
            // Unlike the two other configs, remembering is switched on by default here.
            RememberAccountAndPassword = true;
            Account = String.Empty;
            Password = String.Empty;
            // Starts as an empty list, so callers can add server addresses without creating the
            // list first.
            ServerAddresses = new List<string>();
        }
        /// <summary>
        /// 是否记住账号和密码
        /// </summary>
        public bool RememberAccountAndPassword { get; set; }

        /// <summary>
        /// 登录名
        /// </summary>
        public String Account { get; set; }

        /// <summary>
        /// 密码
        /// </summary>
        public String Password { get; set; }

        /// <summary>
        /// 服务器IP地址
        /// </summary>
        public List<String> ServerAddresses { get; set; }
    }
}
