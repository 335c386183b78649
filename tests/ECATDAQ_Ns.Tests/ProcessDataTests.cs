/*
 * Exercises process-data exchange on the two-slave rig with the op task already running. The
 * constructor calls Init and starts the task on adapter 0, and RigTest.Dispose undoes both. The
 * tests expect the output image to cycle into the input image, so DI and AI reads return what DO
 * and AO wrote. Outputs reads the 10-byte output image to show where each write lands. The last
 * test covers what survives a stop and the codes returned for ports, channels, ranges, lengths and
 * slaves that do not exist.
 */
using System;
using Xunit;

namespace ECATDAQ_Ns.Tests
{
    public class ProcessDataTests : RigTest
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test starts from a fresh Init and a
        /// running task.
        /// </summary>
        public ProcessDataTests()
        {
            Init();
            Assert.Equal(ECATDAQ.ECDAQ_NoErr, ECATDAQ.ECDAQ_StartDeviceOpTask(0, 1, 3));
        }

        static byte[] Outputs()
        {
            // 10 bytes is slave 0's 2 output bytes at offset 0 plus slave 1's 8 at offset 2.
            var image = new byte[10];
            Assert.Equal(ECATDAQ.ECDAQ_NoErr, ECATDAQ.ECDAQ_GetRxPDOData(image, 10));
            return image;
        }

        [Fact]
        public void OutputImageCyclesIntoTheInputImage()
        {
            var sent = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };
            var received = new byte[10];
            Assert.Equal(ECATDAQ.ECDAQ_NoErr, ECATDAQ.ECDAQ_SetRxPDOData(sent, 10));
            // Reading the output image returns exactly what ECDAQ_SetRxPDOData wrote. The input
            // image then shows the same bytes after cycling.
            Assert.Equal(sent, Outputs());
            Assert.Equal(ECATDAQ.ECDAQ_NoErr, ECATDAQ.ECDAQ_GetTxPDOData(received, 10));
            Assert.Equal(sent, received);
        }

        [Fact]
        public void DigitalOutputsReadBackOnTheInputs()
        {
            byte port0 = 0, port1 = 0;
            Assert.Equal(ECATDAQ.ECDAQ_NoErr, ECATDAQ.ECDAQ_WriteDO(0, 0, 0x5A));
            Assert.Equal(ECATDAQ.ECDAQ_NoErr, ECATDAQ.ECDAQ_WriteDO(0, 1, 0xC3));
            Assert.Equal(ECATDAQ.ECDAQ_NoErr, ECATDAQ.ECDAQ_ReadDI(0, 0, ref port0));
            Assert.Equal(ECATDAQ.ECDAQ_NoErr, ECATDAQ.ECDAQ_ReadDI(0, 1, ref port1));
            Assert.Equal(new byte[] { 0x5A, 0xC3 }, new[] { port0, port1 });
            // Slave 0's two DO ports are output bytes 0 and 1.
            Assert.Equal(new byte[] { 0x5A, 0xC3 }, Outputs()[0..2]);
        }

        [Fact]
        public void AnalogOutputsReadBackOnTheInputs()
        {
            var ranges = new[] { ECATDAQ.ECDAQ_AO_BI_10V, ECATDAQ.ECDAQ_AO_UNI_5V, ECATDAQ.ECDAQ_AO_UNI_20MA, ECATDAQ.ECDAQ_AO_UNI_4TO20MA };
            // One word per channel, each under a different range constant. Every word must read
            // back unchanged on the matching AI channel.
            var words = new UInt32[] { 0x1234, 0xABCD, 0x00FF, 0x8001 };
            var all = new UInt32[4];
            for (UInt16 ch = 0; ch < 4; ch++)
            {
                UInt32 value = 0;
                Assert.Equal(ECATDAQ.ECDAQ_NoErr, ECATDAQ.ECDAQ_WriteAOVoltageH(1, ch, (UInt16)ranges[ch], (UInt16)words[ch]));
                Assert.Equal(ECATDAQ.ECDAQ_NoErr, ECATDAQ.ECATDAQ_ReadAIH(1, ch, ref value));
                Assert.Equal(words[ch], value);
            }
            Assert.Equal(ECATDAQ.ECDAQ_NoErr, ECATDAQ.ECDAQ_ReadAIALLH(1, 4, all));
            Assert.Equal(words, all);
            // Each AO word sits little-endian from offset 2, two bytes per channel: 0x1234 becomes
            // 34 12, and 0x8001 becomes 01 80.
            Assert.Equal(new byte[] { 0x34, 0x12, 0xCD, 0xAB, 0xFF, 0x00, 0x01, 0x80 }, Outputs()[2..]);
        }

        [Fact]
        public void KeepsInputsWhileStoppedAndRefusesWhatTheSlavesLack()
        {
            byte port = 0;
            UInt32 value = 0;
            // 11 bytes is one more than the image, for the length checks below. The read of 10
            // uses only the first 10 bytes.
            var buffer = new byte[11];
            var all = new UInt32[5];
            Assert.Equal(ECATDAQ.ECDAQ_NoErr, ECATDAQ.ECDAQ_WriteDO(0, 0, 0x11));
            Assert.Equal(ECATDAQ.ECDAQ_NoErr, ECATDAQ.ECDAQ_ReadDI(0, 0, ref port));
            Assert.Equal(ECATDAQ.ECDAQ_NoErr, ECATDAQ.ECDAQ_StopDeviceOpTask(0));
            Assert.Equal(ECATDAQ.ECDAQ_NoErr, ECATDAQ.ECDAQ_WriteDO(0, 0, 0x22));
            Assert.Equal(ECATDAQ.ECDAQ_NoErr, ECATDAQ.ECDAQ_ReadDI(0, 0, ref port));
            Assert.Equal(ECATDAQ.ECDAQ_NoErr, ECATDAQ.ECDAQ_GetTxPDOData(buffer, 10));
            // After the stop, writing 0x22 is still accepted, but the inputs keep the last cycled
            // value 0x11.
            Assert.Equal((0x11, 0x11), (port, buffer[0]));

            // Slave 0 has only DO ports 0–1 and no AI channels. Slave 1 has no DI and only AO
            // channels 0–3.
            Assert.Equal(ECATDAQ.ECDAQ_WriteDataErr, ECATDAQ.ECDAQ_WriteDO(0, 2, 0));
            Assert.Equal(ECATDAQ.ECDAQ_WriteDataErr, ECATDAQ.ECDAQ_ReadDI(1, 0, ref port));
            Assert.Equal(ECATDAQ.ECDAQ_WriteDataErr, ECATDAQ.ECDAQ_WriteAOVoltageH(1, 4, ECATDAQ.ECDAQ_AO_UNI_5V, 0));
            Assert.Equal(ECATDAQ.ECDAQ_WriteDataErr, ECATDAQ.ECATDAQ_ReadAIH(0, 0, ref value));
            // Image transfers longer than 10 bytes, AI reads of more than slave 1's 4 channels,
            // and range codes 4 and 18 all give ECDAQ_WriteDataErr.
            Assert.Equal(ECATDAQ.ECDAQ_WriteDataErr, ECATDAQ.ECDAQ_SetRxPDOData(buffer, 11));
            Assert.Equal(ECATDAQ.ECDAQ_WriteDataErr, ECATDAQ.ECDAQ_GetRxPDOData(buffer, 11));
            Assert.Equal(ECATDAQ.ECDAQ_WriteDataErr, ECATDAQ.ECDAQ_GetTxPDOData(buffer, 11));
            Assert.Equal(ECATDAQ.ECDAQ_WriteDataErr, ECATDAQ.ECDAQ_ReadAIALLH(1, 5, all));
            Assert.Equal(ECATDAQ.ECDAQ_WriteDataErr, ECATDAQ.ECDAQ_WriteAOVoltageH(1, 0, 4, 0));
            Assert.Equal(ECATDAQ.ECDAQ_WriteDataErr, ECATDAQ.ECDAQ_WriteAOVoltageH(1, 0, 18, 0));

            // Slave index 2 is one past the last slave, so every call gives ECDAQ_FindDeviceErr
            // instead.
            Assert.Equal(ECATDAQ.ECDAQ_FindDeviceErr, ECATDAQ.ECDAQ_WriteDO(2, 0, 0));
            Assert.Equal(ECATDAQ.ECDAQ_FindDeviceErr, ECATDAQ.ECDAQ_ReadDI(2, 0, ref port));
            Assert.Equal(ECATDAQ.ECDAQ_FindDeviceErr, ECATDAQ.ECDAQ_WriteAOVoltageH(2, 0, ECATDAQ.ECDAQ_AO_UNI_5V, 0));
            Assert.Equal(ECATDAQ.ECDAQ_FindDeviceErr, ECATDAQ.ECATDAQ_ReadAIH(2, 0, ref value));
            Assert.Equal(ECATDAQ.ECDAQ_FindDeviceErr, ECATDAQ.ECDAQ_ReadAIALLH(2, 1, all));
        }
    }
}
