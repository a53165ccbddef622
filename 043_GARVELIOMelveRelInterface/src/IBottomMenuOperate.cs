/*
 * Contract for the bottom menu: enabling buttons by ButtonType, setting scale and refreshing an
 * error figure passed as text.
 */
using MelveRel.AppFrame.Interface;

namespace GARVELIO.MelveRel.Interface
{
    public enum ButtonType
    {
        Diagram,
        Presentation,
        Validation,

        // Named by the parts that use them.
        BtnPolymerization = CanvasButton,
        Help = CanvasButton,
        MainViewMenu = CanvasButton,
        Print = CanvasButton,
        All = CanvasButton,
        /// <summary>
        /// Diagram, Presentation and Validation take 0, 1 and 2; every alias above equals 8, so
        /// they compare equal to CanvasButton and to each other.
        /// </summary>
        CanvasButton = 8
    }

    public interface IBottomMenuOperate
    {
        void ResetBtnEnable(ButtonType type, bool enable, bool isCanPresentation);
        void ResetScaling(double value);
        void RefreshError(string num);
    }
}
