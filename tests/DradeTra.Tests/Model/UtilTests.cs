/*
 * Checks that MetricFormatter prints a value with one decimal and scales large values into K, M or
 * G; 260000 already shows as "0.3M".
 */
using System.Globalization;
using DradeTra.Model.Entities;
using Xunit;

namespace DradeTra.Tests.Model
{
    public class UtilTests
    {
        [Theory]
        [InlineData(100f, "100.0")]
        [InlineData(2500f, "2.5K")]
        [InlineData(260000f, "0.3M")]
        [InlineData(2.5e9f, "2.5G")]
        public void Metric_formatter_scales_with_a_suffix(float value, string expected)
        {
            // The expected strings use a dot, so the invariant culture is set and the caller's
            // culture is restored in finally.
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                Assert.Equal(expected, new MetricFormatter().Format(value));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
