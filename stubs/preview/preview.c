/* Stand-in for the native renderer preview.dll (not to be had here) that the preview plug-in
 * (002) calls: it draws nothing, since under Mono the window and device-context handles are not
 * GDI handles, and writes one line per call to stderr. Built by 002's project into
 * UIPlugins/preview.dll, where Mono finds it for DllImport("preview.dll"). */
#include <stdio.h>
#include <stdint.h>

int Init(void *hWnd)
{
    fprintf(stderr, "preview: Init(%p)\n", hWnd);
    return 1;
}

int SetWindowParent(void *hWnd)
{
    fprintf(stderr, "preview: SetWindowParent(%p)\n", hWnd);
    return 1;
}

void Draw(void *hdc, const uint8_t *image, uint32_t imageSize, uint32_t imageVersion, int32_t channel)
{
    (void)image;
    fprintf(stderr, "preview: Draw(%p, image of %u bytes, version %08X, channel %d)\n", hdc, imageSize, imageVersion, channel);
}

void Exit(void)
{
    fprintf(stderr, "preview: Exit()\n");
}
