using System;
using System.Text;
using Xunit;

// The stand-in holds one bus, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ECATDAQ_Ns.Tests
{
    /// <summary>
    /// Every test leaves the op task stopped and the bus closed for the next one, even when it fails.
    /// </summary>
    public abstract class RigTest : IDisposable
    {
        protected static void Init()
        {
            UInt16 slaves = 0;
            Assert.Equal(ECATDAQ.ECDAQ_NoErr, ECATDAQ.ECDAQ_Init(0, ref slaves));
            Assert.Equal(2, slaves);
        }

        protected static string Text(byte[] buffer) => Encoding.ASCII.GetString(buffer, 0, Array.IndexOf(buffer, (byte)0));

        public void Dispose()
        {
            ECATDAQ.ECDAQ_StopDeviceOpTask(0);
            ECATDAQ.ECDAQ_Close();
        }
    }
}
