/*
 * Quality levels whose numeric values index SpideredVideoInfo's per-host tag rows, plus search
 * sites.
 */
namespace Zenvitor.Net.Video
{
    public enum enumVideoQuality
    {
        Quality_3D = 0,
        Quality_4K = 1,
        Quality_HD = 2,
        Quality_SD = 3,
        Quality_LD = 4,
        Quality_Audio = 5
    }

    public enum enumSearchWebsite
    {
        YouTube = 0
    }
}
