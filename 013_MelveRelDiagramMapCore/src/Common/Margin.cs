using Avalonia;

namespace MelveRel.DiagramMap.Core.Common
{
    /// <summary>
    /// 外边距
    /// </summary>
    public struct Margin
    {
        /// <summary>
        /// 返回左上点
        /// </summary>
        public Point Location
        {
            get
            {
                // Built from the left and top margins only. For Default this gives (0,0).
                return new Point(ToLeft, ToTop);
            }
        }

        /// <summary>
        /// 默认边距
        /// </summary>
        public static Margin Default = new Margin(0, 0, 500, 500);

        /// <summary>
        /// 获取或设置左边边距
        /// </summary>
        public int ToLeft { get; private set; }

        /// <summary>
        /// 获取或设置顶部边距
        /// </summary>
        public int ToTop { get; private set; }

        /// <summary>
        /// 获取或设置右边边距
        /// </summary>
        public int ToRight { get; private set; }

        /// <summary>
        /// 获取或设置底部边距
        /// </summary>
        public int ToBottom { get; private set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="toLeft">左边边距</param>
        /// <param name="toTop">顶部边距</param>
        /// <param name="toRight">右边边距</param>
        /// <param name="toBottom">底部边距</param>
        public Margin(int toLeft, int toTop, int toRight, int toBottom)
        {
            // Margin is a struct, so these private setters only ever change the instance being
            // built or the variable a method is called on.
            this.ToLeft = toLeft;
            this.ToRight = toRight;
            this.ToTop = toTop;
            this.ToBottom = toBottom;
        }

        /// <summary>
        /// 设置默认边距
        /// </summary>
        public void SetDefault()
        {
            // Changes only the variable this is called on. Calling it through a property getter or
            // a readonly field changes a temporary copy instead.
            this.ToLeft = Margin.Default.ToLeft;
            this.ToRight = Margin.Default.ToRight;
            this.ToTop = Margin.Default.ToTop;
            this.ToBottom = Margin.Default.ToBottom;
        }

        /// <summary>
        /// 设置默认边距
        /// </summary>
        /// <param name="margin"></param>
        public void SetDefault(Margin margin)
        {
            // Copies all four values from the given margin. The same copy rule applies as for the
            // parameterless overload.
            this.ToLeft = margin.ToLeft;
            this.ToRight = margin.ToRight;
            this.ToTop = margin.ToTop;
            this.ToBottom = margin.ToBottom;
        }

        /// <summary>
        /// 输出字符串
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Order is left, top, right, bottom. Default prints "0,0,500,500".
            return this.ToLeft.ToString() + "," + this.ToTop.ToString() + "," + this.ToRight.ToString() + "," + this.ToBottom.ToString();
        }
    }
}
