/*
 * Contract for opening a presentation of a model, given an order string and hyperlink flag.
 */
using MelveRel.AppFrame.Interface;

namespace GARVELIO.MelveRel.Interface
{
    public interface IPresentationOperate
    {
        void OpenForm(DataItem model, string strOrder, bool isHyperlink);
    }
}
