/*
 * Shows a team project permission window in which clicking an image in a data grid cell toggles
 * one permission flag on that row's entry. The click handler walks up the visual tree from the
 * image to its cell, row and grid, and picks the permission from the column header text. It then
 * applies the toggle rules, packs the flags into one number and passes it with the user account to
 * the view model's RefreshUIPermissions. The view model closes the window through its RequestClose
 * event, which is subscribed once the window is activated.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.VisualTree;
using MelveRel.Collaboration.Impl.ViewModels;
using ReactiveUI;
using Avalonia.ReactiveUI;
using System.Linq;

namespace MelveRel.Collaboration.Impl
{
    public partial class TeamProjectAuthorityView : ReactiveWindow<TeamProjectAuthorityViewModel>
    {
        /// <summary>
        /// 构造函数，初始化视图组件。
        /// </summary>
        public TeamProjectAuthorityView()
        {
            InitializeComponent();
            // The handler is attached inside WhenActivated, so the view model has been assigned by
            // the time RequestClose is subscribed.
            this.WhenActivated((disposables) =>
            {
                this.ViewModel!.RequestClose += OnWindowClose;
            });
        }
        /// <summary>
        /// The object raised with the event becomes the window's dialog result, so a caller
        /// awaiting ShowDialog receives it.
        /// </summary>
        private void OnWindowClose(object obj)
        {
            this.Close(obj); // 手动关闭窗口
        }
        /// <summary>
        /// Each nested check must pass (an image bound to an AuthorityDataSource, inside a cell
        /// inside a grid) before any flag changes.
        /// </summary>
        private void OnImageClicked(object sender, PointerPressedEventArgs e)
        {
            if (sender is Image image)
            {
                if (image.DataContext is AuthorityDataSource data)
                {
                    // The clicked row's data is stored as SelectedAuthority first, so every toggle
                    // below acts on that entry.
                    this.ViewModel.SelectedAuthority = data;
                    var cell = image.FindAncestorOfType<DataGridCell>();
                    if (cell != null)
                    {
                        var grid = cell.FindAncestorOfType<DataGrid>();
                        if (grid != null)
                        {
                            var row = cell.FindAncestorOfType<DataGridRow>();
                            int rowIndex = row?.GetIndex() ?? -1;
                            // The column is found by the cell's position among the row's visual
                            // cells, not from the cell itself.
                            int columnIndex = GetCellIndex(cell, row);
                            var column = columnIndex < grid.Columns.Count
                                ? grid.Columns[columnIndex]
                                : null;
                            // A missing column or header gives the placeholder text, which matches
                            // no case and leaves the flags unchanged.
                            string header = column?.Header?.ToString() ?? "未知列";
                            switch (header)
                            {
                                case "查看":
                                    // View is the base permission: turning it on changes nothing
                                    // else, and turning it off also clears edit, delete and
                                    // settings.
                                    if (!this.ViewModel.SelectedAuthority.AuthorityView)
                                    {
                                        this.ViewModel.SelectedAuthority.AuthorityView = true;
                                    }
                                    else
                                    {
                                        this.ViewModel.SelectedAuthority.AuthorityView = false;
                                        this.ViewModel.SelectedAuthority.AuthorityEdit = false;
                                        this.ViewModel.SelectedAuthority.AuthorityDelete = false;
                                        this.ViewModel.SelectedAuthority.AuthorityConfig = false;
                                    }
                                    break;
                                case "编辑":
                                    // Granting edit also grants view, but revoking edit leaves
                                    // view as it is.
                                    if (!this.ViewModel.SelectedAuthority.AuthorityEdit)
                                    {
                                        this.ViewModel.SelectedAuthority.AuthorityEdit = true;
                                        this.ViewModel.SelectedAuthority.AuthorityView = true;
                                    }
                                    else
                                    {
                                        this.ViewModel.SelectedAuthority.AuthorityEdit = false;
                                    }
                                    break;
                                case "删除":
                                    // Same rule as edit: granting delete also grants view.
                                    if (!this.ViewModel.SelectedAuthority.AuthorityDelete)
                                    {
                                        this.ViewModel.SelectedAuthority.AuthorityDelete = true;
                                        this.ViewModel.SelectedAuthority.AuthorityView = true;
                                    }
                                    else
                                    {
                                        this.ViewModel.SelectedAuthority.AuthorityDelete = false;
                                    }
                                    break;
                                case "设置":
                                    // Same rule as edit: granting settings also grants view.
                                    if (!this.ViewModel.SelectedAuthority.AuthorityConfig)
                                    {
                                        this.ViewModel.SelectedAuthority.AuthorityConfig = true;
                                        this.ViewModel.SelectedAuthority.AuthorityView = true;
                                    }
                                    else
                                    {
                                        this.ViewModel.SelectedAuthority.AuthorityConfig = false;
                                    }
                                    break;
                                default:
                                    // Any other column returns here, before the permission refresh
                                    // below.
                                    return;
                            }
                            // The flags are packed as bits: view 1, edit 2, settings 4 and delete
                            // 8. For example, view plus delete gives 1 + 8 = 9, and all four give
                            // 15.
                            int newValue = 0;
                            if (this.ViewModel.SelectedAuthority.AuthorityView) newValue += 1;
                            if (this.ViewModel.SelectedAuthority.AuthorityEdit) newValue += 2;
                            if (this.ViewModel.SelectedAuthority.AuthorityConfig) newValue += 4;
                            if (this.ViewModel.SelectedAuthority.AuthorityDelete) newValue += 8;
                            this.ViewModel.RefreshUIPermissions(this.ViewModel.SelectedAuthority.UserAccount.ToString(), newValue);

                        }
                    }
                }
            }
        }
        /// <summary>
        /// Lists the row's DataGridCell descendants in visual tree order and returns the cell's
        /// position in that list. It returns -1 when there is no row or the cell is not found.
        /// </summary>
        private int GetCellIndex(DataGridCell cell, DataGridRow row)
        {
            if (row == null) return -1;
            var cells = row.GetVisualDescendants().OfType<DataGridCell>().ToList();
            return cells.IndexOf(cell);
        }
    }
}
