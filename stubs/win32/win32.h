/* What win32.c shares with the other files of the Windows stand-in (see win32.c for the ID list format). */
#include <stdint.h>
#include <stddef.h>

enum { K_DESKTOP, K_COMPUTER, K_HOME, K_DRIVE, K_FILE };

/* what an absolute list stands for: the kind of its last item, its file system path (or NULL), its name */
typedef struct { int kind; char *path; const char *name; } Info;

int resolve(const uint8_t *p, Info *in);   /* 0, or -1 for a list that is not well formed; in->path is the caller's */
size_t pidl_size(const uint8_t *p);   /* bytes, with the terminating zero cb */
uint8_t *pidl_add(uint8_t *a, int kind, const char *name);   /* a with one item more, in a new list; frees a */

/* UTF-16 strings (uint16_t); the caller frees what w16 and u8 return */
size_t to16(uint16_t *d, size_t cap, const char *s);   /* into d (cap units, truncating); the units s needs */
uint16_t *w16(const char *s);
char *u8(const uint16_t *w);

void notify_listed(const char *path);   /* a folder listed here is watched by the recursive registrations above it (notify.c) */
void clipboard_set_files(char *const *paths, int n);   /* on the clipboard the callers read (notify.c) */

int32_t notimpl(void);   /* E_NOTIMPL, for the vtable slots an object leaves unwritten */

int32_t shelllink_create(const void *riid, void **ppv);   /* the shell link object (shelllink.c) */
