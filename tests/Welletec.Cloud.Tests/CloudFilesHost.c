/* A host double of the Cloud Files API (cldapi.dll) for the tests: every function hands its
   arguments, as machine words, to the handler the tests set, which plays the platform's part. */
#include <stdint.h>

typedef intptr_t word;
typedef int32_t (*handler)(int32_t function, word a, word b, word c, word d, word e, word f, word g, word h, word i);

static handler host;

void CloudFilesHostSet(handler h) { host = h; }

#define CLOUD_FILES_FUNCTION(name, id) \
    int32_t name(word a, word b, word c, word d, word e, word f, word g, word h, word i) \
    { return host ? host(id, a, b, c, d, e, f, g, h, i) : (int32_t)0x80004001; }

CLOUD_FILES_FUNCTION(CfConnectSyncRoot, 0)
CLOUD_FILES_FUNCTION(CfDisconnectSyncRoot, 1)
CLOUD_FILES_FUNCTION(CfExecute, 2)
CLOUD_FILES_FUNCTION(CfCreatePlaceholders, 3)
CLOUD_FILES_FUNCTION(CfConvertToPlaceholder, 4)
CLOUD_FILES_FUNCTION(CfSetInSyncState, 5)
CLOUD_FILES_FUNCTION(CfSetPinState, 6)
CLOUD_FILES_FUNCTION(CfHydratePlaceholder, 7)
CLOUD_FILES_FUNCTION(CfDehydratePlaceholder, 8)
CLOUD_FILES_FUNCTION(CfUpdatePlaceholder, 9)
CLOUD_FILES_FUNCTION(CfOpenFileWithOplock, 10)
CLOUD_FILES_FUNCTION(CfCloseHandle, 11)
CLOUD_FILES_FUNCTION(CfReportProviderProgress, 12)

/* shell32's SHGetKnownFolderPath for the tests: answered by the handler the tests set. */
typedef int32_t (*known_folder_handler)(const void *id, uint32_t flags, void *token, void **path);

static known_folder_handler shell;

void ShellHostSet(known_folder_handler h) { shell = h; }

int32_t SHGetKnownFolderPath(const void *id, uint32_t flags, void *token, void **path)
{ return shell ? shell(id, flags, token, path) : (int32_t)0x80004001; }
