/*
 * Fills the download tab's labels and button captions with text looked up by key through Lang.Get.
 */
using Zenvitor.CommUtilities;

namespace Zenvitor.VideoConverter
{
    partial class FormMain
    {
        private void LoadTextDownload()
        {
            // The colon is appended here rather than taken from the looked-up text.
            labelUrl.Text = Lang.Get("download_url") + ":";
            btAddToDownload.Text = Lang.Get("download_add");
            btAddRangeToDownload.Text = Lang.Get("download_multi_add");
            btRemoveSelected.Text = Lang.Get("remove_selected");
            btConvert.Text = Lang.Get("convert");
            btOpenDownloadDir.Text = Lang.Get("open_folder");
            btPlay.Text = Lang.Get("play");
            // Status label starts at the "ready" text.
            lblStatusDownload.Text = Lang.Get("ready");
        }
    }
}
