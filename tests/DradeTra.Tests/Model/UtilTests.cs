using System.Globalization;
using System.Reflection;
using DradeTra.Model.Core;
using DradeTra.Model.Entities;
using DradeTra.Model.Utils;
using Xunit;

namespace DradeTra.Tests.Model
{
    [Collection("Suite")]
    public class UtilTests
    {
        public UtilTests(SuiteFixture fx)
        {
        }

        [Theory]
        [InlineData(100f, "100.0")]
        [InlineData(2500f, "2.5K")]
        [InlineData(260000f, "0.3M")]
        [InlineData(2.5e9f, "2.5G")]
        public void Metric_formatter_scales_with_a_suffix(float value, string expected)
        {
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

        [Fact]
        public void Assembly_utils_read_the_assembly_attributes()
        {
            var assembly = typeof(BoardSuite).Assembly;
            Assert.Equal("DradeTra.Model", assembly.GetProductString());
            Assert.Equal("DradeTra.Model", assembly.GetTitleString());
            Assert.Equal(assembly.GetCustomAttribute<AssemblyConfigurationAttribute>().Configuration, assembly.GetConfigurationString());
            Assert.Equal(assembly.GetName().Version, assembly.GetVersion());
            Assert.Equal("1.0.0.0", assembly.GetFileVersionString());
        }

        [Fact]
        public void Relay_command_and_property_call_their_delegates()
        {
            object executed = null;
            var allowed = false;
            var command = new RelayCommand(x => executed = x, x => allowed && x != null);
            var raised = 0;
            command.CanExecuteChanged += (s, e) => raised++;

            Assert.False(command.CanExecute("p"));
            allowed = true;
            command.NotifyCanExecuteChanged();
            Assert.True(command.CanExecute("p"));
            Assert.False(command.CanExecute(null));
            command.Execute("p");
            Assert.Equal("p", executed);
            Assert.Equal(1, raised);
            Assert.True(new RelayCommand(x => { }).CanExecute(null));

            var store = 1;
            var property = new Property<int>(() => store * 10, v => store = v);
            property.Value = 4;
            Assert.Equal(40, property.Value);
        }
    }
}
