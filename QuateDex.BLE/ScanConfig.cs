/*
 * Scan settings: a scan mode defaulting to Balanced and a service UUID list that starts empty.
 */
using System;
using System.Collections.Generic;

namespace QuateDex.BLE
{
    public class ScanConfig
    {
        public BleScanType ScanType { set; get; } = BleScanType.Balanced;
        public List<Guid> ServiceUuids { get; set; } = new List<Guid>();
    }
}
