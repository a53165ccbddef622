/*
 * Edits a property whose value points to a constraint-related data item, inside a three-column
 * grid holding an icon, a value control and a "..." picker button. GetData resolves the referenced
 * item, stepping from a Constraint to its Specification item when that resolves. FillEditorContent
 * first calls ResetDispalyStyle, which swaps the middle control to match the item's default value
 * type, and then fills it. GetDisplayValue produces the read-only text and icon for the same
 * cases. Input handlers and picker dialogs assign Value, and TrySetValue writes newValue back,
 * creating an OpaqueExpression or a new owned item when there is nothing to update.
 */
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media.Imaging;
using Avalonia;
using System;
using System.Collections.Generic;
using System.Linq;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.PubControl.Views;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;

namespace GARVELIO.MelveRel.Property.Editors
{
	public class ConstraintEditor : GridEditor
	{
		/// <summary>
		/// Code reaches the children by position, so the order must stay fixed: 0 is the icon, 1 is
		/// the value control and 2 is the picker button.
		/// </summary>
		Grid grid;
		Image image;

		public override void InstantiatedEditor()
		{
			grid = new Grid();

			// The icon column (20 px) and button column (30 px) are collapsed to 0 px just below
			// and are only widened for InstanceValue or ElementValue items.
			grid.ColumnDefinitions.Add(new ColumnDefinition(20, GridUnitType.Pixel));
			grid.ColumnDefinitions.Add(new ColumnDefinition(50, GridUnitType.Star));
			grid.ColumnDefinitions.Add(new ColumnDefinition(30, GridUnitType.Pixel));

			image = new Image() { Width = 20 };

			Grid.SetColumn(image, 0);
			grid.Children.Add(image);
			grid.Children[0].IsVisible = false;
			grid.ColumnDefinitions[0].Width = new GridLength(0, GridUnitType.Pixel);

			// This placeholder has no handlers; ResetDispalyStyle replaces child 1 before each
			// fill.
			TextBox textBox = new TextBox();

			Grid.SetColumn(textBox, 1);
			grid.Children.Add(textBox);

			var btnSelect = new Button() { Content = "...", Width = 40 };
			Grid.SetColumn(btnSelect, 2);
			grid.Children.Add(btnSelect);
			grid.Children[2].IsVisible = false;
			grid.ColumnDefinitions[2].Width = new GridLength(0, GridUnitType.Pixel);

			editCtl = grid;
		}
		/// <summary>
		/// Set when Enter has already assigned Value, so the LostFocus that follows skips a second
		/// assignment. Tab leaves the flag as it is.
		/// </summary>
		bool textBoxEnter = false;

		/// <summary>
		/// Ignores val and always returns a one-element list. For InstanceValue it follows the
		/// Instance property, and for ElementValue the Element property, into the current work; the
		/// icon is that item's schema id and the text is its caption and path. If the reference
		/// does not resolve, the text is empty.
		/// </summary>
		public override List<DisplayModel> GetDisplayValue(object val)
		{
			var dp = GetData();
			if (dp != null)
			{
				if (dp.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId(SchemaElement.Constraint.InstanceValue)))
				{
					if (dp.TryGetDataProperty(SchemaProperty.Constraint.Instance, out DataProperty specification) && specification.Value.TryGetDataItem(SingleApp.Instance().CurrentWork, out DataItem instance))
					{
						return new List<DisplayModel>() { new DisplayModel() {
							Icon = instance.SchemaId,
							Text = CommonMethod.GetNodeCaptionAndPath(instance.Id),
							DataId = instance.Id}
					};
					}
					else
					{
						return new List<DisplayModel>() { new DisplayModel() { Text = string.Empty}};
					}
				}
				else if (dp.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId(SchemaElement.Constraint.ElementValue)))
				{
					if (dp != null && dp.TryGetDataProperty(SchemaProperty.Constraint.Element, out DataProperty element) && element.Value.TryGetDataItem(SingleApp.Instance().CurrentWork, out DataItem elementItem))
					{
						return new List<DisplayModel>() { new DisplayModel() {
							Icon = elementItem.SchemaId,
							Text = CommonMethod.GetNodeCaptionAndPath(elementItem.Id),
							DataId = elementItem.Id}
					};
					}
					else
					{
						return new List<DisplayModel>() { new DisplayModel() { Text = string.Empty}};
					}
				}
				// Any other resolved item shows its default-value string as plain text.
				return new List<DisplayModel>() { new DisplayModel() { Text = dp.GetValueOfDefaultValue()}};
			}

			return new List<DisplayModel>() { new DisplayModel() { Text = string.Empty}};
		}
		/// <summary>
		/// ResetDispalyStyle runs first so that the type checks on grid.Children[1] match the
		/// rebuilt control. Reference cases find a TextBlock; other types find a TextBox or
		/// ComboBox.
		/// </summary>
		public override void FillEditorContent(object val)
		{
			ResetDispalyStyle();

			var dp = GetData();
			if (dp != null)
			{
				if (dp.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId(SchemaElement.Constraint.InstanceValue)))
				{
					if (dp.TryGetDataProperty(SchemaProperty.Constraint.Instance, out DataProperty specification) && specification.Value.TryGetDataItem(SingleApp.Instance().CurrentWork, out DataItem instance))
					{
						var bitmap = ImageProvider.Instance().GetImageBySchemaId(instance.SchemaId, instance.Id);
						// When no bitmap is found, image keeps its previous Source, because child
						// 0 is never replaced.
						if (bitmap != null)
							image.Source = bitmap;

						if (grid.Children[1] is TextBlock tb)
						{
							tb.Text = CommonMethod.GetNodeCaptionAndPath(instance.Id);
						}
					}
					else
					{
						if (grid.Children[1] is TextBlock tb)
						{
							tb.Text = string.Empty;
						}
					}
				}
				else if (dp.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId(SchemaElement.Constraint.ElementValue)))
				{
					if (dp != null && dp.TryGetDataProperty(SchemaProperty.Constraint.Element, out DataProperty element) && element.Value.TryGetDataItem(SingleApp.Instance().CurrentWork, out DataItem elementItem))
					{
						var bitmap = ImageProvider.Instance().GetImageBySchemaId(elementItem.SchemaId, elementItem.Id);
						if (bitmap != null)
							image.Source = bitmap;

						if (grid.Children[1] is TextBlock tb)
						{
							tb.Text = CommonMethod.GetNodeCaptionAndPath(elementItem.Id);
						}
					}
					else
					{
						if (grid.Children[1] is TextBlock tb)
						{
							tb.Text = string.Empty;
						}
					}
				}
				else
				{
					// LiteralBoolean builds a ComboBox with the strings "True" and "False", so the
					// default value is matched against those strings.
					if (grid.Children[1] is ComboBox cBx)
					{
						cBx.SelectedValue = dp.GetValueOfDefaultValue();
					}
					else if (grid.Children[1] is TextBox tbx)
					{
						tbx.Text = dp.GetValueOfDefaultValue();
					}
				}
			}
		}
		/// <summary>
		/// Every path returns false. The Constraint branch runs only when GetData returned the
		/// Constraint itself, meaning its Specification did not resolve. A non-empty value then
		/// becomes the Body of a new OpaqueExpression owned by the Constraint and linked as its
		/// Specification.
		/// </summary>
		public override bool TrySetValue()
		{
			var strValue = newValue.ToString();

			var dp = GetData();
			if (dp != null)
			{
				if (dp.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId(SchemaElement.Constraint.Constraint)))
				{
					if (!string.IsNullOrEmpty(strValue))
					{
						var creation = DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId(SchemaElement.Constraint.OpaqueExpression));
						var result = creation.CreateNew(dp.Id, "", LogicalMark.OWNEDELEMENT);
						if (dp != null)
						{
							dp.TrySetDataPropertyValue(SchemaProperty.Constraint.Specification, result?.Id);
							result.TrySetDataPropertyValue(SchemaProperty.OpaqueExpression.Body, strValue);
							ProductTreeServiceProxyer.Instance().ModifyTreeNode(result);
						}
					}
				}
				else
				{
					// Any other resolved item has its value specification overwritten with the
					// string.
					CommonMethodClass.TrySetValueSpecificationValue(dp, strValue);
				}
				return false;
			}
			else
			{
				// There is no referenced item, so an empty value is ignored. Otherwise a new item
				// of the DataSourceType customization is created under MainData, and its id is
				// stored under Key. Its ConstrainedElement is cleared and its Specification value
				// is written, and the resulting node refreshes the tree.
				if (string.IsNullOrEmpty(strValue))
				{
					return false;
				}

				if (!CustomizationExtend.TryGetCustomizationItemBy(SingleApp.Instance().CurrentWork, SchemaProperty.Control.DataSourceType, out CustomizationItem DataSourceTypeCtl))
				{
					return false;
				}

				//更新值
				var creation = DataCreationService.GetService<INonRelationalDataCreation>(DataSourceTypeCtl.Id);
				var result = creation.CreateNew(MainData.Id, "", LogicalMark.OWNEDELEMENT);
				if (result != null)
				{
					result.TrySetDataPropertyValue(SchemaProperty.Constraint.ConstrainedElement, "");
					MainData.TrySetDataPropertyValue(Key, result.Id);
					CommonMethodClass.TrySetValueSpecificationValue(result, SchemaProperty.Constraint.Specification,
						strValue, out var newResult);
					ProductTreeServiceProxyer.Instance().ModifyTreeNode(newResult);
				}
				return false;
			}
		}

		/// <summary>
		/// Enter commits the text immediately and marks it, so the next LostFocus does not commit
		/// again. Any other key except Tab clears the mark.
		/// </summary>
		private void TextBox_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Avalonia.Input.Key.Enter)
			{
				textBoxEnter = true;
				Value = (sender as TextBox).Text;
			}
			else if (e.Key != Avalonia.Input.Key.Tab)
			{
				textBoxEnter = false;
			}
		}
		private void TextBox_LostFocus(object sender, RoutedEventArgs e)
		{
			if (textBoxEnter)
			{
				textBoxEnter = false;
				return;
			}
			Value = (sender as TextBox).Text;
		}
		/// <summary>
		/// SelectedItem is one of the two strings added in ResetDispalyStyle.
		/// </summary>
		private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (sender is ComboBox cBx)
				Value = cBx.SelectedItem.ToString();
		}
		/// <summary>
		/// Marking the event handled blocks the input, so anything that is not all digits is
		/// rejected. For example, "12" passes and "1a" is dropped. The handler is attached with
		/// tunnel routing, so it runs before the TextBox inserts the text.
		/// </summary>
		private void TextInputHandler(object sender, TextInputEventArgs e)
		{
			e.Handled = !IsTextAllowed(e.Text);
		}
		/// <summary>
		/// IsReal returns true to reject, so its result is used directly as Handled.
		/// </summary>
		private void TextInputHandlerReal(object sender, TextInputEventArgs e)
		{
			e.Handled = IsReal(e.Text, (sender as TextBox)?.Text);
		}

		/// <summary>
		/// Wired to ElementValue items: the picker lists only Element schema items. A cancelled
		/// dialog returns null and leaves Value unchanged.
		/// </summary>
		private async void Button_Click1(object sender, RoutedEventArgs e)
		{
			var viewModel = new SingleSelectionViewModel() { IncludeUnspecified = false, FilterSchemaIds = new List<string>() { CustomizationExtend.ToSchemaId(global::MelveRel.AppFrame.Core.SchemaElement.Element.Element) }, MainData = MainData, PropertyKey = name };
			var projectTreeSingleSelectionView = new ProjectTreeSingleSelectionView(viewModel)
			{
				Title = "选择元素"
			};
			// The dialog's owner is the main window under a classic desktop lifetime, and null
			// otherwise.
			var id = await projectTreeSingleSelectionView.ShowDialog<string>((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow);
			if (id != null)
			{
				Value = id;
			}
		}
		/// <summary>
		/// Wired to InstanceValue items: the picker lists only InstanceSpecification items.
		/// </summary>
		private async void Button_Click2(object sender, RoutedEventArgs e)
		{
			var viewModel = new SingleSelectionViewModel() { IncludeUnspecified = false, FilterSchemaIds = new List<string>() { CustomizationExtend.ToSchemaId(SchemaElement.Constraint.InstanceSpecification) }, MainData = MainData, PropertyKey = name };
			var projectTreeSingleSelectionView = new ProjectTreeSingleSelectionView(viewModel)
			{
				Title = "选择元素"
			};
			var id = await projectTreeSingleSelectionView.ShowDialog<string>((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow);
			if (id != null)
			{
				Value = id;
			}
		}

		/// <summary>
		/// Collapses the icon and button columns and installs a fresh plain TextBox. The switch
		/// then replaces child 1, and for reference types also child 2, with new controls. Handlers
		/// are attached only to the controls created here.
		/// </summary>
		private void ResetDispalyStyle()
		{
			grid.Children[0].IsVisible = false;
			grid.ColumnDefinitions[0].Width = new GridLength(0, GridUnitType.Pixel);
			grid.Children[2].IsVisible = false;
			grid.ColumnDefinitions[2].Width = new GridLength(0, GridUnitType.Pixel);

			var textBox = new TextBox();
			Grid.SetColumn(textBox, 1);
			grid.Children[1] = textBox;
			textBox.KeyDown += TextBox_KeyDown;
			textBox.LostFocus += TextBox_LostFocus;

			// The value is empty for Constraint items, so they keep the plain TextBox.
			var strType = GetDefaultValueType();
			switch (strType)
			{
				// Integer types use the digit filter, so a '-' cannot be typed.
				case "LiteralInteger":
				case "LiteralUnlimitedNatural":
					{
						var textBoxInt = new TextBox();
						Grid.SetColumn(textBoxInt, 1);
						grid.Children[1] = textBoxInt;
						textBoxInt.AddHandler(InputElement.TextInputEvent, TextInputHandler, RoutingStrategies.Tunnel);
						textBoxInt.KeyDown += TextBox_KeyDown;
						textBoxInt.LostFocus += TextBox_LostFocus;
						break;
					}
				case "LiteralBoolean":
					{
						var comboBox = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch };
						comboBox.Items.Add("True");
						comboBox.Items.Add("False");
						Grid.SetColumn(comboBox, 1);
						grid.Children[1] = comboBox;
						comboBox.SelectionChanged += ComboBox_SelectionChanged;
						break;
					}
				case "LiteralReal":
					{
						var textBoxReal = new TextBox();
						Grid.SetColumn(textBoxReal, 1);
						grid.Children[1] = textBoxReal;
						textBoxReal.AddHandler(InputElement.TextInputEvent, TextInputHandlerReal, RoutingStrategies.Tunnel);
						textBoxReal.KeyDown += TextBox_KeyDown;
						textBoxReal.LostFocus += TextBox_LostFocus;
						break;
					}
				case "LiteralNull":
					{
						// LiteralNull gets a read-only box with no handlers, so it never assigns
						// Value.
						var textBoxNull = new TextBox { IsReadOnly = true };
						Grid.SetColumn(textBoxNull, 1);
						grid.Children[1] = textBoxNull;
						break;
					}
				case SchemaElement.Constraint.InstanceValue:
					{
						grid.Children[0].IsVisible = true;
						grid.ColumnDefinitions[0].Width = new GridLength(20, GridUnitType.Pixel);

						var textBoxSpecification = new TextBlock() { VerticalAlignment = VerticalAlignment.Center };
						Grid.SetColumn(textBoxSpecification, 1);
						grid.Children[1] = textBoxSpecification;

						var btnSelect = new Button() { Content = "...", Width = 40 };
						Grid.SetColumn(btnSelect, 2);
						// This shows the old child, which is then replaced; the new button is
						// visible by default.
						grid.Children[2].IsVisible = true;
						grid.Children[2] = btnSelect;
						grid.ColumnDefinitions[2].Width = new GridLength(40, GridUnitType.Pixel);
						btnSelect.Click += Button_Click2;
						break;
					}
				case SchemaElement.Constraint.ElementValue:
					{
						grid.Children[0].IsVisible = true;
						grid.ColumnDefinitions[0].Width = new GridLength(20, GridUnitType.Pixel);

						var textBoxSpecification = new TextBlock() { VerticalAlignment = VerticalAlignment.Center };
						Grid.SetColumn(textBoxSpecification, 1);
						grid.Children[1] = textBoxSpecification;

						var btnSelect = new Button() { Content = "...", Width = 40 };
						Grid.SetColumn(btnSelect, 2);
						grid.Children[2].IsVisible = true;
						grid.Children[2] = btnSelect;
						grid.ColumnDefinitions[2].Width = new GridLength(40, GridUnitType.Pixel);
						btnSelect.Click += Button_Click1;
						break;
					}
			}
		}

		/// <summary>
		/// Constraint items report an empty type, which keeps them on the free-text path that
		/// TrySetValue turns into an OpaqueExpression.
		/// </summary>
		private string GetDefaultValueType()
		{
			var dp = GetData();
			if (dp != null && !dp.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId(SchemaElement.Constraint.Constraint)))
				return dp.GetDefaultValueType();
			else
				return string.Empty;
		}

		/// <summary>
		/// The property value must be a non-empty GUID string that resolves in the current work;
		/// otherwise the result is null. A resolved Constraint is replaced by its Specification
		/// item when that resolves, and is otherwise returned itself.
		/// </summary>
		private DataItem GetData()
		{
			DataItem result = null;
			if (!string.IsNullOrEmpty(dataProperty?.Value) && CommonClass.GeneralExtensionClass.IsGuid(dataProperty.Value) && dataProperty.Value.TryGetDataItem(SingleApp.Instance().CurrentWork, out DataItem dp2))
			{
				result = dp2;
					if (dp2.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId(SchemaElement.Constraint.Constraint)))
					{
						if (DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out IDataPropertyAccess dataPropertyAccess))
						{
							var dp3 = dataPropertyAccess.GetDataPropertyBy(dp2, SchemaProperty.Constraint.Specification);
							if (dp3?.Value.TryGetDataItem(SingleApp.Instance().CurrentWork, out DataItem dp4) ?? false)
							{
								result=dp4;
							}
						}
					}
			}

			return result;
		}
		private bool IsTextAllowed(string text)
		{
			// An empty string passes, because All is true for no characters.
			return text.All(char.IsDigit);
		}
		/// <summary>
		/// Rejects the whole input if any single character is rejected. Every character is checked
		/// against the text as it was before the input, not as it would be after the earlier
		/// characters.
		/// </summary>
		private bool IsReal(string str, string text)
		{
			if (!string.IsNullOrEmpty(str))
			{
				foreach (char c in str.ToCharArray())
				{
					if (IsReal(c, text))
						return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Returning true rejects the character. Only digits, backspace (8), '.' and '-' can pass.
		/// '-' is accepted only as the first character, and '.' only after something that is not
		/// "-" and only once. After a lone "0" only '.' is accepted: with text "0", '5' is
		/// rejected, while '.' reaches the end and returns false.
		/// </summary>
		private bool IsReal(char keyChar, string text)
		{
			if (!Char.IsDigit(keyChar)
				&& keyChar != 8           //退格键
				&& keyChar != '.'
				&& keyChar != '-')
				return true;     //实数首位可以为“-”或整数首位为“0” 
			if (keyChar == '-' && text != "")
				return true;
			if (keyChar == '.' && text == "")
				return true;
			if (keyChar == '.' && text.IndexOf('.') != -1)
				return true;
			if (keyChar != '.' && text == "0" && (keyChar != 8))
				return true;
			if (text == "-" && keyChar == '.')
				return true;

			return false;
		}
	}
}
