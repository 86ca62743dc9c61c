/*
 * Stand-in for the Windows calls that Mono on Linux lacks; it is not Windows, only enough of it
 * for the library's own code to run here.
 *
 * - user32/gdi32 (GetDC, ReleaseDC, SelectObject, GetFontData, DeleteObject): PdfSharp's GDI build
 *   reads a font's bytes through them. Under Mono, Font.ToHfont() is libgdiplus's font; the DC
 *   remembers the font selected into it, and GetFontData gives the file that fontconfig matches
 *   to that font's family and style.
 * - advapi32/kernel32 (OpenProcessToken, GetTokenInformation, ConvertSidToStringSid,
 *   ConvertStringSidToSid, GetLengthSid, LookupAccountSid, CloseHandle, LocalFree): ProcessInfo
 *   asks them for the user of a process. They answer for the Unix user of the calling process,
 *   whose SID is S-1-22-1-<uid>.
 *
 * Mono marshals the strings of these calls as UTF-8 (char *) and frees returned ones with free().
 */
#include <errno.h>
#include <fontconfig/fontconfig.h>
#include <pwd.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define GDI_ERROR 0xFFFFFFFFu
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_INVALID_PARAMETER 87
#define ERROR_NONE_MAPPED 1332

/* ---- user32 / gdi32 ---------------------------------------------------------------------- */

/* libgdiplus */
extern int GdipGetFamily(void *font, void **family);
extern int GdipGetFamilyName(void *family, uint16_t name[32], int language);
extern int GdipGetFontStyle(void *font, int *style);

typedef struct { void *font; } DC;

void *GetDC(void *hwnd)
{
    (void)hwnd;
    return calloc(1, sizeof(DC));
}

int ReleaseDC(void *hwnd, void *hdc)
{
    (void)hwnd;
    free(hdc);
    return 1;
}

void *SelectObject(void *hdc, void *obj)
{
    DC *dc = hdc;
    void *old = dc->font;
    dc->font = obj;
    return old;
}

/* The fonts are libgdiplus's, owned by their System.Drawing.Font: nothing to free here. */
int DeleteObject(void *obj)
{
    return obj != NULL;
}

/* The file that fontconfig matches to the font selected into the DC, or NULL. */
static char *matched_font_file(DC *dc)
{
    void *family = NULL;
    uint16_t wname[32] = { 0 };
    char name[128];
    int style = 0, i, n = 0;
    if (dc == NULL || dc->font == NULL || GdipGetFamily(dc->font, &family) != 0
        || GdipGetFamilyName(family, wname, 0) != 0 || GdipGetFontStyle(dc->font, &style) != 0)
        return NULL;
    for (i = 0; i < 32 && wname[i] != 0 && n < (int)sizeof(name) - 1; i++)
        name[n++] = wname[i] < 0x80 ? (char)wname[i] : '?';
    name[n] = '\0';

    FcPattern *pattern = FcPatternCreate();
    FcPatternAddString(pattern, FC_FAMILY, (const FcChar8 *)name);
    FcPatternAddInteger(pattern, FC_WEIGHT, (style & 1) ? FC_WEIGHT_BOLD : FC_WEIGHT_REGULAR);
    FcPatternAddInteger(pattern, FC_SLANT, (style & 2) ? FC_SLANT_ITALIC : FC_SLANT_ROMAN);
    FcConfigSubstitute(NULL, pattern, FcMatchPattern);
    FcDefaultSubstitute(pattern);
    FcResult result;
    FcPattern *match = FcFontMatch(NULL, pattern, &result);
    char *file = NULL;
    FcChar8 *path;
    if (match != NULL && FcPatternGetString(match, FC_FILE, 0, &path) == FcResultMatch)
        file = strdup((const char *)path);
    if (match != NULL)
        FcPatternDestroy(match);
    FcPatternDestroy(pattern);
    return file;
}

/* Table 0 only: the whole font file. With no buffer, its size; else copies from offset. */
uint32_t GetFontData(void *hdc, uint32_t table, uint32_t offset, void *buffer, uint32_t size)
{
    if (table != 0)
        return GDI_ERROR;
    char *file = matched_font_file(hdc);
    FILE *f = file ? fopen(file, "rb") : NULL;
    free(file);
    if (f == NULL)
        return GDI_ERROR;
    fseek(f, 0, SEEK_END);
    long length = ftell(f);
    uint32_t result = (uint32_t)length;
    if (buffer != NULL && size > 0) {
        if (offset > (uint32_t)length || fseek(f, offset, SEEK_SET) != 0)
            result = GDI_ERROR;
        else
            result = (uint32_t)fread(buffer, 1, size, f);
    }
    fclose(f);
    return result;
}

/* ---- advapi32 / kernel32 ----------------------------------------------------------------- */

#define SID_LENGTH 16 /* revision, count, authority[6], two sub-authorities */

typedef struct { uid_t uid; } TOKEN;
typedef struct { void *sid; uint32_t attributes; } TOKEN_USER;

static void make_sid(unsigned char *sid, uint32_t uid)
{
    uint32_t sub[2] = { 1, uid };
    memset(sid, 0, SID_LENGTH);
    sid[0] = 1;
    sid[1] = 2;
    sid[7] = 22;
    memcpy(sid + 8, sub, sizeof(sub));
}

int OpenProcessToken(void *process, int access, void **token)
{
    (void)process; (void)access;
    TOKEN *t = malloc(sizeof(TOKEN));
    t->uid = getuid();
    *token = t;
    return 1;
}

int CloseHandle(void *handle)
{
    free(handle);
    return 1;
}

void *LocalFree(void *mem)
{
    free(mem);
    return NULL;
}

/* As on Windows, the SID lies in the caller's buffer, after the TOKEN_USER that points at it. */
int GetTokenInformation(void *token, int infoClass, void *info, int length, int *needed)
{
    *needed = sizeof(TOKEN_USER) + SID_LENGTH;
    if (infoClass != 1 /* TokenUser */) {
        errno = ERROR_INVALID_PARAMETER;
        return 0;
    }
    if (length < *needed) {
        errno = ERROR_INSUFFICIENT_BUFFER;
        return 0;
    }
    TOKEN_USER *user = info;
    user->sid = (unsigned char *)info + sizeof(TOKEN_USER);
    user->attributes = 0;
    make_sid(user->sid, ((TOKEN *)token)->uid);
    return 1;
}

uint32_t GetLengthSid(const unsigned char *sid)
{
    return 8 + 4u * sid[1];
}

int ConvertSidToStringSid(const unsigned char *sid, char **text)
{
    char buffer[160];
    uint64_t authority = 0;
    int i, n;
    for (i = 2; i < 8; i++)
        authority = (authority << 8) | sid[i];
    n = snprintf(buffer, sizeof(buffer), "S-%u-%llu", sid[0], (unsigned long long)authority);
    for (i = 0; i < sid[1] && n < (int)sizeof(buffer); i++) {
        uint32_t sub;
        memcpy(&sub, sid + 8 + 4 * i, 4);
        n += snprintf(buffer + n, sizeof(buffer) - n, "-%u", sub);
    }
    *text = strdup(buffer);
    return 1;
}

int ConvertStringSidToSid(const char *text, unsigned char **sid)
{
    unsigned int revision;
    unsigned long long authority, sub1, sub2;
    if (text == NULL || sscanf(text, "S-%u-%llu-%llu-%llu", &revision, &authority, &sub1, &sub2) != 4
        || revision != 1 || authority != 22 || sub1 != 1) {
        errno = ERROR_INVALID_PARAMETER;
        return 0;
    }
    *sid = malloc(SID_LENGTH);
    make_sid(*sid, (uint32_t)sub2);
    return 1;
}

/* Name from the password database, the host name as the domain. */
int LookupAccountSid(const char *system, const unsigned char *sid, char *name, uint32_t *cchName,
                     char *domain, uint32_t *cchDomain, int *use)
{
    (void)system;
    uint32_t uid;
    char host[256] = "";
    if (sid[0] != 1 || sid[1] != 2 || sid[7] != 22) {
        errno = ERROR_NONE_MAPPED;
        return 0;
    }
    memcpy(&uid, sid + 12, 4);
    struct passwd *pw = getpwuid(uid);
    if (pw == NULL) {
        errno = ERROR_NONE_MAPPED;
        return 0;
    }
    gethostname(host, sizeof(host) - 1);
    uint32_t nameLength = strlen(pw->pw_name), domainLength = strlen(host);
    if (*cchName <= nameLength || *cchDomain <= domainLength) {
        *cchName = nameLength + 1;
        *cchDomain = domainLength + 1;
        errno = ERROR_INSUFFICIENT_BUFFER;
        return 0;
    }
    memcpy(name, pw->pw_name, nameLength + 1);
    memcpy(domain, host, domainLength + 1);
    *cchName = nameLength;
    *cchDomain = domainLength;
    *use = 1; /* SidTypeUser */
    return 1;
}
