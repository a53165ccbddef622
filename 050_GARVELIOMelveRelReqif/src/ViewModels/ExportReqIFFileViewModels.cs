/*
 * Empty view model that gives the export window a typed data context, with no state or commands.
 */
using ReactiveUI;
using System.Reactive;
using System.Reactive.Linq;
using GARVELIO.MelveRel.Interface;

namespace GARVELIO.MelveRel.Reqif.ViewModels;

public class ExportReqIFFileViewModels : ViewModelBase
{
    public ExportReqIFFileViewModels()
    {
       
    }
}
