// Stand-in for the native serial/X.25 link library (fpcomm). No serial device is opened: a link
// keeps its port name and flow control, an X.25 link keeps its X25_STATE and channel, and an
// operation that the state does not allow returns an fpcomm exception with a code and a text.
#include <cstdint>
#include <string>

#define EXPORT extern "C" __attribute__((visibility("default")))

namespace fpcomm {
struct Exception {
    uint32_t code; std::string what;
    Exception(uint32_t c, std::string w) : code(c), what(std::move(w)) {}
    virtual ~Exception() {}
};
struct MemoryException : Exception { using Exception::Exception; };
struct SerialLink { std::string port; int flowControl; };
struct X25 { SerialLink* link; int state; int channel; };
}
using namespace fpcomm;

enum { eDisconnected, eSending, eReceiving, eConnected };
enum { ErrNotAllowed = 1, ErrWrongChannel = 2 };
static const char* names[] = { "disconnected", "sending", "receiving", "connected" };

EXPORT void DestroyCommException(Exception* e) { delete e; }
EXPORT const char* CommExceptionWhat(Exception* e) { return e->what.c_str(); }
EXPORT uint32_t CommExceptionCode(Exception* e) { return e->code; }
EXPORT void DestroyMemoryException(MemoryException* e) { delete e; }

EXPORT SerialLink* CreateSerialLink(const char* port, int flowControl) { return new SerialLink{ port ? port : "", flowControl }; }
EXPORT void DestroySerialLink(SerialLink* s) { delete s; }
EXPORT X25* CreateX25(SerialLink* link) { return new X25{ link, eDisconnected, 0 }; }
EXPORT void DestroyX25(X25* x) { delete x; }

static Exception* notAllowed(X25* x, const char* what) {
    return new Exception(ErrNotAllowed, std::string(what) + " not allowed on " + x->link->port + " while " + names[x->state]);
}
static Exception* open(X25* x, int channel, const char* what) {
    if (x->state != eDisconnected) return notAllowed(x, what);
    x->state = eConnected;
    x->channel = channel;
    return nullptr;
}
EXPORT Exception* X25Connect(X25* x, int channel) { return open(x, channel, "connect"); }
EXPORT Exception* X25Accept(X25* x, int channel) { return open(x, channel, "accept"); }
EXPORT Exception* X25Disconnect(X25* x, int channel) {
    if (x->state == eDisconnected) return notAllowed(x, "disconnect");
    if (channel != x->channel) return new Exception(ErrWrongChannel, "channel " + std::to_string(channel) + " is not connected");
    x->state = eDisconnected;
    return nullptr;
}
