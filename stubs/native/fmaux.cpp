// Stand-in for the native franking-machine proxy/command library (FMAux) and the native std/boost
// string and pointer types that Module1 reaches. There is no franking machine here: a proxy keeps
// the settings it was given and a connected flag, and each command checks that state and the
// files it names before it reports an EFmProxyError.
#include <cstdint>
#include <cstdlib>
#include <cstring>
#include <cstdio>
#include <cstddef>
#include <sys/stat.h>
#include <unistd.h>

#define EXPORT extern "C" __attribute__((visibility("default")))
#pragma pack(push, 4)

// std.basic_string, std.al, std.ao: a 28-byte narrow string; an all-zero one is empty.
struct basic_string { char* data; uint32_t size; uint32_t capacity; uint8_t reserved[12]; };

struct ConnectionInfo {
    int32_t reserved; int32_t serialProtocol; int32_t transportLayer; int32_t frankingMachine;
    basic_string comPort; basic_string ipPort; basic_string ipAddress;
    uint32_t x25ConnectTimeout; uint32_t x25SendTimeout; uint32_t appReceiveTimeout;
};

struct MachineInfo {
    int32_t reserved; basic_string sdid; basic_string psn; int32_t countryCode; basic_string country;
    basic_string fmid; uint32_t swVersion;
    basic_string sdSwStatus; basic_string sdHwStatus; int32_t machineType; bool fmSwActive;
};

struct FMProxy {
    ConnectionInfo info; basic_string portName; bool connected; bool swValid;
    uint32_t time; uint32_t binSize; uint32_t binTime;
};

struct FMProxyPtr { FMProxy* px; void* pn; };                // boost.FMProxyPtr: shared pointer
struct ConnectionInfoPtr { ConnectionInfo* px; void* pn; };  // boost.ConnectionInfoPtr: shared pointer

enum Kind { kDelay = 1, kLoadCliche, kBackup, kWaitForAccessCard, kInvalidateSoftware, kReboot,
            kConnect, kLoadRateTable, kLoadSoftware, kReconnect };
struct FMCommand { int32_t kind; basic_string proxyName; };
struct ValueCommand { FMCommand base; uint32_t value; uint32_t mode; };
struct FileCommand { FMCommand base; basic_string path; };
struct ConnectCommand { FMCommand base; ConnectionInfo* info; };
#pragma pack(pop)

static_assert(sizeof(basic_string) == 28, "std.basic_string is 28 bytes");
static_assert(offsetof(ConnectionInfo, ipAddress) == 72 && sizeof(ConnectionInfo) == 112, "ConnectionInfo");
static_assert(offsetof(MachineInfo, machineType) == 180 && sizeof(MachineInfo) == 188, "MachineInfo");
static_assert(sizeof(FMProxy) <= 160 && sizeof(FileCommand) == 60 && sizeof(ConnectCommand) == 40, "sizes");

enum EFmProxyError { eNoError = 0, eNotConnected, eInvalidParameter, eFileNotFound, eTimeout,
                     eWrongProxy, eBinaryMismatch, eIoError };
enum { eSerial = 0, eTcp = 1 };

static basic_string* assign(basic_string* s, const char* p, uint32_t n) {
    char* d = (char*)malloc(n + 1);
    memcpy(d, p, n);
    d[n] = 0;
    free(s->data);
    s->data = d; s->size = n; s->capacity = n;
    return s;
}
static const char* str(const basic_string* s) { return s->data ? s->data : ""; }

EXPORT basic_string* AssignStringFromString(basic_string* self, const basic_string* other) { return assign(self, str(other), other->size); }
EXPORT basic_string* AssignStringFromChars(basic_string* self, const char* p) { return assign(self, p ? p : "", p ? strlen(p) : 0); }
EXPORT const char* CStr(basic_string* self) { return str(self); }
EXPORT bool IsEmpty(basic_string* self) { return self->size == 0; }

EXPORT ConnectionInfo* ConstructConnectionInfo(ConnectionInfo* self) { memset(self, 0, sizeof *self); return self; }
EXPORT MachineInfo* ConstructMachineInfo(MachineInfo* self) { memset(self, 0, sizeof *self); return self; }
EXPORT bool IsMachineInfoValid(MachineInfo* self) {
    return self->sdid.size > 0 && self->psn.size > 0 && self->countryCode > 0;
}

static void copyInfo(ConnectionInfo* to, const ConnectionInfo* from) {
    ConnectionInfo keep = *to;
    *to = *from;
    to->comPort = keep.comPort; to->ipPort = keep.ipPort; to->ipAddress = keep.ipAddress;
    AssignStringFromString(&to->comPort, &from->comPort);
    AssignStringFromString(&to->ipPort, &from->ipPort);
    AssignStringFromString(&to->ipAddress, &from->ipAddress);
}
static bool reachable(const ConnectionInfo* c) {
    return c->transportLayer == eTcp ? c->ipAddress.size > 0 && c->ipPort.size > 0 : c->comPort.size > 0;
}

EXPORT FMProxyPtr* CreateProxy(FMProxyPtr* self, ConnectionInfo* cInfo, basic_string* comPortName) {
    FMProxy* p = (FMProxy*)calloc(1, sizeof(FMProxy));
    copyInfo(&p->info, cInfo);
    AssignStringFromString(&p->portName, comPortName);
    self->px = p; self->pn = nullptr;
    return self;
}
EXPORT void ProxySetTime(FMProxy* p, uint32_t time) { p->time = time; }
EXPORT void ProxySetBinaryInfo(FMProxy* p, uint32_t binSize, uint32_t binTime) { p->binSize = binSize; p->binTime = binTime; }

static FMCommand* init(void* self, int kind, basic_string* fmProxy) {
    FMCommand* c = (FMCommand*)self;
    memset(&c->proxyName, 0, sizeof c->proxyName);
    c->kind = kind;
    AssignStringFromString(&c->proxyName, fmProxy);
    return c;
}
static void* value(void* self, int kind, basic_string* fmProxy, uint32_t v, uint32_t mode) {
    ValueCommand* c = (ValueCommand*)init(self, kind, fmProxy);
    c->value = v; c->mode = mode;
    return self;
}
static void* file(void* self, int kind, basic_string* fmProxy, basic_string* path) {
    FileCommand* c = (FileCommand*)init(self, kind, fmProxy);
    memset(&c->path, 0, sizeof c->path);
    AssignStringFromString(&c->path, path);
    return self;
}

EXPORT void* ConstructDelayCommand(void* s, basic_string* p, uint32_t time) { return value(s, kDelay, p, time, 0); }
EXPORT void* ConstructLoadClicheCommand(void* s, basic_string* p, basic_string* f) { return file(s, kLoadCliche, p, f); }
EXPORT void* ConstructBackupCommand(void* s, basic_string* p, basic_string* f) { return file(s, kBackup, p, f); }
EXPORT void* ConstructWaitForAccessCardCommand(void* s, basic_string* p, uint32_t timeout, uint32_t mode) { return value(s, kWaitForAccessCard, p, timeout, mode); }
EXPORT void* ConstructInvalidateSoftwareCommand(void* s, basic_string* p) { return init(s, kInvalidateSoftware, p); }
EXPORT void* ConstructRebootCommand(void* s, basic_string* p) { return init(s, kReboot, p); }
EXPORT void* ConstructConnectCommand(void* s, basic_string* p, ConnectionInfoPtr* info) {
    ((ConnectCommand*)init(s, kConnect, p))->info = info->px;
    return s;
}
EXPORT void* ConstructLoadRateTableCommand(void* s, basic_string* p, basic_string* f) { return file(s, kLoadRateTable, p, f); }
EXPORT void* ConstructLoadSoftwareCommand(void* s, basic_string* p, basic_string* f) { return file(s, kLoadSoftware, p, f); }
EXPORT void* ConstructReconnectCommand(void* s, basic_string* p, uint32_t time) { return value(s, kReconnect, p, time, 0); }

static int checkFile(const basic_string* path, struct stat* st) {
    if (path->size == 0) return eInvalidParameter;
    return stat(str(path), st) == 0 && S_ISREG(st->st_mode) ? eNoError : eFileNotFound;
}

EXPORT int ExecuteCommand(FMCommand* c, FMProxyPtr* fmProxyPtr) {
    FMProxy* p = fmProxyPtr->px;
    if (p == nullptr || strcmp(str(&c->proxyName), str(&p->portName)) != 0) return eWrongProxy;
    ValueCommand* v = (ValueCommand*)c;
    FileCommand* f = (FileCommand*)c;
    struct stat st;
    int rc;
    switch (c->kind) {
    case kDelay:
        usleep(v->value * 1000u);
        return eNoError;
    case kConnect: {
        ConnectionInfo* info = ((ConnectCommand*)c)->info;
        if (info == nullptr || !reachable(info)) return eInvalidParameter;
        copyInfo(&p->info, info);
        p->connected = true;
        return eNoError;
    }
    case kReconnect:
        if (!reachable(&p->info)) return eInvalidParameter;
        usleep(v->value * 1000u);
        p->connected = true;
        return eNoError;
    }
    if (!p->connected) return eNotConnected;
    switch (c->kind) {
    case kLoadCliche:
    case kLoadRateTable:
        return checkFile(&f->path, &st);
    case kLoadSoftware:
        if ((rc = checkFile(&f->path, &st)) != eNoError) return rc;
        if (p->binSize != 0 && (uint32_t)st.st_size != p->binSize) return eBinaryMismatch;
        p->swValid = true;
        return eNoError;
    case kBackup: {
        if (f->path.size == 0) return eInvalidParameter;
        FILE* out = fopen(str(&f->path), "w");
        if (out == nullptr) return eIoError;
        fprintf(out, "port=%s\ntime=%u\nbinSize=%u\nbinTime=%u\nswValid=%d\n", str(&p->portName),
                p->time, p->binSize, p->binTime, p->swValid ? 1 : 0);
        fclose(out);
        return eNoError;
    }
    case kWaitForAccessCard:
        if (v->mode > 1) return eInvalidParameter;
        usleep(v->value * 1000u);   // no card reader is attached, so no card ever arrives
        return eTimeout;
    case kInvalidateSoftware:
        p->swValid = false;
        return eNoError;
    case kReboot:
        p->connected = false;
        return eNoError;
    }
    return eInvalidParameter;
}
