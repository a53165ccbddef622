/*
 * Collapses or expands a node in the table matrix form found for a data item, and can undo that
 * change. Execute applies the stored expand flag and Revert applies its opposite. Both go through
 * CollegeOrExpand, which first refreshes the given property rows and then asks the form to change
 * the node.
 */
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.DataService;


namespace GARVELIO.MelveRel.Command.BusinessDataCommand
{
    public class CollapsedBusinessNodeCommand : LogicCommand
    {
        private DataItem _mainData;
        private string _moveId = string.Empty;
        private bool _isExpand = true;
        private bool _isRow;
        private PropertyInfo[] _propertyInfos;
        /// <summary>
        /// 属性行折叠命令
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="dataId"></param>
        /// <param name="isExpand"></param>
        /// <param name="isRow"></param>
        /// <param name="infos"></param>
        public CollapsedBusinessNodeCommand(DataItem dataItem, string dataId, bool isExpand, bool isRow = true,params PropertyInfo[] infos) : base("CollapsedNode")
        {
            _mainData = dataItem;
            _moveId = dataId;
            _isExpand = isExpand;
            _isRow = isRow;
            _propertyInfos = infos;
            // The description comes from _isExpand, which never changes, so it names the forward
            // action even after Revert.
            GetCommandDescription();
        }

        public override void Execute()
        {
            CollegeOrExpand(false);
        }

        public override void Revert()
        {
            CollegeOrExpand(true);
        }
        /// <summary>
        /// 折叠 && 展开
        /// </summary>
        /// <param name="isUndo">True : 执行撤回  False : 执行命令</param>
        private void CollegeOrExpand(bool isUndo)
        {
            bool expand=_isExpand;
            if (isUndo)
            {
                // Undo flips the flag, so a command built with isExpand true collapses the node on
                // Revert.
                expand = !_isExpand;
            }
            // The property pattern skips both a null and an empty infos array.
            if (_propertyInfos is {Length:>0})
            {
                foreach (PropertyInfo info in _propertyInfos)
                {
                    // Rows without a DataProperty are skipped; the others are refreshed by their
                    // schema id.
                    if (info.DataProperty != null)
                    {
                        GlobalInterfaceController.Instance().PropertyOperate.RefreshPropertyRow(info.DataProperty.SchemaId, null);
                    }
                }
            }
            // The null-conditional call does nothing when no form is found for _mainData.
            GlobalInterfaceController.Instance().MainViewOperate.FindTableMatrixFormBy(_mainData)?
                .NodeCollegeOrExpand(_moveId,expand,_isRow);
        }

        public void GetCommandDescription()
        {
            description = _isExpand ? "展开" : "折叠";
        }
    }
}
