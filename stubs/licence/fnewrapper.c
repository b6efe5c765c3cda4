/*
 * Stand-in for the native licensing library (FNEWrapper.dll) that FlexeraLicenseWrapper calls.
 * It is not a licence engine: trusted storage is always empty, every checkout and every
 * capability exchange is refused, and no message is recognised, so the service runs unlicensed,
 * as the wrapper handles that case. It holds no keys and accepts no response. Each function
 * matches its C# declaration: BOOL (4 bytes) where the C# side has bool, short for the host ID type.
 */
#include <stdint.h>

#define ERR_LICENSE_NOT_FOUND 0x70000017
#define ERR_RESPONSE_SERVER_ERROR 0x7000001C

typedef int BOOL;

static int session;

void FNEWInitialize(void) { }
void *FNEWErrorCreate(void) { return &session; }
void FNEWCleanup(void *license, void *error) { (void)license; (void)error; }
void *FNEWLicensingCreate(void *error, const char *storagePath, const char *hostId) { (void)error; (void)storagePath; (void)hostId; return &session; }
BOOL FNEWSetHostName(void *license, void *error, const char *hostName) { (void)license; (void)error; (void)hostName; return 1; }
BOOL FNEWListHostIDs(void *license, void *error) { (void)license; (void)error; return 1; }
BOOL FNEWGetDefaultHostId(void *license, void *error, short *type, char *value) { (void)license; (void)error; (void)type; (void)value; return 0; }
BOOL FNEWAddTrustedStorageLicenseSource(void *license, void *error) { (void)license; (void)error; return 1; }
int FNEWGenerateAllSourcesFeatureList(void *license, void *error) { (void)license; (void)error; return 0; }
BOOL FNEWGetFeature(int index, void *feature) { (void)index; (void)feature; return 0; }
int FNEWTestCheckoutFeature(void *license, void *error, const char *feature) { (void)license; (void)error; (void)feature; return ERR_LICENSE_NOT_FOUND; }
int FNEWCheckoutFeature(void *license, void *error, const char *feature, void **result) { (void)license; (void)error; (void)feature; *result = 0; return ERR_LICENSE_NOT_FOUND; }
int FNEWReturnFeature(void *license, void *error, void *feature) { (void)license; (void)error; (void)feature; return ERR_LICENSE_NOT_FOUND; }

int FNEWGenerateCapabilityRequest(void *license, void *error, void *ids, uint32_t count, uint8_t *buffer, uint32_t *length)
{
    (void)license; (void)error; (void)ids; (void)count; (void)buffer;
    *length = 0;
    return ERR_RESPONSE_SERVER_ERROR;
}

int FNEWProcessCapabilityResponse(void *license, void *error, const uint8_t *response, uint32_t size, BOOL *accepted)
{
    (void)license; (void)error; (void)response; (void)size;
    *accepted = 0;
    return ERR_RESPONSE_SERVER_ERROR;
}

int FNEWGetFeedbackLinesCount(void) { return 0; }
void FNEWGetFeedbackText(int index, char *text) { (void)index; (void)text; }

BOOL FNEWGetMessageType(void *license, void *error, int *type, const uint8_t *message, uint32_t size)
{
    (void)license; (void)error; (void)type; (void)message; (void)size;
    return 0;
}

int FNEWGetCapabilityResponseDetails(void *license, void *error, const uint8_t *response, uint32_t size, char *hostId, int *featureCount)
{
    (void)license; (void)error; (void)response; (void)size; (void)hostId;
    *featureCount = 0;
    return ERR_RESPONSE_SERVER_ERROR;
}
