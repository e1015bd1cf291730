using System;
using System.Collections.Generic;
using ZedGraph;

namespace AnalyzeFIT
{
	/// <summary>
	/// Series arithmetic for the chart and for the derived channels.
	/// </summary>
	public static class Utils
	{
		/// <summary>
		/// Exponential moving average with a time constant of amount samples: each value weighs
		/// 1 / (1 + amount). A null stays null and leaves the average alone. The list passed in
		/// stays as it is; a smoothed copy comes back through values.
		/// </summary>
		public static void Smooth(ref List<double?> values, double amount)
		{
			if (amount == 0) return;
			List<double?> smoothed = new List<double?>(values.Count);
			double? average = null;
			foreach (double? value in values)
			{
				if (value.HasValue)
					average = average.HasValue ? average + (value - average) / (1 + amount) : value;
				smoothed.Add(value.HasValue ? average : null);
			}
			values = smoothed;
		}

		/// <summary>
		/// Ordinary least squares of Y on X; RSquare is the coefficient of determination.
		/// </summary>
		public static void LinearRegression(PointPairList points, out double RSquare, out double Intercept, out double Slope)
		{
			double n = points.Count, sumX = 0, sumY = 0, sumXX = 0, sumXY = 0, sumYY = 0;
			foreach (PointPair point in points)
			{
				sumX += point.X;
				sumY += point.Y;
				sumXX += point.X * point.X;
				sumXY += point.X * point.Y;
				sumYY += point.Y * point.Y;
			}
			double covariance = n * sumXY - sumX * sumY;
			double varianceX = n * sumXX - sumX * sumX;
			double varianceY = n * sumYY - sumY * sumY;
			Slope = covariance / varianceX;
			Intercept = (sumY - Slope * sumX) / n;
			RSquare = covariance * covariance / (varianceX * varianceY);
		}

		/// <summary>
		/// Grade in percent for each altitude entry: 100 × the rise over the distance covered since
		/// the previous entry where both are known. Null for the first entry, a missing value or a
		/// distance that did not grow. The two series line up by their ends.
		/// </summary>
		public static List<double?> Slope(List<double?> distanceMeters, List<double?> altitude, List<DateTime> timeStamps, DateTime startTime)
		{
			List<double?> slope = new List<double?>(altitude.Count);
			int shift = distanceMeters.Count - altitude.Count;
			double? lastDistance = null;
			double? lastAltitude = null;
			for (int i = 0; i < altitude.Count; i++)
			{
				double? distance = i + shift >= 0 ? distanceMeters[i + shift] : null;
				double? grade = null;
				if (distance.HasValue && altitude[i].HasValue)
				{
					if (distance > lastDistance)
						grade = 100 * (altitude[i] - lastAltitude) / (distance - lastDistance);
					lastDistance = distance;
					lastAltitude = altitude[i];
				}
				slope.Add(grade);
			}
			return slope;
		}
	}
}
