/*
 * Stands in for the FlexNet licence client libIxdalinSTFlexClient.so and always refuses:
 * it holds no licence and grants none. init succeeds, get_features answers a valid document
 * with no licences, check_feature answers 0 (not licensed) for every feature, capability
 * generation and processing fail with an error text, shutdown does nothing.
 * No key, setting, file or date changes that.
 *
 * Exports as called by 008 NativeFlexeraServer (cdecl, UTF-8 strings, error text buffers of
 * ERROR_TEXT_SIZE bytes). Return codes: 0 ok, < 0 failure; get_features returns the needed
 * size (> 0) when the buffer is too small.
 */
#include <stdio.h>
#include <string.h>

#define EXPORT __attribute__((visibility("default")))

#define ERROR_TEXT_SIZE 1024
#define FIELD_SIZE 256

static int s_initialized;
static char s_hostId[FIELD_SIZE];
static char s_toolVersion[FIELD_SIZE];

static void set_error(char *errorText, const char *text)
{
    if (errorText != NULL)
    {
        snprintf(errorText, ERROR_TEXT_SIZE, "%s", text);
    }
}

/* copies a value into a JSON string body (quotes, backslashes and control characters escaped) */
static void json_escape(char *out, size_t outSize, const char *in)
{
    size_t n = 0;
    for (; in != NULL && *in != '\0' && n + 7 < outSize; in++)
    {
        unsigned char c = (unsigned char)*in;
        if (c == '"' || c == '\\')
        {
            out[n++] = '\\';
            out[n++] = (char)c;
        }
        else if (c < 0x20)
        {
            n += (size_t)snprintf(out + n, outSize - n, "\\u%04x", c);
        }
        else
        {
            out[n++] = (char)c;
        }
    }
    out[n] = '\0';
}

EXPORT int initIxdalinSTFlexClient(const char *deviceName, const char *storagePath, const char *hostId,
                                   const char *toolVersion, char *errorText)
{
    (void)deviceName;
    (void)storagePath;
    json_escape(s_hostId, sizeof(s_hostId), hostId);
    json_escape(s_toolVersion, sizeof(s_toolVersion), toolVersion);
    s_initialized = 1;
    set_error(errorText, "");
    return 0;
}

EXPORT void shutdownIxdalinSTFlexClient(void)
{
}

EXPORT int get_features(char *buffer, int length, char *errorText)
{
    char document[2 * FIELD_SIZE + 64];
    int needed;

    if (!s_initialized)
    {
        set_error(errorText, "licence client not initialized");
        return -1;
    }
    needed = snprintf(document, sizeof(document), "{\"deviceId\":\"%s\",\"version\":\"%s\",\"licenses\":[]}",
                      s_hostId, s_toolVersion) + 1;
    if (buffer == NULL || length < needed)
    {
        return needed;
    }
    memcpy(buffer, document, (size_t)needed);
    set_error(errorText, "");
    return 0;
}

EXPORT int check_feature(const char *feature, char *errorText)
{
    if (!s_initialized)
    {
        set_error(errorText, "licence client not initialized");
        return -1;
    }
    if (feature == NULL || *feature == '\0')
    {
        set_error(errorText, "no feature name");
        return -1;
    }
    set_error(errorText, "");
    return 0;
}

EXPORT int generate_capability(const char **activationIds, int nrOfActivationIds, const char **vendorData,
                               int nrOfVendorDataEntries, unsigned char *outputBuffer, int outputBufferSize,
                               char *errorText)
{
    (void)activationIds;
    (void)nrOfActivationIds;
    (void)vendorData;
    (void)nrOfVendorDataEntries;
    (void)outputBuffer;
    (void)outputBufferSize;
    set_error(errorText, "no licence server: capability requests are refused");
    return -1;
}

EXPORT int process_capability(const unsigned char *inputBuffer, int inputBufferSize, char *errorText)
{
    (void)inputBuffer;
    (void)inputBufferSize;
    set_error(errorText, "no licence server: capability responses are refused");
    return -1;
}
