/*
 * Simulates a peripheral central without hardware. StartScan raises a scan-started event, then
 * adds four mock peripherals, each given a body position in rotation and encoded user info, and
 * raises one change event for that batch. StopScan only raises a scan-stopped event, and nothing
 * is ever removed from the list.
 */
using QuateDex.Base.Peripheral;
using QuateDex.Base.Tools;
using System.Collections.ObjectModel;

namespace QuateDex.Base.Board.Mock
{
    public class BoardCentralMock : IPeripheralCentral
    {   
        private readonly ObservableCollection<IPeripheralBase> peripherals = new ObservableCollection<IPeripheralBase>();
        public ReadOnlyObservableCollection<IPeripheralBase> Peripherals { get; }

        public BoardCentralMock()
        {
            // The read-only wrapper tracks the private collection, so later additions show up
            // through Peripherals.
            Peripherals = new ReadOnlyObservableCollection<IPeripheralBase>(peripherals);
        }

        private void AddPeripherals(int count)
        {
            // Collects just this batch, so PeripheralsChanged reports only the newly added
            // devices, with an empty removed list.
            var inserted = new IPeripheralBase[count];
            for (int i = 0; i < count; i++)
            {
                var position = BoardBodyPosition.LeftGlove;
                // The index cycles through the four positions, so with a larger count, for example
                // i = 5, you get 5 % 4 = 1, which is LeftSensor.
                switch (i % 4)
                {
                    case 0: position = BoardBodyPosition.LeftGlove; break;
                    case 1: position = BoardBodyPosition.LeftSensor; break;
                    case 2: position = BoardBodyPosition.RightGlove; break;
                    case 3: position = BoardBodyPosition.RightSensor; break;
                }

                // The index restarts at zero on every call, so repeated scans produce duplicate
                // names.
                var peripheral = new BoardPeripheralMock("RensaRen " + i);
                var userInfo = position.PreferredUserInfo();
                var coder = new BoardUserInfoCoder();
                peripheral.UserInfo.WriteAsync(coder.Encode(userInfo));

                this.peripherals.Add(peripheral);
                inserted[i] = peripheral;
            }
            var e = new PeripheralsEventArgs(inserted, new IPeripheralBase[0]);
            PeripheralsChanged?.Invoke(this, e);
        }

        public event ScanEventHandler ScanChanged;
        public event PeripheralsEventHandler PeripheralsChanged;

        public void StartScan(ScanOptions options)
        {
            // Listeners hear that scanning started before any peripherals are added.
            var e = new ScanEventArgs(isScan: true, status: true, "");
            ScanChanged?.Invoke(this, e);

            // Each call appends another four peripherals, so the list grows with every scan.
            AddPeripherals(4);
        }

        public void StopScan()
        {
            var e = new ScanEventArgs(isScan: false, status: true, "");
            ScanChanged?.Invoke(this, e);
        }

        public void Dispose()
        {
        }

    }
}
