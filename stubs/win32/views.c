/* Stands in for the part of Windows behind the shell views RenneBex hosts (ExplorerBrowser, ShellSystemList).
   The views are Windows' own classes, which are not registered here: CoCreateInstance (win32.c) and
   IShellFolder::CreateViewObject for IShellView (win32.c) answer REGDB_E_CLASSNOTREG, as Windows does for a
   class it does not have. What is left is ole32's CreateStreamOnHGlobal: ShellSystemList makes a stream for
   each view to keep its state in (IShellBrowser::GetViewStateStream); only a view reads or writes it, so the
   stream here holds nothing and its methods past IUnknown answer E_NOTIMPL. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include "win32.h"

#define EXPORT __attribute__((visibility("default")))
typedef int32_t HRESULT;
typedef struct { uint32_t a; uint16_t b, c; uint8_t d[8]; } GUID;
typedef struct { void **vt; int ref; } Stream;

static const GUID iids[] = {
	{ 0, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } },   /* IUnknown */
	{ 0x0C, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } },   /* IStream */
	{ 0x0C733A30, 0x2A1C, 0x11CE, { 0xAD, 0xE5, 0x00, 0xAA, 0x00, 0x44, 0x77, 0x3D } } };   /* ISequentialStream */

static uint32_t S_AddRef(Stream *s) { return __atomic_add_fetch(&s->ref, 1, __ATOMIC_SEQ_CST); }

static HRESULT S_QueryInterface(Stream *s, const GUID *riid, void **ppv)
{
	for (int i = 0; i < 3; i++)
		if (!memcmp(riid, &iids[i], sizeof *riid)) { S_AddRef(s); *ppv = s; return 0; }
	*ppv = NULL;
	return (HRESULT)0x80004002;   /* E_NOINTERFACE */
}

static uint32_t S_Release(Stream *s)
{
	int r = __atomic_sub_fetch(&s->ref, 1, __ATOMIC_SEQ_CST);
	if (!r) free(s);
	return r;
}

static void *stream_vt[] = { S_QueryInterface, S_AddRef, S_Release, notimpl, notimpl, notimpl, notimpl,
	notimpl, notimpl, notimpl, notimpl, notimpl, notimpl, notimpl };

/* the block (GlobalAlloc's calloc) is freed at once when the stream is to own it */
EXPORT HRESULT CreateStreamOnHGlobal(void *h, int del, void **ppstm)
{
	Stream *s = calloc(1, sizeof *s);
	if (del) free(h);
	s->vt = stream_vt; s->ref = 1;
	*ppstm = s;
	return 0;
}
