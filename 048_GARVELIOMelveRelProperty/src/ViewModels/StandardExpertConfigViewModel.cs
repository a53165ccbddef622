/*
 * Backs a dialog that edits which schema properties are listed, in what order, and with what
 * visibility number. InitData fills AllDataListProperty with every matched schema property and
 * SourceListProperty with those whose number is not zero. The numbers come from a saved
 * "id:number;..." string or, when that string is empty, from each property's control setting. The
 * grid is given collections built from SourceListProperty and filtered by SearchText. Visibility
 * edits are written to both lists by ItemID, and row moves only to SourceListProperty. BtnOkClick
 * writes SourceListProperty back in the same string format, and BtnCancelClick empties both lists.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Avalonia.Media.Imaging;
using ReactiveUI;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using GARVELIO.MelveRel.Interface;

namespace GARVELIO.MelveRel.Property.ViewModels
{
	public class StandardExpertConfigViewModel : ViewModelBase
	{

		/// <summary>
		/// Filled only by BtnOkClick with ItemID:VisibleNum pairs joined by ';'. It starts empty.
		/// </summary>
		public string PorpertyDataConfigJson = string.Empty;
		#region 属性设置
		#region 标签
		GARVELIO.MelveRel.PubControl.ViewModels.TitleViewModel titleViewModel = new GARVELIO.MelveRel.PubControl.ViewModels.TitleViewModel();

		public GARVELIO.MelveRel.PubControl.ViewModels.TitleViewModel TitleViewModel
		{
			get { return titleViewModel; }
			set { this.RaiseAndSetIfChanged(ref titleViewModel, value); }
		}
		#endregion
		/// <summary>
		/// Replaced by a new collection on load, search and visibility change, while MoveDataRow
		/// edits it in place.
		/// </summary>
		private ObservableCollection<PropertyVisibleItem> _DataGridPropertyDataSource;
		/// <summary>
		/// 属性配置集合 数据源
		/// </summary>
		public ObservableCollection<PropertyVisibleItem> DataGridPropertyDataSource
		{
			get { return _DataGridPropertyDataSource; }
			set { this.RaiseAndSetIfChanged(ref _DataGridPropertyDataSource, value); }
		}
		private PropertyVisibleItem _SelectPropertyData;
		/// <summary>
		/// 当前选中项
		/// </summary>
		public PropertyVisibleItem SelectPropertyData
		{
			get { return _SelectPropertyData; }
			set { this.RaiseAndSetIfChanged(ref _SelectPropertyData, value); }
		}


		private string _SearchText;
		/// <summary>
		/// 属性查找设置
		/// </summary>
		public string SearchText
		{
			get { return _SearchText; }
			set
			{
				// The grid is re-filtered right after the change notification, on every
				// assignment.
				this.RaiseAndSetIfChanged(ref _SearchText, value);
				SearchTxtChanged();
			}
		}
		private bool _CanMoveUp = false;
		/// <summary>
		/// 可否上移
		/// </summary>
		public bool CanMoveUp
		{
			get { return _CanMoveUp; }
			set { this.RaiseAndSetIfChanged(ref _CanMoveUp, value); }
		}
		private bool _CanMoveDown = false;
		/// <summary>
		/// 可否下移
		/// </summary>
		public bool CanMoveDown
		{
			get { return _CanMoveDown; }
			set { this.RaiseAndSetIfChanged(ref _CanMoveDown, value); }
		}
		/// <summary>
		/// 上移切换
		/// </summary>
		public ReactiveCommand<Unit, Unit> MoveUpCommand { get; set; }
		/// <summary>
		/// 下移切换
		/// </summary>
		public ReactiveCommand<Unit, Unit> MoveDownCommand { get; set; }
		/// <summary>
		/// Rows the grid can show, in saved order. Rows loaded with a zero number are not in it.
		/// </summary>
		private System.Collections.Generic.List<PropertyVisibleItem> SourceListProperty;
		/// <summary>
		/// Every schema property matched at load, including those with a zero number. It receives
		/// visibility edits but not row moves.
		/// </summary>
		private System.Collections.Generic.List<PropertyVisibleItem> AllDataListProperty;
		#endregion
		public StandardExpertConfigViewModel()
		{
			this.SourceListProperty = new System.Collections.Generic.List<PropertyVisibleItem>();
			this.AllDataListProperty = new System.Collections.Generic.List<PropertyVisibleItem>();
			InitCommand();
			InitTitle();


		}
		#region 初始化
		/// <summary>
		/// 初始化 标签
		/// </summary>
		private void InitTitle()
		{
			// A failed image load is only logged, after Title and Description are already set, so
			// the constructor still completes.
			try
			{
				TitleViewModel.Title = "标准专家配置";
				TitleViewModel.Description = "标准专家配置描述";
				TitleViewModel.Image = new Bitmap("Images/Assets/L_属性.png");
			}
			catch (Exception ex)
			{
				Console.WriteLine($"InitTitle()异常:{ex.Message}");
			}
		}
		/// <summary>
		/// 初始化 按钮命令
		/// </summary>
		private void InitCommand()
		{
			MoveUpCommand = ReactiveCommand.Create(MoveUp);
			MoveDownCommand = ReactiveCommand.Create(MoveDown);
		}

		#endregion
		public void InitData(string schemaId, string jsonData)
		{
			InitSourceData(jsonData, schemaId);
		}
		/// <summary>
		/// 初始化属性配置列表数据源
		/// </summary>
		private void InitSourceData(string strData, string schemaId)
		{
			// Both lists are appended to, not cleared, so a second call keeps earlier entries
			// unless BtnCancelClick ran in between.
			if (!string.IsNullOrEmpty(strData))
			{
				string[] strAry = strData.Split(';');
				if (strAry.Length > 0)
				{
					if (SchemaExtends.TryGetInherentSchemaProperty(SingleApp.Instance().CurrentWork, schemaId, out var props))
					{
						// Each ';' entry is read as id:number, and ids that are not schema
						// properties are skipped. For example, "p1:2;p2:0" adds both to
						// AllDataListProperty but only p1 to SourceListProperty.
						foreach (var entry in strAry)
						{
							var data = entry.Split(':');
							var schemaProperty = props.Find(o => o.Id == data[0]);
							if (schemaProperty != null)
							{
								// An entry without ':' or with a non-integer number throws here,
								// and this method does not catch it.
								AllDataListProperty.Add(new PropertyVisibleItem { ItemID = data[0], VisibleNum = int.Parse(data[1]), NameAs = schemaProperty.NameAs });
								if (int.Parse(data[1]) != 0)
								{
									SourceListProperty.Add(new PropertyVisibleItem { ItemID = data[0], VisibleNum = int.Parse(data[1]), NameAs = schemaProperty.NameAs });
								}
							}
						}
					}
				}
			}
			else
			{
				// With no saved string, each property's Control.Visblity gives its number and the
				// schema order gives the row order.
				if (SchemaExtends.TryGetInherentSchemaProperty(SingleApp.Instance().CurrentWork, schemaId, out var props))
				{
					foreach (var schemaProperty in props)
					{
						AllDataListProperty.Add(new PropertyVisibleItem { ItemID = schemaProperty.Id, VisibleNum = schemaProperty.Control.Visblity, NameAs = schemaProperty.NameAs });
						if (schemaProperty.Control.Visblity != 0)
						{
							SourceListProperty.Add(new PropertyVisibleItem { ItemID = schemaProperty.Id, VisibleNum = schemaProperty.Control.Visblity, NameAs = schemaProperty.NameAs });
						}
					}
				}
			}
			// If the schema lookup fails, the grid is built from whatever SourceListProperty
			// already holds.
			this.DataGridPropertyDataSource = new ObservableCollection<PropertyVisibleItem>(this.SourceListProperty);
		}
		/// <summary>
		/// 按读取的配置 重置 数据集合的 项的可见性
		/// </summary>
		/// <param name="ListData"></param>
		private void SetDataVisiblityByConfig(System.Collections.Generic.List<PropertyVisibleItem> ListData)
		{
			try
			{
				var ListDataConfig = GARVELIO.MelveRel.ConfigurationCache.PropertyVisibilityConfigerView.Instance().VisibilityConfigerItems;
				// Finds the cached configuration entry keyed by the selected row's ItemID. It
				// copies each of its entities' Visibility onto the ListData item with the same Id.
				// With no selection this throws, and the catch only logs it.
				var DataConfig = GARVELIO.MelveRel.ConfigurationCache.PropertyVisibilityConfigerView.Instance().VisibilityConfigerItems.Find(o => o.Key == SelectPropertyData.ItemID);
				if (DataConfig != null)
				{
					foreach (var item in DataConfig.VisibilityEntities)
					{
						var visibleItem = ListData.Find(m => m.ItemID == item.Id);
						if (visibleItem != null)
						{
							visibleItem.VisibleNum = item.Visibility;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine($"SetDataVisiblityByConfig(List<PropertyVisibleItem> ListData)异常:{ex.Message}");

			}
		}
		/// <summary>
		/// 刷新数据源
		/// </summary>
		private void RefreshDataGridDataSource()
		{
			// Shows the whole SourceListProperty regardless of SearchText. An empty list gives an
			// empty grid.
			if (this.SourceListProperty?.Count > 0)
			{
				this.DataGridPropertyDataSource = new ObservableCollection<PropertyVisibleItem>(this.SourceListProperty);
			}
			else
			{
				this.DataGridPropertyDataSource = new ObservableCollection<PropertyVisibleItem>();
			}
		}
		/// <summary>
		/// 通过查询进行显示
		/// </summary>
		private void SearchTxtChanged()
		{
			// An empty search shows the full SourceListProperty again in its stored order.
			// Reordering done in the grid is kept in that list.
			if (string.IsNullOrEmpty(this._SearchText))
			{
				this.DataGridPropertyDataSource = new ObservableCollection<PropertyVisibleItem>(this.SourceListProperty);
				return;
			}
			// A case-sensitive substring test on NameAs, keeping SourceListProperty order.
			var lstR = this.SourceListProperty?.FindAll(o => o.NameAs.Contains(_SearchText));
			this.DataGridPropertyDataSource = new ObservableCollection<PropertyVisibleItem>(lstR);
		}
		/// <summary>
		/// 选中可见性 单选按钮 点击事件
		/// </summary>
		public void VisibleCheckedChanged(int newValue)
		{
			try
			{
				if (this.SelectPropertyData != null)
				{
					if (this.AllDataListProperty == null)
					{
						return;
					}
					// The change is written to the AllDataListProperty entry with this ItemID and
					// to the SourceListProperty row that the grid shows.
					var objOld = this.AllDataListProperty?.Find(o => o.ItemID == this._SelectPropertyData.ItemID);
					if (objOld != null)
					{
						// An unchanged value returns here and skips the grid rebuild.
						if (objOld.VisibleNum == newValue)
						{
							return;
						}
						else
						{
							objOld.VisibleNum = newValue;
							var objSrc = this.SourceListProperty?.Find(o => o.ItemID == this._SelectPropertyData.ItemID);
							if (objSrc != null)
							{
								objSrc.VisibleNum = newValue;
							}
							this._SelectPropertyData.VisibleNum = newValue;
							// Rebuilding with the current filter makes the grid show the new
							// value.
							this.SearchTxtChanged();
						}
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine($"VisibleCheckedChanged(int newValue)异常:{ex.Message}");
			}

		}
		/// <summary>
		/// 确定按钮 点击切换
		/// </summary>
		public void BtnOkClick()
		{
			string strData = string.Empty;
			try
			{
				// All rows of SourceListProperty are saved in their order, whatever the filter. For
				// example, rows a(1) and b(0) give "a:1;b:0". An empty list gives an empty string.
				foreach (var item in this.SourceListProperty)
				{
					strData += item.ItemID + ":" + item.VisibleNum.ToString() + ";";
				}
				// Drops only the separator after the last pair.
				strData = strData.TrimEnd(';');
			}
			catch (Exception ex)
			{
				Console.WriteLine($"对象集合转换JSON异常:{ex.Message}");
			}

			// Assigned even when the loop throws, so a partial string can be stored.
			this.PorpertyDataConfigJson = strData;
		}
		/// <summary>
		/// 取消按钮 点击切换
		/// </summary>
		public void BtnCancelClick()
		{
			// The grid collection and PorpertyDataConfigJson are left as they are.
			SourceListProperty.Clear();
			AllDataListProperty.Clear();
		}
		/// <summary>
		/// 上移按钮 点击切换
		/// </summary>
		private async void MoveUp()
		{
			this.MoveDataRow("UP");
		}
		/// <summary>
		///  下移按钮 点击切换
		/// </summary>
		private async void MoveDown()
		{
			this.MoveDataRow("Down");
		}
		/// <summary>
		/// 数据行上移、下移
		/// </summary>
		/// <param name="flag"></param>
		private void MoveDataRow(string flag)
		{
			// Positions are grid positions, which may be filtered. A selection that is not in the
			// grid does nothing.
			var index = this.DataGridPropertyDataSource.IndexOf(this.SelectPropertyData);
			if (index < 0)
			{
				return;
			}
			// A fresh copy of the selected row goes to its new place. The grid and
			// SourceListProperty end up holding this copy, and the selection moves to it.
			var oldData = new PropertyVisibleItem
			{
				ItemID = this.SelectPropertyData.ItemID,
				NameAs = this.SelectPropertyData.NameAs,
				VisibleNum = this.SelectPropertyData.VisibleNum
			};
			// Only the exact strings "UP" and "Down" move anything. For other values, the code
			// after the switch swaps the row with itself.
			switch (flag)
			{
				case "UP":
					// Index 0 has no row above and the last index none below. SetBtnEnabled clears
					// the matching Can flag for those rows.
					this.DataGridPropertyDataSource[index] = this.DataGridPropertyDataSource[index - 1];
					this.DataGridPropertyDataSource[index - 1] = oldData;
					break;
				case "Down":
					this.DataGridPropertyDataSource[index] = this.DataGridPropertyDataSource[index + 1];
					this.DataGridPropertyDataSource[index + 1] = oldData;
					break;
			}
			// After the swap, the old index holds the displaced neighbor.
			var neighbor = this.DataGridPropertyDataSource[index];
			// The two rows swap places in SourceListProperty by ItemID rather than moving one
			// step, so under a filter they can jump. With source a,b,c, a filter showing a,c, and
			// c moved up, the source becomes c,b,a.
			int oldIndex = this.SourceListProperty.FindIndex(o => o.ItemID == oldData.ItemID);
			int neighborIndex = this.SourceListProperty.FindIndex(o => o.ItemID == neighbor.ItemID);
			if (oldIndex >= 0 && neighborIndex >= 0)
			{
				this.SourceListProperty[oldIndex] = neighbor;
				this.SourceListProperty[neighborIndex] = oldData;
			}
			this.SelectPropertyData = oldData;
		}
		/// <summary>
		/// 禁启用上下移按钮
		/// </summary>
		public void SetBtnEnabled()
		{
			// Both moves start allowed and are turned off when the selected ItemID equals the
			// first or last grid row's ItemID. A one-row grid disables both.
			this.CanMoveUp = true;
			this.CanMoveDown = true;
			if (this.SelectPropertyData?.ItemID == this.DataGridPropertyDataSource.First().ItemID)
			{
				this.CanMoveUp = false;
			}
			if (this.SelectPropertyData?.ItemID == this.DataGridPropertyDataSource.Last().ItemID)
			{
				this.CanMoveDown = false;
			}
		}

	}
}
