/* Stand-in for the native ThreeDeeEssReader_C.dll: reads the triangle meshes and materials of an
 * Autodesk 3DS file (an open chunk format) and hands them to the caller's callbacks in the layout
 * that ThreeDeeEssReader expects:
 *   material: 15 floats (ambient, diffuse, specular rgb 0..1, alpha, shininess 0..1,
 *             u/v offset, u/v scale) followed by the texture file name (no terminator);
 *   per mesh: vertices (type 0: x y z u v), normals per face corner (type 2: x y z, smoothed over
 *             the faces that share a smoothing group) and faces (type 1: i1 i2 i3 material).
 * Built by the build into bin/ as libThreeDeeEssReader_C.so (see MelnoNo.DesktopRuntime.csproj). */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <math.h>

typedef void (*MaterialDelegate)(int iLength);
typedef void (*BufferDelegate)(int iType, int iLength, int iElements);

typedef struct { const unsigned char *p; long size; } File3ds;

static char g_names[256][64]; /* material names, in the order they were reported */
static int g_nMaterials;

static unsigned short U16(const unsigned char *p) { return (unsigned short)(p[0] | (p[1] << 8)); }
static unsigned int U32(const unsigned char *p) { return p[0] | (p[1] << 8) | (p[2] << 16) | ((unsigned int)p[3] << 24); }
static float F32(const unsigned char *p) { unsigned int u = U32(p); float f; memcpy(&f, &u, 4); return f; }

/* a colour chunk (0x0010 float rgb or 0x0011 byte rgb, the first one found) */
static void ReadColor(const unsigned char *p, const unsigned char *end, float *rgb)
{
    while (p + 6 <= end) {
        unsigned short id = U16(p); unsigned int len = U32(p + 2);
        if (len < 6 || p + len > end) return;
        if ((id == 0x0010 || id == 0x0013) && len >= 18) { rgb[0] = F32(p + 6); rgb[1] = F32(p + 10); rgb[2] = F32(p + 14); return; }
        if ((id == 0x0011 || id == 0x0012) && len >= 9) { rgb[0] = p[6] / 255.f; rgb[1] = p[7] / 255.f; rgb[2] = p[8] / 255.f; return; }
        p += len;
    }
}

/* a percentage chunk (0x0030 short or 0x0031 float) as 0..1 */
static float ReadPercent(const unsigned char *p, const unsigned char *end)
{
    if (p + 8 <= end && U16(p) == 0x0030) return (short)U16(p + 6) / 100.f;
    if (p + 10 <= end && U16(p) == 0x0031) return F32(p + 6) / 100.f;
    return 0.f;
}

static void ReadMaterial(const unsigned char *p, const unsigned char *end, unsigned char *buf, int bufSize, MaterialDelegate delMaterial)
{
    float v[15] = { 0, 0, 0, 1, 1, 1, 0, 0, 0, 1, 0, 0, 0, 1, 1 };
    char name[64] = "", texture[256] = "";
    while (p + 6 <= end) {
        unsigned short id = U16(p); unsigned int len = U32(p + 2);
        const unsigned char *q, *qend = p + len;
        if (len < 6 || qend > end) break;
        switch (id) {
        case 0xA000: strncpy(name, (const char *)p + 6, sizeof(name) - 1); break;
        case 0xA010: ReadColor(p + 6, qend, v); break;
        case 0xA020: ReadColor(p + 6, qend, v + 3); break;
        case 0xA030: ReadColor(p + 6, qend, v + 6); break;
        case 0xA050: v[9] = 1.f - ReadPercent(p + 6, qend); break;
        case 0xA040: v[10] = ReadPercent(p + 6, qend); break;
        case 0xA200: /* texture map 1 */
            for (q = p + 6; q + 6 <= qend && U32(q + 2) >= 6 && q + U32(q + 2) <= qend; q += U32(q + 2)) {
                unsigned short sid = U16(q);
                if (sid == 0xA300) strncpy(texture, (const char *)q + 6, sizeof(texture) - 1);
                else if (sid == 0xA354) v[14] = F32(q + 6);
                else if (sid == 0xA356) v[13] = F32(q + 6);
                else if (sid == 0xA358) v[11] = F32(q + 6);
                else if (sid == 0xA35A) v[12] = F32(q + 6);
            }
            break;
        }
        p = qend;
    }
    if (g_nMaterials < 256) strcpy(g_names[g_nMaterials++], name);
    int n = 60 + (int)strlen(texture);
    if (n > bufSize) return;
    memcpy(buf, v, 60);
    memcpy(buf + 60, texture, strlen(texture));
    delMaterial(n);
}

static int FindMaterial(const char *name)
{
    for (int i = 0; i < g_nMaterials; i++) if (strcmp(g_names[i], name) == 0) return i;
    return -1;
}

static void ReadMesh(const unsigned char *p, const unsigned char *end, unsigned char *buf, int bufSize, BufferDelegate delBuffer)
{
    int nVerts = 0, nUv = 0, nFaces = 0;
    const unsigned char *verts = NULL, *uvs = NULL, *faces = NULL, *facesEnd = NULL;
    while (p + 6 <= end) {
        unsigned short id = U16(p); unsigned int len = U32(p + 2);
        if (len < 6 || p + len > end) break;
        if (id == 0x4110 && len >= 8) { nVerts = U16(p + 6); verts = p + 8; if (8 + 12L * nVerts > len) nVerts = 0; }
        else if (id == 0x4140 && len >= 8) { nUv = U16(p + 6); uvs = p + 8; if (8 + 8L * nUv > len) nUv = 0; }
        else if (id == 0x4120 && len >= 8) { nFaces = U16(p + 6); faces = p + 8; facesEnd = p + len; if (8 + 8L * nFaces > len) nFaces = 0; }
        p += len;
    }
    if (nVerts == 0 || (long)nVerts * 20 > bufSize || (long)nFaces * 36 > bufSize) return;

    int *idx = calloc(nFaces * 4 + 1, sizeof(int));
    unsigned int *groups = calloc(nFaces + 1, sizeof(unsigned int));
    float *fn = calloc(nFaces * 3 + 1, sizeof(float));
    int *count = calloc(nVerts + 1, sizeof(int)), *adj = calloc(nFaces * 3 + 1, sizeof(int));
    for (int f = 0; f < nFaces; f++) {
        for (int k = 0; k < 3; k++) { idx[4 * f + k] = U16(faces + 8 * f + 2 * k); if (idx[4 * f + k] >= nVerts) idx[4 * f + k] = 0; }
        idx[4 * f + 3] = -1;
    }
    /* sub chunks of the face list: material groups and smoothing groups */
    for (const unsigned char *q = faces + 8 * nFaces; q + 6 <= facesEnd && U32(q + 2) >= 6 && q + U32(q + 2) <= facesEnd; q += U32(q + 2)) {
        if (U16(q) == 0x4130) {
            const unsigned char *s = q + 6;
            int mat = FindMaterial((const char *)s);
            s += strlen((const char *)s) + 1;
            int n = U16(s);
            for (int i = 0; i < n && s + 4 + 2 * i <= q + U32(q + 2); i++) { int f = U16(s + 2 + 2 * i); if (f < nFaces) idx[4 * f + 3] = mat; }
        } else if (U16(q) == 0x4150 && U32(q + 2) >= 6 + 4L * nFaces) {
            for (int f = 0; f < nFaces; f++) groups[f] = U32(q + 6 + 4 * f);
        }
    }
    /* face normals and, for each vertex, the faces that use it */
    for (int f = 0; f < nFaces; f++) {
        const unsigned char *a = verts + 12 * idx[4 * f], *b = verts + 12 * idx[4 * f + 1], *c = verts + 12 * idx[4 * f + 2];
        float e1[3], e2[3];
        for (int k = 0; k < 3; k++) { e1[k] = F32(b + 4 * k) - F32(a + 4 * k); e2[k] = F32(c + 4 * k) - F32(a + 4 * k); }
        fn[3 * f] = e1[1] * e2[2] - e1[2] * e2[1];
        fn[3 * f + 1] = e1[2] * e2[0] - e1[0] * e2[2];
        fn[3 * f + 2] = e1[0] * e2[1] - e1[1] * e2[0];
        for (int k = 0; k < 3; k++) count[idx[4 * f + k]]++;
    }
    int *start = calloc(nVerts + 1, sizeof(int));
    for (int i = 0; i < nVerts; i++) start[i + 1] = start[i] + count[i];
    memset(count, 0, nVerts * sizeof(int));
    for (int f = 0; f < nFaces; f++) for (int k = 0; k < 3; k++) { int v = idx[4 * f + k]; adj[start[v] + count[v]++] = f; }

    /* vertices: x y z u v */
    float *out = (float *)buf;
    for (int i = 0; i < nVerts; i++) {
        for (int k = 0; k < 3; k++) out[5 * i + k] = F32(verts + 12 * i + 4 * k);
        out[5 * i + 3] = i < nUv ? F32(uvs + 8 * i) : 0.f;
        out[5 * i + 4] = i < nUv ? F32(uvs + 8 * i + 4) : 0.f;
    }
    delBuffer(0, nVerts * 20, nVerts);
    /* normals per face corner */
    for (int f = 0; f < nFaces; f++) {
        for (int k = 0; k < 3; k++) {
            int v = idx[4 * f + k];
            float n[3] = { fn[3 * f], fn[3 * f + 1], fn[3 * f + 2] };
            for (int j = start[v]; j < start[v + 1]; j++) {
                int g = adj[j];
                if (g != f && (groups[g] & groups[f])) { n[0] += fn[3 * g]; n[1] += fn[3 * g + 1]; n[2] += fn[3 * g + 2]; }
            }
            float l = sqrtf(n[0] * n[0] + n[1] * n[1] + n[2] * n[2]);
            if (l > 0) { n[0] /= l; n[1] /= l; n[2] /= l; }
            memcpy(out + 9 * f + 3 * k, n, 12);
        }
    }
    delBuffer(2, nFaces * 36, nFaces * 3);
    /* faces: i1 i2 i3 material */
    memcpy(buf, idx, nFaces * 16);
    delBuffer(1, nFaces * 16, nFaces);
    free(idx); free(groups); free(fn); free(count); free(adj); free(start);
}

/* walks the chunk tree; pass 0 reports the materials, pass 1 the meshes */
static void Walk(const unsigned char *p, const unsigned char *end, int pass, unsigned char *buf, int bufSize, MaterialDelegate delMaterial, BufferDelegate delBuffer)
{
    while (p + 6 <= end) {
        unsigned short id = U16(p); unsigned int len = U32(p + 2);
        if (len < 6 || p + len > end) return;
        if (id == 0x4D4D || id == 0x3D3D) Walk(p + 6, p + len, pass, buf, bufSize, delMaterial, delBuffer);
        else if (id == 0xAFFF && pass == 0) ReadMaterial(p + 6, p + len, buf, bufSize, delMaterial);
        else if (id == 0x4000 && pass == 1) {
            const unsigned char *q = p + 6;
            while (q < p + len && *q) q++;
            Walk(q + 1, p + len, pass, buf, bufSize, delMaterial, delBuffer);
        }
        else if (id == 0x4100 && pass == 1) ReadMesh(p + 6, p + len, buf, bufSize, delBuffer);
        p += len;
    }
}

void Read(const char *strFilename, void *ptrBuffer, int nBufferSize, MaterialDelegate delMaterial, BufferDelegate delBuffer)
{
    FILE *f = fopen(strFilename, "rb");
    if (!f) return;
    fseek(f, 0, SEEK_END);
    long size = ftell(f);
    fseek(f, 0, SEEK_SET);
    unsigned char *data = malloc(size > 0 ? size : 1);
    if (fread(data, 1, size, f) == (size_t)size && size >= 6 && U16(data) == 0x4D4D) {
        g_nMaterials = 0;
        Walk(data, data + size, 0, ptrBuffer, nBufferSize, delMaterial, delBuffer);
        Walk(data, data + size, 1, ptrBuffer, nBufferSize, delMaterial, delBuffer);
    }
    free(data);
    fclose(f);
}
