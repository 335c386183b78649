/*
 * Checks the bus-level calls: library version, adapter enumeration, Init and Close, the slave
 * descriptors, starting and stopping the op task, the delay and zero-fill helpers, and the error
 * codes for adapters, slaves and states that are not there. Tests that open the bus use the
 * inherited Init, which requires two slaves on adapter 0. RigTest.Dispose then stops the task and
 * closes the bus after each test. Fields flattens a descriptor so a whole slave can be compared
 * with one expected list.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Xunit;

namespace ECATDAQ_Ns.Tests
{
    public class BusTests : RigTest
    {
        /// <summary>
        /// The order here is the order of the expected arrays in DescribesBothSlaves. Widening to
        /// long lets the 16- and 32-bit fields share one array. wSize is left out.
        /// </summary>
        static long[] Fields(ECATDAQ.ECDAQ_DEVICE_INFO d) => new long[] {
            d.wExtDeviceID, d.dwVendorID, d.dwProductID, d.dwVersionID, d.wOutputSize, d.wInputSize,
            d.wOutputMapIndex, d.wInputMapIndex, d.wDIChNum, d.wDOChNum, d.wAIVoltageChNum,
            d.wAICurrentChNum, d.wAOVoltageChNum, d.wAOCurrentChNum, d.wCTRChNum, d.wCOMNum };

        [Fact]
        public void GetsLibraryVersion()
        {
            UInt32 version = 0;
            Assert.Equal(ECATDAQ.ECDAQ_NoErr, ECATDAQ.ECDAQ_GetDllVer(ref version));
            Assert.NotEqual(0u, version);
        }

        [Fact]
        public void NamesEveryAdapter()
        {
            UInt16 total = 0;
            // total is 0 until the first call fills it in, so index 0 is always queried once.
            for (UInt16 no = 0; no == 0 || no < total; no++)
            {
                var name = new byte[256];
                Assert.Equal(ECATDAQ.ECDAQ_NoErr, ECATDAQ.ECDAQ_GetAdapterInfo(ref total, no, name));
                Assert.NotEmpty(Text(name));
            }
            Assert.True(total > 0);
        }

        [Fact]
        public void InitFindsTwoSlavesAndCloseForgetsThem()
        {
            Init();
            Assert.Equal(ECATDAQ.ECDAQ_NoErr, ECATDAQ.ECDAQ_Close());
            // After Close, even slave 0 is reported as ECDAQ_FindDeviceErr.
            Assert.Equal(ECATDAQ.ECDAQ_FindDeviceErr, ECATDAQ.ECDAQ_GetDeviceName(0, new byte[64]));
        }

        [Fact]
        public void DescribesBothSlaves()
        {
            Init();
            var name = new byte[64];
            ECATDAQ.sDevInfo.wSize = (ushort)Marshal.SizeOf(typeof(ECATDAQ.ECDAQ_DEVICE_INFO));
            Assert.Equal(40, ECATDAQ.sDevInfo.wSize);

            Assert.Equal(ECATDAQ.ECDAQ_NoErr, ECATDAQ.ECDAQ_GetDeviceName(0, name));
            Assert.Equal("SIM-DIO16", Text(name));
            Assert.Equal(ECATDAQ.ECDAQ_NoErr, ECATDAQ.ECDAQ_GetDeviceInfo(0, ref ECATDAQ.sDevInfo));
            // Slave 0 has 2 output and 2 input bytes at map offset 0, with 2 DI and 2 DO ports.
            Assert.Equal(new long[] { 0x1001, 0x123, 0x2016, 0x10000, 2, 2, 0, 0, 2, 2, 0, 0, 0, 0, 0, 0 }, Fields(ECATDAQ.sDevInfo));

            Assert.Equal(ECATDAQ.ECDAQ_NoErr, ECATDAQ.ECDAQ_GetDeviceName(1, name));
            Assert.Equal("SIM-AIO4", Text(name));
            Assert.Equal(ECATDAQ.ECDAQ_NoErr, ECATDAQ.ECDAQ_GetDeviceInfo(1, ref ECATDAQ.sDevInfo));
            // Slave 1 has 8 output and 8 input bytes at offset 2, 4 AI voltage channels, 2 AO
            // voltage channels and 2 AO current channels.
            Assert.Equal(new long[] { 0x1002, 0x123, 0x4004, 0x10000, 8, 8, 2, 2, 0, 0, 4, 0, 2, 2, 0, 0 }, Fields(ECATDAQ.sDevInfo));
        }

        [Fact]
        public void StartsAndStopsTheOpTask()
        {
            Init();
            Assert.Equal(ECATDAQ.ECDAQ_NoErr, ECATDAQ.ECDAQ_StartDeviceOpTask(0, 1, 3));
            Assert.Equal(ECATDAQ.ECDAQ_NoErr, ECATDAQ.ECDAQ_StopDeviceOpTask(0));
            Assert.Equal(ECATDAQ.ECDAQ_NoErr, ECATDAQ.ECDAQ_Close());
        }

        [Fact]
        public void DelaysAtLeastTheGivenTime()
        {
            var clock = Stopwatch.StartNew();
            Assert.Equal(ECATDAQ.ECDAQ_NoErr, ECATDAQ.ECDAQ_DelayUs(20000));
            // The argument is in microseconds: 20000 µs must take at least 20 ms.
            Assert.True(clock.Elapsed.TotalMilliseconds >= 20);
        }

        [Fact]
        public void ZeroMemoryClearsAnUnmanagedBuffer()
        {
            // The buffer is filled with 0xFF first, so all-zero bytes afterwards prove ZeroMemory
            // wrote them. It is freed in the finally block even if an assertion throws.
            IntPtr buffer = Marshal.AllocHGlobal(16);
            try
            {
                var ones = new byte[16];
                for (int i = 0; i < ones.Length; i++) ones[i] = 0xFF;
                Marshal.Copy(ones, 0, buffer, 16);
                ECATDAQ.ZeroMemory(buffer, 16);
                Marshal.Copy(buffer, ones, 0, 16);
                Assert.Equal(new byte[16], ones);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        [Fact]
        public void RefusesWhatIsNotThere()
        {
            UInt16 total = 0, slaves = 5;
            ECATDAQ.ECDAQ_GetAdapterInfo(ref total, 0, new byte[256]);
            // An index equal to total is one past the last adapter.
            Assert.Equal(ECATDAQ.ECDAQ_ExceedAdapterNumber, ECATDAQ.ECDAQ_GetAdapterInfo(ref total, total, new byte[256]));
            Assert.Equal(ECATDAQ.ECDAQ_ExceedAdapterNumber, ECATDAQ.ECDAQ_Init(total, ref slaves));
            // The failed Init overwrites the preset 5 with 0.
            Assert.Equal(0, slaves);

            Init();
            Assert.Equal(ECATDAQ.ECDAQ_FindDeviceErr, ECATDAQ.ECDAQ_GetDeviceName(2, new byte[64]));
            Assert.Equal(ECATDAQ.ECDAQ_FindDeviceErr, ECATDAQ.ECDAQ_GetDeviceInfo(2, ref ECATDAQ.sDevInfo));
            // Only adapter 0 was initialised, so adapter 1 gives ECDAQ_FindAdapterErr rather than
            // ECDAQ_FindDeviceErr.
            Assert.Equal(ECATDAQ.ECDAQ_FindAdapterErr, ECATDAQ.ECDAQ_StartDeviceOpTask(1, 1, 3));

            Assert.Equal(ECATDAQ.ECDAQ_NoErr, ECATDAQ.ECDAQ_StartDeviceOpTask(0, 1, 3));
            // Close is refused while the op task runs, and succeeds once the task is stopped.
            Assert.Equal(ECATDAQ.ECDAQ_StateErr, ECATDAQ.ECDAQ_Close());
            Assert.Equal(ECATDAQ.ECDAQ_NoErr, ECATDAQ.ECDAQ_StopDeviceOpTask(0));
            Assert.Equal(ECATDAQ.ECDAQ_NoErr, ECATDAQ.ECDAQ_Close());
        }
    }
}
