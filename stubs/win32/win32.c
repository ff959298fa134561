/* Stands in for Windows for RenneBex: the shell32, user32, kernel32, ole32, shlwapi, comctl32, gdi32, mpr,
   propsys, uxtheme and msvcrt entry points that src declares through DllImport, and the COM objects they hand
   out (IShellFolder2, IEnumIDList, IContextMenu2, IShellItem2, IImageList). RenneBex.dll.config maps each of
   those dll names to this library for Mono.
   The shell namespace is real here, over the Linux file system: the Desktop (empty ID list) holds "Computer"
   and the user's home folder, Computer holds the drive "/", below it every folder and file. An item ID is one
   SHITEMID per level: cb, a kind byte, the UTF-8 name. Every item has one blank placeholder icon. What only draws
   or shows Windows UI (menus, window messages, drag and drop, shell views) answers empty or failed, as the
   callers handle.
   Strings are UTF-16; what the callers free (ID lists, STRRET strings, BSTRs) comes from malloc, which Mono's
   FreeCoTaskMem/FreeBSTR free. */
#define _GNU_SOURCE
#include <stdint.h>
#include <stdlib.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>
#include <errno.h>
#include <dirent.h>
#include <fcntl.h>
#include <unistd.h>
#include <pwd.h>
#include <time.h>
#include <fenv.h>
#include <ftw.h>
#include <wctype.h>
#include <pthread.h>
#include <spawn.h>
#include <dlfcn.h>
#include <sys/stat.h>
#include <sys/statvfs.h>
#include <sys/wait.h>
#include "win32.h"

#define EXPORT __attribute__((visibility("default")))
typedef int32_t HRESULT;
typedef uint16_t WCHAR;
typedef struct { uint32_t a; uint16_t b, c; uint8_t d[8]; } GUID;
#define S_OK 0
#define S_FALSE 1
#define E_NOTIMPL ((HRESULT)0x80004001)
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define E_INVALIDARG ((HRESULT)0x80070057)
#define HR_WIN32(e) ((HRESULT)(0x80070000u | (e)))
#define MSGUID(x) { x, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } }

enum { SFGAO_CANCOPY = 1, SFGAO_CANMOVE = 2, SFGAO_CANLINK = 4, SFGAO_STORAGE = 8, SFGAO_CANRENAME = 0x10,
	SFGAO_CANDELETE = 0x20, SFGAO_HASPROPSHEET = 0x40, SFGAO_DROPTARGET = 0x100, SFGAO_LINK = 0x10000,
	SFGAO_READONLY = 0x40000, SFGAO_HIDDEN = 0x80000, SFGAO_STREAM = 0x400000, SFGAO_STORAGEANCESTOR = 0x800000,
	SFGAO_FILESYSANCESTOR = 0x10000000, SFGAO_FOLDER = 0x20000000, SFGAO_FILESYSTEM = 0x40000000,
	SFGAO_HASSUBFOLDER = (int)0x80000000 };
enum { SHGDN_INFOLDER = 1, SHGDN_FORADDRESSBAR = 0x4000, SHGDN_FORPARSING = 0x8000 };
enum { SHCONTF_FOLDERS = 0x20, SHCONTF_NONFOLDERS = 0x40, SHCONTF_INCLUDEHIDDEN = 0x80 };
enum { VT_EMPTY = 0, VT_I2 = 2, VT_I4 = 3, VT_R4 = 4, VT_R8 = 5, VT_DATE = 7, VT_BSTR = 8, VT_BOOL = 11, VT_I1 = 16,
	VT_UI1, VT_UI2, VT_UI4, VT_I8, VT_UI8, VT_INT, VT_UINT, VT_LPWSTR = 31, VT_FILETIME = 64 };

static const char COMPUTER_PARSE[] = "::{20D04FE0-3AEA-1069-A2D8-08002B30309D}";
static const char DESKTOP_PARSE[] = "::{00021400-0000-0000-C000-000000000046}";

/* ---- strings ---- */

static const WCHAR nul = 0;

static size_t wlen(const WCHAR *w) { size_t n = 0; while (w && w[n]) n++; return n; }

/* UTF-8 to UTF-16 into d (cap units, NUL included, truncating); returns the units the whole string needs */
size_t to16(WCHAR *d, size_t cap, const char *s)
{
	const unsigned char *p = (const unsigned char *)s;
	size_t n = 0;
	while (*p) {
		uint32_t c = *p++;
		int extra = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
		if (extra)
			for (c &= 0x3F >> extra; extra-- && (*p & 0xC0) == 0x80; )
				c = c << 6 | (*p++ & 0x3F);
		if (c >= 0x10000) {
			c -= 0x10000;
			if (n + 1 < cap) d[n] = 0xD800 | c >> 10;
			n++;
			c = 0xDC00 | (c & 0x3FF);
		}
		if (n + 1 < cap) d[n] = c;
		n++;
	}
	if (cap) d[n < cap ? n : cap - 1] = 0;
	return n;
}

WCHAR *w16(const char *s)
{
	size_t n = to16(NULL, 0, s);
	WCHAR *w = malloc((n + 1) * 2);
	to16(w, n + 1, s);
	return w;
}

char *u8(const WCHAR *w)
{
	size_t n = wlen(w);
	char *s = malloc(n * 3 + 1), *o = s;
	for (size_t i = 0; i < n; i++) {
		uint32_t c = w[i];
		if (c >= 0xD800 && c < 0xDC00 && w[i + 1] >= 0xDC00 && w[i + 1] < 0xE000)
			c = 0x10000 + ((c - 0xD800) << 10) + (w[++i] - 0xDC00);
		if (c < 0x80) *o++ = c;
		else if (c < 0x800) { *o++ = 0xC0 | c >> 6; *o++ = 0x80 | (c & 0x3F); }
		else if (c < 0x10000) { *o++ = 0xE0 | c >> 12; *o++ = 0x80 | (c >> 6 & 0x3F); *o++ = 0x80 | (c & 0x3F); }
		else { *o++ = 0xF0 | c >> 18; *o++ = 0x80 | (c >> 12 & 0x3F); *o++ = 0x80 | (c >> 6 & 0x3F); *o++ = 0x80 | (c & 0x3F); }
	}
	*o = 0;
	return s;
}

/* a BSTR as Mono frees it: 4-byte byte count, UTF-16, pointer to the characters */
static WCHAR *bstr(const char *s)
{
	size_t n = to16(NULL, 0, s);
	uint32_t *p = malloc(4 + (n + 1) * 2);
	*p = n * 2;
	to16((WCHAR *)(p + 1), n + 1, s);
	return (WCHAR *)(p + 1);
}

static int lower(int c) { return c < 128 ? (c >= 'A' && c <= 'Z' ? c + 32 : c) : (int)towlower(c); }

/* wildcard match (* and ?), ignoring case */
static int wmatch(const WCHAR *p, const WCHAR *pe, const WCHAR *s)
{
	const WCHAR *star = NULL, *ss = NULL;
	while (*s) {
		if (p < pe && (*p == '?' || lower(*p) == lower(*s))) { p++; s++; }
		else if (p < pe && *p == '*') { star = ++p; ss = s; }
		else if (star) { p = star; s = ++ss; }
		else return 0;
	}
	while (p < pe && *p == '*') p++;
	return p == pe;
}

static int spec_match(const WCHAR *name, const WCHAR *spec)
{
	while (*spec) {
		while (*spec == ' ') spec++;
		const WCHAR *e = spec;
		while (*e && *e != ';') e++;
		if ((e - spec == 3 && spec[0] == '*' && spec[1] == '.' && spec[2] == '*') || (e > spec && wmatch(spec, e, name)))
			return 1;
		spec = *e ? e + 1 : e;
	}
	return 0;
}

static int logical_cmp(const WCHAR *a, const WCHAR *b)
{
	while (*a && *b) {
		if (*a >= '0' && *a <= '9' && *b >= '0' && *b <= '9') {
			while (*a == '0') a++;
			while (*b == '0') b++;
			size_t la = 0, lb = 0;
			while (a[la] >= '0' && a[la] <= '9') la++;
			while (b[lb] >= '0' && b[lb] <= '9') lb++;
			if (la != lb) return la < lb ? -1 : 1;
			for (size_t i = 0; i < la; i++)
				if (a[i] != b[i]) return a[i] < b[i] ? -1 : 1;
			a += la; b += lb;
			continue;
		}
		int ca = lower(*a++), cb = lower(*b++);
		if (ca != cb) return ca < cb ? -1 : 1;
	}
	return *a ? 1 : *b ? -1 : 0;
}

static int logical_cmp8(const char *a, const char *b)
{
	WCHAR *wa = w16(a), *wb = w16(b);
	int r = logical_cmp(wa, wb);
	free(wa); free(wb);
	return r;
}

static int win32err(int e)
{
	switch (e) {
	case ENOENT: return 2;
	case EACCES: case EPERM: return 5;
	case EEXIST: return 183;
	case ENOTEMPTY: return 145;
	case ENOSPC: return 112;
	case ENAMETOOLONG: return 206;
	case ENOTDIR: return 267;
	case EXDEV: return 17;
	case EROFS: return 19;
	case EBUSY: return 32;
	case EINVAL: return 87;
	default: return 31;
	}
}

static char *join(const char *dir, const char *name)
{
	char *p;
	if (asprintf(&p, "%s%s%s", dir, dir[0] && dir[strlen(dir) - 1] == '/' ? "" : "/", name) < 0) return NULL;
	return p;
}

static const char *base(const char *path)
{
	const char *s = strrchr(path, '/');
	return s && s[1] ? s + 1 : path;
}

static const char *home(void)
{
	const char *h = getenv("HOME");
	struct passwd *pw;
	return h && *h ? h : (pw = getpwuid(getuid())) ? pw->pw_dir : "/";
}

/* ---- item ID lists ---- */

static unsigned cb(const uint8_t *p) { return p ? p[0] | p[1] << 8 : 0; }
static const uint8_t *next(const uint8_t *p) { return cb(p) ? p + cb(p) : NULL; }

size_t pidl_size(const uint8_t *p)
{
	size_t n = 0;
	if (!p) return 0;
	while (cb(p + n)) n += cb(p + n);
	return n + 2;
}

static uint8_t *pidl_item(int kind, const char *name)
{
	size_t l = strlen(name), n = 3 + l + 1;
	uint8_t *p = malloc(n + 2);
	p[0] = n; p[1] = n >> 8; p[2] = kind;
	memcpy(p + 3, name, l + 1);
	p[n] = p[n + 1] = 0;
	return p;
}

/* a + b in a new list; a NULL side counts as empty */
static uint8_t *pidl_cat(const uint8_t *a, const uint8_t *b)
{
	size_t la = a ? pidl_size(a) - 2 : 0, lb = b ? pidl_size(b) : 2;
	uint8_t *p = malloc(la + lb);
	if (la) memcpy(p, a, la);
	if (b) memcpy(p + la, b, lb);
	else p[la] = p[la + 1] = 0;
	return p;
}

uint8_t *pidl_add(uint8_t *a, int kind, const char *name)
{
	uint8_t *i = pidl_item(kind, name), *r = pidl_cat(a, i);
	free(a); free(i);
	return r;
}

int resolve(const uint8_t *p, Info *in)
{
	in->kind = K_DESKTOP; in->path = NULL; in->name = "Desktop";
	for (; cb(p); p = next(p)) {
		if (cb(p) < 4 || p[cb(p) - 1]) goto bad;
		int k = p[2];
		const char *name = (const char *)p + 3;
		if (k == K_COMPUTER && in->kind == K_DESKTOP) in->name = "Computer";
		else if (k == K_HOME && in->kind == K_DESKTOP) { in->path = strdup(name); in->name = base(in->path); }
		else if (k == K_DRIVE && in->kind == K_COMPUTER) { in->path = strdup("/"); in->name = "/"; }
		else if (k == K_FILE && in->path) {
			char *j = join(in->path, name);
			free(in->path);
			in->path = j;
			in->name = name;
		}
		else goto bad;
		in->kind = k;
	}
	return 0;
bad:
	free(in->path);
	in->path = NULL;
	return -1;
}

/* ---- COM objects: a vtable of plain functions, a reference count, the IIDs answered ---- */

typedef struct Obj { void **vt; int ref; void (*fin)(struct Obj *); const GUID *const *iids; } Obj;

static const GUID IID_IUnknown = MSGUID(0), IID_IShellFolder = MSGUID(0x000214E6), IID_IEnumIDList = MSGUID(0x000214F2),
	IID_IContextMenu = MSGUID(0x000214E4), IID_IContextMenu2 = MSGUID(0x000214F4),
	IID_IShellFolder2 = { 0x93F2F68C, 0x1D1B, 0x11D3, { 0xA3, 0x0E, 0x00, 0xC0, 0x4F, 0x79, 0xAB, 0xD1 } },
	IID_IShellItem = { 0x43826D1E, 0xE718, 0x42EE, { 0xBC, 0x55, 0xA1, 0xE2, 0x61, 0xC3, 0x7B, 0xFE } },
	IID_IShellItem2 = { 0x7E9FB0D3, 0x919F, 0x4307, { 0xAB, 0x2E, 0x9B, 0x18, 0x60, 0x31, 0x0C, 0x93 } },
	IID_IImageList = { 0x46EB5926, 0x582E, 0x4017, { 0x9F, 0xDF, 0xE8, 0x99, 0x8D, 0xAA, 0x09, 0x50 } },
	FMTID_Storage = { 0xB725F130, 0x47EF, 0x101A, { 0xA5, 0xF1, 0x02, 0x60, 0x8C, 0x9E, 0xEB, 0xAC } };

static int is(const GUID *a, const GUID *b) { return a && !memcmp(a, b, sizeof *a); }

static HRESULT qi(Obj *o, const GUID *riid, void **ppv)
{
	for (const GUID *const *g = o->iids; *g; g++)
		if (is(riid, *g)) {
			__atomic_add_fetch(&o->ref, 1, __ATOMIC_SEQ_CST);
			*ppv = o;
			return S_OK;
		}
	*ppv = NULL;
	return E_NOINTERFACE;
}

static uint32_t addref(Obj *o) { return __atomic_add_fetch(&o->ref, 1, __ATOMIC_SEQ_CST); }

static uint32_t release(Obj *o)
{
	int r = __atomic_sub_fetch(&o->ref, 1, __ATOMIC_SEQ_CST);
	if (r == 0 && o->fin) o->fin(o);
	return r;
}

HRESULT notimpl(void) { return E_NOTIMPL; }

static Obj *obj_new(size_t size, void **vt, void (*fin)(Obj *), const GUID *const *iids)
{
	Obj *o = calloc(1, size);
	o->vt = vt; o->ref = 1; o->fin = fin; o->iids = iids;
	return o;
}

/* ---- what the shell tells about an item ---- */

static int has_subdir(const char *path)
{
	DIR *d = opendir(path);
	struct dirent *e;
	struct stat st;
	int found = 0;
	while (d && !found && (e = readdir(d))) {
		if (!strcmp(e->d_name, ".") || !strcmp(e->d_name, "..")) continue;
		if (e->d_type == DT_DIR) found = 1;
		else if (e->d_type == DT_LNK || e->d_type == DT_UNKNOWN) {
			char *p = join(path, e->d_name);
			found = !stat(p, &st) && S_ISDIR(st.st_mode);
			free(p);
		}
	}
	if (d) closedir(d);
	return found;
}

static int is_dir(const char *path) { struct stat st; return path && !stat(path, &st) && S_ISDIR(st.st_mode); }

/* SFGAO flags of an item (only asks for subfolders when mask wants them); fails when the file is gone, except
   that its ID still says SFGAO_FILESYSTEM (so the path of a deleted item can be had, for notify.c) */
static HRESULT attributes(const Info *in, uint32_t mask, uint32_t *out)
{
	struct stat ls, st;
	uint32_t a;
	if (!in->path) {
		*out = in->kind == K_DESKTOP || in->kind == K_COMPUTER ? SFGAO_FOLDER | SFGAO_FILESYSANCESTOR | SFGAO_HASSUBFOLDER
			| SFGAO_STORAGEANCESTOR | SFGAO_HASPROPSHEET : 0;
		return S_OK;
	}
	if (lstat(in->path, &ls))
		return errno == ENOENT && in->kind == K_FILE && !(mask & ~SFGAO_FILESYSTEM) ? (*out = SFGAO_FILESYSTEM, S_OK) : HR_WIN32(win32err(errno));
	if (stat(in->path, &st)) st = ls;
	a = SFGAO_FILESYSTEM | SFGAO_CANCOPY | SFGAO_CANLINK | SFGAO_HASPROPSHEET;
	if (S_ISDIR(st.st_mode)) {
		a |= SFGAO_FOLDER | SFGAO_FILESYSANCESTOR | SFGAO_STORAGE | SFGAO_STORAGEANCESTOR | SFGAO_DROPTARGET;
		if ((mask & SFGAO_HASSUBFOLDER) && has_subdir(in->path)) a |= SFGAO_HASSUBFOLDER;
	} else
		a |= SFGAO_STREAM;
	if (S_ISLNK(ls.st_mode)) a |= SFGAO_LINK;
	if (!(st.st_mode & 0222)) a |= SFGAO_READONLY;
	if (in->kind == K_FILE) {
		char *parent = strndup(in->path, base(in->path) - in->path);
		if (in->name[0] == '.') a |= SFGAO_HIDDEN;
		if (!access(parent, W_OK)) a |= SFGAO_CANRENAME | SFGAO_CANDELETE | SFGAO_CANMOVE;
		free(parent);
	}
	*out = a;
	return S_OK;
}

static void type_name(const Info *in, int dir, char *buf, size_t n)
{
	const char *dot = in->kind == K_FILE && !dir ? strrchr(in->name, '.') : NULL;
	if (in->kind == K_DESKTOP || in->kind == K_COMPUTER) snprintf(buf, n, "System Folder");
	else if (in->kind == K_DRIVE) snprintf(buf, n, "Local Disk");
	else if (dir) snprintf(buf, n, "File folder");
	else if (dot && dot[1]) {
		int l = snprintf(buf, n, "%s File", dot + 1);
		for (int i = 0; i < l - 5 && i < (int)n; i++) buf[i] = buf[i] >= 'a' && buf[i] <= 'z' ? buf[i] - 32 : buf[i];
	} else snprintf(buf, n, "File");
}

/* the name GetDisplayNameOf gives for the SHGDN flags */
static char *display_name(const Info *in, int flags)
{
	if ((flags & SHGDN_FORPARSING) && !(flags & SHGDN_FORADDRESSBAR && !in->path)) {
		if (in->kind == K_DESKTOP) return strdup(DESKTOP_PARSE);
		if (in->kind == K_COMPUTER) return strdup(COMPUTER_PARSE);
		if (!(flags & SHGDN_INFOLDER)) return strdup(in->path);
	}
	return strdup(in->name);
}

static void *strret(void *out, const char *s)   /* STRRET_WSTR */
{
	memset(out, 0, 272);
	*(WCHAR **)((char *)out + 8) = w16(s);
	return out;
}

/* ---- parsing display names ---- */

/* adds the '/'-separated parts of rel below list p (whose path is dir); the item must exist */
static uint8_t *parse_rel(uint8_t *p, const char *dir, const char *rel, HRESULT *hr)
{
	char *copy = strdup(rel), *parts[512], *save = NULL, *full;
	int n = 0;
	struct stat st;
	for (char *t = strtok_r(copy, "/", &save); t && n < 512; t = strtok_r(NULL, "/", &save))
		if (!strcmp(t, "..")) { if (n) n--; }
		else if (strcmp(t, ".")) parts[n++] = t;
	full = strdup(dir);
	for (int i = 0; i < n; i++) {
		char *j = join(full, parts[i]);
		free(full);
		full = j;
	}
	if (lstat(full, &st)) {
		*hr = HR_WIN32(win32err(errno));
		free(p);
		p = NULL;
	} else
		for (int i = 0; i < n; i++) p = pidl_add(p, K_FILE, parts[i]);
	free(copy); free(full);
	return p;
}

/* a display name parsed in the folder whose list is base: the list relative to it, or NULL */
static uint8_t *parse(const Info *base, const char *s, HRESULT *hr)
{
	uint8_t *p = pidl_cat(NULL, NULL);
	*hr = S_OK;
	if (base->kind == K_DESKTOP && !strcasecmp(s, COMPUTER_PARSE)) return pidl_add(p, K_COMPUTER, "");
	if (base->kind == K_DESKTOP && !strcasecmp(s, DESKTOP_PARSE)) return p;
	if (base->kind == K_DESKTOP && s[0] == '/') p = pidl_add(p, K_COMPUTER, "");
	if ((base->kind == K_DESKTOP || base->kind == K_COMPUTER) && s[0] == '/')
		return parse_rel(pidl_add(p, K_DRIVE, "/"), "/", s, hr);
	if (base->path && s[0] && s[0] != '/')
		return parse_rel(p, base->path, s, hr);
	free(p);
	*hr = E_INVALIDARG;
	return NULL;
}

/* ---- IShellFolder2 ---- */

typedef struct { Obj o; uint8_t *pidl; Info in; } Folder;
typedef struct { Obj o; int n, i; uint8_t **items; } Enum;
typedef struct { Obj o; char *dir; int n; Info *items; } Menu;
typedef struct { Obj o; uint8_t *pidl; } Item;
typedef struct { uint16_t vt, r1, r2, r3; union { int64_t ll; uint64_t ull; double d; void *p; int32_t l; int16_t i; } u; void *rec; } VARIANT;
typedef struct { GUID fmtid; uint32_t pid; } SCID;
typedef struct { int fmt, cxChar; uint8_t str[272]; } SHELLDETAILS;

static void **folder_vt, **enum_vt, **menu_vt, **item_vt;
static const GUID *const folder_iids[] = { &IID_IUnknown, &IID_IShellFolder, &IID_IShellFolder2, NULL };
static const GUID *const enum_iids[] = { &IID_IUnknown, &IID_IEnumIDList, NULL };
static const GUID *const menu_iids[] = { &IID_IUnknown, &IID_IContextMenu, &IID_IContextMenu2, NULL };
static const GUID *const item_iids[] = { &IID_IUnknown, &IID_IShellItem, &IID_IShellItem2, NULL };
static uint8_t empty_pidl[2];
static Folder desktop;

static void folder_fin(Obj *o) { Folder *f = (Folder *)o; free(f->pidl); free(f->in.path); free(f); }

static Folder *folder_new(uint8_t *abs)   /* takes abs */
{
	Folder *f = (Folder *)obj_new(sizeof *f, folder_vt, folder_fin, folder_iids);
	f->pidl = abs;
	resolve(abs, &f->in);
	return f;
}

/* the item a list relative to the folder stands for; its path is the caller's to free */
static int child(Folder *f, const uint8_t *rel, Info *in)
{
	if (!cb(rel)) {   /* the folder itself */
		*in = f->in;
		in->path = f->in.path ? strdup(f->in.path) : NULL;
		if (in->kind == K_HOME) in->name = base(in->path);
		return 0;
	}
	uint8_t *abs = pidl_cat(f->pidl, rel);
	int r = resolve(abs, in);
	if (!r && in->kind == K_FILE) {   /* the name pointed into abs: point at the caller's list instead */
		const uint8_t *last = rel;
		while (cb(next(last))) last = next(last);
		in->name = (const char *)last + 3;
	}
	free(abs);
	return r;
}

static HRESULT F_ParseDisplayName(Folder *f, void *hwnd, void *pbc, const WCHAR *name, uint32_t *eaten, uint8_t **ppidl, uint32_t *attr)
{
	HRESULT hr;
	char *s = u8(name);
	uint8_t *p = parse(&f->in, s, &hr);
	free(s);
	*ppidl = p;
	if (eaten) *eaten = wlen(name);
	if (p && attr && *attr) {
		Info in;
		uint32_t a = 0;
		child(f, p, &in);
		attributes(&in, *attr, &a);
		*attr &= a;
		free(in.path);
	}
	return hr;
}

static int cmp_sort(const void *a, const void *b)
{
	const char *x = (const char *)*(uint8_t *const *)a + 3, *y = (const char *)*(uint8_t *const *)b + 3;
	int r = logical_cmp8(x, y);
	return r ? r : strcmp(x, y);
}

static void enum_fin(Obj *o)
{
	Enum *e = (Enum *)o;
	for (int i = 0; i < e->n; i++) free(e->items[i]);
	free(e->items); free(e);
}

static void enum_add(Enum *e, uint8_t *item)
{
	e->items = realloc(e->items, (e->n + 1) * sizeof *e->items);
	e->items[e->n++] = item;
}

static HRESULT F_EnumObjects(Folder *f, void *hwnd, uint32_t flags, Enum **ppenum)
{
	Enum *e;
	*ppenum = NULL;
	if (f->in.path) {
		DIR *d = opendir(f->in.path);
		struct dirent *de;
		if (!d) return HR_WIN32(win32err(errno));
		e = (Enum *)obj_new(sizeof *e, enum_vt, enum_fin, enum_iids);
		while ((de = readdir(d))) {
			if (!strcmp(de->d_name, ".") || !strcmp(de->d_name, "..")) continue;
			if (de->d_name[0] == '.' && !(flags & SHCONTF_INCLUDEHIDDEN)) continue;
			char *p = join(f->in.path, de->d_name);
			int dir = is_dir(p);
			free(p);
			if (flags & (dir ? SHCONTF_FOLDERS : SHCONTF_NONFOLDERS))
				enum_add(e, pidl_item(K_FILE, de->d_name));
		}
		closedir(d);
		notify_listed(f->in.path);
		qsort(e->items, e->n, sizeof *e->items, cmp_sort);
	} else {
		e = (Enum *)obj_new(sizeof *e, enum_vt, enum_fin, enum_iids);
		if ((flags & SHCONTF_FOLDERS) && f->in.kind == K_DESKTOP) {
			enum_add(e, pidl_item(K_HOME, home()));
			enum_add(e, pidl_item(K_COMPUTER, ""));
		}
		if ((flags & SHCONTF_FOLDERS) && f->in.kind == K_COMPUTER) enum_add(e, pidl_item(K_DRIVE, "/"));
	}
	*ppenum = e;
	return S_OK;
}

static HRESULT F_BindToObject(Folder *f, const uint8_t *pidl, void *pbc, const GUID *riid, void **ppv)
{
	Info in;
	*ppv = NULL;
	if (!cb(pidl)) return E_INVALIDARG;
	if (!is(riid, &IID_IShellFolder) && !is(riid, &IID_IShellFolder2) && !is(riid, &IID_IUnknown)) return E_NOINTERFACE;
	if (child(f, pidl, &in)) return E_INVALIDARG;
	struct stat st;
	int err = !in.path ? 0 : stat(in.path, &st) ? win32err(errno) : S_ISDIR(st.st_mode) ? 0 : 267;
	free(in.path);
	if (err) return HR_WIN32(err);
	*ppv = folder_new(pidl_cat(f->pidl, pidl));
	return S_OK;
}

/* one level: kinds first (home before Computer), then folders before files, then the column, then the name */
static int cmp_item(const char *dir, const uint8_t *a, const uint8_t *b, int col)
{
	const char *na = (const char *)a + 3, *nb = (const char *)b + 3;
	struct stat sa, sb;
	int r;
	if (a[2] != b[2]) return a[2] == K_HOME ? -1 : b[2] == K_HOME ? 1 : a[2] < b[2] ? -1 : 1;
	if (!strcmp(na, nb)) return 0;
	if (dir && a[2] == K_FILE) {
		char *pa = join(dir, na), *pb = join(dir, nb);
		int oa = stat(pa, &sa), ob = stat(pb, &sb);
		free(pa); free(pb);
		if (!oa && !ob) {
			if (S_ISDIR(sa.st_mode) != S_ISDIR(sb.st_mode)) return S_ISDIR(sa.st_mode) ? -1 : 1;
			if (col == 1 && sa.st_size != sb.st_size) return sa.st_size < sb.st_size ? -1 : 1;
			if (col == 3 && sa.st_mtime != sb.st_mtime) return sa.st_mtime < sb.st_mtime ? -1 : 1;
		}
		if (col == 2 && !S_ISDIR(sa.st_mode)) {
			const char *xa = strrchr(na, '.'), *xb = strrchr(nb, '.');
			if ((r = strcasecmp(xa ? xa : "", xb ? xb : ""))) return r < 0 ? -1 : 1;
		}
	}
	r = logical_cmp8(na, nb);
	return r ? r : strcmp(na, nb) < 0 ? -1 : 1;
}

static HRESULT F_CompareIDs(Folder *f, int lparam, const uint8_t *a, const uint8_t *b)
{
	char *dir = f->in.path ? strdup(f->in.path) : NULL;
	int r = 0;
	for (; !r; a = next(a), b = next(b)) {
		if (!cb(a) || !cb(b)) { r = cb(a) ? 1 : cb(b) ? -1 : 0; break; }
		r = cmp_item(dir, a, b, !cb(next(a)) && !cb(next(b)) ? lparam & 0xFFFF : 0);
		if (a[2] == K_HOME || a[2] == K_DRIVE) { free(dir); dir = strdup(a[2] == K_HOME ? (const char *)a + 3 : "/"); }
		else if (dir) { char *j = join(dir, (const char *)a + 3); free(dir); dir = j; }
	}
	free(dir);
	return (uint16_t)r;
}

/* the shell view is Windows' own class, not registered here (views.c) */
static HRESULT F_CreateViewObject(Folder *f, void *hwnd, const GUID *riid, void **ppv)
{
	static const GUID IID_IShellView = MSGUID(0x000214E3);
	*ppv = NULL;
	return is(riid, &IID_IShellView) ? (HRESULT)0x80040154 : E_NOINTERFACE;   /* REGDB_E_CLASSNOTREG */
}

static HRESULT F_GetAttributesOf(Folder *f, uint32_t cidl, const uint8_t **apidl, uint32_t *inout)
{
	uint32_t all = ~0u;
	for (uint32_t i = 0; i < (cidl ? cidl : 1); i++) {
		Info in;
		uint32_t a;
		HRESULT hr;
		if (cidl ? child(f, apidl[i], &in) : resolve(f->pidl, &in)) return E_INVALIDARG;
		hr = attributes(&in, *inout, &a);
		free(in.path);
		if (hr) return hr;
		all &= a;
	}
	*inout &= all;
	return S_OK;
}

static void menu_fin(Obj *o)
{
	Menu *m = (Menu *)o;
	for (int i = 0; i < m->n; i++) free(m->items[i].path);
	free(m->items); free(m->dir); free(m);
}

static HRESULT F_GetUIObjectOf(Folder *f, void *hwnd, uint32_t cidl, const uint8_t **apidl, const GUID *riid, uint32_t res, void **ppv)
{
	*ppv = NULL;
	if (!is(riid, &IID_IContextMenu) && !is(riid, &IID_IContextMenu2)) return E_NOINTERFACE;
	Menu *m = (Menu *)obj_new(sizeof *m, menu_vt, menu_fin, menu_iids);
	m->dir = f->in.path ? strdup(f->in.path) : NULL;
	m->items = calloc(cidl + 1, sizeof *m->items);
	for (; m->n < (int)cidl; m->n++)
		if (child(f, apidl[m->n], &m->items[m->n])) { menu_fin(&m->o); return E_INVALIDARG; }
	*ppv = m;
	return S_OK;
}

static HRESULT F_GetDisplayNameOf(Folder *f, const uint8_t *pidl, int flags, void *out)
{
	Info in;
	if (child(f, pidl, &in)) return E_INVALIDARG;
	char *s = display_name(&in, flags);
	strret(out, s);
	free(s); free(in.path);
	return S_OK;
}

static HRESULT F_SetNameOf(Folder *f, void *hwnd, const uint8_t *pidl, const WCHAR *name, int flags, uint8_t **out)
{
	Info in;
	struct stat a, b;
	HRESULT hr = S_OK;
	if (out) *out = NULL;
	if (child(f, pidl, &in)) return E_INVALIDARG;
	char *s = u8(name), *dir = in.path ? strndup(in.path, base(in.path) - in.path) : NULL, *to = dir ? join(dir, s) : NULL;
	if (in.kind != K_FILE || !*s || strchr(s, '/') || !strcmp(s, ".") || !strcmp(s, ".."))
		hr = in.kind != K_FILE ? HR_WIN32(5) : E_INVALIDARG;
	else if (!lstat(to, &b) && (lstat(in.path, &a) || a.st_ino != b.st_ino || a.st_dev != b.st_dev))
		hr = HR_WIN32(183);
	else if (rename(in.path, to))
		hr = HR_WIN32(win32err(errno));
	else if (out) {
		size_t keep = 0;
		for (const uint8_t *p = pidl; cb(next(p)); p = next(p)) keep += cb(p);
		uint8_t *head = malloc(keep + 2);
		memcpy(head, pidl, keep);
		head[keep] = head[keep + 1] = 0;
		*out = pidl_add(head, K_FILE, s);
	}
	free(s); free(dir); free(to); free(in.path);
	return hr;
}

static const char *const column_names[] = { "Name", "Size", "Type", "Date modified" };
static const uint32_t column_pids[] = { 10, 12, 4, 14 };

static HRESULT F_GetDefaultColumnState(Folder *f, int col, uint32_t *state)
{
	static const uint32_t states[] = { 0x11, 0x12, 0x11, 0x13 };   /* SHCOLSTATE_TYPE_STR/INT/DATE | ONBYDEFAULT */
	if (col < 0 || col > 3) return E_INVALIDARG;
	*state = states[col];
	return S_OK;
}

static HRESULT F_MapColumnToSCID(Folder *f, int col, SCID *scid)
{
	if (col < 0 || col > 3) return E_INVALIDARG;
	scid->fmtid = FMTID_Storage;
	scid->pid = column_pids[col];
	return S_OK;
}

/* the value of column col (0 name, 1 size, 2 type, 3 date modified) for an item */
typedef struct { int has; char text[320]; uint64_t size; time_t mtime; } Value;

static void value(const Info *in, int col, Value *v)
{
	struct stat st;
	int ok = in->path && !stat(in->path, &st), dir = ok ? S_ISDIR(st.st_mode) : !in->path;
	v->has = 1;
	v->text[0] = 0;
	if (col == 0) snprintf(v->text, sizeof v->text, "%s", in->name);
	else if (col == 2) type_name(in, dir, v->text, sizeof v->text);
	else if (col == 1 && ok && !dir) v->size = st.st_size;
	else if (col == 3 && ok && in->kind == K_FILE) {
		struct tm tm;
		v->mtime = st.st_mtime;
		strftime(v->text, sizeof v->text, "%Y-%m-%d %H:%M", localtime_r(&st.st_mtime, &tm));
	} else v->has = 0;
}

EXPORT WCHAR *StrFormatKBSizeW(int64_t n, WCHAR *buf, uint32_t cch);

static HRESULT F_GetDetailsOf(Folder *f, const uint8_t *pidl, int col, SHELLDETAILS *sd)
{
	static const int widths[] = { 20, 10, 20, 20 };
	Info in;
	Value v;
	if (col < 0 || col > 3) return E_INVALIDARG;
	sd->fmt = col == 1;   /* LVCFMT_RIGHT for the size */
	sd->cxChar = widths[col];
	if (!pidl) { strret(sd->str, column_names[col]); return S_OK; }
	if (child(f, pidl, &in)) return E_INVALIDARG;
	value(&in, col, &v);
	if (col == 1 && v.has) {
		WCHAR w[64];
		char *s = u8(StrFormatKBSizeW(v.size, w, 64));
		strcpy(v.text, s);
		free(s);
	}
	strret(sd->str, v.text);
	free(in.path);
	return S_OK;
}

static double oadate(time_t t) { return t / 86400.0 + 25569.0; }   /* days since 1899-12-30, UTC */

static HRESULT F_GetDetailsEx(Folder *f, const uint8_t *pidl, const SCID *scid, VARIANT *var)
{
	Info in;
	Value v;
	int col = -1;
	memset(var, 0, sizeof *var);
	for (int i = 0; i < 4; i++)
		if (is(&scid->fmtid, &FMTID_Storage) && scid->pid == column_pids[i]) col = i;
	if (col < 0) return E_INVALIDARG;
	if (child(f, pidl, &in)) return E_INVALIDARG;
	value(&in, col, &v);
	free(in.path);
	if (!v.has) return S_OK;
	if (col == 0 || col == 2) { var->vt = VT_BSTR; var->u.p = bstr(v.text); }
	else if (col == 1) { var->vt = VT_UI8; var->u.ull = v.size; }
	else { var->vt = VT_DATE; var->u.d = oadate(v.mtime); }
	return S_OK;
}

static void *folder_vtbl[] = { qi, addref, release, F_ParseDisplayName, F_EnumObjects, F_BindToObject, notimpl,
	F_CompareIDs, F_CreateViewObject, F_GetAttributesOf, F_GetUIObjectOf, F_GetDisplayNameOf, F_SetNameOf,
	notimpl, notimpl, notimpl, F_GetDefaultColumnState, F_GetDetailsEx, F_GetDetailsOf, F_MapColumnToSCID };

/* ---- IEnumIDList ---- */

static HRESULT E_Next(Enum *e, uint32_t celt, uint8_t **rgelt, uint32_t *fetched)
{
	uint32_t k = 0;
	while (k < celt && e->i < e->n) rgelt[k++] = pidl_cat(e->items[e->i++], NULL);
	if (fetched) *fetched = k;
	return k == celt ? S_OK : S_FALSE;
}

static HRESULT E_Skip(Enum *e, uint32_t celt)
{
	uint32_t k = (uint32_t)(e->n - e->i) < celt ? (uint32_t)(e->n - e->i) : celt;
	e->i += k;
	return k == celt ? S_OK : S_FALSE;
}

static HRESULT E_Reset(Enum *e) { e->i = 0; return S_OK; }

static HRESULT E_Clone(Enum *e, Enum **out)
{
	Enum *c = (Enum *)obj_new(sizeof *c, enum_vt, enum_fin, enum_iids);
	for (int i = 0; i < e->n; i++) enum_add(c, pidl_cat(e->items[i], NULL));
	c->i = e->i;
	*out = c;
	return S_OK;
}

static void *enum_vtbl[] = { qi, addref, release, E_Next, E_Skip, E_Reset, E_Clone };

/* ---- IContextMenu2: the verbs do their file system part; no menu items are added ---- */

static pthread_mutex_t clip_lock = PTHREAD_MUTEX_INITIALIZER;
static char **clip;   /* the paths cut or copied, kept here for paste and handed to the callers' clipboard */
static int nclip, clipcut;

static int rm_one(const char *p, const struct stat *st, int flag, struct FTW *ftw) { return remove(p); }

static int copy_tree(const char *from, const char *to)
{
	struct stat st;
	char buf[65536];
	if (lstat(from, &st)) return -1;
	if (S_ISLNK(st.st_mode)) {
		ssize_t n = readlink(from, buf, sizeof buf - 1);
		if (n < 0) return -1;
		buf[n] = 0;
		return symlink(buf, to);
	}
	if (S_ISDIR(st.st_mode)) {
		DIR *d;
		struct dirent *e;
		int r = 0;
		if (mkdir(to, st.st_mode & 07777) || !(d = opendir(from))) return -1;
		while (!r && (e = readdir(d)))
			if (strcmp(e->d_name, ".") && strcmp(e->d_name, "..")) {
				char *a = join(from, e->d_name), *b = join(to, e->d_name);
				r = copy_tree(a, b);
				free(a); free(b);
			}
		closedir(d);
		return r;
	}
	int in = open(from, O_RDONLY), out = in < 0 ? -1 : open(to, O_WRONLY | O_CREAT | O_EXCL, st.st_mode & 07777);
	ssize_t n = 0;
	while (out >= 0 && (n = read(in, buf, sizeof buf)) > 0)
		if (write(out, buf, n) != n) { n = -1; break; }
	if (in >= 0) close(in);
	if (out >= 0 && close(out)) n = -1;
	return out < 0 || n < 0 ? -1 : 0;
}

/* a free name in dir: name, then stem+suffix+ext, then stem+suffix (2)+ext … */
static char *free_name(const char *dir, const char *name, const char *suffix, int is_folder)
{
	const char *dot = is_folder ? NULL : strrchr(name, '.');
	int stem = dot && dot != name ? (int)(dot - name) : (int)strlen(name);
	struct stat st;
	for (int k = 1; ; k++) {
		char n[640], *p;
		if (k == 1) snprintf(n, sizeof n, "%s", name);
		else if (k == 2) snprintf(n, sizeof n, "%.*s%s%s", stem, name, suffix, name + stem);
		else snprintf(n, sizeof n, "%.*s%s (%d)%s", stem, name, suffix, k - 1, name + stem);
		if (lstat(p = join(dir, n), &st)) return p;
		free(p);
	}
}

static int open_with_desktop(const char *path)
{
	char *argv[] = { "sh", "-c", "command -v xdg-open >/dev/null && { xdg-open \"$1\" >/dev/null 2>&1 & }", "sh", (char *)path, NULL };
	extern char **environ;
	pid_t pid;
	int status;
	if (posix_spawnp(&pid, "sh", NULL, NULL, argv, environ) || waitpid(pid, &status, 0) < 0) return -1;
	return WIFEXITED(status) && !WEXITSTATUS(status) ? 0 : -1;
}

typedef struct { uint32_t cbSize, fMask; void *hwnd; const char *lpVerb, *lpParameters, *lpDirectory; int nShow;
	uint32_t dwHotKey; void *hIcon; const char *lpTitle; const WCHAR *lpVerbW, *lpParametersW, *lpDirectoryW, *lpTitleW; int x, y; } CMINVOKE;

static HRESULT M_InvokeCommand(Menu *m, const CMINVOKE *ci)
{
	HRESULT hr = S_OK;
	char *verb;
	const char *target = m->n == 1 && is_dir(m->items[0].path) ? m->items[0].path : m->dir;
	if ((uintptr_t)ci->lpVerb >> 16 == 0) return E_INVALIDARG;   /* a menu offset: no items were added */
	verb = (ci->fMask & 0x4000) && ci->cbSize >= sizeof *ci && (uintptr_t)ci->lpVerbW >> 16 ? u8(ci->lpVerbW) : strdup(ci->lpVerb);
	if (!*verb || !strcasecmp(verb, "default") || !strcasecmp(verb, "open") || !strcasecmp(verb, "explore")) {
		for (int i = 0; i < m->n; i++)   /* a folder is opened by the browsing control itself */
			if (m->items[i].path && !is_dir(m->items[i].path) && open_with_desktop(m->items[i].path)) hr = HR_WIN32(1155);
	} else if (!strcasecmp(verb, "delete")) {
		for (int i = 0; i < m->n && !hr; i++)
			if (m->items[i].kind != K_FILE) hr = HR_WIN32(5);
			else if (nftw(m->items[i].path, rm_one, 16, FTW_DEPTH | FTW_PHYS)) hr = HR_WIN32(win32err(errno));
	} else if (!strcasecmp(verb, "copy") || !strcasecmp(verb, "cut")) {
		pthread_mutex_lock(&clip_lock);
		while (nclip) free(clip[--nclip]);
		clip = realloc(clip, (m->n + 1) * sizeof *clip);
		for (int i = 0; i < m->n; i++)
			if (m->items[i].path) clip[nclip++] = strdup(m->items[i].path);
		clipcut = tolower(verb[1]) == 'u';
		clipboard_set_files(clip, nclip);
		pthread_mutex_unlock(&clip_lock);
	} else if (!strcasecmp(verb, "paste")) {
		pthread_mutex_lock(&clip_lock);
		for (int i = 0; i < nclip && !hr && target; i++) {
			size_t l = strlen(clip[i]);
			char *to = free_name(target, base(clip[i]), " - Copy", is_dir(clip[i]));
			if (!strncmp(to, clip[i], l) && to[l] == '/') hr = E_INVALIDARG;   /* into itself */
			else if (clipcut && !rename(clip[i], to)) ;
			else if ((clipcut && errno != EXDEV) || copy_tree(clip[i], to) || (clipcut && nftw(clip[i], rm_one, 16, FTW_DEPTH | FTW_PHYS)))
				hr = HR_WIN32(win32err(errno));
			free(to);
		}
		if (!target) hr = E_INVALIDARG;
		else if (clipcut && !hr) while (nclip) free(clip[--nclip]);
		pthread_mutex_unlock(&clip_lock);
	} else if (!strcasecmp(verb, "newfolder")) {
		char *p = target ? free_name(target, "New folder", "", 1) : NULL;
		if (!p || mkdir(p, 0777)) hr = p ? HR_WIN32(win32err(errno)) : E_INVALIDARG;
		free(p);
	} else if (strcasecmp(verb, "rename") && strcasecmp(verb, "properties"))
		hr = E_INVALIDARG;   /* rename and properties are UI only: SetNameOf does the renaming */
	free(verb);
	return hr;
}

static HRESULT M_QueryContextMenu(Menu *m, void *hmenu, int index, int first, int last, uint32_t flags) { return S_OK; }
static HRESULT M_GetCommandString(Menu *m, intptr_t id, int type, void *res, void *buf, int cch) { return E_INVALIDARG; }

static void *menu_vtbl[] = { qi, addref, release, M_QueryContextMenu, M_InvokeCommand, M_GetCommandString, notimpl };

/* ---- IShellItem2: only GetProperty, for the four columns ---- */

static void item_fin(Obj *o) { free(((Item *)o)->pidl); free(o); }

static HRESULT I_GetProperty(Item *it, const SCID *key, VARIANT *pv)
{
	Info in;
	Value v;
	memset(pv, 0, sizeof *pv);
	for (int col = 0; col < 4; col++)
		if (is(&key->fmtid, &FMTID_Storage) && key->pid == column_pids[col]) {
			if (resolve(it->pidl, &in)) return E_INVALIDARG;
			value(&in, col, &v);
			free(in.path);
			if (!v.has) break;
			if (col == 0 || col == 2) { pv->vt = VT_LPWSTR; pv->u.p = w16(v.text); }
			else if (col == 1) { pv->vt = VT_UI8; pv->u.ull = v.size; }
			else { pv->vt = VT_FILETIME; pv->u.ull = ((uint64_t)v.mtime + 11644473600ULL) * 10000000ULL; }
		}
	return S_OK;
}

static void *item_vtbl[] = { qi, addref, release, notimpl, notimpl, notimpl, notimpl, notimpl,
	notimpl, notimpl, notimpl, notimpl, notimpl, I_GetProperty, notimpl, notimpl, notimpl, notimpl, notimpl, notimpl, notimpl };

/* ---- IImageList: the system image lists (SHIL_LARGE, _SMALL, _EXTRALARGE, _SYSSMALL, _JUMBO), each holding one
   blank placeholder icon, index 0, which every item gets, as Windows always hands out an icon. An HICON here is a
   libgdiplus bitmap, which Mono's Icon.FromHandle takes; DestroyIcon disposes it. ---- */

typedef struct { Obj o; int size; } ImageList;

static void *gdiplus(const char *name)
{
	static void *lib;
	if (!lib) lib = dlopen("libgdiplus.so.0", RTLD_LAZY);
	return lib ? dlsym(lib, name) : NULL;
}

static void *blank_icon(int size)
{
	int (*create)(int, int, int, int, void *, void **) = gdiplus("GdipCreateBitmapFromScan0");
	void *bitmap = NULL;
	return create && !create(size, size, 0, 0x26200A, NULL, &bitmap) ? bitmap : NULL;   /* PixelFormat32bppARGB, transparent */
}

static HRESULT L_GetImageCount(Obj *o, int *n) { *n = 1; return S_OK; }
static HRESULT L_GetIconSize(ImageList *l, int *cx, int *cy) { *cx = *cy = l->size; return S_OK; }
static HRESULT L_SetBkColor(Obj *o, uint32_t clr, int *prev) { if (prev) *prev = -1; return S_OK; }
static void *imagelist_vtbl[] = { qi, addref, release, notimpl, notimpl, notimpl, notimpl, notimpl, notimpl, notimpl,
	notimpl, notimpl, notimpl, notimpl, notimpl, notimpl, L_GetIconSize, notimpl, L_GetImageCount, notimpl, L_SetBkColor };
static const GUID *const imagelist_iids[] = { &IID_IUnknown, &IID_IImageList, NULL };
#define IMAGELIST(size) { { imagelist_vtbl, 1 << 30, NULL, imagelist_iids }, size }
static ImageList imagelists[] = { IMAGELIST(32), IMAGELIST(16), IMAGELIST(48), IMAGELIST(16), IMAGELIST(256) };

static ImageList *imagelist_of(void *himl)
{
	for (size_t i = 0; i < sizeof imagelists / sizeof *imagelists; i++) if (himl == &imagelists[i]) return &imagelists[i];
	return NULL;
}

__attribute__((constructor)) static void init(void)
{
	folder_vt = folder_vtbl; enum_vt = enum_vtbl; menu_vt = menu_vtbl; item_vt = item_vtbl;
	desktop = (Folder){ { folder_vt, 1 << 30, NULL, folder_iids }, empty_pidl, { K_DESKTOP, NULL, "Desktop" } };
}

/* ---- shell32 ---- */

EXPORT HRESULT SHGetDesktopFolder(void **ppshf) { addref(&desktop.o); *ppshf = &desktop; return S_OK; }

static uint8_t *parse_abs(const WCHAR *name, HRESULT *hr)
{
	char *s = u8(name);
	uint8_t *p = parse(&desktop.in, s, hr);
	free(s);
	return p;
}

EXPORT HRESULT SHParseDisplayName(const WCHAR *name, void *pbc, uint8_t **ppidl, uint32_t in, uint32_t *out)
{
	HRESULT hr;
	*ppidl = parse_abs(name, &hr);
	if (out) *out = in;
	if (*ppidl && in && out && F_GetAttributesOf(&desktop, 1, (const uint8_t **)ppidl, out)) *out = 0;
	return hr;
}

EXPORT uint8_t *ILCreateFromPathW(const WCHAR *path) { HRESULT hr; return parse_abs(path, &hr); }
EXPORT uint8_t *ILClone(const uint8_t *p) { return p ? pidl_cat(p, NULL) : NULL; }
EXPORT uint8_t *ILCombine(const uint8_t *a, const uint8_t *b) { return a || b ? pidl_cat(a, b) : NULL; }
EXPORT const uint8_t *ILGetNext(const uint8_t *p) { return p && cb(p) ? next(p) : NULL; }

/* CSIDL_DESKTOP, CSIDL_DRIVES, CSIDL_PERSONAL and CSIDL_PROFILE (the home folder); no other folder is here */
EXPORT HRESULT SHGetSpecialFolderLocation(void *hwnd, int csidl, uint8_t **ppidl)
{
	*ppidl = NULL;
	if (csidl == 0) *ppidl = pidl_cat(NULL, NULL);
	else if (csidl == 0x11) *ppidl = pidl_item(K_COMPUTER, "");
	else if (csidl == 5 || csidl == 0x28) *ppidl = pidl_item(K_HOME, home());
	return *ppidl ? S_OK : E_INVALIDARG;
}

EXPORT HRESULT SHGetKnownFolderIDList(const GUID *id, uint32_t flags, void *token, uint8_t **ppidl)
{
	static const GUID desk = { 0xB4BFCC3A, 0xDB2C, 0x424C, { 0xB0, 0x29, 0x7F, 0xE9, 0x9A, 0x87, 0xC6, 0x41 } },
		comp = { 0x0AC0837C, 0xBBF8, 0x452A, { 0x85, 0x0D, 0x79, 0xD0, 0x8E, 0x66, 0x7C, 0xA7 } },
		prof = { 0x5E6C858F, 0x0E22, 0x4760, { 0x9A, 0xFE, 0xEA, 0x33, 0x17, 0xB6, 0x71, 0x73 } };
	if (is(id, &desk) || is(id, &comp) || is(id, &prof))
		return SHGetSpecialFolderLocation(NULL, is(id, &desk) ? 0 : is(id, &comp) ? 0x11 : 0x28, ppidl);
	*ppidl = NULL;
	return HR_WIN32(2);   /* libraries, OneDrive: not here */
}

EXPORT HRESULT SHGetIDListFromObject(Obj *punk, uint8_t **ppidl)
{
	*ppidl = NULL;
	if (!punk) return E_INVALIDARG;
	if (punk->vt == folder_vt) *ppidl = pidl_cat(((Folder *)punk)->pidl, NULL);
	else if (punk->vt == item_vt) *ppidl = pidl_cat(((Item *)punk)->pidl, NULL);
	return *ppidl ? S_OK : E_NOINTERFACE;
}

EXPORT HRESULT SHCreateItemFromParsingName(const WCHAR *name, void *pbc, const GUID *riid, void **ppv)
{
	HRESULT hr;
	uint8_t *p;
	*ppv = NULL;
	if (!is(riid, &IID_IShellItem) && !is(riid, &IID_IShellItem2) && !is(riid, &IID_IUnknown)) return E_NOINTERFACE;
	if (!(p = parse_abs(name, &hr))) return hr;
	Item *it = (Item *)obj_new(sizeof *it, item_vt, item_fin, item_iids);
	it->pidl = p;
	*ppv = it;
	return S_OK;
}

typedef struct { void *hIcon; int iIcon; uint32_t dwAttributes; WCHAR szDisplayName[260], szTypeName[80]; } SHFILEINFOW;

/* display name, type name and attributes; there are no icons, so a request for one fails */
EXPORT uintptr_t SHGetFileInfoW(const void *path, uint32_t fileattr, SHFILEINFOW *sfi, uint32_t cbsfi, uint32_t flags)
{
	Info in = { K_FILE, NULL, NULL };
	uint8_t *p = NULL;
	char *s = NULL, type[320];
	uint32_t a = SFGAO_FILESYSTEM;
	HRESULT hr = S_OK;
	int dir;
	if (!path || !sfi) return 0;
	if (flags & 0x8)   /* SHGFI_PIDL */
		hr = resolve(path, &in) ? E_INVALIDARG : S_OK;
	else if (flags & 0x10) {   /* SHGFI_USEFILEATTRIBUTES: the name and the attributes given, not the file */
		s = u8(path);
		for (char *c = s; *c; c++) if (*c == '\\') *c = '/';
		in.name = base(s);
		a |= fileattr & 0x10 ? SFGAO_FOLDER : SFGAO_STREAM;
	} else if (!(p = parse_abs(path, &hr)) || resolve(p, &in))
		hr = E_INVALIDARG;
	if (hr) { free(p); return 0; }
	if (!(flags & 0x10) && (hr = attributes(&in, (flags & 0x800) ? sfi->dwAttributes | SFGAO_FOLDER : SFGAO_FOLDER, &a))) { free(p); free(in.path); return 0; }
	dir = (a & SFGAO_FOLDER) != 0;
	sfi->hIcon = flags & 0x100 ? blank_icon(imagelists[flags & 1].size) : NULL;   /* SHGFI_ICON, of the list SHGFI_SMALLICON picks */
	sfi->iIcon = 0;
	if (flags & 0x200) { char *n = display_name(&in, 0); to16(sfi->szDisplayName, 260, n); free(n); }
	if (flags & 0x400) { type_name(&in, dir, type, sizeof type); to16(sfi->szTypeName, 80, type); }
	if (flags & 0x800) sfi->dwAttributes = a;
	free(p); free(s); free(in.path);
	return flags & 0x4000 ? (uintptr_t)&imagelists[flags & 1] : 1;   /* SHGFI_SYSICONINDEX: the image list */
}

EXPORT HRESULT SHGetImageList(int i, const GUID *riid, void **ppv)
{
	if (i < 0 || i >= (int)(sizeof imagelists / sizeof *imagelists)) { *ppv = NULL; return E_INVALIDARG; }
	return qi(&imagelists[i].o, riid, ppv);
}

EXPORT void SHChangeNotify(int event, uint32_t flags, const void *a, const void *b) { }

/* SHChangeNotifyRegister, SHChangeNotifyDeregister: notify.c */

EXPORT HRESULT SHDoDragDrop(void *hwnd, void *data, void *src, int effect, int *performed) { *performed = 0; return E_NOTIMPL; }
EXPORT HRESULT SHCreateShellItemArrayFromDataObject(void *pdo, const GUID *riid, void **ppv) { *ppv = NULL; return E_NOTIMPL; }

typedef struct { uint32_t pFiles; int x, y, fNC, fWide; } DROPFILES;

static uint32_t drag_query(const DROPFILES *df, uint32_t i, void *buf, int cch, int wide)
{
	uint32_t n = 0;
	const char *p = (const char *)df + df->pFiles;
	char *s = NULL;
	if (!df) return 0;
	for (; df->fWide ? *(const WCHAR *)p : *p; n++) {
		size_t l = df->fWide ? wlen((const WCHAR *)p) * 2 + 2 : strlen(p) + 1;
		if (n == i) { s = df->fWide ? u8((const WCHAR *)p) : strdup(p); break; }
		p += l;
	}
	if (!s) return i == 0xFFFFFFFF ? n : 0;
	n = wide ? to16(buf, buf ? cch : 0, s) : strlen(s);
	if (!wide && buf && cch > 0) snprintf(buf, cch, "%s", s);
	free(s);
	return n;
}

EXPORT uint32_t DragQueryFileW(const DROPFILES *h, uint32_t i, WCHAR *buf, int cch) { return drag_query(h, i, buf, cch, 1); }
EXPORT uint32_t DragQueryFileA(const DROPFILES *h, uint32_t i, char *buf, int cch) { return drag_query(h, i, buf, cch, 0); }

/* ---- user32, comctl32, uxtheme, gdi32, mpr: windows, menus, icons are Windows UI ---- */

EXPORT void *CreatePopupMenu(void) { return NULL; }
EXPORT int DestroyMenu(void *h) { return 0; }
EXPORT int GetMenuDefaultItem(void *h, uint32_t bypos, uint32_t flags) { return -1; }
EXPORT int GetMenuItemID(void *h, int pos) { return -1; }
EXPORT int TrackPopupMenu(void *h, uint32_t flags, int x, int y, int r, void *hwnd, void *rc) { return 0; }
EXPORT int DestroyIcon(void *h)
{
	int (*dispose)(void *) = gdiplus("GdipDisposeImage");
	return h && dispose && !dispose(h);
}
EXPORT int EnumChildWindows(void *hwnd, void *cb, intptr_t lp) { return 0; }
EXPORT void *FindWindowExW(void *parent, void *after, const void *cls, const void *title) { return NULL; }
EXPORT void *GetFocus(void) { return NULL; }
EXPORT void *SetFocus(void *hwnd) { return NULL; }
EXPORT int IsChild(void *parent, void *hwnd) { return 0; }
EXPORT int GetScrollInfo(void *hwnd, int bar, void *si) { return 0; }
EXPORT int GetWindowRect(void *hwnd, int *rc) { memset(rc, 0, 16); return 0; }
EXPORT int LockWindowUpdate(void *hwnd) { return 0; }
EXPORT int SetWindowPos(void *hwnd, void *after, int x, int y, int cx, int cy, uint32_t flags) { return 0; }
EXPORT int LoadStringW(void *inst, uint32_t id, WCHAR *buf, int max) { if (buf && max > 0) buf[0] = 0; return 0; }
EXPORT intptr_t SendMessageW(void *hwnd, int msg, intptr_t wp, intptr_t lp) { return 0; }
/* the one icon is blank: drawing it leaves the picture as it is */
EXPORT int ImageList_Draw(void *himl, int i, void *hdc, int x, int y, uint32_t style) { return imagelist_of(himl) && i == 0; }
EXPORT void *ImageList_GetIcon(void *himl, int i, int flags)
{
	ImageList *l = imagelist_of(himl);
	return l && i == 0 ? blank_icon(l->size) : NULL;
}
EXPORT int ImageList_GetIconSize(void *himl, int *cx, int *cy)
{
	ImageList *l = imagelist_of(himl);
	return l && !L_GetIconSize(l, cx, cy);
}
EXPORT HRESULT SetWindowTheme(void *hwnd, const WCHAR *app, const WCHAR *idlist) { return E_NOTIMPL; }
EXPORT int GetDeviceCaps(void *hdc, int index) { return index == 88 || index == 90 ? 96 : 0; }   /* LOGPIXELSX/Y */
EXPORT int DeleteObject(void *h) { return 0; }
EXPORT int WNetGetConnectionW(const WCHAR *local, WCHAR *remote, int *len) { return 2250; }   /* ERROR_NOT_CONNECTED */

/* ---- kernel32 ---- */

EXPORT void RtlMoveMemory(void *d, const void *s, size_t n) { memmove(d, s, n); }
EXPORT void *GlobalAlloc(uint32_t flags, size_t n) { return calloc(1, n ? n : 1); }
EXPORT void *LoadLibraryExW(const WCHAR *name, void *file, uint32_t flags) { return NULL; }
EXPORT int FreeLibrary(void *h) { return 0; }

static uint32_t error_mode;
EXPORT uint32_t SetErrorMode(uint32_t mode) { return __atomic_exchange_n(&error_mode, mode, __ATOMIC_SEQ_CST); }

/* SetLastError: Mono keeps errno as the last Win32 error, so errno carries the Win32 code */
EXPORT int CreateDirectoryW(const WCHAR *path, void *sa)
{
	char *s = u8(path);
	int r = mkdir(s, 0777);
	int e = errno;
	free(s);
	if (r) errno = win32err(e);
	return !r;
}

EXPORT int GetDiskFreeSpaceExW(const WCHAR *dir, uint64_t *avail, uint64_t *total, uint64_t *free_)
{
	struct statvfs v;
	char *s = u8(dir);
	int r = statvfs(s, &v);
	free(s);
	if (r) return 0;
	if (avail) *avail = (uint64_t)v.f_bavail * v.f_frsize;
	if (total) *total = (uint64_t)v.f_blocks * v.f_frsize;
	if (free_) *free_ = (uint64_t)v.f_bfree * v.f_frsize;
	return 1;
}

/* Linux has no short names: the path itself, when it exists */
EXPORT uint32_t GetLongPathNameW(const WCHAR *path, WCHAR *buf, uint32_t cch)
{
	struct stat st;
	char *s = u8(path);
	int r = lstat(s, &st);
	free(s);
	if (r) { errno = 2; return 0; }
	uint32_t n = wlen(path);
	if (n + 1 > cch) return n + 1;
	memcpy(buf, path, (n + 1) * 2);
	return n;
}

EXPORT int GetSystemTimes(int64_t *idle, int64_t *kernel, int64_t *user)
{
	unsigned long long u, n, s, i, w, q, sq;
	FILE *f = fopen("/proc/stat", "r");
	int ok = f && fscanf(f, "cpu %llu %llu %llu %llu %llu %llu %llu", &u, &n, &s, &i, &w, &q, &sq) == 7;
	double k = 1e7 / sysconf(_SC_CLK_TCK);   /* ticks to 100 ns */
	if (f) fclose(f);
	if (!ok) return 0;
	if (idle) *idle = (i + w) * k;
	if (kernel) *kernel = (s + q + sq + i + w) * k;   /* kernel time includes idle time */
	if (user) *user = (u + n) * k;
	return 1;
}

typedef struct { uint32_t attrs; uint32_t ft[6]; uint32_t sizeHigh, sizeLow, r0, r1; WCHAR name[260], alt[14]; } FINDDATA;
typedef struct { DIR *d; char *dir; WCHAR *spec; } Find;

static int find_fill(Find *h, FINDDATA *fd)
{
	struct dirent *e;
	while ((e = readdir(h->d))) {
		WCHAR *w = w16(e->d_name);
		int hit = spec_match(w, h->spec);
		free(w);
		if (!hit) continue;
		struct stat ls, st;
		char *p = join(h->dir, e->d_name);
		int ok = !lstat(p, &ls);
		if (ok && stat(p, &st)) st = ls;
		free(p);
		if (!ok) continue;
		memset(fd, 0, sizeof *fd);
		fd->attrs = (S_ISDIR(st.st_mode) ? 0x10 : 0) | (!(st.st_mode & 0222) ? 1 : 0)
			| (e->d_name[0] == '.' && strcmp(e->d_name, ".") && strcmp(e->d_name, "..") ? 2 : 0) | (S_ISLNK(ls.st_mode) ? 0x400 : 0);
		if (!fd->attrs) fd->attrs = 0x80;   /* FILE_ATTRIBUTE_NORMAL */
		struct timespec t[3] = { st.st_ctim, st.st_atim, st.st_mtim };
		for (int i = 0; i < 3; i++) {
			uint64_t v = ((uint64_t)t[i].tv_sec + 11644473600ULL) * 10000000ULL + t[i].tv_nsec / 100;
			fd->ft[2 * i] = v; fd->ft[2 * i + 1] = v >> 32;
		}
		if (!S_ISDIR(st.st_mode)) { fd->sizeHigh = (uint64_t)st.st_size >> 32; fd->sizeLow = st.st_size; }
		to16(fd->name, 260, e->d_name);
		return 1;
	}
	return 0;
}

EXPORT int FindClose(Find *h)
{
	if (!h || h == (Find *)-1) return 0;
	closedir(h->d); free(h->dir); free(h->spec); free(h);
	return 1;
}

/* "dir/pattern": the entries of dir (with "." and "..") whose names match the pattern */
EXPORT Find *FindFirstFileW(const WCHAR *pattern, FINDDATA *fd)
{
	char *s = u8(pattern), *slash = strrchr(s, '/');
	Find *h = calloc(1, sizeof *h);
	h->dir = slash ? strndup(s, slash == s ? 1 : slash - s) : strdup(".");
	h->spec = w16(slash ? slash + 1 : s);
	free(s);
	if (!(h->d = opendir(h->dir)) || !find_fill(h, fd)) {
		errno = h->d ? 2 : win32err(errno);
		if (h->d) closedir(h->d);
		free(h->dir); free(h->spec); free(h);
		return (Find *)-1;
	}
	return h;
}

EXPORT int FindNextFileW(Find *h, FINDDATA *fd)
{
	if (h && h != (Find *)-1 && find_fill(h, fd)) return 1;
	errno = 18;   /* ERROR_NO_MORE_FILES */
	return 0;
}

/* ---- ole32, oleaut32 VARIANTs, propsys ---- */

EXPORT HRESULT CoCreateInstance(const GUID *clsid, void *outer, uint32_t ctx, const GUID *riid, void **ppv)
{
	*ppv = NULL;
	if (is(clsid, &(const GUID)MSGUID(0x00021401))) return shelllink_create(riid, ppv);   /* CLSID_ShellLink: shelllink.c */
	return (HRESULT)0x80040154;   /* REGDB_E_CLASSNOTREG: no other COM classes are registered here */
}


typedef struct { uint32_t tymed; void *h; Obj *unk; } STGMEDIUM;

EXPORT void ReleaseStgMedium(STGMEDIUM *m)
{
	if (m->unk) ((uint32_t (*)(Obj *))m->unk->vt[2])(m->unk);
	else if (m->tymed == 1) free(m->h);   /* TYMED_HGLOBAL, from GlobalAlloc */
	memset(m, 0, sizeof *m);
}

EXPORT HRESULT PSGetPropertyDescription(const SCID *key, const GUID *riid, void **ppv) { *ppv = NULL; return (HRESULT)0x8002802B; }

EXPORT HRESULT PropVariantToVariant(const VARIANT *pv, VARIANT *v)
{
	*v = *pv;
	v->rec = NULL;
	switch (pv->vt) {
	case VT_LPWSTR: {
		char *s = u8(pv->u.p);
		v->vt = VT_BSTR; v->u.p = bstr(s);
		free(s);
		break;
	}
	case VT_BSTR: {
		char *s = u8(pv->u.p);
		v->u.p = bstr(s);
		free(s);
		break;
	}
	case VT_FILETIME: v->vt = VT_DATE; v->u.d = pv->u.ull / 864e9 - 109205.0; break;
	case VT_EMPTY: case VT_I2: case VT_I4: case VT_R4: case VT_R8: case VT_DATE: case VT_BOOL: case VT_I1: case VT_UI1:
	case VT_UI2: case VT_UI4: case VT_I8: case VT_UI8: case VT_INT: case VT_UINT: break;
	default: memset(v, 0, sizeof *v); return (HRESULT)0x80020005;   /* DISP_E_TYPEMISMATCH */
	}
	return S_OK;
}

static int number(const VARIANT *v, double *d)
{
	switch (v->vt) {
	case VT_I1: *d = (int8_t)v->u.l; return 1;
	case VT_UI1: *d = (uint8_t)v->u.l; return 1;
	case VT_I2: case VT_BOOL: *d = v->u.i; return 1;
	case VT_UI2: *d = (uint16_t)v->u.l; return 1;
	case VT_I4: case VT_INT: *d = v->u.l; return 1;
	case VT_UI4: case VT_UINT: *d = (uint32_t)v->u.l; return 1;
	case VT_I8: *d = v->u.ll; return 1;
	case VT_UI8: *d = v->u.ull; return 1;
	case VT_R4: { float r; memcpy(&r, &v->u, sizeof r); *d = r; return 1; }
	case VT_R8: case VT_DATE: *d = v->u.d; return 1;
	}
	return 0;
}

/* empty first, then numbers and dates by value, strings in logical order */
EXPORT int VariantCompare(const VARIANT *a, const VARIANT *b)
{
	double x, y;
	if (a->vt == VT_EMPTY || b->vt == VT_EMPTY) return (a->vt != VT_EMPTY) - (b->vt != VT_EMPTY);
	if (number(a, &x) && number(b, &y)) return (x > y) - (x < y);
	if (a->vt == VT_BSTR && b->vt == VT_BSTR) return logical_cmp(a->u.p ? a->u.p : &nul, b->u.p ? b->u.p : &nul);
	return (a->vt > b->vt) - (a->vt < b->vt);
}

/* ---- shlwapi ---- */

EXPORT int PathMatchSpecW(const WCHAR *file, const WCHAR *spec) { return file && spec && spec_match(file, spec); }
EXPORT int StrCmpLogicalW(const WCHAR *a, const WCHAR *b) { return logical_cmp(a ? a : &nul, b ? b : &nul); }

EXPORT WCHAR *StrFormatKBSizeW(int64_t n, WCHAR *buf, uint32_t cch)
{
	char digits[32], out[48];
	int l = snprintf(digits, sizeof digits, "%lld", (long long)((n + 1023) / 1024)), o = 0;
	for (int i = 0; i < l; i++) {
		if (i && (l - i) % 3 == 0) out[o++] = ',';
		out[o++] = digits[i];
	}
	strcpy(out + o, " KB");
	to16(buf, cch, out);
	return buf;
}

EXPORT WCHAR *StrFormatByteSizeW(int64_t n, WCHAR *buf, uint32_t cch)
{
	static const char *const units[] = { "KB", "MB", "GB", "TB", "PB", "EB" };
	char out[48];
	if (n < 1024) snprintf(out, sizeof out, "%lld bytes", (long long)n);
	else {
		double v = n / 1024.0;
		int u = 0;
		while (v >= 1000 && u < 5) v /= 1024, u++;
		int dec = v < 10 ? 2 : v < 100 ? 1 : 0;   /* three digits, cut off, not rounded */
		double scale = dec == 2 ? 100 : dec == 1 ? 10 : 1;
		snprintf(out, sizeof out, "%.*f %s", dec, (double)(long long)(v * scale) / scale, units[u]);
	}
	to16(buf, cch, out);
	return buf;
}

EXPORT HRESULT IUnknown_SetSite(void *punk, void *site) { return E_NOTIMPL; }
EXPORT HRESULT SHCreateThreadRef(int *ref, void **ppunk) { *ppunk = NULL; return E_NOTIMPL; }
EXPORT HRESULT SHSetThreadRef(void *punk) { return E_NOTIMPL; }
EXPORT HRESULT SHAutoComplete(void *hwnd, uint32_t flags) { return E_NOTIMPL; }

/* ---- msvcrt ---- */

EXPORT void _fpreset(void) { fesetenv(FE_DFL_ENV); }
