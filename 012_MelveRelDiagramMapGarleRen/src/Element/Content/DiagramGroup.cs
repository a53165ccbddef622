using System.Collections.Generic;
using System.Linq;
using MelveRel.DiagramMap.Core.Common;

namespace MelveRel.DiagramMap.GarleRen.Element.Content
{
	/// <summary>
	/// 组图组对象类型。
	/// </summary>
	public class DiagramGroup
	{
		/// <summary>
		/// 保存 <see cref="DiagramItem"/> 对象集合。
		/// </summary>
		private List<DiagramItem> m_items = new List<DiagramItem>();

		/// <summary>
		/// 获取或设置图组组业务标识符。
		/// </summary>
		/// <value>图组组业务标识符。</value>
		public virtual string BusinessId { get; protected internal set; }

		/// <summary>
		/// 获取一个 <c>bool</c> 值，该值指示此实例中含有的 <see cref="DiagramItem"/> 对象集合，如果为 <c>true</c>，表示 <see cref="DiagramItem"/> 对象集合不为空（至少引用有一个 <see cref="DiagramItem"/> 对象）；否则为 <c>false</c>。
		/// </summary>
		/// <value>
		/// 如果为 <c>true</c>，表示 <see cref="DiagramItem"/> 对象集合不为空（至少引用有一个 <see cref="DiagramItem"/> 对象）；否则为 <c>false</c>。
		/// </value>
		public virtual bool HasItems
		{
			get => m_items.Count > 0;
		}

		/// <summary>
		/// 获取当前实例中所引用的对象 <see cref="DiagramItem"/>。
		/// </summary>
		public virtual DiagramItem[] Items
		{
			get => m_items.ToArray();
		}

		/// <summary>
		/// 图组名。
		/// </summary>
		public virtual string Text { get; protected internal set; }

		/// <summary>
		/// 初始化 <see cref="DiagramGroup"/> 类的新实例。
		/// </summary>
		/// <param name="businessId">指定的 <see cref="DiagramGroup"/> 实例的业务标识符。</param>
		/// <param name="text">指定的 <see cref="DiagramGroup"/> 实例的 <see cref="Text" /> 属性值。</param>
		/// <param name="items">用于初始化此类型实例的 <see cref="DiagramItem" /> 元素集合。</param>
		public DiagramGroup(string businessId, string text, params DiagramItem[] items)
		{
			BusinessId = businessId;
			Text = text;
			// The constructor does not check for duplicate BusinessIds, unlike AddOrUpdateItem.
			if(items.IsNotEmpty()) m_items.AddRange(items);
		}
		protected internal virtual void AddOrUpdateItem(DiagramItem item)
		{
			// An item is added only if no stored item has the same BusinessId. Its GroupBusinessId
			// is set to this group's either way, even when it is not added.
			if(!m_items.Exists(i => i.BusinessId == item.BusinessId)) m_items.Add(item);
			item.GroupBusinessId = BusinessId;
		}
	}
}
