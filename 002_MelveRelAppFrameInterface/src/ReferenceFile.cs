/*
 * Describes one referenced project file by key, caption, full and relative paths, a preset flag
 * and a temporary work directory, serialized by MessagePack at keys 0 to 7.
 */
using MessagePack;
using System;

namespace MelveRel.AppFrame.Interface
{
	/// <summary>
	/// 引用项目文件的描述
	/// </summary>

	[Serializable]
    [MessagePackObject(false)]
    public sealed class ReferenceFile
    {
		#region 属性
		[Key(0)]
		public string Key { get; set; }
		[Key(1)]
		public string Caption { get; set; }
		[Key(2)]
		public string FullPath { get; set; }
		[Key(3)]

		public string RefPath { get; set; }
		[Key(4)]
		public bool IsPreset { get; set; }
		[Key(5)]
		public string TemporaryWorkDir { get; set; }

		/// <summary>
		/// IsReadOnly and LoadMode are private, with defaults true and AutoLoad, so code outside
		/// this class can neither read nor change them.
		/// </summary>
		[Key(6)]
		private bool IsReadOnly { get; set; } = true;

        [Key(7)]
		private LoadMode LoadMode { get; set; } = LoadMode.AutoLoad;
		#endregion
	}
}
