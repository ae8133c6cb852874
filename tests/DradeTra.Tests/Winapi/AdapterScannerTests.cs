using System;
using QuateDex.BLE;
using QuateDex.BLE.Winapi;
using Xunit;

namespace DradeTra.Tests.Winapi
{
    public class AdapterScannerTests
    {
        [Fact]
        public void OffWindows_IsNotSupportedAndFindsNoAdapter()
        {
            if (OperatingSystem.IsWindows())
            {
                return;
            }
            IAdapterScanner scanner = new AdapterScanner();

            Assert.False(scanner.IsSupported);
            Assert.Null(scanner.FindAdapter());
        }

        [Theory]
        [InlineData(BleScanType.LowLatency, 20000)]
        [InlineData(BleScanType.Balanced, 15000)]
        [InlineData(BleScanType.LowPowered, 10000)]
        [InlineData(BleScanType.Background, 5000)]
        public void ScanTime_CoversEveryScanType(BleScanType type, int expected)
        {
            Assert.Equal(expected, BleScanTypeExtension.ScanTime(type));
        }

        [Fact]
        public void ScanTime_UnknownScanTypeThrows()
        {
            Assert.Throws<ArgumentOutOfRangeException>(() => BleScanTypeExtension.ScanTime((BleScanType)42));
        }
    }
}
