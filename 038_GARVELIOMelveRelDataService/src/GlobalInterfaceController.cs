/*
 * Holds one shared set of interface callbacks that views fill in and services read back.
 * Instance() creates the object on first call and returns that same object on every later call.
 * Each operate property starts null and stays null until some view assigns it, so callers must
 * check for null before using a slot.
 */
using GARVELIO.MelveRel.Interface;

namespace GARVELIO.MelveRel.DataService
{
    /// <summary>
    /// 全局界面操作接口：各视图在激活时把自己登记到这里，服务层通过它回调界面
    /// </summary>
    public class GlobalInterfaceController
    {
        /// <summary>
        /// Set on the first Instance() call and reused afterwards.
        /// </summary>
        static GlobalInterfaceController _instance;

        /// <summary>
        /// Private, so Instance() is the only way to obtain the object.
        /// </summary>
        GlobalInterfaceController()
        {
        }

        public static GlobalInterfaceController Instance()
        {
            if (_instance == null)
            {
                _instance = new GlobalInterfaceController();
            }

            return _instance;
        }

        /// <summary>
        /// Left null until a view registers itself; HyperlinkService and MenuEnabledService both
        /// test for null before calling through these.
        /// </summary>
        public IMainViewOperate MainViewOperate { get; set; }
        public IMainFuncOperate MainFuncOperate { get; set; }
        public IMenuViewOperate MenuViewOperate { get; set; }
        public IBottomMenuOperate BottomMenuOperate { get; set; }
        public IPropertyOperate PropertyOperate { get; set; }
        public IDiagramOperate DiagramOperate { get; set; }
        public ITableMatrixOperate TableMatrixOperate { get; set; }
        public IValidationResultOperate ValidationResultOperate { get; set; }
        public IPresentationOperate PresentationOperate { get; set; }
    }
}
