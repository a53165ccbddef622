/*
 * Lazily creates one shared instance that carries connection settings and lists of ids. Its import
 * method shows a modal requirement dialog over the desktop main window and returns the view
 * model's nodes only when the dialog reports true.
 */
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GARVELIO.MelveRel.CommonClass;

namespace GARVELIO.MelveRel.ORM
{
    public class ORMProxy
    {
        private static ORMProxy _ormProxy;

        /// <summary>
        /// The first call creates the instance and sets up both id lists there, so later callers
        /// can add to them without a null check.
        /// </summary>
        public static ORMProxy Instance()
        {
            if (_ormProxy == null)
            {
                _ormProxy = new ORMProxy();
                _ormProxy._documentIds = new();
                _ormProxy._uuids = new();
            }

            return _ormProxy;
        }

        public string url { set; get; }

        public string token { set; get; }
        public List<string> _uuids { set; get; }

        public string _token { get; set; }
        public List<string> _documentIds { set; get; }

        public bool IsOnlyNeed { set; get; }

        #region 连接

        public bool Logout()
        {
            return true;
        }

        public bool CheckServerConnect()
        {
            return true;
        }
        #endregion


        public async Task<List<MTreeNodeEntity>> ImportRequirements()
        {
            ImportRequirementView v=new ImportRequirementView();

            var  n=new ImportRequirementViewModel();
            n.InitData();

            v.DataContext = n;

            // The owner window resolves to null when the application lifetime is not a classic
            // desktop one.
            var r= await v.ShowDialog<bool>((Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow);

            if (r)
            {
                return n.ReqNodes;
            }

            // A false result yields null, not an empty list, so callers must check for null.
            return null;
        }

        /// <summary>
        /// Returns a new empty list for any configId.
        /// </summary>
        public List<MTreeNodeEntity> GetRequirementsBy(string configId)
        {
            return new();
        }
    }
}
