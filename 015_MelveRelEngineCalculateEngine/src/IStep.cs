namespace MelveRel.Engine.CalculateEngine
{
    /// <summary>
    /// 执行计算过程中的一步
    /// </summary>
    public interface IStep
	{
		/// <summary>
		/// key值唯一不重复
		/// </summary>
        string Key { get; set; }

        /// <summary>
        /// The argument is optional and may be null; implementations must handle that.
        /// </summary>
        void Execute(object obj = null);

	}
}
