/*
 * Opens a modal editor for the matrix's dependency criteria and writes the user's result back. The
 * editor is seeded from the cached relation value, or from the main data's "dependencyCriteria"
 * property when that gives an empty list. Cached relation line items are converted through the
 * data service, while a cached specification list is deep-copied through JSON. When the dialog
 * returns, the joined display text replaces RelationData and the returned list replaces the cached
 * value and is serialized back into the property.
 */
using MelveRel.AppFrame.UI.ViewModels;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using System.Collections.Generic;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.PubControl.DependencyCriteria.CriteriaViewModel;
using GARVELIO.MelveRel.PubControl.DependencyCriteria.CriteriaViews;

namespace GARVELIO.MelveRel.UI.ViewModels
{
    public partial class MatrixViewModel : BaseChildViewModel, ITableMatrixOperate
    {
        /// <summary>
        /// Being async void, the method returns to its caller at the dialog await, and the caller
        /// cannot await its completion.
        /// </summary>
        public async void DependencyCriteriaJudgment()
        {
            var view = new DependencyCriteriaManagerViewModel()
            {
                EleTypes = GetCustomIdsByElementType()
            };
            List<callExpressionSpecification> datas = null;
            // A null cache starts an empty list so the stored-property fallback below can run,
            // whereas an empty item list leaves datas null and skips it.
            if (_relationDataValue == null)
            {
                datas = new List<callExpressionSpecification>();
            }
            else if (_relationDataValue is List<RelationLineItem> items)
            {
                if (items?.Count > 0)
                {
                    datas = CallExpressionSpecDataService.Instance().RelationLineItem2CallExpressionDatas(items, GetCustomIdsByElementType());
                }
            }
            else
            {
                // Any other value type yields null here. The editor gets a copy, so 取消 leaves the matrix's own list as it was.
                datas = Newtonsoft.Json.JsonConvert.DeserializeObject<List<callExpressionSpecification>>(Newtonsoft.Json.JsonConvert.SerializeObject(_relationDataValue as List<callExpressionSpecification>));
            }
            // Only an empty list passes this test, since null?.Count is null rather than 0.
            if (datas?.Count == 0)
            {
                if (ExtendMethodService.TryGetDataProperty(MainData, "dependencyCriteria", out var dataProperty))
                {
                    var ls = Newtonsoft.Json.JsonConvert.DeserializeObject<List<callExpressionSpecification>>(dataProperty.Value);
                    if (ls?.Count > 0)
                    {
                        datas = ls;
                    }
                }
            }
            var view1 = new DependencyCriteriaManagerView(view);
            view.SetDefaultSelectNodeEntityHandle += view1.SetTreeModelSelectedNode;
            view.CallExpressionDatas = datas;
            view.InitData(datas);
            // mainWindow is null when the application doesn't run under a classic desktop
            // lifetime.
            var desktop = Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
            Window mainWindow = desktop?.MainWindow;
            var dic = await view1.ShowDialog<Dictionary<string, object>>(mainWindow);
            // A null result leaves RelationData, the cache and the stored property as they were.
            if (dic != null)
            {
                // Both are cleared first, so a missing key leaves that value empty instead of
                // stale.
                this.RelationData = "";
                this._relationDataValue = null;
                if (dic.ContainsKey("text"))
                {
                    // For example, a text list of "A" and "B" becomes "A;B".
                    this.RelationData = string.Join(";", dic["text"] as List<string>);
                }
                if (dic.ContainsKey("data"))
                {
                    var json = dic["data"] as List<callExpressionSpecification>;
                    _relationDataValue = json;
                    // A null list is stored as the JSON of an empty string rather than as null.
                    object relationJson = json == null ? string.Empty : json;
                    ExtendMethodService.TrySetDataPropertyValue(MainData, "dependencyCriteria", Newtonsoft.Json.JsonConvert.SerializeObject(relationJson));
                }
            }
        }
    }
}
