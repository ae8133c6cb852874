/*
 * Scales a float to K, M or G and formats it with one decimal place.
 */
namespace DradeTra.Model.Entities
{
	public class MetricFormatter
	{
		public string KiloSymbol = "K";
		public string MegaSymbol = "M";
		public string GigaSymbol = "G";

		public string Format(float value)
		{
			var symbol = "";
			// Each threshold is a factor of ten below its unit, so 500 becomes 0.5K and 500,000
			// becomes 0.5M, while 100 or less stays unscaled, for example 42.0.
			if (value > 100_000_000)
			{
				value /= 1_000_000_000;
				symbol = GigaSymbol;
			}
			else if (value > 100_000)
			{
				value /= 1_000_000;
                symbol = MegaSymbol;
			}
			else if (value > 100)
			{
				value /= 1_000;
				symbol = KiloSymbol;
			}
			return $"{value:F1}{symbol}";
		}
	}
}
