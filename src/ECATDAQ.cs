/*
 * Declares a .NET binding to the native EtherCAT data-acquisition library ECATDAQ.dll. It holds
 * status codes, AI, AO and counter configuration codes, a device-information struct and P/Invoke
 * declarations. The adapter number used with ECDAQ_GetAdapterInfo is also passed to ECDAQ_Init,
 * ECDAQ_StartDeviceOpTask and ECDAQ_StopDeviceOpTask. Per-slave calls take a device number, and
 * process data moves as byte images whose per-slave slices come from ECDAQ_DEVICE_INFO. The only
 * mutable state is the static sDevInfo field.
 */
using System;
using System.Runtime.InteropServices;

namespace ECATDAQ_Ns
{
    /// <summary>
    /// Every member is static, so the class is never instantiated. Every ECATDAQ.dll import uses
    /// StdCall and returns a UInt16 status that callers compare with the ECDAQ_* error constants.
    /// </summary>
    public class ECATDAQ
    {

        /// <summary>
        /// Fills size bytes starting at addr with zeros. The caller must own at least size bytes at
        /// that address, because nothing here checks the length.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "RtlZeroMemory")]
        public static extern void ZeroMemory(IntPtr addr, int size);   //使用WINAPI函数ZeroMemory

        // ------------------------------ Error code ------------------------------------
        public const uint MAX_AXIS_NUMBER = 16;         //轴数目
        public const uint MAX_DEVICE_NUMBER = 10000;    //最大从站数目，设备索引号的上限

        /// <summary>
        /// The status constants are int while the imports return UInt16. Comparing them works
        /// because the ushort result is widened to int, so 0 still matches ECDAQ_NoErr.
        /// </summary>
        public const int ECDAQ_NoErr = 0;               //函数正常执行
        public const int ECDAQ_GetDllVerErr = 1;        //获得DLL的版本号失败
        public const int ECDAQ_ExceedDeviceNumber = 2;  //从站数量超上限
        public const int ECDAQ_ExceedAdapterNumber = 3; //适配器数量超上限
        public const int ECDAQ_FindDeviceErr = 4;       //没有搜索到从站
        public const int ECDAQ_NoSocketConnect = 5;     //Socket连接失败
        public const int ECDAQ_FindAdapterErr = 6;      //没有在本机适配器中搜索到指定的从站
        public const int ECDAQ_CreateThreadErr = 7;     //线程启动失败
        public const int ECDAQ_WriteDataErr = 8;        //写数据的时候出现错误
        public const int ECDAQ_StateErr = 9;            //从站切换状态的时候出错
        public const int ECDAQ_UnSupportedMaster = 10;  //不支持的主站
        public const int ECDAQ_UnLockFail = 11;         //解锁硬件失败


        /// <summary>
        /// The AI range codes run 0 to 22 with no gaps, so a valid code satisfies code &lt; 23.
        /// Codes 0 to 12 are bipolar and codes 13 to 22 are unipolar.
        /// </summary>
        public const int MAX_AI_CFGCODE_NUMBER = 23;    //AI输入电压范围码数目
        public const int ECDAQ_AI_BI_10V = 0;           //AI输入范围+/-10V
        public const int ECDAQ_AI_BI_5V = 1;            //AI输入范围+/-5V
        public const int ECDAQ_AI_BI_2V5 = 2;           //AI输入范围+/-2.5V
        public const int ECDAQ_AI_BI_1V25 = 3;          //AI输入范围+/-1.25V
        public const int ECDAQ_AI_BI_0V625 = 4;         //AI输入范围+/-0.625V
        public const int ECDAQ_AI_BI_0V3125 = 5;        //AI输入范围+/-0.3125V
        public const int ECDAQ_AI_BI_0V5 = 6;           //AI输入范围+/-0.5V
        public const int ECDAQ_AI_BI_0V05 = 7;          //AI输入范围+/-0.05V
        public const int ECDAQ_AI_BI_0V005 = 8;         //AI输入范围+/-0.005V
        public const int ECDAQ_AI_BI_1V = 9;            //AI输入范围+/-1V
        public const int ECDAQ_AI_BI_0V1 = 10;          //AI输入范围+/-0.1V
        public const int ECDAQ_AI_BI_0V01 = 11;         //AI输入范围+/-0.01V
        public const int ECDAQ_AI_BI_0V001 = 12;        //AI输入范围+/-0.001V
        public const int ECDAQ_AI_UNI_20V = 13;         //AI输入范围0~20V
        public const int ECDAQ_AI_UNI_10V = 14;         //AI输入范围0~10V
        public const int ECDAQ_AI_UNI_5V = 15;          //AI输入范围0~5V
        public const int ECDAQ_AI_UNI_2V5 = 16;         //AI输入范围0~2.5V
        public const int ECDAQ_AI_UNI_1V25 = 17;        //AI输入范围0~1.25V
        public const int ECDAQ_AI_UNI_0V625 = 18;       //AI输入范围0~0.625V
        public const int ECDAQ_AI_UNI_1V = 19;          //AI输入范围0~1V
        public const int ECDAQ_AI_UNI_0V1 = 20;         //AI输入范围0~0.1V
        public const int ECDAQ_AI_UNI_0V01 = 21;        //AI输入范围0~0.01V
        public const int ECDAQ_AI_UNI_0V001 = 22;       //AI输入范围0~0.001V


        /// <summary>
        /// This value is a count of codes, not an upper bound. Voltage codes are 0 to 3 and current
        /// codes are 16 and 17, so a check of code &lt; 6 would reject both current modes.
        /// </summary>
        public const int MAX_AO_CFGCODE_NUMBER = 6;     //AO输入电压范围码数目
        public const int ECDAQ_AO_UNI_5V = 0;           //AO0~5V输出
        public const int ECDAQ_AO_BI_5V = 1;            //AO-5~+5V输出
        public const int ECDAQ_AO_UNI_10V = 2;          //AO0~10V输出
        public const int ECDAQ_AO_BI_10V = 3;           //AO-10~+10V输出
        public const int ECDAQ_AO_UNI_20MA = 16;        //AO0~20mA输出
        public const int ECDAQ_AO_UNI_4TO20MA = 17;     //AO4~20mA输出


        /// <summary>
        /// The counter mode codes run 0 to 3 with no gaps, so a valid mode satisfies mode &lt; 4.
        /// Mode 0 switches the counter off.
        /// </summary>
        public const int MAX_ENCCTR_CFGCODE_NUMBER = 4;        //计数器模式码数目
        public const int ECDAQ_ENCCTR_MODE_NA = 0;           //关闭计数器
        public const int ECDAQ_ENCCTR_MODE_CWCCW = 1;         //1倍频正负脉冲计数
        public const int ECDAQ_ENCCTR_MODE_PULSEDIR = 2;        //1倍频脉冲方向计数
        public const int ECDAQ_ENCCTR_MODE_AB = 3;         //4倍频AB相脉冲计数

        /// <summary>
        /// This single shared copy can be passed as ref sDevInfo to ECDAQ_GetDeviceInfo, which
        /// fills it in place. It therefore holds only the last device queried, and concurrent
        /// callers overwrite each other.
        /// </summary>
        public static ECDAQ_DEVICE_INFO sDevInfo;

        // ------------------------------ Fundamental Type --------------------------
        // Global Device Info.
        public struct ECDAQ_DEVICE_INFO
        {
            /// <summary>
            /// The struct has no StructLayout attribute, so C# lays it out sequentially in
            /// declaration order. Two ushorts (4 bytes) and three uints (12 bytes) make 16 bytes,
            /// and twelve ushorts add 24 bytes, for 40 bytes with no padding. Reordering or adding
            /// fields changes what the DLL reads and writes.
            /// </summary>
            public ushort wSize;                    //结构体尺寸

            //从站标识信息
            public ushort wExtDeviceID;             //读取从站的设备标识
            public uint dwVendorID;                 //读取从站的厂家号
            public uint dwProductID;                //读取从站的产品号
            public uint dwVersionID;                //读取从站的版本号

            public ushort wOutputSize;              //读取从站的Output数据大小，字节单位
            public ushort wInputSize;               //读取从站的Input数据大小，字节单位
            /// <summary>
            /// Map index and size together give a slave's byte range in the master's process image.
            /// For example, index 8 with size 4 covers bytes 8 to 11 of the buffer exchanged with
            /// the PDO calls.
            /// </summary>
            public ushort wOutputMapIndex;          //读取从站的Output数据在Master中的存储Byte偏置位置
            public ushort wInputMapIndex;           //读取从站的Input数据在Master中的存储Byte偏置位置

            //从站IO通道配置信息
            public ushort wDIChNum;                 //读取从站DI端口的数量
            public ushort wDOChNum;                 //读取从站DO端口的数量
            public ushort wAIVoltageChNum;          //读取从站AI电压输入通道的数量
            public ushort wAICurrentChNum;          //读取从站AI电流输入通道的数量
            public ushort wAOVoltageChNum;          //读取从站AO电压输出通道的数量
            public ushort wAOCurrentChNum;          //读取从站AO电流输出通道的数量
            public ushort wCTRChNum;                //读取从站计数器通道的数量
            public ushort wCOMNum;                  //读取从站串口的数量
        }

        // -------------------------------- API Functions ----------------------------


        // Setup the Device

        [DllImport("ECATDAQ.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt16 ECDAQ_GetDllVer(ref UInt32 dwDLLver);                 //获取DLL版本


        /// <summary>
        /// The name buffer is passed as a pointer to its first element without a length. It must be
        /// allocated large enough for whatever the DLL writes, and the bytes need decoding to get
        /// text. The adapter count comes back through wTotalBoard.
        /// </summary>
        [DllImport("ECATDAQ.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt16 ECDAQ_GetAdapterInfo(ref UInt16 wTotalBoard, UInt16 wNetworkInfoNo, [MarshalAs(UnmanagedType.LPArray)] byte[] szNetworkInfoName);          //获取当前设备上连接以太网的网卡信息


        /// <summary>
        /// Takes an adapter number in the range reported by ECDAQ_GetAdapterInfo and writes the
        /// number of slaves found into the ref UInt16.
        /// </summary>
        [DllImport("ECATDAQ.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt16 ECDAQ_Init(UInt16 wNetworkInfoNo, ref UInt16 dwTotalSlaveDevice);          //初始化指定网卡上的从站


        /// <summary>
        /// Takes no arguments, so it acts on whatever state ECDAQ_Init created rather than on a
        /// single adapter.
        /// </summary>
        [DllImport("ECATDAQ.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt16 ECDAQ_Close();          //关闭函数



        // Get Device Identify 
        [DllImport("ECATDAQ.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt16 ECDAQ_GetDeviceName(
            UInt32 dwDeviceNo,                                                  //设备的唯一标识号
            [MarshalAs(UnmanagedType.LPArray)] byte[] szModelName               //传入参数，保存设备型号
            );                                                                  //获取指定设备的设备型号


        // Get Module Info.
        [DllImport("ECATDAQ.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt16 ECDAQ_GetDeviceInfo(
            UInt32 dwDeviceNo,
            ref ECDAQ_DEVICE_INFO sDevInfo
            );


        // Start and Stop the task of the device 
        [DllImport("ECATDAQ.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt16 ECDAQ_StartDeviceOpTask(
            UInt16 wNetworkInfoNo,                          //传入参数，网卡编号
            UInt16 wEnumCycleTimeMs,                        //传入参数，主站中从站定时枚举的（RS232通讯和用户访问）周期，最小0ms，代表没有周期限制通讯；1~100ms，有效
            UInt32 dwWcErrCnt                               //传入参数，判断从站WCSTATE枚举出错的次数限制
            );

        /// <summary>
        /// Pairs with ECDAQ_StartDeviceOpTask and should receive the same adapter number that
        /// started the task.
        /// </summary>
        [DllImport("ECATDAQ.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt16 ECDAQ_StopDeviceOpTask(UInt16 wNetworkInfoNo);      //关闭网络通讯函数

        // Software wait some time in us (1/1,000,000 sec)
        [DllImport("ECATDAQ.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt16 ECDAQ_DelayUs(UInt32 dwMicrosecond);                //通过耗时的软件循环将CPU延时以us为单位的时间长度，DLL库封装的CPU休眠（也可以用来作为延时函数）    

        // For PDO Mailbox	and Sdo Mailbox Operate 
        [DllImport("ECATDAQ.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt16 ECDAQ_SetRxPDOData(byte[] cValue, UInt32 dwDataNumOfByte);     //将存储区中的写入主站接口的数据写入映射内存，通过邮箱周期性写入从站

        /// <summary>
        /// In EtherCAT terms, RxPDO data flows from the master to the slave (outputs), so this
        /// reads back the output image. The array is passed as a pointer, so dwDataNumOfByte must
        /// not exceed its length.
        /// </summary>
        [DllImport("ECATDAQ.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt16 ECDAQ_GetRxPDOData(byte[] cValue, UInt32 dwDataNumOfByte);     //从主站内存映射区读取数据至主站接口的存储区

        /// <summary>
        /// TxPDO data flows from the slave to the master, so this copies the input image. Each
        /// slave's part is found through wInputMapIndex and wInputSize, and dwDataNumOfByte must
        /// not exceed the array length.
        /// </summary>
        [DllImport("ECATDAQ.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt16 ECDAQ_GetTxPDOData(byte[] cValue, UInt32 dwDataNumOfByte);     //从主站内存映射区读取数据至主站接口的存储区
        

        // SDO Access
        [DllImport("ECATDAQ.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt16 ECDAQ_SetSdoData(UInt32 dwDeviceNo, UInt16 wIndex, byte uSubIndex, UInt32 dwVal);       //以coSDO的方式写从站数据

        /// <summary>
        /// Addresses a CoE object by 16-bit index and 8-bit subindex, and returns the value through
        /// a 32-bit ref. Wider objects cannot be read with this call.
        /// </summary>
        [DllImport("ECATDAQ.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt16 ECDAQ_GetSdoData(UInt32 dwDeviceNo, UInt16 wIndex, byte uSubIndex, ref UInt32 dwVal);   //以cOSDO的方式读从站数据

        /// <summary>
        /// Unlike ECDAQ_SetSdoData, this call passes the data size explicitly. Because dwVal is a
        /// UInt32, at most 4 bytes can be carried. AbortCode is passed by reference so the DLL can
        /// write back a 32-bit code.
        /// </summary>
        [DllImport("ECATDAQ.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt16 ECDAQ_SetSdoDataObject(
            UInt32 dwDeviceNo,
            UInt16 wIndex,
            byte uSubIndex,
            UInt16 wDataSize,
            UInt32 dwVal,
            ref UInt32 AbortCode);

        /// <summary>
        /// This is the read counterpart of ECDAQ_SetSdoDataObject. Both dwVal and AbortCode are
        /// written back by reference.
        /// </summary>
        [DllImport("ECATDAQ.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt16 ECDAQ_GetSdoDataObject(
            UInt32 dwDeviceNo,
            UInt16 wIndex,
            byte uSubIndex,
            UInt16 wDataSize,
            ref UInt32 dwVal,
            ref UInt32 AbortCode);

        //=====================================================
        // DI/DO/AI/AO
        //=====================================================
        // DIO Operation
        [DllImport("ECATDAQ.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt16 ECDAQ_ReadDI(UInt32 dwDeviceNo, UInt16 wPortNo, ref byte bDIVal);             //读取指定从站的指定端口的数字量输入值
        
        /// <summary>
        /// Each call writes one byte to one port, setting every output bit of that port at once. To
        /// change a single output, read the current state, modify the bit, then write the whole
        /// byte back.
        /// </summary>
        [DllImport("ECATDAQ.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt16 ECDAQ_WriteDO(UInt32 dwDeviceNo, UInt16 wPortNo, byte bDOVal);      //写指定从站的指定端口的数字量输出值


        /// <summary>
        /// wAORange takes one of the ECDAQ_AO_* codes (0 to 3, 16 or 17). The output value travels
        /// as a 16-bit integer in hValue rather than as a floating-point voltage.
        /// </summary>
        [DllImport("ECATDAQ.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt16 ECDAQ_WriteAOVoltageH(UInt32 dwDeviceNo, UInt16 wChannel, UInt16 wAORange,UInt16 hValue);      //设置从站的指定AO通道输出指定的电压值，Voltage，范围是从站配置的输入范围


        /// <summary>
        /// No EntryPoint is given, so the C# method name, with its ECATDAQ_ prefix, is the exact
        /// symbol looked up in the DLL. The reading comes back as a raw UInt32.
        /// </summary>
        [DllImport("ECATDAQ.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt16 ECATDAQ_ReadAIH(UInt32 dwDeviceNo, UInt16 wChannel, ref UInt32 dwAIValue);      //刷新指定从站的指定AI通道的ADC值

        /// <summary>
        /// The array is passed as a pointer and receives one UInt32 per channel, so it must hold at
        /// least wTotalChannels elements. For example, a slave with eight AI channels needs new
        /// uint[8].
        /// </summary>
        [DllImport("ECATDAQ.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt16 ECDAQ_ReadAIALLH(UInt32 dwDeviceNo, UInt16 wTotalChannels, UInt32[] dwAIScanBuf);      //以十六进制（Hexadecimal）形式读取指定本机指定总线从站的所有AI通道的输入值

    }
}
