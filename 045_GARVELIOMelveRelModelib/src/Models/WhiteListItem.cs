/*
 * Holds a numbered MAC address entry; setting Number or MacAddress to a new value raises a
 * ReactiveUI change notification for bound views.
 */
using ReactiveUI;

namespace GARVELIO.MelveRel.Modelib.Models
{
    public class WhiteListItem : ReactiveObject
    {
        int num;
        string mac;

        public int Number
        {
            get => num;
            set => this.RaiseAndSetIfChanged(ref num, value);
        }
        public string MacAddress
        {
            get => mac;
            set => this.RaiseAndSetIfChanged(ref mac, value);
        }
    }
}
