/*
 * Holds an editable, ordered list of folder entries picked through a folder dialog, with add,
 * remove, move-up and move-down commands. Each entry stores the folder path without trailing
 * backslashes as its Id and a short display name. Every change to the selection or to the list
 * goes through SetCommandState, which recomputes the three IsAllow flags that gate the remove and
 * move commands. Callers fill the list with InitData. Moves rebuild the whole collection rather
 * than shifting one item.
 */
using MelveRel.AppFrame.Interface;
using DynamicData;
using System.Collections.ObjectModel;
using System.Reactive;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;
using ReactiveUI;

namespace GARVELIO.MelveRel.UI.ViewModels;

public class EditProjectPathViewModel : ViewModelBase
{
    /// <summary>
    /// Backing field for SelectedEntity; the remove and move methods read it directly and return
    /// without change when it is null.
    /// </summary>
    private MTreeNodeEntity _SelectedEntity;
    private bool isRemove = false;
    private bool isUp = false;
    private bool isDown = false;

    public EditProjectPathViewModel()
    {
        FolderDataSource = new ObservableCollection<MTreeNodeEntity>();
        AddCommand = ReactiveCommand.Create(() => { AddItem(); });
        // The remove, up and down commands are enabled only while their IsAllow flag is true, and
        // that is what keeps the index arithmetic in UpItem and DowmItem in range.
        RemoveCommand = ReactiveCommand.Create(() => { RemoveItem(); }, this.WhenAnyValue(x => x.IsAllowRemove));
        UpCommand = ReactiveCommand.Create(() => { UpItem(); }, this.WhenAnyValue(x => x.IsAllowUp));
        DownCommand = ReactiveCommand.Create(() => { DowmItem(); }, this.WhenAnyValue(x => x.IsAllowDown));
    }

    public ObservableCollection<MTreeNodeEntity> FolderDataSource { get; set; }

    public MTreeNodeEntity SelectedEntity
    {
        get => _SelectedEntity;
        set
        {
            _SelectedEntity = value;
            // Recomputes the command flags on every assignment, even when the same entity is set
            // again.
            SetCommandState();
        }
    }

    public bool IsAllowRemove
    {
        get => isRemove;
        set => this.RaiseAndSetIfChanged(ref isRemove, value);
    }

    public bool IsAllowUp
    {
        get => isUp;
        set => this.RaiseAndSetIfChanged(ref isUp, value);
    }

    public bool IsAllowDown
    {
        get => isDown;
        set => this.RaiseAndSetIfChanged(ref isDown, value);
    }

    private ReactiveCommand<Unit, Unit> AddCommand { get; set; }

    private ReactiveCommand<Unit, Unit> RemoveCommand { get; set; }

    private ReactiveCommand<Unit, Unit> UpCommand { get; set; }

    private ReactiveCommand<Unit, Unit> DownCommand { get; set; }

    /// <summary>
    /// Replaces the whole list with the given entities; the current selection and the command flags
    /// are left as they were.
    /// </summary>
    public void InitData(List<MTreeNodeEntity> entities)
    {
        FolderDataSource.Clear();
        FolderDataSource.AddRange(entities);
    }

    private async void AddItem()
    {
        string folderPath = await CommonServiceProvider.GetService<IFileOperateService>().OpenFolderDialogAsync();
        if (folderPath != null)
        {
            // Trailing backslashes are removed so that one folder always gives one Id, e.g.
            // C:\Data\ becomes C:\Data and is shown as ...\Data.
            folderPath = folderPath.TrimEnd('\\');

            // The duplicate check compares Ids with ordinal, case-sensitive string equality, so a
            // folder already in the list under the same spelling is not added twice.
            if (FolderDataSource.FirstOrDefault(o => o.Id == folderPath) == null)
            {
                string name = "...\\" + Path.GetFileName(folderPath);

                FolderDataSource.Add(new MTreeNodeEntity() { Id = folderPath, Name = name });
                SetCommandState();
            }
        }
    }

    private void RemoveItem()
    {
        if (_SelectedEntity == null)
        {
            return;
        }

        FolderDataSource.Remove(_SelectedEntity);

        SetCommandState();
    }

    private void UpItem()
    {
        if (_SelectedEntity == null)
        {
            return;
        }
        // Swaps in a copy and then refills the collection with Clear and AddRange, so bound views
        // see the list emptied and filled again.
        List<MTreeNodeEntity> newList = FolderDataSource.ToList();
        var index = newList.IndexOf(_SelectedEntity);
        if (index == -1)
        {
            return;
        }

        var temp = newList[index];
        // Assumes index is at least 1; UpCommand is enabled only in that case.
        newList[index] = newList[index - 1];
        newList[index - 1] = temp;

        FolderDataSource.Clear();
        FolderDataSource.AddRange(newList);

        SetCommandState();
    }

    private void DowmItem()
    {
        if (_SelectedEntity == null)
        {
            return;
        }
        List<MTreeNodeEntity> newList = FolderDataSource.ToList();
        var index = newList.IndexOf(_SelectedEntity);
        if (index == -1)
        {
            return;
        }

        var temp = newList[index];
        // Assumes the entity is not the last item; DownCommand is enabled only in that case.
        newList[index] = newList[index + 1];
        newList[index + 1] = temp;

        FolderDataSource.Clear();
        FolderDataSource.AddRange(newList);

        SetCommandState();
    }

    private void SetCommandState()
    {
        IsAllowRemove = _SelectedEntity != null;
        // Both move flags start false and are switched on only below. With three items, index 0
        // enables Down, index 2 enables Up and index 1 enables both; a single item or an entity
        // not found (index -1) enables neither, while Remove stays enabled whenever something is
        // selected.
        IsAllowUp = IsAllowDown = false;

        if (_SelectedEntity != null)
        {
            List<MTreeNodeEntity> newList = FolderDataSource.ToList();
            var index = newList.IndexOf(_SelectedEntity);
            if (newList.Count > 1)
            {
                if (index == 0)
                {
                    IsAllowDown = true;
                }
                else if (index > 0)
                {
                    if (index == newList.Count - 1)
                    {
                        IsAllowUp = true;
                    }
                    else
                    {
                        IsAllowDown = true;
                        IsAllowUp = true;
                    }
                }
            }
        }
    }
}
