using System;

namespace MelveRel.Engine.CalculateEngine
{
	public class RandomNumService
	{
		private static RandomNumService instance;

		private readonly Random _random;

		private RandomNumService()
		{
			_random = new Random();
		}

		/// <summary>
		/// 实例化随机数服务对象
		/// </summary>
		public static RandomNumService Instance()
		{
			// The instance is created lazily without a lock, so concurrent first calls may each
			// build a separate instance.
			if (instance == null)
			{
				instance = new RandomNumService();
			}
			return instance;
		}

		/// <summary>
		/// 获取符合正态分布mean 均值 variance 方差 的随机数
		/// </summary>
		public double NextNormal(double mean, double variance)
		{
			// The variance must not be negative, or stdDev becomes NaN and so does the result.
			var stdDev = Math.Sqrt(variance);
			// NextDouble returns [0,1), so 1.0 minus it lies in (0,1] and Math.Log never receives
			// zero.
			var u1 = 1.0 - _random.NextDouble(); // 均匀分布的随机数1  
			var u2 = 1.0 - _random.NextDouble(); // 均匀分布的随机数2  
			// Box-Muller transform: with u1 = 1, the radius term is 0 and the result equals mean.
			var randNormal = Math.Sqrt(-2.0 * Math.Log(u1)) * Math.Sin(2.0 * Math.PI * u2); // 标准正态分布  
			return mean + randNormal * stdDev; // 转换为指定均值和方差的正态分布  
		}
		/// <summary>
		/// 获取符合均匀分布 min最小值 max 最大值 的随机数
		/// </summary>
		public double NextUniform(double min, double max)
		{
			// The result lies in [min, max); if min > max it falls in (max, min] instead.
			return min + (max - min) * _random.NextDouble();
		}

	}
}
