using System.Collections.Generic;
using System.Linq;
using MelveRel.DiagramMap.Core.Common;

namespace MelveRel.DiagramMap.GarleRen.Element.Content
{
	/// <summary>
	/// 组图数据索引类
	/// </summary>
	public class ContentData
	{
		/// <summary>
		/// 指示当前实例是否引用有 <see cref="DiagramGroup"/> 对象。
		/// </summary>
		/// <value>如果引用有 <see cref="DiagramGroup"/> 对象，则为 <c>true</c>，否则为 <c>false</c>。</value>
		public virtual bool HasGroups
		{
			// The list is never null, so this is true only when at least one group has been added.
			get => m_groups != null && m_groups.Count > 0;
		}

		/// <summary>
		/// 获取 <see cref="DiagramGroup"/> 对象集合。
		/// </summary>
		/// <value>集合包含 <see cref="DiagramGroup"/> 对象。</value>
		public virtual DiagramGroup[] Groups
		{
			// Returns a copy, so changing the array does not change the stored groups.
			get => m_groups.ToArray();
		}

		/// <summary>
		/// 向当前实例中添加 <see cref="DiagramGroup"/> 对象集合。
		/// </summary>
		/// <param name="groups">要添加 <see cref="DiagramGroup"/> 对象集合。</param>
		public virtual void AddGroups(params DiagramGroup[] groups)
		{
			// Duplicates are not checked; adding the same group twice stores it twice.
			if(groups.IsNotEmpty()) m_groups.AddRange(groups);
		}

		/// <summary>
		/// 清空引用在集合中的对象。
		/// </summary>
		public void Clear()
		{
			m_groups.Clear();
		}

		/// <summary>
		/// 集合引用对象。
		/// </summary>
		protected readonly List<DiagramGroup> m_groups = new List<DiagramGroup>();
	}
}
