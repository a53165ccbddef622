using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace GARVELIO.MelveRel.PubControl.Legend.Views;

/// <summary>
/// 对象类型选择器用户控件
/// 一个对象类型选择编辑器的用户界面组件
/// </summary>
public partial class UcElementTypeView : UserControl
{
	/// <summary>
	/// 构造函数
	/// 初始化UcElementTypeView的组件
	/// </summary>
	public UcElementTypeView()
	{
		// Loads the markup; its bindings stay empty until a DataContext is assigned.
		this.InitializeComponent();
	}
}
