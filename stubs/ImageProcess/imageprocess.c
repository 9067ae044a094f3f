/*
 * Stand-in for ImageProcess.dll, the OpenGL renderer TimelineBuilder opens a GL context with around its
 * render call (static int ZenviTor::ImageProcess::OpenGL::Initialize(void) and void Deinitialize(void)).
 * The timeline is rendered by the MediaLib stand-in through ffmpeg, which needs no GL context, so both
 * calls only succeed. ELF can't export the MSVC names (?Initialize@OpenGL@ImageProcess@ZenviTor@@SAHXZ):
 * TimelineBuilder.exe.config maps them to these names with <dllentry>.
 */

int ImageProcess_OpenGL_Initialize(void)
{
    return 1;
}

void ImageProcess_OpenGL_Deinitialize(void)
{
}
