/* Stands in for PDF-XChange's ocrtools.dll as src/ValteNor/ObreViaOCREngine.cs declares it: only the exports
   src/ValteNor/ObreViaOCR.cs calls. poppler-glib/cairo render the PDF pages, libtesseract recognises them and
   its PDF renderer writes the searchable PDF. OCR_Init refuses nothing: the keys are the caller's. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <glib.h>
#include <glib/gstdio.h>
#include <poppler.h>
#include <cairo.h>
#include <leptonica/allheaders.h>
#include <tesseract/capi.h>

#define EXPORT __attribute__((visibility("default")))
#define OCR_OK 0
#define OCR_ERR_NOTIMPL (-2113272656)
#define OCR_ERR_INVARG (-2113273855)
#define OCR_ERR_MEMALLOC (-1039531032)
#define OCR_ERR_DOCNOTREAD (-2113263855)
#define OCR_ERR_WRONGPAGENUMBER (-2113263854)
#define OCR_ERR_DOCHASNOPAGES (-2113263853)
#define OCR_ERR_INTERNAL (-2113263849)
#define OCR_WRN_NORESULTS 1107961622
#define OCR_WRN_FIELDBOUNDS 1107961626
#define OCR_ERR_FIELDBOUNDS (-2113263845)

typedef uint16_t *BSTR; /* Mono on Linux: UTF-16 chars after a 4-byte byte count, freed as free(p - 4) */

#pragma pack(push, 1)
typedef struct {
	int32_t lang, RegionMode;
	BSTR whitelist, blacklist, DataPath;
	uint32_t ImageFlags;
	int32_t raster_dpi, reserved;
} PXO_Options;

typedef struct {
	double left, bottom, right, top;
	uint32_t nPage;
	BSTR whitelist, blacklist, label;
} PXO_InputField;
#pragma pack(pop)

typedef struct {
	PopplerDocument *doc;
	gchar *pdf;  /* searchable PDF made by OCR_MakeSearchable, kept until OCR_SaveW */
	gsize pdflen;
} Engine;

static const char *langs[] = { "eng", "fra", "deu", "ukr", "rus", "chi_sim", "chi_tra", "swe", "ind", "slv", "srp",
	"tgl", "tur", "hun", "fin", "ita", "nld", "nor", "jpn", "vie", "spa",
	"slk", "kor", "ell", "por", "bul", "lav", "lit", "pol", "dan", "ces", "cat",
	"rom", "hin", "tha", "heb", "ara" };

static gchar *bstr_utf8(const BSTR b)
{
	return b ? g_utf16_to_utf8(b, ((const uint32_t *)b)[-1] / 2, NULL, NULL, NULL) : NULL;
}

static int dpi_of(const PXO_Options *o)
{
	return o->raster_dpi > 0 ? o->raster_dpi : 300;
}

/* a tesseract set up from the options, or NULL with *err set */
static TessBaseAPI *make_api(const PXO_Options *o, int *err)
{
	gchar *dp, *wl, *bl;
	TessBaseAPI *api;
	if (o->lang < 0 || o->lang >= (int)G_N_ELEMENTS(langs)) {
		*err = OCR_ERR_INVARG;
		return NULL;
	}
	dp = bstr_utf8(o->DataPath);
	setMsgSeverity(L_SEVERITY_NONE); /* results go back as codes, not as messages on stderr */
	api = TessBaseAPICreate();
	TessBaseAPISetVariable(api, "debug_file", "/dev/null");
	if (TessBaseAPIInit3(api, dp && *dp && g_file_test(dp, G_FILE_TEST_IS_DIR) ? dp : NULL, langs[o->lang]) != 0) {
		TessBaseAPIDelete(api);
		g_free(dp);
		*err = OCR_ERR_NOTIMPL;
		return NULL;
	}
	g_free(dp);
	TessBaseAPISetPageSegMode(api, o->RegionMode >= 1 && o->RegionMode <= 10 ? (TessPageSegMode)o->RegionMode : PSM_AUTO);
	wl = bstr_utf8(o->whitelist);
	bl = bstr_utf8(o->blacklist);
	if (wl && *wl) TessBaseAPISetVariable(api, "tessedit_char_whitelist", wl);
	if (bl && *bl) TessBaseAPISetVariable(api, "tessedit_char_blacklist", bl);
	g_free(wl);
	g_free(bl);
	return api;
}

/* page n rendered on white at dpi, as a 32 bpp leptonica image */
static PIX *render_page(PopplerDocument *doc, int n, int dpi)
{
	PopplerPage *page = poppler_document_get_page(doc, n);
	double w, h;
	int pw, ph, x, y;
	cairo_surface_t *s;
	cairo_t *cr;
	PIX *pix;
	if (!page) return NULL;
	poppler_page_get_size(page, &w, &h);
	pw = (int)(w * dpi / 72 + 0.5);
	ph = (int)(h * dpi / 72 + 0.5);
	s = cairo_image_surface_create(CAIRO_FORMAT_RGB24, pw, ph);
	cr = cairo_create(s);
	cairo_set_source_rgb(cr, 1, 1, 1);
	cairo_paint(cr);
	cairo_scale(cr, dpi / 72.0, dpi / 72.0);
	poppler_page_render(page, cr);
	cairo_destroy(cr);
	cairo_surface_flush(s);
	pix = pixCreate(pw, ph, 32);
	pixSetResolution(pix, dpi, dpi);
	for (y = 0; y < ph; y++) {
		const uint32_t *src = (const uint32_t *)(cairo_image_surface_get_data(s) + y * cairo_image_surface_get_stride(s));
		l_uint32 *dst = pixGetData(pix) + y * pixGetWpl(pix);
		for (x = 0; x < pw; x++)
			dst[x] = (src[x] & 0xffffff) << 8 | 0xff; /* cairo xRGB -> leptonica RGBA */
	}
	cairo_surface_destroy(s);
	g_object_unref(page);
	return pix;
}

EXPORT int OCR_Init(void **pdf, const char *key, const char *devCode)
{
	*pdf = g_new0(Engine, 1);
	return OCR_OK;
}

EXPORT int OCR_LoadW(void *pdf, const uint16_t *fName)
{
	Engine *e = pdf;
	gchar *path, *abs, *uri;
	if (!e || !fName) return OCR_ERR_INVARG;
	path = g_utf16_to_utf8(fName, -1, NULL, NULL, NULL);
	abs = path ? g_canonicalize_filename(path, NULL) : NULL;
	uri = abs ? g_filename_to_uri(abs, NULL, NULL) : NULL;
	if (e->doc) g_object_unref(e->doc);
	e->doc = uri ? poppler_document_new_from_file(uri, NULL, NULL) : NULL;
	g_free(path);
	g_free(abs);
	g_free(uri);
	if (!e->doc) return OCR_ERR_DOCNOTREAD;
	return poppler_document_get_n_pages(e->doc) > 0 ? OCR_OK : OCR_ERR_DOCHASNOPAGES;
}

EXPORT int OCR_MakeSearchable(void *pdf, PXO_Options *Options, void *pagelist)
{
	Engine *e = pdf;
	TessBaseAPI *api;
	TessResultRenderer *r;
	gchar *dir, *base, *out, *name;
	int err = OCR_OK, i, n, dpi;
	if (!e || !Options) return OCR_ERR_INVARG;
	if (!e->doc) return OCR_ERR_DOCNOTREAD;
	if ((n = poppler_document_get_n_pages(e->doc)) == 0) return OCR_ERR_DOCHASNOPAGES;
	if (!(api = make_api(Options, &err))) return err;
	if (!(dir = g_dir_make_tmp("ocrtools-XXXXXX", NULL))) {
		TessBaseAPIDelete(api);
		return OCR_ERR_INTERNAL;
	}
	base = g_build_filename(dir, "out", NULL);
	out = g_strconcat(base, ".pdf", NULL);
	name = g_build_filename(dir, "page.png", NULL); /* no such file: the renderer takes the page image itself */
	r = TessPDFRendererCreate(base, TessBaseAPIGetDatapath(api), FALSE);
	dpi = dpi_of(Options);
	if (!r || !TessResultRendererBeginDocument(r, ""))
		err = OCR_ERR_INTERNAL;
	for (i = 0; i < n && err == OCR_OK; i++) {
		PIX *pix = render_page(e->doc, i, dpi);
		if (!pix || !TessBaseAPIProcessPage(api, pix, i, name, NULL, 0, r))
			err = OCR_ERR_INTERNAL;
		pixDestroy(&pix);
	}
	if (err == OCR_OK && !TessResultRendererEndDocument(r))
		err = OCR_ERR_INTERNAL;
	if (r) TessDeleteResultRenderer(r);
	TessBaseAPIDelete(api);
	g_free(e->pdf);
	e->pdf = NULL;
	if (err == OCR_OK && !g_file_get_contents(out, &e->pdf, &e->pdflen, NULL))
		err = OCR_ERR_INTERNAL;
	g_unlink(out);
	g_rmdir(dir);
	g_free(name);
	g_free(out);
	g_free(base);
	g_free(dir);
	return err;
}

EXPORT int OCR_SaveW(void *pdf, const uint16_t *fName)
{
	Engine *e = pdf;
	gchar *path;
	gboolean ok;
	if (!e || !fName || !e->pdf) return OCR_ERR_INVARG;
	path = g_utf16_to_utf8(fName, -1, NULL, NULL, NULL);
	ok = path && g_file_set_contents(path, e->pdf, e->pdflen, NULL);
	g_free(path);
	return ok ? OCR_OK : OCR_ERR_INTERNAL;
}

EXPORT int OCR_GetField(void *pdf, PXO_Options *Options, BSTR *TextOut, PXO_InputField InField, uint32_t Flags)
{
	Engine *e = pdf;
	TessBaseAPI *api;
	PIX *pix, *zone;
	BOX *box;
	gchar *wl, *bl;
	char *text;
	gunichar2 *w;
	glong len = 0;
	double s, ph, y0, y1;
	int err = OCR_OK, x, y, cx, cy, pw, phx;
	*TextOut = NULL;
	if (!e || !Options) return OCR_ERR_INVARG;
	if (!e->doc) return OCR_ERR_DOCNOTREAD;
	if (InField.nPage >= (uint32_t)poppler_document_get_n_pages(e->doc)) return OCR_ERR_WRONGPAGENUMBER;
	if (!(api = make_api(Options, &err))) return err;
	wl = bstr_utf8(InField.whitelist);
	bl = bstr_utf8(InField.blacklist);
	if (wl && *wl) TessBaseAPISetVariable(api, "tessedit_char_whitelist", wl);
	if (bl && *bl) TessBaseAPISetVariable(api, "tessedit_char_blacklist", bl);
	g_free(wl);
	g_free(bl);
	if (!(pix = render_page(e->doc, InField.nPage, dpi_of(Options)))) {
		TessBaseAPIDelete(api);
		return OCR_ERR_INTERNAL;
	}
	/* PDF points to pixels; Flags 1 counts y from the top of the page, 0 from the bottom */
	s = dpi_of(Options) / 72.0;
	pw = pixGetWidth(pix);
	phx = pixGetHeight(pix);
	ph = phx / s;
	y0 = MIN(InField.top, InField.bottom);
	y1 = MAX(InField.top, InField.bottom);
	if (!(Flags & 1)) {
		double t = ph - y1;
		y1 = ph - y0;
		y0 = t;
	}
	x = (int)(MIN(InField.left, InField.right) * s);
	y = (int)(y0 * s);
	cx = (int)(MAX(InField.left, InField.right) * s + 0.5);
	cy = (int)(y1 * s + 0.5);
	if (x < 0 || y < 0 || cx > pw || cy > phx)
		err = OCR_WRN_FIELDBOUNDS;
	x = MAX(x, 0);
	y = MAX(y, 0);
	cx = MIN(cx, pw);
	cy = MIN(cy, phx);
	if (cx <= x || cy <= y) {
		pixDestroy(&pix);
		TessBaseAPIDelete(api);
		return OCR_ERR_FIELDBOUNDS;
	}
	box = boxCreate(x, y, cx - x, cy - y);
	zone = pixClipRectangle(pix, box, NULL);
	boxDestroy(&box);
	TessBaseAPISetImage2(api, zone);
	TessBaseAPISetSourceResolution(api, dpi_of(Options));
	text = TessBaseAPIGetUTF8Text(api);
	pixDestroy(&zone);
	if (text) {
		g_strstrip(text);
		w = g_utf8_to_utf16(text, -1, NULL, &len, NULL);
		/* allocated as Mono's BSTR free expects: byte count, chars, terminator; the caller gets the chars */
		uint32_t *b = malloc(4 + len * 2 + 2);
		if (b) {
			b[0] = (uint32_t)(len * 2);
			memcpy(b + 1, w, len * 2);
			((uint16_t *)(b + 1))[len] = 0;
			*TextOut = (BSTR)(b + 1);
		} else
			err = OCR_ERR_MEMALLOC;
		g_free(w);
		TessDeleteText(text);
	} else
		err = OCR_ERR_INTERNAL;
	if (err == OCR_OK && len == 0)
		err = OCR_WRN_NORESULTS;
	pixDestroy(&pix);
	TessBaseAPIDelete(api);
	return err;
}

EXPORT int OCR_Delete(void **pdf)
{
	Engine *e = *pdf;
	if (!e) return OCR_ERR_INVARG;
	if (e->doc) g_object_unref(e->doc);
	g_free(e->pdf);
	g_free(e);
	*pdf = NULL;
	return OCR_OK;
}
