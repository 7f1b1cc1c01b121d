/* Stand-in for the native AI inference engine, not the real library.
 * One source, two builds: the default one is libxditk_aisv_predictor.dll (natural struct
 * layout, entry points AisvPredictor...); -DAISVINO gives libxditk_aisvino_predictor.dll
 * (#pragma pack(1), entry points AisvinoPredictor..., plus GetDevices).
 * A model is a plain-text file of key=value lines (see README). Each pixel belongs to the
 * category whose colour is nearest, or to the background; the results are computed from that. */
#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <stb/stb_image.h>

#ifdef AISVINO
#pragma pack(1)
#define API(name) AisvinoPredictor##name
#else
#define API(name) AisvPredictor##name
#endif

#define MAX_ITEMS 256
#define BACKGROUND_DISTANCE 100.0
#define MIN_REGION 16
/* Outlines are drawn this many pixels outside an item, so they stand apart from it. */
#define OUTLINE_GAP 2

enum { SEGMENTATION = 1, OBJECTDETECTION, CLASSIFICATION, ANOMALYDETECTION, ORIENTEDOBJECTDETECTION };

typedef struct { int R, G, B; } CColor;
typedef struct { int w, h, c, depth; unsigned char *data; } CImage;
typedef struct {
    int ModelType, ModelStatus;
    char ProjectName[32], TaskName[32], ProjectVersion[32];
    int ModeType;
    void *extra;
} CModelInfo;
typedef struct { int Index; char Name[32]; CColor Color; float Threshold; } CCategoryItem;
typedef struct { CCategoryItem List[MAX_ITEMS]; int Size; } CCategoryInfo;
typedef struct { float Prob, Width, Height, TopLeftX, TopLeftY; int CategoryID; char Name[32]; CColor Color; } CObjectItem;
typedef struct { float Prob, Width, Height, CenterX, CenterY; int CategoryID, Angle; char Name[32]; CColor Color; } COrientedItem;
typedef struct { CImage Mask; int CategorySize; CCategoryItem CategoryList[MAX_ITEMS]; } CSegmentationInfo;
typedef struct { CObjectItem List[MAX_ITEMS]; int Size; } CObjectInfo;
typedef struct { int CategoryID; float Prob; CColor Color; char Name[32]; } CClassificationInfo;
typedef struct { int CategoryID; CImage Mask; CColor Color; char Name[32]; float Score; } CAnomalyInfo;
typedef struct { COrientedItem List[MAX_ITEMS]; int Size; } COrientedInfo;
typedef struct {
    int status;
    CSegmentationInfo seg;
    CObjectInfo obj;
    CClassificationInfo cls;
    CAnomalyInfo ano;
    COrientedInfo obb;
} CPredictInfo;
#ifdef AISVINO
typedef struct { int Index; char Name[128]; int Supported; } CDeviceItem;
typedef struct { CDeviceItem List[16]; int Size; } CDeviceInfo;
#endif

typedef struct {
    int loaded;
    CModelInfo info;
    CCategoryInfo categories;
    char logFolder[1024];
    char configFile[1024];
    int saveLog, anoFastMode;
} Predictor;

typedef struct { int category, area, minX, minY, maxX, maxY; double sumX, sumY, sumXX, sumYY, sumXY; const int *pixels; } Region;

static void copy_name(char *dst, const char *src) { snprintf(dst, 32, "%s", src ? src : ""); }

static Predictor *create(const char *logFolder)
{
    Predictor *p = calloc(1, sizeof(Predictor));
    snprintf(p->logFolder, sizeof p->logFolder, "%s", logFolder && *logFolder ? logFolder : ".");
    return p;
}

void *API(Create)(void) { return create(NULL); }
void *API(CreateWithLogFolder)(const char *folder) { return create(folder); }
int API(Destroy)(Predictor *p) { free(p); return 1; }

static int parse_type(const char *s)
{
    static const char *names[] = { "Segmentation", "ObjectDetection", "Classification", "AnomalyDetection", "OrientedObjectDetection" };
    for (int i = 0; i < 5; i++)
        if (strcmp(s, names[i]) == 0) return i + 1;
    return 0;
}

static int load(Predictor *p, const char *path)
{
    memset(&p->info, 0, sizeof p->info);
    memset(&p->categories, 0, sizeof p->categories);
    p->loaded = 0;
    FILE *f = path ? fopen(path, "r") : NULL;
    if (!f) return 0;
    char line[512];
    while (fgets(line, sizeof line, f)) {
        line[strcspn(line, "\r\n")] = 0;
        char *value = strchr(line, '=');
        if (!value) continue;
        *value++ = 0;
        if (strcmp(line, "type") == 0) p->info.ModelType = parse_type(value);
        else if (strcmp(line, "project") == 0) copy_name(p->info.ProjectName, value);
        else if (strcmp(line, "task") == 0) copy_name(p->info.TaskName, value);
        else if (strcmp(line, "version") == 0) copy_name(p->info.ProjectVersion, value);
        else if (strcmp(line, "mode") == 0) p->info.ModeType = strcmp(value, "Fast") == 0 ? 1 : strcmp(value, "Enhanced") == 0 ? 2 : 0;
        else if (strcmp(line, "category") == 0 && p->categories.Size < MAX_ITEMS) {
            CCategoryItem *item = &p->categories.List[p->categories.Size];
            char name[32] = "";
            if (sscanf(value, "%31[^,],%d,%d,%d,%f", name, &item->Color.R, &item->Color.G, &item->Color.B, &item->Threshold) == 5) {
                item->Index = p->categories.Size++;
                copy_name(item->Name, name);
            }
        }
    }
    fclose(f);
    p->loaded = p->info.ModelType != 0;
    return p->loaded;
}

#ifdef AISVINO
int API(GetDevices)(Predictor *p, CDeviceInfo *devices)
{
    memset(devices, 0, sizeof *devices);
    snprintf(devices->List[0].Name, 128, "CPU");
    FILE *f = fopen("/proc/cpuinfo", "r");
    char line[512];
    while (f && fgets(line, sizeof line, f)) {
        char *colon = strchr(line, ':');
        if (strncmp(line, "model name", 10) == 0 && colon) {
            line[strcspn(line, "\n")] = 0;
            snprintf(devices->List[0].Name, 128, "%s", colon + 2);
            break;
        }
    }
    if (f) fclose(f);
    devices->List[0].Supported = 1;
    devices->Size = 1;
    return 1;
}

int API(LoadModel)(Predictor *p, const char *path, const int *deviceIds, int count)
{
    CDeviceInfo devices;
    API(GetDevices)(p, &devices);
    for (int i = 0; i < count; i++)
        if (deviceIds[i] < 0 || deviceIds[i] >= devices.Size) { p->loaded = 0; return 0; }
    return load(p, path);
}

int API(CheckDongle)(void) { return 0; }
#else
int API(LoadModel)(Predictor *p, const char *path, int useGpu, int gpuIndex) { (void)useGpu; (void)gpuIndex; return load(p, path); }
int API(CheckDongle)(Predictor *p) { (void)p; return 0; }
#endif

int API(SetConfigFile)(Predictor *p, const char *path)
{
    snprintf(p->configFile, sizeof p->configFile, "%s", path ? path : "");
    return path && access(path, F_OK) == 0;
}

int API(GetModelInfo)(Predictor *p, CModelInfo *info)
{
    memset(info, 0, sizeof *info);
    if (!p->loaded) return 0;
    *info = p->info;
    return 1;
}

int API(GetCategoryInfo)(Predictor *p, CCategoryInfo *info)
{
    memset(info, 0, sizeof *info);
    if (!p->loaded) return 0;
    *info = p->categories;
    return 1;
}

int API(SetCategoryThreshold)(Predictor *p, int index, float threshold)
{
    if (!p->loaded || index < 0 || index >= p->categories.Size) return 0;
    p->categories.List[index].Threshold = threshold;
    return 1;
}

void API(SaveLog)(Predictor *p, int save) { p->saveLog = save; }
int API(EnableAnoFastMode)(Predictor *p, int fast) { p->anoFastMode = fast; return 1; }

CImage API(ReadImage)(Predictor *p, const char *path)
{
    (void)p;
    CImage image = { 0 };
    image.data = stbi_load(path, &image.w, &image.h, &image.c, 0);
    if (!image.data) image.w = image.h = image.c = 0;
    return image;
}

CImage CreateEmptyImage(int w, int h, int c, int depth)
{
    CImage image = { w, h, c, depth, NULL };
    image.data = calloc((size_t)w * h * c * (depth == 1 ? 2 : 1), 1);
    return image;
}

/* Releases the pixels of an image that this library allocated. */
int FreeImage(CImage *image) { free(image->data); image->data = NULL; return 1; }

/* Releases the masks of a prediction result. */
int FreePredictInfo(CPredictInfo *info) { FreeImage(&info->seg.Mask); FreeImage(&info->ano.Mask); return 1; }

static void pixel_rgb(const CImage *image, int i, int rgb[3])
{
    const unsigned char *px = image->data + (size_t)i * image->c;
    for (int k = 0; k < 3; k++) rgb[k] = image->c >= 3 ? px[k] : px[0];
}

/* Category index of every pixel, -1 for background. */
static int *label_pixels(const Predictor *p, const CImage *image)
{
    int n = image->w * image->h;
    int *labels = malloc(sizeof(int) * (n ? n : 1));
    for (int i = 0; i < n; i++) {
        int rgb[3];
        pixel_rgb(image, i, rgb);
        double best = BACKGROUND_DISTANCE;
        labels[i] = -1;
        for (int k = 0; k < p->categories.Size; k++) {
            const CColor *c = &p->categories.List[k].Color;
            double d = sqrt((double)(rgb[0] - c->R) * (rgb[0] - c->R) + (double)(rgb[1] - c->G) * (rgb[1] - c->G) + (double)(rgb[2] - c->B) * (rgb[2] - c->B));
            if (d <= best) { best = d; labels[i] = k; }
        }
    }
    return labels;
}

static CImage new_mask(int w, int h)
{
    CImage mask = { w, h, 1, 0, calloc((size_t)w * h, 1) };
    return mask;
}

/* 4-connected regions of one category with at least MIN_REGION pixels, at most MAX_ITEMS.
 * The pixels of each region are listed in order, which holds every pixel at most once. */
static int find_regions(const int *labels, int w, int h, Region *regions, int *order)
{
    int n = w * h, count = 0, used = 0;
    char *seen = calloc(n ? n : 1, 1);
    int *stack = malloc(sizeof(int) * (n ? n : 1));
    for (int start = 0; start < n && count < MAX_ITEMS; start++) {
        if (seen[start] || labels[start] < 0) continue;
        Region r = { labels[start], 0, w, h, -1, -1, 0, 0, 0, 0, 0, order + used };
        int top = 0;
        stack[top++] = start;
        seen[start] = 1;
        while (top) {
            int i = stack[--top], x = i % w, y = i / w;
            order[used + r.area++] = i;
            if (x < r.minX) r.minX = x;
            if (y < r.minY) r.minY = y;
            if (x > r.maxX) r.maxX = x;
            if (y > r.maxY) r.maxY = y;
            r.sumX += x; r.sumY += y; r.sumXX += (double)x * x; r.sumYY += (double)y * y; r.sumXY += (double)x * y;
            int next[4] = { x > 0 ? i - 1 : -1, x < w - 1 ? i + 1 : -1, y > 0 ? i - w : -1, y < h - 1 ? i + w : -1 };
            for (int k = 0; k < 4; k++)
                if (next[k] >= 0 && !seen[next[k]] && labels[next[k]] == r.category) { seen[next[k]] = 1; stack[top++] = next[k]; }
        }
        if (r.area >= MIN_REGION) { regions[count++] = r; used += r.area; }
    }
    free(stack);
    free(seen);
    return count;
}

static void oriented_item(const Predictor *p, const Region *r, int w, COrientedItem *item)
{
    double cx = r->sumX / r->area, cy = r->sumY / r->area;
    double mu20 = r->sumXX / r->area - cx * cx, mu02 = r->sumYY / r->area - cy * cy, mu11 = r->sumXY / r->area - cx * cy;
    double theta = 0.5 * atan2(2 * mu11, mu20 - mu02);
    double ux = cos(theta), uy = sin(theta), minU = 1e9, maxU = -1e9, minV = 1e9, maxV = -1e9;
    for (int k = 0; k < r->area; k++) {
        double dx = r->pixels[k] % w - cx, dy = r->pixels[k] / w - cy;
        double u = dx * ux + dy * uy, v = -dx * uy + dy * ux;
        if (u < minU) minU = u;
        if (u > maxU) maxU = u;
        if (v < minV) minV = v;
        if (v > maxV) maxV = v;
    }
    item->Width = (float)(maxU - minU + 1);
    item->Height = (float)(maxV - minV + 1);
    item->CenterX = (float)(cx + ux * (maxU + minU) / 2 - uy * (maxV + minV) / 2);
    item->CenterY = (float)(cy + uy * (maxU + minU) / 2 + ux * (maxV + minV) / 2);
    item->Angle = (int)lround(theta * 180.0 / M_PI);
    item->Prob = (float)(r->area / (item->Width * item->Height));
    if (item->Prob > 1) item->Prob = 1;
    item->CategoryID = r->category;
    copy_name(item->Name, p->categories.List[r->category].Name);
    item->Color = p->categories.List[r->category].Color;
}

int API(Predict)(Predictor *p, const CImage *image, CPredictInfo *out)
{
    memset(out, 0, sizeof *out);
    if (!p->loaded || !image || !image->data || image->w <= 0 || image->h <= 0) return 0;
    int w = image->w, h = image->h, n = w * h;
    int *labels = label_pixels(p, image);
    int counts[MAX_ITEMS] = { 0 };
    for (int i = 0; i < n; i++)
        if (labels[i] >= 0) counts[labels[i]]++;
    const CCategoryInfo *cats = &p->categories;
    switch (p->info.ModelType) {
    case CLASSIFICATION: {
        int best = 0;
        for (int k = 1; k < cats->Size; k++)
            if (counts[k] > counts[best]) best = k;
        float share = cats->Size ? (float)counts[best] / n : 0;
        out->cls.Prob = share * 100;
        out->cls.CategoryID = -1;
        if (cats->Size && share >= cats->List[best].Threshold) {
            out->cls.CategoryID = best;
            copy_name(out->cls.Name, cats->List[best].Name);
            out->cls.Color = cats->List[best].Color;
        }
        break;
    }
    case ANOMALYDETECTION: {
        out->ano.Mask = new_mask(w, h);
        int flawed = 0, scored = 0;
        for (int i = 0; i < n; i++) {
            if (labels[i] != 1) continue;
            out->ano.Mask.data[i] = 255;
            if (!p->anoFastMode || (i / w) % 2 == 0) flawed++;
        }
        for (int y = 0; y < h; y++)
            if (!p->anoFastMode || y % 2 == 0) scored += w;
        out->ano.Score = 100.0f * flawed / scored;
        int id = cats->Size > 1 && out->ano.Score / 100 >= cats->List[1].Threshold ? 1 : 0;
        out->ano.CategoryID = id;
        if (id < cats->Size) {
            copy_name(out->ano.Name, cats->List[id].Name);
            out->ano.Color = cats->List[id].Color;
        }
        break;
    }
    case SEGMENTATION:
        out->seg.Mask = new_mask(w, h);
        for (int i = 0; i < n; i++) out->seg.Mask.data[i] = (unsigned char)(labels[i] + 1);
        for (int k = 0; k < cats->Size; k++)
            if ((float)counts[k] / n >= cats->List[k].Threshold) out->seg.CategoryList[out->seg.CategorySize++] = cats->List[k];
        break;
    case OBJECTDETECTION:
    case ORIENTEDOBJECTDETECTION: {
        Region *regions = malloc(sizeof(Region) * MAX_ITEMS);
        int *order = malloc(sizeof(int) * n);
        int count = find_regions(labels, w, h, regions, order);
        for (int k = 0; k < count; k++) {
            const Region *r = &regions[k];
            const CCategoryItem *cat = &cats->List[r->category];
            if (p->info.ModelType == OBJECTDETECTION) {
                CObjectItem item = { 0 };
                item.TopLeftX = (float)r->minX;
                item.TopLeftY = (float)r->minY;
                item.Width = (float)(r->maxX - r->minX + 1);
                item.Height = (float)(r->maxY - r->minY + 1);
                item.Prob = r->area / (item.Width * item.Height);
                item.CategoryID = r->category;
                copy_name(item.Name, cat->Name);
                item.Color = cat->Color;
                if (item.Prob >= cat->Threshold) out->obj.List[out->obj.Size++] = item;
            } else {
                COrientedItem item = { 0 };
                oriented_item(p, r, w, &item);
                if (item.Prob >= cat->Threshold) out->obb.List[out->obb.Size++] = item;
            }
        }
        free(order);
        free(regions);
        break;
    }
    }
    free(labels);
    if (p->saveLog) {
        char path[1100];
        snprintf(path, sizeof path, "%s/predictor.log", p->logFolder);
        FILE *f = fopen(path, "a");
        if (f) {
            fprintf(f, "predict %dx%dx%d type=%d cls=%d ano=%.2f seg=%d obj=%d obb=%d\n", w, h, image->c, p->info.ModelType,
                    out->cls.CategoryID, out->ano.Score, out->seg.CategorySize, out->obj.Size, out->obb.Size);
            fclose(f);
        }
    }
    return 1;
}

static void paint(CImage *image, int x, int y, CColor color, int blend)
{
    if (x < 0 || y < 0 || x >= image->w || y >= image->h) return;
    unsigned char *px = image->data + ((size_t)y * image->w + x) * image->c;
    int rgb[3] = { color.R, color.G, color.B };
    if (image->c < 3) {
        int grey = (color.R + color.G + color.B) / 3;
        px[0] = (unsigned char)(blend ? (px[0] + grey) / 2 : grey);
        return;
    }
    for (int k = 0; k < 3; k++) px[k] = (unsigned char)(blend ? (px[k] + rgb[k]) / 2 : rgb[k]);
}

static void line(CImage *image, double x0, double y0, double x1, double y1, CColor color)
{
    int steps = (int)fmax(fabs(x1 - x0), fabs(y1 - y0)) + 1;
    for (int s = 0; s <= steps; s++)
        paint(image, (int)lround(x0 + (x1 - x0) * s / steps), (int)lround(y0 + (y1 - y0) * s / steps), color, 0);
}

/* Blends each mask pixel whose value v is in 1..size-1 with palette[v]. */
static void blend_mask(CImage *image, const CImage *mask, const CColor *palette, int size)
{
    if (!mask->data || mask->w != image->w || mask->h != image->h) return;
    for (int i = 0; i < image->w * image->h; i++) {
        int v = mask->data[i];
        if (v > 0 && v < size) paint(image, i % image->w, i / image->w, palette[v], 1);
    }
}

CImage API(VisualizeResult)(Predictor *p, const CImage *image, const CPredictInfo *info, int showText)
{
    (void)showText;
    CImage out = { 0 };
    if (!image || !image->data) return out;
    out = *image;
    size_t size = (size_t)image->w * image->h * image->c;
    out.data = malloc(size ? size : 1);
    memcpy(out.data, image->data, size);
    if (!p->loaded) return out;
    CColor palette[256] = { { 0 } };
    switch (p->info.ModelType) {
    case CLASSIFICATION: {
        int border = image->w < image->h ? image->w / 40 + 2 : image->h / 40 + 2;
        if (info->cls.CategoryID < 0) break;
        for (int y = 0; y < image->h; y++)
            for (int x = 0; x < image->w; x++)
                if (x < border || y < border || x >= image->w - border || y >= image->h - border) paint(&out, x, y, info->cls.Color, 0);
        break;
    }
    case ANOMALYDETECTION:
        palette[255] = p->categories.Size > 1 ? p->categories.List[1].Color : info->ano.Color;
        blend_mask(&out, &info->ano.Mask, palette, 256);
        break;
    case SEGMENTATION:
        for (int k = 0; k < p->categories.Size && k < 255; k++) palette[k + 1] = p->categories.List[k].Color;
        blend_mask(&out, &info->seg.Mask, palette, p->categories.Size + 1);
        break;
    case OBJECTDETECTION:
        for (int k = 0; k < info->obj.Size && k < MAX_ITEMS; k++) {
            const CObjectItem *it = &info->obj.List[k];
            double x0 = it->TopLeftX - OUTLINE_GAP, y0 = it->TopLeftY - OUTLINE_GAP, x1 = it->TopLeftX + it->Width - 1 + OUTLINE_GAP, y1 = it->TopLeftY + it->Height - 1 + OUTLINE_GAP;
            line(&out, x0, y0, x1, y0, it->Color);
            line(&out, x1, y0, x1, y1, it->Color);
            line(&out, x1, y1, x0, y1, it->Color);
            line(&out, x0, y1, x0, y0, it->Color);
        }
        break;
    case ORIENTEDOBJECTDETECTION:
        for (int k = 0; k < info->obb.Size && k < MAX_ITEMS; k++) {
            const COrientedItem *it = &info->obb.List[k];
            double a = it->Angle * M_PI / 180.0, ux = cos(a), uy = sin(a), hw = (it->Width - 1) / 2 + OUTLINE_GAP, hh = (it->Height - 1) / 2 + OUTLINE_GAP;
            double cx[4], cy[4];
            for (int c = 0; c < 4; c++) {
                double su = (c == 0 || c == 3) ? -hw : hw, sv = c < 2 ? -hh : hh;
                cx[c] = it->CenterX + su * ux - sv * uy;
                cy[c] = it->CenterY + su * uy + sv * ux;
            }
            for (int c = 0; c < 4; c++) line(&out, cx[c], cy[c], cx[(c + 1) % 4], cy[(c + 1) % 4], it->Color);
        }
        break;
    }
    return out;
}
