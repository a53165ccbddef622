using MelveRel.AppFrame.Interface;

namespace GARVELIO.MelveRel.Interface
{
    /// <summary>
    /// Selects which group of bottom-bar buttons ResetBtnEnable acts on.
    /// </summary>
    public enum ButtonType
    {
        Diagram,
        Presentation,
        Validation,

        // Named by the parts that use them.
        BtnPolymerization = 3,
        Help = 4,
        MainViewMenu = 5,
        Print = 6,
        All = 7,
        CanvasButton = 8
    }

    public interface IBottomMenuOperate
    {
        /// <summary>
        /// The isCanPresentation flag is passed separately from enable.
        /// </summary>
        void ResetBtnEnable(ButtonType type, bool enable, bool isCanPresentation);
        void ResetScaling(double value);
        /// <summary>
        /// The count arrives as a string, ready for display.
        /// </summary>
        void RefreshError(string num);
    }
}
