/* Stands in for shell32's change notification (SHChangeNotifyRegister, SHChangeNotifyDeregister), watching
   with inotify. Each registration has its own inotify descriptor and thread. A folder registration watches the
   folder; with fRecursive also its subfolders, breadth first, on the folder's own file system (like find -xdev),
   at most WATCH_MAX folders, each subfolder made or moved in later, and each folder below it that is listed
   (IShellFolder::EnumObjects calls notify_listed), so what a view shows is watched. A file registration watches
   the file through its folder. A recursive registration of the Desktop or Computer watches the drive "/".
   Events: a file or folder made (SHCNE_CREATE/MKDIR), deleted (DELETE/RMDIR), renamed or moved within the
   watch (RENAMEITEM/RENAMEFOLDER, the old and the new list), moved in or out (CREATE/MKDIR, DELETE/RMDIR),
   written and closed (UPDATEITEM), attributes changed (ATTRIBUTES); only those in the registration's fEvents.
   How a notification reaches the code: Mono has no Win32 message queue, and the window handle RenneBex passes
   (ChangeNotifierCallBackForm, a NativeWindow) is Mono's own. So the watching thread attaches itself to the
   Mono runtime (this library is loaded into the mono process: its embedding API is looked up with dlsym) in
   the application domain that registered, and calls Mono's internal
   System.Windows.Forms.XplatUI.PostMessage(hwnd, wMsg, wParam, lParam). The form's thread then dispatches it to
   NativeWindow.WndProc as Windows would. As without SHCNRF_NewDelivery, wParam points to the two absolute ID
   lists { pidl1, pidl2 } (pidl2 NULL for one item) and lParam is the SHCNE event. The receiver copies the lists
   and frees nothing; since a posted message gives no word of when it was read, each block (one malloc) is
   freed KEEP_SECONDS after it was posted. Outside Mono nothing is posted. */
#define _GNU_SOURCE
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <dirent.h>
#include <dlfcn.h>
#include <fcntl.h>
#include <poll.h>
#include <pthread.h>
#include <time.h>
#include <unistd.h>
#include <sys/inotify.h>
#include <sys/stat.h>
#include "win32.h"

#define EXPORT __attribute__((visibility("default")))
typedef uint16_t WCHAR;
uint8_t *ILClone(const uint8_t *p);
uint8_t *ILCreateFromPathW(const WCHAR *path);

enum { SHCNE_RENAMEITEM = 1, SHCNE_CREATE = 2, SHCNE_DELETE = 4, SHCNE_MKDIR = 8, SHCNE_RMDIR = 0x10,
	SHCNE_ATTRIBUTES = 0x800, SHCNE_UPDATEITEM = 0x2000, SHCNE_RENAMEFOLDER = 0x20000 };
enum { WATCH_MAX = 4096, KEEP_SECONDS = 60 };
#define MASK (IN_CREATE | IN_DELETE | IN_MOVED_FROM | IN_MOVED_TO | IN_CLOSE_WRITE | IN_ATTRIB | IN_ONLYDIR | IN_EXCL_UNLINK)

typedef struct { void *pidl; int recursive; } SHChangeNotifyEntry;

typedef struct Reg {
	struct Reg *next;
	uint32_t id;
	pthread_mutex_t mu;   /* guards paths: the watching thread and notify_listed */
	int fd, wake[2], recursive, events, msg, stop;
	void *hwnd, *domain;   /* the Mono application domain that registered */
	uint8_t *base;      /* the list of the watched folder */
	char *dir, *only;   /* its path; for a file registration the file's name */
	dev_t dev;
	char **paths;       /* by watch descriptor: the folder's path relative to dir ("" for dir) */
	int npaths, nwatch;
} Reg;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER, blocks_lock = PTHREAD_MUTEX_INITIALIZER;   /* regs; posted */
static Reg *regs;
static uint32_t last_id;

/* ---- delivery through Mono's XplatUI.PostMessage ---- */

static struct {
	void *(*domain_get)(void);
	void *(*thread_attach)(void *);
	void (*thread_detach)(void *);
	void (*info_detach)(void);
	void *(*image_loaded)(const char *);
	void *(*class_from_name)(void *, const char *, const char *);
	void *(*method_from_name)(void *, const char *, int);
	void *(*runtime_invoke)(void *, void *, void **, void **);
	void *(*object_new)(void *, void *);
	void (*object_init)(void *);
	void *(*string_new)(void *, const char *);
} mono;
static pthread_once_t mono_once = PTHREAD_ONCE_INIT;
static void *post_method;

static void mono_init(void)
{
	static const char *const names[] = { "mono_domain_get", "mono_thread_attach", "mono_thread_detach",
		"mono_thread_info_detach", "mono_image_loaded", "mono_class_from_name", "mono_class_get_method_from_name",
		"mono_runtime_invoke", "mono_object_new", "mono_runtime_object_init", "mono_string_new" };
	void **f = (void **)&mono;
	for (size_t i = 0; i < sizeof names / sizeof *names; i++)
		if (!(f[i] = dlsym(RTLD_DEFAULT, names[i]))) { memset(&mono, 0, sizeof mono); return; }
}

/* Windows' copy and cut put the files on the clipboard, where the callers read them back
   (Clipboard.GetFileDropList): here they go to Mono's Clipboard.SetFileDropList, called on the calling thread,
   which must be one of the runtime's (the UI thread that invoked the command). Outside Mono nothing is set. */
void clipboard_set_files(char *const *paths, int n)
{
	void *domain, *system, *forms, *strings, *clipboard, *list, *add, *exc = NULL;
	pthread_once(&mono_once, mono_init);
	if (!mono.domain_get || !(domain = mono.domain_get())) return;
	system = mono.image_loaded("System");
	forms = mono.image_loaded("System.Windows.Forms");
	strings = system ? mono.class_from_name(system, "System.Collections.Specialized", "StringCollection") : NULL;
	clipboard = forms ? mono.class_from_name(forms, "System.Windows.Forms", "Clipboard") : NULL;
	if (!strings || !clipboard) return;
	list = mono.object_new(domain, strings);
	mono.object_init(list);
	add = mono.method_from_name(strings, "Add", 1);
	for (int i = 0; i < n; i++) {
		void *args[] = { mono.string_new(domain, paths[i]) };
		mono.runtime_invoke(add, list, args, &exc);
	}
	mono.runtime_invoke(mono.method_from_name(clipboard, "SetFileDropList", 1), NULL, &list, &exc);
}

typedef struct Block { struct Block *next; time_t at; void *pidls[2]; } Block;
static Block *posted;

static void post(Reg *r, int event, const uint8_t *p1, const uint8_t *p2)
{
	size_t s1 = pidl_size(p1), s2 = p2 ? pidl_size(p2) : 0;
	Block *b = malloc(sizeof *b + s1 + s2), **pp;
	time_t now = time(NULL);
	b->pidls[0] = memcpy(b + 1, p1, s1);
	b->pidls[1] = p2 ? memcpy((char *)(b + 1) + s1, p2, s2) : NULL;
	b->at = now;
	pthread_mutex_lock(&blocks_lock);
	for (pp = &posted; *pp; )
		if (now - (*pp)->at > KEEP_SECONDS) { Block *old = *pp; *pp = old->next; free(old); }
		else pp = &(*pp)->next;
	b->next = posted;
	posted = b;
	pthread_mutex_unlock(&blocks_lock);
	if (!r->domain) return;
	/* the thread joins the runtime for the call only and leaves it wholly (mono_thread_info_detach) after it,
	   so that a collection or the program's end never waits for it while it waits for inotify */
	void *thread = mono.thread_attach(r->domain);
	if (!post_method) {
		void *image = mono.image_loaded("System.Windows.Forms");
		void *xplatui = image ? mono.class_from_name(image, "System.Windows.Forms", "XplatUI") : NULL;
		post_method = xplatui ? mono.method_from_name(xplatui, "PostMessage", 4) : NULL;
	}
	if (post_method) {
		intptr_t wparam = (intptr_t)b->pidls, lparam = event;
		void *args[] = { &r->hwnd, &r->msg, &wparam, &lparam }, *exc = NULL;
		mono.runtime_invoke(post_method, NULL, args, &exc);
	}
	mono.thread_detach(thread);
	mono.info_detach();
}

/* ---- watching ---- */

static char *rel_join(const char *a, const char *b)
{
	char *p;
	if (asprintf(&p, "%s%s%s", a, *a && a[strlen(a) - 1] != '/' ? "/" : "", b) < 0) return NULL;
	return p;
}

/* the absolute list of rel below the watched folder */
static uint8_t *list_of(Reg *r, const char *rel)
{
	uint8_t *p = ILClone(r->base);
	char *copy = strdup(rel), *save = NULL;
	for (char *t = strtok_r(copy, "/", &save); t; t = strtok_r(NULL, "/", &save)) p = pidl_add(p, K_FILE, t);
	free(copy);
	return p;
}

static int watch(Reg *r, const char *rel, uint32_t extra)
{
	char *full = *rel ? rel_join(r->dir, rel) : strdup(r->dir);
	int wd = inotify_add_watch(r->fd, full, MASK | extra);
	free(full);
	if (wd < 0) return wd;
	if (wd >= r->npaths) {
		r->paths = realloc(r->paths, (wd + 64) * sizeof *r->paths);
		memset(r->paths + r->npaths, 0, (wd + 64 - r->npaths) * sizeof *r->paths);
		r->npaths = wd + 64;
	}
	if (!r->paths[wd]) r->nwatch++;
	free(r->paths[wd]);
	r->paths[wd] = strdup(rel);
	return wd;
}

/* watches rel and the folders below it, breadth first */
static void watch_tree(Reg *r, const char *rel)
{
	int n = 1, i = 0;
	char **queue = malloc(sizeof *queue);
	queue[0] = strdup(rel);
	for (; i < n; free(queue[i++])) {
		if (r->stop || r->nwatch >= WATCH_MAX || watch(r, queue[i], *queue[i] ? IN_DONT_FOLLOW : 0) < 0) continue;
		char *full = *queue[i] ? rel_join(r->dir, queue[i]) : strdup(r->dir);
		DIR *d = opendir(full);
		struct dirent *e;
		struct stat st;
		while (d && (e = readdir(d))) {
			if (!strcmp(e->d_name, ".") || !strcmp(e->d_name, "..") || (e->d_type != DT_DIR && e->d_type != DT_UNKNOWN)) continue;
			char *child = rel_join(full, e->d_name);
			if (!lstat(child, &st) && S_ISDIR(st.st_mode) && st.st_dev == r->dev && n < WATCH_MAX) {
				queue = realloc(queue, (n + 1) * sizeof *queue);
				queue[n++] = rel_join(queue[i], e->d_name);
			}
			free(child);
		}
		if (d) closedir(d);
		free(full);
	}
	for (; i < n; i++) free(queue[i]);
	free(queue);
}

static void unwatch_tree(Reg *r, const char *rel)
{
	size_t l = strlen(rel);
	for (int wd = 0; wd < r->npaths; wd++)
		if (r->paths[wd] && !strncmp(r->paths[wd], rel, l) && (!r->paths[wd][l] || r->paths[wd][l] == '/')) {
			inotify_rm_watch(r->fd, wd);
			free(r->paths[wd]);
			r->paths[wd] = NULL;
			r->nwatch--;
		}
}

static void report(Reg *r, int event, const char *rel1, const char *rel2)
{
	if (!(r->events & event)) return;
	uint8_t *p1 = list_of(r, rel1), *p2 = rel2 ? list_of(r, rel2) : NULL;
	pthread_mutex_unlock(&r->mu);   /* not held into Mono */
	post(r, event, p1, p2);
	pthread_mutex_lock(&r->mu);
	free(p1); free(p2);
}

/* a move out with no move in after it: the item left the watch */
static void moved_out(Reg *r, char **from, int dir)
{
	if (!*from) return;
	if (dir) unwatch_tree(r, *from);
	report(r, dir ? SHCNE_RMDIR : SHCNE_DELETE, *from, NULL);
	free(*from);
	*from = NULL;
}

static void reg_free(Reg *r)
{
	if (r->fd >= 0) close(r->fd);
	pthread_mutex_destroy(&r->mu);
	for (int i = 0; i < r->npaths; i++) free(r->paths[i]);
	free(r->paths); free(r->base); free(r->dir); free(r->only); free(r);
}

static void *watcher(void *arg)
{
	Reg *r = arg;
	char buf[64 * 1024] __attribute__((aligned(8))), *from = NULL;
	uint32_t cookie = 0;
	int from_dir = 0;
	while (!r->stop) {
		struct pollfd pf[] = { { r->fd, POLLIN, 0 }, { r->wake[0], POLLIN, 0 } };
		int n = poll(pf, 2, from ? 20 : -1);
		if (r->stop || pf[1].revents) break;
		pthread_mutex_lock(&r->mu);
		if (n == 0) moved_out(r, &from, from_dir);
		ssize_t len = n > 0 ? read(r->fd, buf, sizeof buf) : 0;
		for (char *p = buf; len > 0 && p < buf + len; ) {
			struct inotify_event *e = (struct inotify_event *)p;
			p += sizeof *e + e->len;
			if (e->wd < 0 || e->wd >= r->npaths || !r->paths[e->wd]) continue;   /* also IN_Q_OVERFLOW */
			if (e->mask & IN_IGNORED) {
				free(r->paths[e->wd]);
				r->paths[e->wd] = NULL;
				r->nwatch--;
				continue;
			}
			int dir = !!(e->mask & IN_ISDIR), pair = from && e->mask & IN_MOVED_TO && e->cookie == cookie;
			if (!e->len || (r->only && strcmp(e->name, r->only) && !pair)) continue;
			char *rel = rel_join(r->paths[e->wd], e->name);
			if (from && !pair) moved_out(r, &from, from_dir);
			if (e->mask & IN_MOVED_FROM) { from = rel; cookie = e->cookie; from_dir = dir; continue; }
			if (pair) {
				if (dir && r->recursive) watch_tree(r, rel);
				report(r, dir ? SHCNE_RENAMEFOLDER : SHCNE_RENAMEITEM, from, rel);
				free(from);
				from = NULL;
			}
			else if (e->mask & (IN_CREATE | IN_MOVED_TO)) {
				if (dir && r->recursive) watch_tree(r, rel);
				report(r, dir ? SHCNE_MKDIR : SHCNE_CREATE, rel, NULL);
			}
			else if (e->mask & IN_DELETE) report(r, dir ? SHCNE_RMDIR : SHCNE_DELETE, rel, NULL);
			else if (e->mask & IN_CLOSE_WRITE) report(r, SHCNE_UPDATEITEM, rel, NULL);
			else if (e->mask & IN_ATTRIB) report(r, SHCNE_ATTRIBUTES, rel, NULL);
			free(rel);
		}
		pthread_mutex_unlock(&r->mu);
	}
	free(from);
	close(r->wake[0]);
	reg_free(r);
	return NULL;
}

void notify_listed(const char *path)
{
	pthread_mutex_lock(&lock);
	for (Reg *r = regs; r; r = r->next) {
		size_t l = strlen(r->dir);
		if (!r->recursive || strncmp(path, r->dir, l) || (path[l] != '/' && r->dir[l - 1] != '/')) continue;
		pthread_mutex_lock(&r->mu);
		watch(r, path + l + (path[l] == '/'), IN_DONT_FOLLOW);
		pthread_mutex_unlock(&r->mu);
	}
	pthread_mutex_unlock(&lock);
}

/* ---- shell32 ---- */

EXPORT uint32_t SHChangeNotifyRegister(void *hwnd, int sources, int events, int msg, int n, const SHChangeNotifyEntry *entries)
{
	static const WCHAR slash[] = { '/', 0 };
	Info in;
	struct stat st;
	pthread_t t;
	uint32_t id;
	if (n < 1 || !entries || !entries->pidl || resolve(entries->pidl, &in)) return 0;
	Reg *r = calloc(1, sizeof *r);
	r->hwnd = hwnd; r->events = events; r->msg = msg; r->recursive = entries->recursive; r->fd = -1;
	pthread_mutex_init(&r->mu, NULL);
	if (in.path) { r->dir = in.path; r->base = ILClone(entries->pidl); }
	else if (r->recursive) { r->dir = strdup("/"); r->base = ILCreateFromPathW(slash); }
	if (r->dir && !stat(r->dir, &st)) {
		if (!S_ISDIR(st.st_mode)) {   /* a file: its folder, its name only */
			char *s = strrchr(r->dir, '/');
			uint8_t *last = r->base;
			r->only = strdup(s + 1);
			*(s == r->dir ? s + 1 : s) = 0;
			for (uint8_t *q = last; q[0] | q[1] << 8; q += q[0] | q[1] << 8) last = q;
			last[0] = last[1] = 0;   /* the list of the folder */
			r->recursive = 0;
		}
		r->dev = st.st_dev;
		r->fd = inotify_init1(IN_CLOEXEC);
	}
	if (r->recursive && r->fd >= 0) watch_tree(r, "");   /* before returning, as Windows: no change is missed */
	if (r->fd < 0 || watch(r, "", 0) < 0 || pipe2(r->wake, O_CLOEXEC)) {
		reg_free(r);
		return 0;
	}
	pthread_once(&mono_once, mono_init);
	r->domain = mono.domain_get ? mono.domain_get() : NULL;
	pthread_mutex_lock(&lock);
	id = r->id = ++last_id;
	r->next = regs;
	regs = r;
	pthread_mutex_unlock(&lock);
	pthread_create(&t, NULL, watcher, r);
	pthread_detach(t);
	return id;
}

EXPORT int SHChangeNotifyDeregister(uint32_t id)
{
	Reg **pp, *r = NULL;
	pthread_mutex_lock(&lock);
	for (pp = &regs; *pp; pp = &(*pp)->next)
		if ((*pp)->id == id) { r = *pp; *pp = r->next; break; }
	pthread_mutex_unlock(&lock);
	if (!r) return 0;
	int wake = r->wake[1];
	__atomic_store_n(&r->stop, 1, __ATOMIC_SEQ_CST);   /* from here on the thread frees the registration */
	if (write(wake, "", 1) < 0) { }
	close(wake);
	return 1;
}
