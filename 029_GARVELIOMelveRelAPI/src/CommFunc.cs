using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Views;
using Avalonia.Threading;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;

namespace GARVELIO.MelveRel.API
{
    public class CommFunc
    {
        public static Diagram GetCurrentDiagram(DataItem dataItem)
        {
            Dispatcher.UIThread.Invoke(() => { GlobalInterfaceController.Instance().MainViewOperate.OpenForm(dataItem, true); });
            return GlobalInterfaceController.Instance().DiagramOperate.GetCurrentDiagram();
        }

        public static MapSetModel GetMapSet(DataItem dataItem)
        {
            Dispatcher.UIThread.Invoke(() => { GlobalInterfaceController.Instance().MainViewOperate.OpenForm(dataItem, true); });
            return GlobalInterfaceController.Instance().DiagramOperate.GetCurrentMapSet();
        }

        /// <summary>
        /// A handler that changed the open project marks it changed (the title's *, the save prompt on 关闭, the backup),
        /// on the UI thread after what the handler posted there itself.
        /// </summary>
        public static void MarkProjectChanged()
        {
            Dispatcher.UIThread.Post(() => GlobalInterfaceController.Instance().MainViewOperate?.SetProjectStatus(ProjectStatus.Changed));
        }
    }
}
