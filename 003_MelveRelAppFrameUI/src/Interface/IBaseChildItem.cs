/*
 * Contract for a child view held by the container interfaces: identity, caption, selection state
 * and image, plus calls to show, close, load data and toggle read-only.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using Avalonia.Media.Imaging;

namespace MelveRel.AppFrame.UI.Interface
{
    public interface IBaseChildItem 
    {
        public string ID { get; set; }


        public string Caption { get; }
        public bool IsSelected { get; }
        public Bitmap Image { get; set; }

        public void ShowMe(string newGroupId = "", bool isShow=true);

        public void Close();

        public void InitData(MelveRel.AppFrame.Interface.DataItem dataItem, bool readOnly);
        public void SwitchReadonlyStatus(bool readOnly);
    }
}
