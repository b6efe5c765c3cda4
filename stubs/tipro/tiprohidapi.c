/*
 * Stand-in for the TIPro native HID driver library (TiproHidApi.dll), which this machine lacks.
 * It is not the driver: it holds one pretend telephony device (a BF07 core with one Matrix
 * sidecar module) and answers the calls TIProInterface makes from that state: detection,
 * module list, serial numbers, audio levels and key callbacks. TIPRO_STUB_DEVICE=none makes it
 * report no device; TIPRO_STUB_DEVICE=BF22 reports a BF22 core. StubPressKey sends a key event
 * to the registered callback, as a key press on the device would.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define API_ERR_None 0
#define API_ERR_WrongParameter 1
#define API_ERR_NoDevicesDetected 241
#define SERIAL_LENGTH 18
#define MODULE_MATRIX 1
#define MODULE_BF22 11
#define MODULE_BF07 14

typedef int (*KeyCallback)(uint16_t id, uint16_t usagePage, uint16_t linkUsage, uint16_t usage, uint8_t pressed);
typedef int (*KeyStatusCallback)(uint16_t id, int status, int errorCode, int rfu);

static KeyCallback key_callback;
static char custom_serial[SERIAL_LENGTH + 1];
/* levels: speaker, microphone, threshold, distance, compression, echo, per device slot 0..3;
   speaker and microphone start at their 0 dB codes */
static int levels[6][4] = { { 0x03, 0x03, 0x03, 0x03 }, { 0x13, 0x13, 0x13, 0x13 } };

static int device_core(void)
{
    const char *d = getenv("TIPRO_STUB_DEVICE");
    if (d && strcmp(d, "none") == 0) return 0;
    if (d && strcmp(d, "BF22") == 0) return MODULE_BF22;
    return MODULE_BF07;
}

static int slot(int device) { return device < 0 || device > 3 ? 0 : device; }
static int get(int kind, int device, int *out) { if (!out) return API_ERR_WrongParameter; *out = levels[kind][slot(device)]; return API_ERR_None; }
static int set(int kind, int device, int value) { levels[kind][slot(device)] = value; return API_ERR_None; }

int HIDDetectDevices(void) { return device_core() ? API_ERR_None : API_ERR_NoDevicesDetected; }
int HIDEnumerateModules(void) { return device_core() ? API_ERR_None : API_ERR_NoDevicesDetected; }
int HIDDetectTelephonyDevices(void) { return device_core() ? API_ERR_None : API_ERR_NoDevicesDetected; }
int HIDGetNumOfDetectedTelephonyDevices(void) { return device_core() ? 1 : 0; }

int HIDRegisterTelephonyCallbacks(uint16_t index, KeyCallback keys, KeyStatusCallback status)
{
    (void)status;
    if (index != 0) return API_ERR_WrongParameter;
    key_callback = keys;
    return API_ERR_None;
}

int StubPressKey(uint16_t usage, uint8_t pressed)
{
    return key_callback ? key_callback(0, 0x0B, 0, usage, pressed) : API_ERR_WrongParameter;
}

int HIDGetSerialNumberString(uint8_t *buffer, uint64_t length)
{
    const char *serial = "TIPRO-STUB-0001";
    memset(buffer, 0, length);
    for (uint64_t i = 0; serial[i] && 2 * i + 1 < length; i++) buffer[2 * i] = (uint8_t)serial[i];
    return API_ERR_None;
}

/* The buffer holds two bytes a character; the text is written from its start, padded with NULs. */
int HIDGetCustomSerialNumber(uint8_t *buffer, uint64_t characters)
{
    if (!custom_serial[0]) return 48;
    memset(buffer, 0, characters * 2);
    memcpy(buffer, custom_serial, strlen(custom_serial));
    return API_ERR_None;
}

int HIDSetCustomSerialNumber(uint8_t *buffer, uint8_t length)
{
    if (length != SERIAL_LENGTH) return API_ERR_WrongParameter;
    memcpy(custom_serial, buffer, SERIAL_LENGTH);
    return API_ERR_None;
}

int HIDGetModuleVersionEx(short index, uint8_t *major, uint8_t *minor, uint8_t *build, uint8_t *type, uint8_t *id)
{
    int core = device_core();
    *major = 1; *minor = 0; *build = 0; *id = (uint8_t)index;
    *type = index == 0 && core ? (uint8_t)core : index == 1 && core ? MODULE_MATRIX : 0;
    return API_ERR_None;
}

int HIDBF07GetHandsetSpeakerLevel(int *v) { return get(0, 0, v); }
int HIDBF07SetHandsetSpeakerLevel(int v) { return set(0, 0, v); }
int HIDBF07StoreHandsetSpeakerLevel(int v) { return set(0, 0, v); }
int HIDBF07GetMicrophoneLevel(int *v, int d) { return get(1, d, v); }
int HIDBF07SetMicrophoneLevel(int v, int d) { return set(1, d, v); }
int HIDBF07StoreMicrophoneLevel(int v, int d) { return set(1, d, v); }
int HIDBF07GetMicrophoneThreshold(int *v, int d) { return get(2, d, v); }
int HIDBF07SetMicrophoneThreshold(int v, int d) { return set(2, d, v); }
int HIDBF07StoreMicrophoneThreshold(int v, int d) { return set(2, d, v); }
int HIDBF07GetEchoState(int *v) { return get(5, 0, v); }
int HIDBF07GetMicrophoneOptimalDistance(int *v, int d) { return get(3, d, v); }
int HIDBF07SetMicrophoneOptimalDistance(int v, int d) { return set(3, d, v); }
int HIDBF07StoreMicrophoneOptimalDistance(int v, int d) { return set(3, d, v); }
int HIDBF07GetMicrophoneCompression(int *v, int d) { return get(4, d, v); }
int HIDBF07SetMicrophoneCompression(int v, int d) { return set(4, d, v); }
int HIDBF07EnableEcho(void) { return set(5, 0, 1); }
int HIDBF07DisableEcho(void) { return set(5, 0, 0); }

int HIDBF22GetMicrophoneLevel(int *v, int *init) { *init = levels[1][0]; return get(1, 0, v); }
int HIDBF22SetMicrophoneLevel(int v, int setInit) { (void)setInit; return set(1, 0, v); }
int HIDBF22GetMicrophoneThreshold(int *v, int *init) { *init = levels[2][0]; return get(2, 0, v); }
int HIDBF22SetMicrophoneThreshold(int v, int setInit) { (void)setInit; return set(2, 0, v); }
int HIDBF22GetMicrophoneOptimalDistance(int *v, int *init) { *init = levels[3][0]; return get(3, 0, v); }
int HIDBF22SetMicrophoneOptimalDistance(int v, int setInit) { (void)setInit; return set(3, 0, v); }
int HIDBF22GetMicrophoneCompression(int *v, int *init) { *init = levels[4][0]; return get(4, 0, v); }
int HIDBF22SetMicrophoneCompression(int v, int setInit) { (void)setInit; return set(4, 0, v); }
int HIDBF22GetEchoMode(int *v, int *init) { *init = levels[5][0]; return get(5, 0, v); }
int HIDBF22SetEchoMode(int v) { return set(5, 0, v); }

int HIDHandsetGetSpeakerLevel(int h, int *v) { return get(0, h, v); }
int HIDHandsetSetSpeakerLevel(int h, int v) { return set(0, h, v); }
int HIDHandsetStoreSpeakerLevel(int h, int v) { return set(0, h, v); }
int HIDHandsetGetMicrophoneLevel(int h, int *v) { return get(1, h, v); }
int HIDHandsetSetMicrophoneLevel(int h, int v) { return set(1, h, v); }
int HIDHandsetStoreMicrophoneLevel(int h, int v) { return set(1, h, v); }
int HIDHandsetGetMicrophoneThreshold(int h, int *v) { return get(2, h, v); }
int HIDHandsetSetMicrophoneThreshold(int h, int v) { return set(2, h, v); }
int HIDHandsetStoreMicrophoneThreshold(int h, int v) { return set(2, h, v); }
int HIDHandsetHAAGetMicrophoneOptimalDistance(int h, int *v) { return get(3, h, v); }
int HIDHandsetHAASetMicrophoneOptimalDistance(int h, int v) { return set(3, h, v); }
int HIDHandsetHAAStoreMicrophoneOptimalDistance(int h, int v) { return set(3, h, v); }
int HIDHandsetGetMicrophoneCompression(int h, int *v) { return get(4, h, v); }
int HIDHandsetSetMicrophoneCompression(int h, int v) { return set(4, h, v); }
int HIDHandsetStoreMicrophoneCompression(int h, int v) { return set(4, h, v); }
int HIDHandsetHAAEnableOnHookSettings(int h) { (void)h; return API_ERR_None; }
