namespace MelveRel.DiagramMap.GarleRen.Element.Content
{
	/// <summary>
	/// 组图项元素类
	/// </summary>
	public class DiagramItem
	{
		/// <summary>
		/// The constructor sets this directly, so it can differ from the group that actually holds
		/// the item until AddOrUpdateItem assigns it.
		/// </summary>
		protected internal virtual string GroupBusinessId { get; set; }

		/// <summary>
		/// 获取或设置组图项业务标识符。
		/// </summary>
		/// <value>组图项业务标识符。</value>
		public virtual string BusinessId { get; protected internal set; }

		/// <summary>
		/// 获取组图项图像标识符。
		/// </summary>
		/// <value>组图项图像标识符。</value>
		public virtual string ImageId { get; protected internal set; }

		/// <summary>
		/// 组图项标签。
		/// </summary>
		public virtual string Text { get; protected internal set; }

		/// <summary>
		/// 使用给定参数初始化 <see cref="DiagramItem"/> 类的新实例。
		/// </summary>
		/// <param name="groupBusinessId">图组业务标识符</param>
		/// <param name="businessId">指定的 <see cref="DiagramItem" /> 实例的业务标识符。</param>
		/// <param name="imageId">指定的 <see cref="DiagramItem" /> 实例的图像标识符。</param>
		/// <param name="text">指定的 <see cref="DiagramItem" /> 实例的文本。</param>
		public DiagramItem(string groupBusinessId, string businessId, string imageId, string text)
		{
			GroupBusinessId = groupBusinessId;
			BusinessId = businessId;
			ImageId = imageId;
			Text = text;
		}
	}
}
