/* Stand-in for the native EtherCAT master library ECATDAQ.dll. No EtherCAT bus is driven: a
   simulated rig of two slaves answers on whichever of this machine's network adapters
   ECDAQ_Init names, with its outputs wired back to its inputs. */
#include <net/if.h>
#include <stdint.h>
#include <string.h>
#include <time.h>

enum { NoErr = 0, ExceedAdapterNumber = 3, FindDeviceErr = 4, FindAdapterErr = 6,
       WriteDataErr = 8, StateErr = 9 };

typedef struct {
    uint16_t wSize, wExtDeviceID;
    uint32_t dwVendorID, dwProductID, dwVersionID;
    uint16_t wOutputSize, wInputSize, wOutputMapIndex, wInputMapIndex;
    uint16_t wDIChNum, wDOChNum, wAIVoltageChNum, wAICurrentChNum;
    uint16_t wAOVoltageChNum, wAOCurrentChNum, wCTRChNum, wCOMNum;
} ECDAQ_DEVICE_INFO;

typedef struct {
    const char *name;
    uint16_t ext;
    uint32_t vendor, product, version;
    uint16_t di, dout, ai, aov, aoc;
} SLAVE;

#define SLAVES 2
#define IMAGE 10
static const SLAVE rig[SLAVES] = {
    { "SIM-DIO16", 0x1001, 0x123, 0x2016, 0x10000, 2, 2, 0, 0, 0 },
    { "SIM-AIO4",  0x1002, 0x123, 0x4004, 0x10000, 0, 0, 4, 2, 2 },
};

static uint16_t found, adapter, running;
static uint8_t outputs[IMAGE], inputs[IMAGE];

/* Each slave's object dictionary: the objects written so far, the identity object first. */
#define OBJECTS 32
typedef struct { uint16_t index; uint8_t sub; uint32_t value; } OBJECT;
static OBJECT dictionary[SLAVES][OBJECTS];
static int objects[SLAVES];

/* Counts this machine's adapters and, when adapter no exists and name is given, copies its name. */
static uint16_t adapter_count(uint16_t no, char *name)
{
    struct if_nameindex *list = if_nameindex();
    uint16_t n = 0;
    if (!list) return 0;
    while (list[n].if_index) n++;
    if (name && no < n) strcpy(name, list[no].if_name);
    if_freenameindex(list);
    return n;
}

static uint16_t output_size(int s) { return rig[s].dout + 2 * (rig[s].aov + rig[s].aoc); }
static uint16_t input_size(int s) { return rig[s].di + 2 * rig[s].ai; }

/* Byte offset of slave s in an image that holds the slaves one after another, each size(s) long. */
static uint16_t map_index(int s, uint16_t (*size)(int))
{
    uint16_t at = 0;
    while (s--) at += size(s);
    return at;
}

uint16_t ECDAQ_GetDllVer(uint32_t *ver)
{
    *ver = 0x00010000;
    return NoErr;
}

uint16_t ECDAQ_GetAdapterInfo(uint16_t *total, uint16_t no, char *name)
{
    *total = adapter_count(no, name);
    return no < *total ? NoErr : ExceedAdapterNumber;
}

uint16_t ECDAQ_Init(uint16_t no, uint16_t *total)
{
    if (no >= adapter_count(no, 0)) {
        *total = 0;
        return ExceedAdapterNumber;
    }
    found = *total = SLAVES;
    adapter = no;
    memset(outputs, 0, IMAGE);
    memset(inputs, 0, IMAGE);
    for (int s = 0; s < SLAVES; s++) {
        OBJECT identity[3] = { { 0x1018, 1, rig[s].vendor }, { 0x1018, 2, rig[s].product },
                               { 0x1018, 3, rig[s].version } };
        memcpy(dictionary[s], identity, sizeof identity);
        objects[s] = 3;
    }
    return NoErr;
}

uint16_t ECDAQ_Close(void)
{
    if (running) return StateErr;
    found = 0;
    return NoErr;
}

uint16_t ECDAQ_GetDeviceName(uint32_t dev, char *name)
{
    if (dev >= found) return FindDeviceErr;
    strcpy(name, rig[dev].name);
    return NoErr;
}

uint16_t ECDAQ_GetDeviceInfo(uint32_t dev, ECDAQ_DEVICE_INFO *info)
{
    const SLAVE *s;
    if (dev >= found) return FindDeviceErr;
    s = &rig[dev];
    info->wExtDeviceID = s->ext;
    info->dwVendorID = s->vendor;
    info->dwProductID = s->product;
    info->dwVersionID = s->version;
    info->wOutputSize = output_size(dev);
    info->wInputSize = input_size(dev);
    info->wOutputMapIndex = map_index(dev, output_size);
    info->wInputMapIndex = map_index(dev, input_size);
    info->wDIChNum = s->di;
    info->wDOChNum = s->dout;
    info->wAIVoltageChNum = s->ai;
    info->wAOVoltageChNum = s->aov;
    info->wAOCurrentChNum = s->aoc;
    info->wAICurrentChNum = info->wCTRChNum = info->wCOMNum = 0;
    return NoErr;
}

static uint16_t check_adapter(uint16_t no)
{
    if (!found) return FindDeviceErr;
    return no == adapter ? NoErr : FindAdapterErr;
}

uint16_t ECDAQ_StartDeviceOpTask(uint16_t no, uint16_t cycle_ms, uint32_t wc_errors)
{
    uint16_t err = check_adapter(no);
    if (!err) running = 1;
    return err;
}

uint16_t ECDAQ_StopDeviceOpTask(uint16_t no)
{
    uint16_t err = check_adapter(no);
    if (!err) running = 0;
    return err;
}

uint16_t ECDAQ_DelayUs(uint32_t us)
{
    struct timespec t = { us / 1000000, (long)(us % 1000000) * 1000 };
    while (nanosleep(&t, &t)) ;
    return NoErr;
}

/* One exchange cycle of the rig wired back to itself, while the op task runs. */
static void exchange(void)
{
    if (running) memcpy(inputs, outputs, IMAGE);
}

uint16_t ECDAQ_SetRxPDOData(const uint8_t *value, uint32_t n)
{
    if (n > IMAGE) return WriteDataErr;
    memcpy(outputs, value, n);
    return NoErr;
}

uint16_t ECDAQ_GetRxPDOData(uint8_t *value, uint32_t n)
{
    if (n > IMAGE) return WriteDataErr;
    memcpy(value, outputs, n);
    return NoErr;
}

uint16_t ECDAQ_GetTxPDOData(uint8_t *value, uint32_t n)
{
    if (n > IMAGE) return WriteDataErr;
    exchange();
    memcpy(value, inputs, n);
    return NoErr;
}

uint16_t ECDAQ_WriteDO(uint32_t dev, uint16_t port, uint8_t value)
{
    if (dev >= found) return FindDeviceErr;
    if (port >= rig[dev].dout) return WriteDataErr;
    outputs[map_index(dev, output_size) + port] = value;
    return NoErr;
}

uint16_t ECDAQ_ReadDI(uint32_t dev, uint16_t port, uint8_t *value)
{
    if (dev >= found) return FindDeviceErr;
    if (port >= rig[dev].di) return WriteDataErr;
    exchange();
    *value = inputs[map_index(dev, input_size) + port];
    return NoErr;
}

uint16_t ECDAQ_WriteAOVoltageH(uint32_t dev, uint16_t ch, uint16_t range, uint16_t value)
{
    uint8_t *word;
    if (dev >= found) return FindDeviceErr;
    if (ch >= rig[dev].aov + rig[dev].aoc || (range > 3 && range != 16 && range != 17))
        return WriteDataErr;
    word = &outputs[map_index(dev, output_size) + rig[dev].dout + 2 * ch];
    word[0] = (uint8_t)value;
    word[1] = (uint8_t)(value >> 8);
    return NoErr;
}

static uint32_t ai_word(uint32_t dev, uint16_t ch)
{
    const uint8_t *word = &inputs[map_index(dev, input_size) + rig[dev].di + 2 * ch];
    return word[0] | (uint32_t)word[1] << 8;
}

uint16_t ECATDAQ_ReadAIH(uint32_t dev, uint16_t ch, uint32_t *value)
{
    if (dev >= found) return FindDeviceErr;
    if (ch >= rig[dev].ai) return WriteDataErr;
    exchange();
    *value = ai_word(dev, ch);
    return NoErr;
}

uint16_t ECDAQ_ReadAIALLH(uint32_t dev, uint16_t n, uint32_t *values)
{
    uint16_t ch;
    if (dev >= found) return FindDeviceErr;
    if (n > rig[dev].ai) return WriteDataErr;
    exchange();
    for (ch = 0; ch < n; ch++) values[ch] = ai_word(dev, ch);
    return NoErr;
}

static OBJECT *find_object(uint32_t dev, uint16_t index, uint8_t sub)
{
    for (int i = 0; i < objects[dev]; i++)
        if (dictionary[dev][i].index == index && dictionary[dev][i].sub == sub)
            return &dictionary[dev][i];
    return 0;
}

/* Clears the abort code, then checks the device number and an access size of 1, 2 or 4 bytes. */
static uint16_t check_access(uint32_t dev, uint16_t size, uint32_t *abort_code)
{
    *abort_code = 0;
    if (dev >= found) return FindDeviceErr;
    if (size == 1 || size == 2 || size == 4) return NoErr;
    *abort_code = 0x06070010;
    return WriteDataErr;
}

static uint32_t size_mask(uint16_t size)
{
    return size == 4 ? 0xFFFFFFFFu : (1u << 8 * size) - 1;
}

uint16_t ECDAQ_SetSdoDataObject(uint32_t dev, uint16_t index, uint8_t sub, uint16_t size,
                                uint32_t value, uint32_t *abort_code)
{
    OBJECT *object;
    uint16_t err = check_access(dev, size, abort_code);
    if (err) return err;
    object = find_object(dev, index, sub);
    if (!object) {
        if (objects[dev] == OBJECTS) return WriteDataErr;
        object = &dictionary[dev][objects[dev]++];
        object->index = index;
        object->sub = sub;
    }
    object->value = value & size_mask(size);
    return NoErr;
}

uint16_t ECDAQ_GetSdoDataObject(uint32_t dev, uint16_t index, uint8_t sub, uint16_t size,
                                uint32_t *value, uint32_t *abort_code)
{
    OBJECT *object;
    uint16_t err = check_access(dev, size, abort_code);
    if (err) return err;
    object = find_object(dev, index, sub);
    if (!object) {
        *abort_code = 0x06020000;
        return WriteDataErr;
    }
    *value = object->value & size_mask(size);
    return NoErr;
}

uint16_t ECDAQ_SetSdoData(uint32_t dev, uint16_t index, uint8_t sub, uint32_t value)
{
    uint32_t abort_code;
    return ECDAQ_SetSdoDataObject(dev, index, sub, 4, value, &abort_code);
}

uint16_t ECDAQ_GetSdoData(uint32_t dev, uint16_t index, uint8_t sub, uint32_t *value)
{
    uint32_t abort_code;
    return ECDAQ_GetSdoDataObject(dev, index, sub, 4, value, &abort_code);
}
