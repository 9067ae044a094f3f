/*
 * Websites known for playlists, numbered from zero, with None as the last value.
 */
namespace Zenvitor.Net.Video
{
    public enum enumVideoPlaylistWebsite
    {
        YouTube = 0,
        Vevo = 1,
        SafariBooksonline = 2,
        Lynda = 3,
        NHKOrJP = 4,
        RaiTV = 5,
        TuDou = 6,
        LeTV = 7,
        None = 8
    }
}
