/*
 * Checks SDO access on the two-slave rig, which each test opens in its constructor. For both
 * slaves, subindexes 1–3 of object 0x1018 must match the vendor, product and version IDs from
 * GetDeviceInfo. Values written with SetSdoData or the sized SetSdoDataObject must read back. Bad
 * sizes, objects never written and missing slaves must give error codes with the abort codes the
 * tests name.
 */
using System;
using Xunit;

namespace ECATDAQ_Ns.Tests
{
    public class SdoTests : RigTest
    {
        public SdoTests() => Init();

        [Fact]
        public void FourByteAccessReadsIdentityAndWrittenObjects()
        {
            for (UInt32 dev = 0; dev < 2; dev++)
            {
                UInt32 vendor = 0, product = 0, version = 0;
                Assert.Equal(ECATDAQ.ECDAQ_NoErr, ECATDAQ.ECDAQ_GetDeviceInfo(dev, ref ECATDAQ.sDevInfo));
                Assert.Equal(ECATDAQ.ECDAQ_NoErr, ECATDAQ.ECDAQ_GetSdoData(dev, 0x1018, 1, ref vendor));
                Assert.Equal(ECATDAQ.ECDAQ_NoErr, ECATDAQ.ECDAQ_GetSdoData(dev, 0x1018, 2, ref product));
                Assert.Equal(ECATDAQ.ECDAQ_NoErr, ECATDAQ.ECDAQ_GetSdoData(dev, 0x1018, 3, ref version));
                Assert.Equal((ECATDAQ.sDevInfo.dwVendorID, ECATDAQ.sDevInfo.dwProductID, ECATDAQ.sDevInfo.dwVersionID), (vendor, product, version));
            }

            UInt32 value = 0;
            Assert.Equal(ECATDAQ.ECDAQ_NoErr, ECATDAQ.ECDAQ_SetSdoData(1, 0x2000, 1, 0xDEADBEEF));
            Assert.Equal(ECATDAQ.ECDAQ_NoErr, ECATDAQ.ECDAQ_GetSdoData(1, 0x2000, 1, ref value));
            Assert.Equal(0xDEADBEEF, value);
            // 0x2000 was written on slave 1 only, so slave 0 refuses to read it.
            Assert.Equal(ECATDAQ.ECDAQ_WriteDataErr, ECATDAQ.ECDAQ_GetSdoData(0, 0x2000, 1, ref value));
        }

        [Fact]
        public void SizedAccessKeepsOnlyTheGivenBytes()
        {
            // abortCode starts at 1 so the assertion proves the call cleared it to 0.
            UInt32 value = 0, abortCode = 1;
            Assert.Equal(ECATDAQ.ECDAQ_NoErr, ECATDAQ.ECDAQ_SetSdoDataObject(1, 0x2001, 0, 2, 0x12345678, ref abortCode));
            Assert.Equal(0u, abortCode);
            abortCode = 1;
            Assert.Equal(ECATDAQ.ECDAQ_NoErr, ECATDAQ.ECDAQ_GetSdoDataObject(1, 0x2001, 0, 2, ref value, ref abortCode));
            // A size of 2 keeps only the low two bytes: 0x12345678 comes back as 0x5678.
            Assert.Equal((0x5678u, 0u), (value, abortCode));
        }

        [Fact]
        public void RefusesBadSizesUnwrittenObjectsAndMissingSlaves()
        {
            UInt32 value = 0, abortCode = 0;
            Assert.Equal(ECATDAQ.ECDAQ_WriteDataErr, ECATDAQ.ECDAQ_SetSdoDataObject(0, 0x2002, 0, 3, 1, ref abortCode));
            // Size 3 is refused for both set and get with abort code 0x06070010, the CANopen
            // length-mismatch code.
            Assert.Equal(0x06070010u, abortCode);
            Assert.Equal(ECATDAQ.ECDAQ_WriteDataErr, ECATDAQ.ECDAQ_GetSdoDataObject(0, 0x1018, 1, 3, ref value, ref abortCode));
            Assert.Equal(0x06070010u, abortCode);
            Assert.Equal(ECATDAQ.ECDAQ_WriteDataErr, ECATDAQ.ECDAQ_GetSdoDataObject(0, 0x2002, 0, 4, ref value, ref abortCode));
            // 0x2002 was never written, so the read aborts with 0x06020000, the CANopen code for
            // an object that does not exist.
            Assert.Equal(0x06020000u, abortCode);

            // Slave index 2 does not exist, so both calls give ECDAQ_FindDeviceErr.
            Assert.Equal(ECATDAQ.ECDAQ_FindDeviceErr, ECATDAQ.ECDAQ_SetSdoDataObject(2, 0x2002, 0, 4, 1, ref abortCode));
            Assert.Equal(ECATDAQ.ECDAQ_FindDeviceErr, ECATDAQ.ECDAQ_GetSdoDataObject(2, 0x1018, 1, 4, ref value, ref abortCode));
        }
    }
}
