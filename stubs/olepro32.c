/* olepro32: a plain native stand-in for OLE's property frame (OleCreatePropertyFrame) on machines without
 * Windows. Mono loads it as libolepro32.so from beside CallaFen.exe for MyMediaBox's DllImport. It stands for
 * a modal property sheet that the user closes at once: it writes one line to standard error with the number
 * of objects and each page CLSID it was handed, and returns S_OK. */
#include <stdint.h>
#include <stdio.h>

typedef struct
{
    uint32_t Data1;
    uint16_t Data2, Data3;
    uint8_t Data4[8];
} CLSID;

int32_t OleCreatePropertyFrame(void *hwndOwner, int32_t x, int32_t y, const uint16_t *lpszCaption,
    int32_t cObjects, void **ppUnk, int32_t cPages, const CLSID *pPageClsID, int32_t lcid,
    int32_t dwReserved, void *pvReserved)
{
    int i;
    fprintf(stderr, "OleCreatePropertyFrame: %d object(s), %d page(s):", cObjects, cPages);
    for (i = 0; i < cPages; i++)
    {
        const CLSID *c = &pPageClsID[i];
        fprintf(stderr, " {%08X-%04X-%04X-%02X%02X-%02X%02X%02X%02X%02X%02X}", c->Data1, c->Data2, c->Data3,
            c->Data4[0], c->Data4[1], c->Data4[2], c->Data4[3], c->Data4[4], c->Data4[5], c->Data4[6],
            c->Data4[7]);
    }
    fprintf(stderr, "\n");
    return 0;
}
