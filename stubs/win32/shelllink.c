/* Stands in for Windows' shell link object (CLSID_ShellLink), as RenneBex's ShellApi uses it: IShellLinkW
   (GetPath, GetIDList, SetPath) and IPersistFile (Load, Save). A shortcut here is a symbolic link: Load reads
   one (a relative target is taken from the link's folder), Save makes one. CoCreateInstance (win32.c) hands
   the object out; the other methods answer E_NOTIMPL. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include "win32.h"

typedef int32_t HRESULT;
typedef struct { uint32_t a; uint16_t b, c; uint8_t d[8]; } GUID;
typedef struct { void **vt, **pf; int ref; char *target; } Link;   /* vt: IShellLinkW, pf: IPersistFile */

#define E_FAIL ((HRESULT)0x80004005)
#define MSGUID(x) { x, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } }
static const GUID iids[] = { MSGUID(0), MSGUID(0x000214F9), MSGUID(0x0000010B), MSGUID(0x0000010C) };   /* IUnknown, IShellLinkW, IPersistFile, IPersist */

uint8_t *ILCreateFromPathW(const uint16_t *path);

static Link *of(void **pf) { return (Link *)((char *)pf - offsetof(Link, pf)); }
static uint32_t L_AddRef(Link *l) { return __atomic_add_fetch(&l->ref, 1, __ATOMIC_SEQ_CST); }

static uint32_t L_Release(Link *l)
{
	int r = __atomic_sub_fetch(&l->ref, 1, __ATOMIC_SEQ_CST);
	if (!r) { free(l->target); free(l); }
	return r;
}

static HRESULT L_QueryInterface(Link *l, const GUID *riid, void **ppv)
{
	for (int i = 0; i < 4; i++)
		if (!memcmp(riid, &iids[i], sizeof *riid)) {
			*ppv = i < 2 ? (void *)&l->vt : (void *)&l->pf;
			L_AddRef(l);
			return 0;
		}
	*ppv = NULL;
	return (HRESULT)0x80004002;   /* E_NOINTERFACE */
}


static HRESULT L_GetPath(Link *l, uint16_t *buf, int cch, void *fd, uint32_t flags)
{
	if (cch > 0) to16(buf, cch, l->target ? l->target : "");
	return l->target ? 0 : 1;
}

static HRESULT L_GetIDList(Link *l, uint8_t **ppidl)
{
	uint16_t *w = l->target ? w16(l->target) : NULL;
	*ppidl = w ? ILCreateFromPathW(w) : NULL;
	free(w);
	return *ppidl ? 0 : 1;   /* S_FALSE: no list */
}

static HRESULT L_SetPath(Link *l, const uint16_t *path)
{
	free(l->target);
	l->target = u8(path);
	return 0;
}

static HRESULT P_QueryInterface(void **pf, const GUID *riid, void **ppv) { return L_QueryInterface(of(pf), riid, ppv); }
static uint32_t P_AddRef(void **pf) { return L_AddRef(of(pf)); }
static uint32_t P_Release(void **pf) { return L_Release(of(pf)); }

static HRESULT P_Load(void **pf, const uint16_t *name, uint32_t mode)
{
	Link *l = of(pf);
	char *path = u8(name), buf[4096], *slash = strrchr(path, '/');
	ssize_t n = readlink(path, buf, sizeof buf - 1);
	if (n >= 0) {
		buf[n] = 0;
		free(l->target);
		if (buf[0] == '/' || !slash) l->target = strdup(buf);
		else { slash[1] = 0; l->target = malloc(strlen(path) + n + 1); strcat(strcpy(l->target, path), buf); }
	}
	free(path);
	return n < 0 ? E_FAIL : 0;
}

static HRESULT P_Save(void **pf, const uint16_t *name, int remember)
{
	Link *l = of(pf);
	char *path = name ? u8(name) : NULL;
	int r = l->target && path ? symlink(l->target, path) : -1;
	free(path);
	return r ? E_FAIL : 0;
}

static void *link_vtbl[] = { L_QueryInterface, L_AddRef, L_Release, L_GetPath, L_GetIDList, notimpl, notimpl, notimpl,
	notimpl, notimpl, notimpl, notimpl, notimpl, notimpl, notimpl, notimpl, notimpl, notimpl, notimpl, notimpl, L_SetPath };
static void *persist_vtbl[] = { P_QueryInterface, P_AddRef, P_Release, notimpl, notimpl, P_Load, P_Save, notimpl, notimpl };

HRESULT shelllink_create(const void *riid, void **ppv)
{
	Link *l = calloc(1, sizeof *l);
	l->vt = link_vtbl; l->pf = persist_vtbl; l->ref = 1;
	HRESULT hr = L_QueryInterface(l, riid, ppv);
	L_Release(l);
	return hr;
}
