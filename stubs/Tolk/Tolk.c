/* Stand-in for the Tolk screen-reader bridge (Tolk.dll): speech is written as lines on standard output. */
#include <stdint.h>
#include <stdio.h>
#include <stdbool.h>

#if defined(_WIN32)
#define TOLK_EXPORT __declspec(dllexport)
#else
#define TOLK_EXPORT __attribute__((visibility("default")))
#endif

static bool loaded = false;

TOLK_EXPORT void Tolk_Load(void) { loaded = true; }

TOLK_EXPORT void Tolk_Unload(void) { loaded = false; }

/* bool is one byte, as the callers marshal it (UnmanagedType.I1). */
TOLK_EXPORT bool Tolk_IsLoaded(void) { return loaded; }

TOLK_EXPORT bool Tolk_HasSpeech(void) { return loaded; }

/* The text is UTF-16 (LPWStr). wchar_t is 32 bits on Linux, so it is read as 16-bit units and written
   as one UTF-8 line. */
TOLK_EXPORT bool Tolk_Output(const uint16_t *text, bool interrupt)
{
    (void)interrupt;
    if (!loaded || text == NULL) return false;
    for (const uint16_t *p = text; *p != 0; p++) {
        uint32_t c = *p;
        if (c >= 0xD800 && c <= 0xDBFF && p[1] >= 0xDC00 && p[1] <= 0xDFFF) {
            c = 0x10000 + ((c - 0xD800) << 10) + (p[1] - 0xDC00);
            p++;
        } else if (c >= 0xD800 && c <= 0xDFFF) {
            c = 0xFFFD; /* an unpaired surrogate */
        }
        if (c < 0x80) {
            putchar((int)c);
        } else if (c < 0x800) {
            putchar((int)(0xC0 | (c >> 6)));
            putchar((int)(0x80 | (c & 0x3F)));
        } else if (c < 0x10000) {
            putchar((int)(0xE0 | (c >> 12)));
            putchar((int)(0x80 | ((c >> 6) & 0x3F)));
            putchar((int)(0x80 | (c & 0x3F)));
        } else {
            putchar((int)(0xF0 | (c >> 18)));
            putchar((int)(0x80 | ((c >> 12) & 0x3F)));
            putchar((int)(0x80 | ((c >> 6) & 0x3F)));
            putchar((int)(0x80 | (c & 0x3F)));
        }
    }
    putchar('\n');
    fflush(stdout);
    return true;
}
