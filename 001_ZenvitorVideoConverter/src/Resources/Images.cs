/*
 * Keeps one shared Icon and a large set of System.Drawing Image objects as static read-only
 * properties, each copied from a member of Properties.Resources. The static constructor calls
 * Refresh before any member can be read, so outside code never sees the properties unassigned.
 * Each later Refresh reads every resource member again and overwrites the stored reference. No
 * property is read while another is assigned, so the statements in Refresh are independent and
 * their order changes nothing. Anyone who kept a reference from before a Refresh keeps that
 * object; only new reads through the properties return the reloaded ones.
 */
using System.Drawing;


namespace Zenvitor.VideoConverter.Resources
{
    /// <summary>
    /// A static class cannot be instantiated, so its only state is the compiler-generated backing
    /// field behind each auto-property, shared by every caller in the process. Every setter is
    /// private and the shown code assigns them only inside Refresh, which makes Refresh the single
    /// place that decides what each property holds.
    /// </summary>
    public static class Images
    {
        /// <summary>
        /// The runtime runs this once, before the first read of any property or the first call to
        /// Refresh, and makes other threads that touch the class wait until it returns. An
        /// exception escaping Refresh here is rethrown as TypeInitializationException, and every
        /// later access to Images fails the same way for the rest of the process. One failing
        /// resource getter on first load therefore takes down all of the images, not only its own.
        /// </summary>
        static Images()
        {
            // Filling the properties through Refresh keeps a single list of assignments for both
            // the first load and every reload. A new image therefore needs a property declaration
            // below and one assignment inside Refresh; nothing has to change in this constructor.
            Refresh();
        }

        /// <summary>
        /// Overwrites every property with the current value of its Properties.Resources member, one
        /// plain assignment after another, with no lock and no exception handling. If a getter
        /// throws part way through, properties assigned earlier already hold the new references,
        /// later ones keep their previous values, and the exception reaches the caller. A thread
        /// reading properties while another thread runs Refresh can likewise see some old and some
        /// new references. Replaced objects are not disposed or released here, so their lifetime
        /// depends on whoever else still refers to them.
        /// </summary>
        public static void Refresh()
        {
            // The only Icon-typed assignment in the method; every other target is an Image
            // property. The compiler therefore requires this resource member to be usable as an
            // Icon. Switching either side to another type also means changing the declaration in
            // the Icon region.
            video_convert_inverse = Properties.Resources.video_convert_inverse;

            // Nothing here checks for null. If a resource getter returned null, the property would
            // simply hold null until the next Refresh, and the problem would only show up where a
            // caller draws the image.
            other_popup_loading = Properties.Resources.other_popup_loading;
            // Names ending in _normal, _hover and _down recur throughout as sets of three, each
            // read from its own resource member. A set stays consistent after a reload only
            // because all three members are reassigned within the same call. Adding a fourth
            // state, as the volume images do with _disable, needs its own property and its own
            // assignment.
            other_list_play_normal = Properties.Resources.other_list_play_normal;
            other_list_play_hover = Properties.Resources.other_list_play_hover;
            other_list_play_down = Properties.Resources.other_list_play_down;
            // pop_warning_old and pop_warning come from two separate resource members, so
            // replacing the resource behind one leaves the other unchanged. The pop_ images are
            // also split across the method: three more, pop_invalid, pop_right and pop_trial, are
            // assigned near the end beside poweredby.
            pop_warning_old = Properties.Resources.pop_warning_old;
            pop_warning = Properties.Resources.pop_warning;
            pop_error = Properties.Resources.pop_error;
            pop_ok = Properties.Resources.pop_ok;
            pop_question = Properties.Resources.pop_question;
            pop_information = Properties.Resources.pop_information;
            // The player_zoom_ images are a separate family from the zoom_large_ triple assigned
            // further down. Both families are loaded, and each property reads only its own
            // resource member.
            player_zoom_large_down = Properties.Resources.player_zoom_large_down;
            player_zoom_large_hover = Properties.Resources.player_zoom_large_hover;
            // Here the property and resource names differ: player_zoom_large_normal reads the
            // member spelled player_zoom_large_mormal. A text search for either name will not find
            // the other. Renaming the resource means editing this right-hand side, or the build
            // stops compiling.
            player_zoom_large_normal = Properties.Resources.player_zoom_large_mormal;
            player_zoom_mini_down = Properties.Resources.player_zoom_mini_down;
            player_zoom_mini_hover = Properties.Resources.player_zoom_mini_hover;
            player_zoom_mini_normal = Properties.Resources.player_zoom_mini_normal;

            // Most properties from here on share their exact name with the resource member they
            // read. Each right-hand side is a compile-time member access, so a resource that is
            // renamed or removed shows up as a build error on its line here, not as a null at run
            // time.
            add_down = Properties.Resources.add_down;
            add_hover = Properties.Resources.add_hover;
            add_normal = Properties.Resources.add_normal;
            arrow_down = Properties.Resources.arrow_down;
            arrow_single = Properties.Resources.arrow_single;
            arrow_up = Properties.Resources.arrow_up;
            cart_down = Properties.Resources.cart_down;
            cart_hover = Properties.Resources.cart_hover;
            cart_normal = Properties.Resources.cart_normal;
            check_down = Properties.Resources.check_down;
            check_hover = Properties.Resources.check_hover;
            check_normal = Properties.Resources.check_normal;
            clear_list_down = Properties.Resources.clear_list_down;
            clear_list_hover = Properties.Resources.clear_list_hover;
            clear_list_normal = Properties.Resources.clear_list_normal;
            close_down = Properties.Resources.close_down;
            close_hover = Properties.Resources.close_hover;
            close_normal = Properties.Resources.close_normal;
            // Names with no state suffix, such as control_video_bar, icon_convert and
            // icon_convert_large, stand alone. The set holds no hover or down companion for them,
            // so a caller has no extra image to pick for another state of these.
            control_video_bar = Properties.Resources.control_video_bar;
            edit_down = Properties.Resources.edit_down;
            edit_hover = Properties.Resources.edit_hover;
            edit_normal = Properties.Resources.edit_normal;
            icon_convert = Properties.Resources.icon_convert;
            icon_convert_large = Properties.Resources.icon_convert_large;
            max_down = Properties.Resources.max_down;
            max_hover = Properties.Resources.max_hover;
            max_normal = Properties.Resources.max_normal;
            menu_down = Properties.Resources.menu_down;
            menu_hover = Properties.Resources.menu_hover;
            menu_normal = Properties.Resources.menu_normal;
            min_down = Properties.Resources.min_down;
            min_hover = Properties.Resources.min_hover;
            min_normal = Properties.Resources.min_normal;
            // The open_imge_ spelling is the same on both sides of each assignment, so it must be
            // kept exactly as written. A property renamed to another spelling would still have to
            // read the member under this one.
            open_imge_down = Properties.Resources.open_imge_down;
            open_imge_hover = Properties.Resources.open_imge_hover;
            open_imge_normal = Properties.Resources.open_imge_normal;
            output_down = Properties.Resources.output_down;
            output_hover = Properties.Resources.output_hover;
            output_normal = Properties.Resources.output_normal;
            play_down = Properties.Resources.play_down;
            play_hover = Properties.Resources.play_hover;
            play_normal = Properties.Resources.play_normal;
            // music_pic is assigned among the button images but declared at the end of the Image
            // region, after the subtitle images. Declaration order and assignment order are
            // unrelated, and neither one affects behaviour.
            music_pic = Properties.Resources.music_pic;
            produce_bg = Properties.Resources.produce_bg;
            produce_fg = Properties.Resources.produce_fg;
            profile_arrow_down = Properties.Resources.profile_arrow_down;
            profile_arrow_hover = Properties.Resources.profile_arrow_hover;
            profile_arrow_normal = Properties.Resources.profile_arrow_normal;
            remove_selected_down = Properties.Resources.remove_selected_down;
            remove_selected_hover = Properties.Resources.remove_selected_hover;
            remove_selected_normal = Properties.Resources.remove_selected_normal;
            restore_down = Properties.Resources.restore_down;
            restore_hover = Properties.Resources.restore_hover;
            restore_normal = Properties.Resources.restore_normal;
            screenshot_down = Properties.Resources.screenshot_down;
            screenshot_hover = Properties.Resources.screenshot_hover;
            screenshot_normal = Properties.Resources.screenshot_normal;
            stop_down = Properties.Resources.stop_down;
            stop_hover = Properties.Resources.stop_hover;
            stop_normal = Properties.Resources.stop_normal;
            // stop_large has a hover image but no down image, unlike the stop_ triple just above
            // it. The two stop families are independent resources.
            stop_large = Properties.Resources.stop_large;
            stop_large_hover = Properties.Resources.stop_large_hover;
            top_tab_line = Properties.Resources.top_tab_line;
            video_bar = Properties.Resources.video_bar;
            video_bar_bg = Properties.Resources.video_bar_bg;
            video_play_cover = Properties.Resources.video_play_cover;
            // The four volume_control images carry no state suffix and are separate from the
            // volume_ button triples that follow.
            volume_control = Properties.Resources.volume_control;
            volume_control_bar = Properties.Resources.volume_control_bar;
            volume_control_bg = Properties.Resources.volume_control_bg;
            volume_control_frame_bg = Properties.Resources.volume_control_frame_bg;
            volume_down = Properties.Resources.volume_down;
            volume_hover = Properties.Resources.volume_hover;
            volume_normal = Properties.Resources.volume_normal;
            // The property names put no before the state (volume_no_down), while the resource
            // members put it after (volume_down_no). All three assignments swap the order the same
            // way, and this is the only place that mapping is written. Renaming either side means
            // editing these three lines together.
            volume_no_down = Properties.Resources.volume_down_no;
            volume_no_hover = Properties.Resources.volume_hover_no;
            volume_no_normal = Properties.Resources.volume_normal_no;
            // volume_disable gives the volume family four states: normal, hover, down and disable.
            // The volume_no_ family has no disable image of its own.
            volume_disable = Properties.Resources.volume_disable;
            // zoom_large_ is a plain triple read from same-named members, independent of the
            // player_zoom_large_ images near the top.
            zoom_large_down = Properties.Resources.zoom_large_down;
            zoom_large_hover = Properties.Resources.zoom_large_hover;
            zoom_large_normal = Properties.Resources.zoom_large_normal;
            max_view_down = Properties.Resources.max_view_down;
            max_view_hover = Properties.Resources.max_view_hover;
            max_view_normal = Properties.Resources.max_view_normal;
            // list_close_ is the only list_ entry loaded as a full normal, hover and down triple.
            // The remaining list_ images are single, unsuffixed members.
            list_close_down = Properties.Resources.list_close_down;
            list_close_hover = Properties.Resources.list_close_hover;
            list_close_normal = Properties.Resources.list_close_normal;
            list_edit = Properties.Resources.list_edit;
            list_edit_name = Properties.Resources.list_edit_name;
            list_input_arrow = Properties.Resources.list_input_arrow;
            list_program_bar = Properties.Resources.list_program_bar;
            list_program_bar_bg = Properties.Resources.list_program_bar_bg;
            list_subtitle = Properties.Resources.list_subtitle;
            list_volume = Properties.Resources.list_volume;
            // list_converting, list_waiting, list_finish and list_fail are four independent
            // images. Nothing in this class ties them to a status value, so whatever picks one of
            // them for a list row does that mapping itself.
            list_converting = Properties.Resources.list_converting;
            list_waiting = Properties.Resources.list_waiting;
            list_finish = Properties.Resources.list_finish;
            list_fail = Properties.Resources.list_fail;
            list_merge_lock = Properties.Resources.list_merge_lock;
            // The edit_play_ block mixes naming schemes. Some images have a bare base name plus
            // _down and _hover, some add _disable, and some, such as edit_play_bar_bg, have only a
            // base name. Each property still reads exactly its same-named resource member.
            edit_add = Properties.Resources.edit_add;
            edit_play_bar_bg = Properties.Resources.edit_play_bar_bg;
            edit_play_control = Properties.Resources.edit_play_control;
            edit_play_next_file = Properties.Resources.edit_play_next_file;
            // Only the file-navigation images have _disable variants. edit_play_next_video and
            // edit_play_pre_video have base, down and hover images but no disable member, so a
            // disabled look for them would need a new resource, a new property and a new
            // assignment.
            edit_play_next_file_disable = Properties.Resources.edit_play_next_file_disable;
            edit_play_next_file_down = Properties.Resources.edit_play_next_file_down;
            edit_play_next_file_hover = Properties.Resources.edit_play_next_file_hover;
            edit_play_next_video = Properties.Resources.edit_play_next_video;
            edit_play_next_video_down = Properties.Resources.edit_play_next_video_down;
            edit_play_next_video_hover = Properties.Resources.edit_play_next_video_hover;
            edit_play_pre_file = Properties.Resources.edit_play_pre_file;
            edit_play_pre_file_disable = Properties.Resources.edit_play_pre_file_disable;
            edit_play_pre_file_down = Properties.Resources.edit_play_pre_file_down;
            edit_play_pre_file_hover = Properties.Resources.edit_play_pre_file_hover;
            edit_play_pre_video = Properties.Resources.edit_play_pre_video;
            edit_play_pre_video_down = Properties.Resources.edit_play_pre_video_down;
            edit_play_pre_video_hover = Properties.Resources.edit_play_pre_video_hover;
            // edit_play_select has hover, disable, left and right images but no down image. Each
            // of the five is read from its own member.
            edit_play_select = Properties.Resources.edit_play_select;
            edit_play_select_hover = Properties.Resources.edit_play_select_hover;
            edit_play_select_disable = Properties.Resources.edit_play_select_disable;
            edit_play_select_left = Properties.Resources.edit_play_select_left;
            edit_play_select_right = Properties.Resources.edit_play_select_right;
            // There is no plain edit_play_stop property; only its down and hover images are
            // loaded. edit_stop_select is a separately named member.
            edit_play_stop_down = Properties.Resources.edit_play_stop_down;
            edit_play_stop_hover = Properties.Resources.edit_play_stop_hover;
            // edit_reset and edit_reset_hover form a two-state pair with the suffix only on the
            // hover image. The menu_ pairs further down use the same scheme.
            edit_reset = Properties.Resources.edit_reset;
            edit_reset_hover = Properties.Resources.edit_reset_hover;
            edit_stop_select = Properties.Resources.edit_stop_select;
            // edit_add follows the base-plus-_down-and-_hover pattern, with its base assigned at
            // the top of the block and these two assigned here. The unsuffixed member stands where
            // other families use a _normal name, and edit_crop just below does the same.
            edit_add_down = Properties.Resources.edit_add_down;
            edit_add_hover = Properties.Resources.edit_add_hover;
            edit_crop = Properties.Resources.edit_crop;
            edit_crop_down = Properties.Resources.edit_crop_down;
            edit_crop_hover = Properties.Resources.edit_crop_hover;
            // No mirror or mirror_normal member is loaded. mirror_down and mirror_right are two
            // separate images, like rotate_left and rotate_right, and are not part of a state
            // triple.
            mirror_down = Properties.Resources.mirror_down;
            mirror_right = Properties.Resources.mirror_right;
            rotate_left = Properties.Resources.rotate_left;
            rotate_right = Properties.Resources.rotate_right;
            edit_effect_control = Properties.Resources.edit_effect_control;
            edit_effect_control_bar = Properties.Resources.edit_effect_control_bar;
            edit_effect_control_bg = Properties.Resources.edit_effect_control_bg;
            // Two spellings coexist in the set. The edit_wartermark_ images here and
            // wartermaker_control below use one; edit_watermark and edit_watermark_disable near
            // the end use the other. Each property matches its resource member exactly, so a
            // search on one spelling misses the other group.
            edit_wartermark_fold = Properties.Resources.edit_wartermark_fold;
            edit_wartermark_fold_down = Properties.Resources.edit_wartermark_fold_down;
            edit_wartermark_fold_hover = Properties.Resources.edit_wartermark_fold_hover;
            edit_wartermark_font = Properties.Resources.edit_wartermark_font;
            edit_wartermark_font_down = Properties.Resources.edit_wartermark_font_down;
            edit_wartermark_font_hover = Properties.Resources.edit_wartermark_font_hover;
            // raduis_check and raduis_check_selected are spelled the same on both sides. They form
            // a two-image pair with no hover state.
            raduis_check = Properties.Resources.raduis_check;
            raduis_check_selected = Properties.Resources.raduis_check_selected;
            wartermaker_control = Properties.Resources.wartermaker_control;
            // subtitle_charset_ and the two player_subtitle_ families are three full triples. Show
            // and hide are separate sets of three, which makes six player subtitle images in all.
            subtitle_charset_normal = Properties.Resources.subtitle_charset_normal;
            subtitle_charset_hover = Properties.Resources.subtitle_charset_hover;
            subtitle_charset_down = Properties.Resources.subtitle_charset_down;
            player_subtitle_show_normal = Properties.Resources.player_subtitle_show_normal;
            player_subtitle_show_hover = Properties.Resources.player_subtitle_show_hover;
            player_subtitle_show_down = Properties.Resources.player_subtitle_show_down;
            player_subtitle_hide_normal = Properties.Resources.player_subtitle_hide_normal;
            player_subtitle_hide_hover = Properties.Resources.player_subtitle_hide_hover;
            player_subtitle_hide_down = Properties.Resources.player_subtitle_hide_down;

            // The profile_ images come in families keyed by format or device. A container format
            // with quality variants has a base image plus six suffixes: dvd_quality, hd1080p,
            // hd720, mobile_quality, same_as_source and tv_quality. Some families also have a _4k
            // image near the end of the method. For profile_avi that is 7 assignments in this
            // block plus profile_avi_4k later, 8 properties in all.
            profile_amv = Properties.Resources.profile_amv;
            // An _icons member accompanies only four base images: two here, plus profile_dvd and
            // profile_3gp further down. The other families have none.
            profile_amv_icons = Properties.Resources.profile_amv_icons;
            profile_android = Properties.Resources.profile_android;
            profile_android_icons = Properties.Resources.profile_android_icons;
            profile_apple = Properties.Resources.profile_apple;
            // The device block starting here uses device-style suffixes plus one same_as_source
            // image, not the six-suffix quality family. It is also a different group from the
            // per-device images loaded after the brand images further down, even where names look
            // alike.
            profile_apple_1_3gs = Properties.Resources.profile_apple_1_3gs;
            profile_apple_4_4s = Properties.Resources.profile_apple_4_4s;
            profile_apple_5_5s = Properties.Resources.profile_apple_5_5s;
            profile_apple_6 = Properties.Resources.profile_apple_6;
            profile_apple_6plus = Properties.Resources.profile_apple_6plus;
            profile_apple_ipad3 = Properties.Resources.profile_apple_ipad3;
            profile_apple_ipod = Properties.Resources.profile_apple_ipod;
            // Another name mismatch: the last word of the property name is spelled in full, while
            // the resource member it reads drops one letter from that word. Keep both spellings as
            // written when editing either side.
            profile_apple_quicktime = Properties.Resources.profile_apple_quiktime;
            profile_apple_same_as_source = Properties.Resources.profile_apple_same_as_source;
            profile_apple_touch = Properties.Resources.profile_apple_touch;
            profile_apple_tv = Properties.Resources.profile_apple_tv;
            // The audio block is a base profile_audio image plus thirteen per-format images. None
            // of them has quality or _4k variants, so each audio format is exactly one property
            // and one assignment.
            profile_audio = Properties.Resources.profile_audio;
            profile_audio_aiff = Properties.Resources.profile_audio_aiff;
            profile_audio_aac = Properties.Resources.profile_audio_aac;
            profile_audio_ac3 = Properties.Resources.profile_audio_ac3;
            profile_audio_dts = Properties.Resources.profile_audio_dts;
            profile_audio_flac = Properties.Resources.profile_audio_flac;
            profile_audio_m4a = Properties.Resources.profile_audio_m4a;
            profile_audio_m4r = Properties.Resources.profile_audio_m4r;
            profile_audio_mp2 = Properties.Resources.profile_audio_mp2;
            profile_audio_mp3 = Properties.Resources.profile_audio_mp3;
            profile_audio_ogg = Properties.Resources.profile_audio_ogg;
            profile_audio_real = Properties.Resources.profile_audio_real;
            profile_audio_wav = Properties.Resources.profile_audio_wav;
            profile_audio_wma = Properties.Resources.profile_audio_wma;
            // Within each seven-image family the suffixes always come in the same order:
            // dvd_quality, hd1080p, hd720, mobile_quality, same_as_source, tv_quality. Keeping
            // that order makes a missing or duplicated variant easy to spot when a format is
            // added.
            profile_avi = Properties.Resources.profile_avi;
            profile_avi_dvd_quality = Properties.Resources.profile_avi_dvd_quality;
            profile_avi_hd1080p = Properties.Resources.profile_avi_hd1080p;
            profile_avi_hd720 = Properties.Resources.profile_avi_hd720;
            profile_avi_mobile_quality = Properties.Resources.profile_avi_mobile_quality;
            profile_avi_same_as_source = Properties.Resources.profile_avi_same_as_source;
            profile_avi_tv_quality = Properties.Resources.profile_avi_tv_quality;
            // profile_dvd has only its base and _icons images. Unlike the container families
            // around it, it has no quality variants.
            profile_dvd = Properties.Resources.profile_dvd;
            profile_dvd_icons = Properties.Resources.profile_dvd_icons;
            profile_flv = Properties.Resources.profile_flv;
            profile_flv_dvd_quality = Properties.Resources.profile_flv_dvd_quality;
            profile_flv_hd1080p = Properties.Resources.profile_flv_hd1080p;
            profile_flv_hd720 = Properties.Resources.profile_flv_hd720;
            profile_flv_mobile_quality = Properties.Resources.profile_flv_mobile_quality;
            profile_flv_same_as_source = Properties.Resources.profile_flv_same_as_source;
            profile_flv_tv_quality = Properties.Resources.profile_flv_tv_quality;
            // profile_hd1080p has no format prefix. It is a separate image from every
            // profile_*_hd1080p variant.
            profile_hd1080p = Properties.Resources.profile_hd1080p;
            profile_html5 = Properties.Resources.profile_html5;
            // For these six quality variants the property says html5 but the resource member says
            // html, so profile_html5_dvd_quality reads profile_html_dvd_quality, and so on. The
            // base profile_html5 and the later profile_html5_4k read members named html5. Both
            // spellings therefore exist side by side in Properties.Resources.
            profile_html5_dvd_quality = Properties.Resources.profile_html_dvd_quality;
            profile_html5_hd1080p = Properties.Resources.profile_html_hd1080p;
            profile_html5_hd720 = Properties.Resources.profile_html_hd720;
            profile_html5_mobile_quality = Properties.Resources.profile_html_mobile_quality;
            profile_html5_same_as_source = Properties.Resources.profile_html_same_as_source;
            profile_html5_tv_quality = Properties.Resources.profile_html_tv_quality;
            profile_mkv = Properties.Resources.profile_mkv;
            profile_mkv_dvd_quality = Properties.Resources.profile_mkv_dvd_quality;
            profile_mkv_hd1080p = Properties.Resources.profile_mkv_hd1080p;
            profile_mkv_hd720 = Properties.Resources.profile_mkv_hd720;
            profile_mkv_mobile_quality = Properties.Resources.profile_mkv_mobile_quality;
            profile_mkv_same_as_source = Properties.Resources.profile_mkv_same_as_source;
            profile_mkv_tv_quality = Properties.Resources.profile_mkv_tv_quality;
            profile_mp4 = Properties.Resources.profile_mp4;
            profile_mp4_dvd_quality = Properties.Resources.profile_mp4_dvd_quality;
            profile_mp4_hd1080p = Properties.Resources.profile_mp4_hd1080p;
            profile_mp4_hd720 = Properties.Resources.profile_mp4_hd720;
            profile_mp4_mobile_quality = Properties.Resources.profile_mp4_mobile_quality;
            profile_mp4_same_as_source = Properties.Resources.profile_mp4_same_as_source;
            profile_mp4_tv_quality = Properties.Resources.profile_mp4_tv_quality;
            // This device-named family has only four images: base, hd1080p, hd720 and
            // same_as_source. It has no dvd, mobile or tv quality image and no _4k image.
            profile_sony = Properties.Resources.profile_sony;
            profile_sony_hd1080p = Properties.Resources.profile_sony_hd1080p;
            profile_sony_hd720 = Properties.Resources.profile_sony_hd720;
            profile_sony_same_as_source = Properties.Resources.profile_sony_same_as_source;
            // profile_swf has the full seven-image family but no _4k member, so it is one of the
            // container families left out of the 4K block.
            profile_swf = Properties.Resources.profile_swf;
            profile_swf_dvd_quality = Properties.Resources.profile_swf_dvd_quality;
            profile_swf_hd1080p = Properties.Resources.profile_swf_hd1080p;
            profile_swf_hd720 = Properties.Resources.profile_swf_hd720;
            profile_swf_mobile_quality = Properties.Resources.profile_swf_mobile_quality;
            profile_swf_same_as_source = Properties.Resources.profile_swf_same_as_source;
            profile_swf_tv_quality = Properties.Resources.profile_swf_tv_quality;
            profile_wmv = Properties.Resources.profile_wmv;
            profile_wmv_dvd_quality = Properties.Resources.profile_wmv_dvd_quality;
            profile_wmv_hd1080p = Properties.Resources.profile_wmv_hd1080p;
            profile_wmv_hd720 = Properties.Resources.profile_wmv_hd720;
            profile_wmv_mobile_quality = Properties.Resources.profile_wmv_mobile_quality;
            profile_wmv_same_as_source = Properties.Resources.profile_wmv_same_as_source;
            profile_wmv_tv_quality = Properties.Resources.profile_wmv_tv_quality;
            // The last family in this block has seven images here and one more, its _4k image,
            // among the 4K assignments.
            profile_youtube = Properties.Resources.profile_youtube;
            profile_youtube_dvd_quality = Properties.Resources.profile_youtube_dvd_quality;
            profile_youtube_hd1080p = Properties.Resources.profile_youtube_hd1080p;
            profile_youtube_hd720 = Properties.Resources.profile_youtube_hd720;
            profile_youtube_mobile_quality = Properties.Resources.profile_youtube_mobile_quality;
            profile_youtube_same_as_source = Properties.Resources.profile_youtube_same_as_source;
            profile_youtube_tv_quality = Properties.Resources.profile_youtube_tv_quality;

            // These two properties read resources whose names have a doubled underscore
            // (profile__3gp, profile__3gp_icons), while the property names have only one. That
            // mapping exists only on these two lines.
            profile_3gp = Properties.Resources.profile__3gp;
            profile_3gp_icons = Properties.Resources.profile__3gp_icons;
            // These eight base images are listed together, and their six-image quality families
            // follow in blocks in the same order: asf, dv, hevc, m4v, mkv_hevc, mov, ogv, vob. For
            // example, the dv family is 1 base plus 6 variants, 7 properties, with no _4k image.
            profile_asf = Properties.Resources.profile_asf;
            profile_dv = Properties.Resources.profile_dv;
            profile_hevc = Properties.Resources.profile_hevc;
            profile_m4v = Properties.Resources.profile_m4v;
            // profile_mkv_hevc and its variants form a separate family from profile_mkv. Both have
            // a base and six variants, but only profile_mkv also has a _4k image.
            profile_mkv_hevc = Properties.Resources.profile_mkv_hevc;
            profile_mov = Properties.Resources.profile_mov;
            profile_ogv = Properties.Resources.profile_ogv;
            profile_vob = Properties.Resources.profile_vob;
            profile_asf_dvd_quality = Properties.Resources.profile_asf_dvd_quality;
            profile_asf_hd1080p = Properties.Resources.profile_asf_hd1080p;
            profile_asf_hd720 = Properties.Resources.profile_asf_hd720;
            profile_asf_mobile_quality = Properties.Resources.profile_asf_mobile_quality;
            profile_asf_same_as_source = Properties.Resources.profile_asf_same_as_source;
            profile_asf_tv_quality = Properties.Resources.profile_asf_tv_quality;
            profile_dv_dvd_quality = Properties.Resources.profile_dv_dvd_quality;
            profile_dv_hd1080p = Properties.Resources.profile_dv_hd1080p;
            profile_dv_hd720 = Properties.Resources.profile_dv_hd720;
            profile_dv_mobile_quality = Properties.Resources.profile_dv_mobile_quality;
            profile_dv_same_as_source = Properties.Resources.profile_dv_same_as_source;
            profile_dv_tv_quality = Properties.Resources.profile_dv_tv_quality;
            profile_hevc_dvd_quality = Properties.Resources.profile_hevc_dvd_quality;
            profile_hevc_hd1080p = Properties.Resources.profile_hevc_hd1080p;
            profile_hevc_hd720 = Properties.Resources.profile_hevc_hd720;
            profile_hevc_mobile_quality = Properties.Resources.profile_hevc_mobile_quality;
            profile_hevc_same_as_source = Properties.Resources.profile_hevc_same_as_source;
            profile_hevc_tv_quality = Properties.Resources.profile_hevc_tv_quality;
            profile_m4v_dvd_quality = Properties.Resources.profile_m4v_dvd_quality;
            profile_m4v_hd1080p = Properties.Resources.profile_m4v_hd1080p;
            profile_m4v_hd720 = Properties.Resources.profile_m4v_hd720;
            profile_m4v_mobile_quality = Properties.Resources.profile_m4v_mobile_quality;
            profile_m4v_same_as_source = Properties.Resources.profile_m4v_same_as_source;
            profile_m4v_tv_quality = Properties.Resources.profile_m4v_tv_quality;
            profile_mkv_hevc_dvd_quality = Properties.Resources.profile_mkv_hevc_dvd_quality;
            profile_mkv_hevc_hd1080p = Properties.Resources.profile_mkv_hevc_hd1080p;
            profile_mkv_hevc_hd720 = Properties.Resources.profile_mkv_hevc_hd720;
            profile_mkv_hevc_mobile_quality = Properties.Resources.profile_mkv_hevc_mobile_quality;
            profile_mkv_hevc_same_as_source = Properties.Resources.profile_mkv_hevc_same_as_source;
            profile_mkv_hevc_tv_quality = Properties.Resources.profile_mkv_hevc_tv_quality;
            profile_mov_dvd_quality = Properties.Resources.profile_mov_dvd_quality;
            profile_mov_hd1080p = Properties.Resources.profile_mov_hd1080p;
            profile_mov_hd720 = Properties.Resources.profile_mov_hd720;
            profile_mov_mobile_quality = Properties.Resources.profile_mov_mobile_quality;
            profile_mov_same_as_source = Properties.Resources.profile_mov_same_as_source;
            profile_mov_tv_quality = Properties.Resources.profile_mov_tv_quality;
            profile_ogv_dvd_quality = Properties.Resources.profile_ogv_dvd_quality;
            profile_ogv_hd1080p = Properties.Resources.profile_ogv_hd1080p;
            profile_ogv_hd720 = Properties.Resources.profile_ogv_hd720;
            profile_ogv_mobile_quality = Properties.Resources.profile_ogv_mobile_quality;
            profile_ogv_same_as_source = Properties.Resources.profile_ogv_same_as_source;
            profile_ogv_tv_quality = Properties.Resources.profile_ogv_tv_quality;
            profile_vob_dvd_quality = Properties.Resources.profile_vob_dvd_quality;
            profile_vob_hd1080p = Properties.Resources.profile_vob_hd1080p;
            profile_vob_hd720 = Properties.Resources.profile_vob_hd720;
            profile_vob_mobile_quality = Properties.Resources.profile_vob_mobile_quality;
            profile_vob_same_as_source = Properties.Resources.profile_vob_same_as_source;
            profile_vob_tv_quality = Properties.Resources.profile_vob_tv_quality;

            // Ten brand-level images with no variants, ending with profile_others. Each is a
            // single unsuffixed member.
            profile_archos = Properties.Resources.profile_archos;
            profile_blackberry = Properties.Resources.profile_blackberry;
            profile_game = Properties.Resources.profile_game;
            profile_htc = Properties.Resources.profile_htc;
            profile_lg = Properties.Resources.profile_lg;
            profile_motorola = Properties.Resources.profile_motorola;
            profile_nokia = Properties.Resources.profile_nokia;
            profile_samsung = Properties.Resources.profile_samsung;
            profile_tvs = Properties.Resources.profile_tvs;
            profile_others = Properties.Resources.profile_others;

            // The per-device images starting here are independent of the device block at the top
            // of the profile section. Names here and there can differ by as little as one
            // underscore or one word, so check the exact member before picking one.
            profile_apple_apple_tv = Properties.Resources.profile_apple_apple_tv;
            profile_apple_ipad_2 = Properties.Resources.profile_apple_ipad_2;
            profile_apple_ipad_air = Properties.Resources.profile_apple_ipad_air;
            profile_apple_ipad_mini = Properties.Resources.profile_apple_ipad_mini;
            profile_apple_ipad_mini2 = Properties.Resources.profile_apple_ipad_mini2;
            profile_apple_ipad = Properties.Resources.profile_apple_ipad;
            profile_apple_ipad4 = Properties.Resources.profile_apple_ipad4;
            profile_apple_iphone_1_3gs = Properties.Resources.profile_apple_iphone_1_3gs;
            profile_apple_iphone4 = Properties.Resources.profile_apple_iphone4;
            profile_apple_iphone4s = Properties.Resources.profile_apple_iphone4s;
            profile_apple_iphone5 = Properties.Resources.profile_apple_iphone5;
            profile_apple_iphone5c = Properties.Resources.profile_apple_iphone5c;
            profile_apple_iphone5s = Properties.Resources.profile_apple_iphone5s;
            profile_apple_iphone6_plus = Properties.Resources.profile_apple_iphone6_plus;
            profile_apple_ipod_classic = Properties.Resources.profile_apple_ipod_classic;
            profile_apple_ipod_nano = Properties.Resources.profile_apple_ipod_nano;
            profile_apple_ipod_touch_1_3 = Properties.Resources.profile_apple_ipod_touch_1_3;
            profile_apple_ipod_touch_4 = Properties.Resources.profile_apple_ipod_touch_4;
            profile_apple_ipod_touch_5 = Properties.Resources.profile_apple_ipod_touch_5;
            profile_apple_new_apple_tv = Properties.Resources.profile_apple_new_apple_tv;
            profile_apple_new_ipad = Properties.Resources.profile_apple_new_ipad;
            profile_apple_tv2 = Properties.Resources.profile_apple_tv2;
            // Per-device images for two more brands follow. Each is a single unsuffixed member,
            // and like the rest of this block none has hover or quality variants.
            profile_htc_aria = Properties.Resources.profile_htc_aria;
            profile_htc_desire = Properties.Resources.profile_htc_desire;
            profile_htc_diamond = Properties.Resources.profile_htc_diamond;
            profile_htc_droid_incredible = Properties.Resources.profile_htc_droid_incredible;
            profile_htc_evo_4g = Properties.Resources.profile_htc_evo_4g;
            profile_htc_flyer = Properties.Resources.profile_htc_flyer;
            profile_htc_hd2 = Properties.Resources.profile_htc_hd2;
            profile_htc_hd7 = Properties.Resources.profile_htc_hd7;
            profile_htc_one = Properties.Resources.profile_htc_one;
            profile_htc_sensation = Properties.Resources.profile_htc_sensation;
            profile_htc_surround = Properties.Resources.profile_htc_surround;
            profile_htc_vivid = Properties.Resources.profile_htc_vivid;
            profile_htc_wildfire = Properties.Resources.profile_htc_wildfire;
            profile_samsung_captivate = Properties.Resources.profile_samsung_captivate;
            profile_samsung_epic_4g = Properties.Resources.profile_samsung_epic_4g;
            profile_samsung_fascinate = Properties.Resources.profile_samsung_fascinate;
            profile_samsung_focus_i917 = Properties.Resources.profile_samsung_focus_i917;
            profile_samsung_galaxy_nexus = Properties.Resources.profile_samsung_galaxy_nexus;
            profile_samsung_galaxy_note = Properties.Resources.profile_samsung_galaxy_note;
            profile_samsung_galaxy_s = Properties.Resources.profile_samsung_galaxy_s;
            profile_samsung_galaxy_s2 = Properties.Resources.profile_samsung_galaxy_s2;
            profile_samsung_galaxy_s3 = Properties.Resources.profile_samsung_galaxy_s3;
            profile_samsung_galaxy_s4 = Properties.Resources.profile_samsung_galaxy_s4;
            profile_samsung_galaxy_s5 = Properties.Resources.profile_samsung_galaxy_s5;
            profile_samsung_galaxy_s6 = Properties.Resources.profile_samsung_galaxy_s6;
            profile_samsung_galaxy_spica = Properties.Resources.profile_samsung_galaxy_spica;
            profile_samsung_galaxy_tab = Properties.Resources.profile_samsung_galaxy_tab;
            profile_samsung_i7500 = Properties.Resources.profile_samsung_i7500;
            profile_samsung_intercept = Properties.Resources.profile_samsung_intercept;
            profile_samsung_mesmerize = Properties.Resources.profile_samsung_mesmerize;
            profile_samsung_moment = Properties.Resources.profile_samsung_moment;
            profile_samsung_mythic = Properties.Resources.profile_samsung_mythic;

            // The menu_ items here use a two-image scheme: an unsuffixed name for the resting
            // image and _hover for the hover image. The _normal/_hover/_down triples used
            // elsewhere do not apply to them.
            menu_preference = Properties.Resources.menu_preference;
            menu_preference_hover = Properties.Resources.menu_preference_hover;

            menu_about = Properties.Resources.menu_about;
            menu_about_hover = Properties.Resources.menu_about_hover;

            menu_help = Properties.Resources.menu_help;
            menu_help_hover = Properties.Resources.menu_help_hover;

            menu_refresh = Properties.Resources.menu_refresh;
            menu_refresh_hover = Properties.Resources.menu_refresh_hover;

            menu_register = Properties.Resources.menu_register;
            menu_register_hover = Properties.Resources.menu_register_hover;

            // register_lock, register_warning and register_ok are three independent single images.
            register_lock = Properties.Resources.register_lock;
            register_warning = Properties.Resources.register_warning;
            register_ok = Properties.Resources.register_ok;


            // profile_arrow_in and profile_info are single images, separate from the
            // profile_arrow_ triple assigned early in the method.
            profile_arrow_in = Properties.Resources.profile_arrow_in;
            profile_info = Properties.Resources.profile_info;

            // The three profile_file_ pairs follow the unsuffixed-plus-_hover scheme.
            // profile_file_shadow is a single image with no hover partner.
            profile_file_audio = Properties.Resources.profile_file_audio;
            profile_file_audio_hover = Properties.Resources.profile_file_audio_hover;

            profile_file_device = Properties.Resources.profile_file_device;
            profile_file_device_hover = Properties.Resources.profile_file_device_hover;

            profile_file_video = Properties.Resources.profile_file_video;
            profile_file_video_hover = Properties.Resources.profile_file_video_hover;

            profile_file_shadow = Properties.Resources.profile_file_shadow;


            // Five menu_*_pop_ families, add, cleartasklist, edit, play and removeselected, each a
            // full down, hover and normal triple: 15 assignments in all.
            menu_add_pop_down = Properties.Resources.menu_add_pop_down;
            menu_add_pop_hover = Properties.Resources.menu_add_pop_hover;
            menu_add_pop_normal = Properties.Resources.menu_add_pop_normal;

            menu_cleartasklist_pop_down = Properties.Resources.menu_cleartasklist_pop_down;
            menu_cleartasklist_pop_hover = Properties.Resources.menu_cleartasklist_pop_hover;
            menu_cleartasklist_pop_normal = Properties.Resources.menu_cleartasklist_pop_normal;

            menu_edit_pop_down = Properties.Resources.menu_edit_pop_down;
            menu_edit_pop_hover = Properties.Resources.menu_edit_pop_hover;
            menu_edit_pop_normal = Properties.Resources.menu_edit_pop_normal;

            menu_play_pop_down = Properties.Resources.menu_play_pop_down;
            menu_play_pop_hover = Properties.Resources.menu_play_pop_hover;
            menu_play_pop_normal = Properties.Resources.menu_play_pop_normal;

            menu_removeselected_pop_down = Properties.Resources.menu_removeselected_pop_down;
            menu_removeselected_pop_hover = Properties.Resources.menu_removeselected_pop_hover;
            menu_removeselected_pop_normal = Properties.Resources.menu_removeselected_pop_normal;

            menu_source_down = Properties.Resources.menu_source_down;
            menu_source_hover = Properties.Resources.menu_source_hover;
            menu_source_normal = Properties.Resources.menu_source_normal;

            // menu_convert has only hover and normal images. Unlike its neighbours menu_source,
            // menu_folder and menu_delete_download, it has no down image, so there is no
            // menu_convert_down property.
            menu_convert_hover = Properties.Resources.menu_convert_hover;
            menu_convert_normal = Properties.Resources.menu_convert_normal;

            menu_folder_down = Properties.Resources.menu_folder_down;
            menu_folder_hover = Properties.Resources.menu_folder_hover;
            menu_folder_normal = Properties.Resources.menu_folder_normal;

            menu_delete_download_down = Properties.Resources.menu_delete_download_down;
            menu_delete_download_hover = Properties.Resources.menu_delete_download_hover;
            menu_delete_download_normal = Properties.Resources.menu_delete_download_normal;

            // Five edit tab images, trim, adjust, effect, watermark and subtitle, each paired with
            // a _disable image in the next group. The set has no hover image for them.
            edit_trim = Properties.Resources.edit_trim;
            edit_adjust = Properties.Resources.edit_adjust;
            edit_effect = Properties.Resources.edit_effect;
            edit_watermark = Properties.Resources.edit_watermark;
            edit_subtitle = Properties.Resources.edit_subtitle;

            edit_trim_disable = Properties.Resources.edit_trim_disable;
            edit_adjust_disable = Properties.Resources.edit_adjust_disable;
            edit_effect_disable = Properties.Resources.edit_effect_disable;
            edit_watermark_disable = Properties.Resources.edit_watermark_disable;
            edit_subtitle_disable = Properties.Resources.edit_subtitle_disable;

            // output format 4K resolution option
            profile_asf_4k = Properties.Resources.profile_asf_4k;
            // Twelve _4k images in all, counting profile_asf_4k just above: asf, avi, flv, hevc,
            // html5, m4v, mkv, mov, mp4, ogv, wmv, and the family assigned last in the first
            // profile block. Families with variants that do not appear here have no _4k property:
            // dv, mkv_hevc, vob, swf and the four-image device family.
            profile_avi_4k = Properties.Resources.profile_avi_4k;
            profile_flv_4k = Properties.Resources.profile_flv_4k;
            profile_hevc_4k = Properties.Resources.profile_hevc_4k;
            profile_html5_4k = Properties.Resources.profile_html5_4k;
            profile_m4v_4k = Properties.Resources.profile_m4v_4k;
            profile_mkv_4k = Properties.Resources.profile_mkv_4k;
            profile_mov_4k = Properties.Resources.profile_mov_4k;
            profile_mp4_4k = Properties.Resources.profile_mp4_4k;
            profile_ogv_4k = Properties.Resources.profile_ogv_4k;
            profile_wmv_4k = Properties.Resources.profile_wmv_4k;
            profile_youtube_4k = Properties.Resources.profile_youtube_4k;

            // Eleven download_ images. Only download_paste and download_radar have a _hover
            // partner, and none has a down state.
            download_downloading = Properties.Resources.download_downloading;
            download_error = Properties.Resources.download_error;
            download_icon = Properties.Resources.download_icon;
            download_initial = Properties.Resources.download_initial;
            download_ok = Properties.Resources.download_ok;
            download_paste = Properties.Resources.download_paste;
            download_paste_hover = Properties.Resources.download_paste_hover;
            download_radar = Properties.Resources.download_radar;
            download_radar_hover = Properties.Resources.download_radar_hover;
            download_stop = Properties.Resources.download_stop;
            download_waiting = Properties.Resources.download_waiting;

            // mv_view_eye_normal is assigned first in the mv_ group and mv_view_eye_hover further
            // down. Every assignment is independent, so the split has no effect.
            mv_view_eye_normal = Properties.Resources.mv_view_eye_normal;
            mv_add_local_music = Properties.Resources.mv_add_local_music;
            mv_delete_images = Properties.Resources.mv_delete_images;
            mv_delete_music = Properties.Resources.mv_delete_music;
            mv_delete_music_hover = Properties.Resources.mv_delete_music_hover;
            mv_delete_one_image_down = Properties.Resources.mv_delete_one_image_down;
            mv_delete_one_image_hover = Properties.Resources.mv_delete_one_image_hover;
            mv_delete_one_image_normal = Properties.Resources.mv_delete_one_image_normal;
            mv_icon = Properties.Resources.mv_icon;
            mv_pictovideo_save = Properties.Resources.mv_pictovideo_save;
            mv_video_addpics = Properties.Resources.mv_video_addpics;
            mv_view_eye_hover = Properties.Resources.mv_view_eye_hover;
            mv_bg = Properties.Resources.mv_bg;
            mv_preview = Properties.Resources.mv_preview;
            mv_preview_hover = Properties.Resources.mv_preview_hover;
            // Thirty-one mv_effect_ images, one per named effect, including mv_effect_None.
            // Several come in base and variant pairs such as Door and DoorClose or Weave and
            // WeaveHOR. Each variant is read from its own resource member.
            mv_effect_Accord = Properties.Resources.mv_effect_Accord;
            mv_effect_Bubbles = Properties.Resources.mv_effect_Bubbles;
            mv_effect_Central = Properties.Resources.mv_effect_Central;
            mv_effect_CentralTurn = Properties.Resources.mv_effect_CentralTurn;
            mv_effect_Crumple = Properties.Resources.mv_effect_Crumple;
            mv_effect_CrumpleClose = Properties.Resources.mv_effect_CrumpleClose;
            mv_effect_Disco = Properties.Resources.mv_effect_Disco;
            mv_effect_Door = Properties.Resources.mv_effect_Door;
            mv_effect_DoorClose = Properties.Resources.mv_effect_DoorClose;
            mv_effect_FlipPage = Properties.Resources.mv_effect_FlipPage;
            mv_effect_FlipPageDown = Properties.Resources.mv_effect_FlipPageDown;
            mv_effect_Funnel = Properties.Resources.mv_effect_Funnel;
            mv_effect_FunnelUp = Properties.Resources.mv_effect_FunnelUp;
            mv_effect_Marbles = Properties.Resources.mv_effect_Marbles;
            mv_effect_None = Properties.Resources.mv_effect_None;
            mv_effect_Peel = Properties.Resources.mv_effect_Peel;
            mv_effect_PeelDown = Properties.Resources.mv_effect_PeelDown;
            mv_effect_Push = Properties.Resources.mv_effect_Push;
            mv_effect_Ripple = Properties.Resources.mv_effect_Ripple;
            mv_effect_RippleNW = Properties.Resources.mv_effect_RippleNW;
            mv_effect_Scratch = Properties.Resources.mv_effect_Scratch;
            mv_effect_ScratchMerge = Properties.Resources.mv_effect_ScratchMerge;
            mv_effect_SlideIn = Properties.Resources.mv_effect_SlideIn;
            mv_effect_SlideInSW = Properties.Resources.mv_effect_SlideInSW;
            mv_effect_Swing = Properties.Resources.mv_effect_Swing;
            mv_effect_VenetianBlinds = Properties.Resources.mv_effect_VenetianBlinds;
            mv_effect_VenetianBlindsCheq = Properties.Resources.mv_effect_VenetianBlindsCheq;
            mv_effect_VenetianBlindsDiam = Properties.Resources.mv_effect_VenetianBlindsDiam;
            mv_effect_VenetianBlindsHOR = Properties.Resources.mv_effect_VenetianBlindsHOR;
            mv_effect_Weave = Properties.Resources.mv_effect_Weave;
            mv_effect_WeaveHOR = Properties.Resources.mv_effect_WeaveHOR;

            // The recording_arrow images are split. recording_arrow_up and recording_arrow_hover
            // are assigned here, while recording_arrow and recording_arrow_down come near the end
            // of the recording group. Together they are four separately named members, not a
            // normal, hover and down triple.
            recording_arrow_up = Properties.Resources.recording_arrow_up;
            recording_arrow_hover = Properties.Resources.recording_arrow_hover;

            recording_audio_input = Properties.Resources.recording_audio_input;
            recording_audio_input_hover = Properties.Resources.recording_audio_input_hover;

            recording_back = Properties.Resources.recording_back;
            recording_back_hover = Properties.Resources.recording_back_hover;

            recording_brush = Properties.Resources.recording_brush;
            recording_brush_hover = Properties.Resources.recording_brush_hover;

            // The camera images and recording_connect_webcam have no hover variants.
            // recording_edit starts the hover-paired images again.
            recording_camera_add = Properties.Resources.recording_camera_add;
            recording_camera_arrow = Properties.Resources.recording_camera_arrow;
            recording_camera_none = Properties.Resources.recording_camera_none;
            recording_camera_remove = Properties.Resources.recording_camera_remove;
            recording_connect_webcam = Properties.Resources.recording_connect_webcam;
            recording_edit = Properties.Resources.recording_edit;
            recording_edit_hover = Properties.Resources.recording_edit_hover;

            recording_ellipse = Properties.Resources.recording_ellipse;
            recording_ellipse_hover = Properties.Resources.recording_ellipse_hover;

            recording_eraser = Properties.Resources.recording_eraser;
            recording_eraser_hover = Properties.Resources.recording_eraser_hover;

            recording_font = Properties.Resources.recording_font;
            recording_font_hover = Properties.Resources.recording_font_hover;

            recording_icon = Properties.Resources.recording_icon;

            recording_line = Properties.Resources.recording_line;
            recording_line_hover = Properties.Resources.recording_line_hover;

            recording_marker_pen = Properties.Resources.recording_marker_pen;
            recording_marker_pen_hover = Properties.Resources.recording_marker_pen_hover;

            // recording_options is one of the few recording images with a full base, down and
            // hover set.
            recording_options = Properties.Resources.recording_options;
            recording_options_down = Properties.Resources.recording_options_down;
            recording_options_hover = Properties.Resources.recording_options_hover;

            recording_pause = Properties.Resources.recording_pause;
            recording_pause_hover = Properties.Resources.recording_pause_hover;

            // Three pen images told apart by a size suffix, large, middle and small, with no hover
            // states.
            recording_pen_large = Properties.Resources.recording_pen_large;
            recording_pen_middle = Properties.Resources.recording_pen_middle;
            recording_pen_small = Properties.Resources.recording_pen_small;

            // recording_record has arrow images with a hover variant. The five recording_record_
            // images just after it, camera, display, mouse, select and sound, are single images.
            recording_record = Properties.Resources.recording_record;
            recording_record_arrow = Properties.Resources.recording_record_arrow;
            recording_record_arrow_hover = Properties.Resources.recording_record_arrow_hover;

            recording_record_camera = Properties.Resources.recording_record_camera;
            recording_record_display = Properties.Resources.recording_record_display;
            recording_record_mouse = Properties.Resources.recording_record_mouse;
            recording_record_select = Properties.Resources.recording_record_select;
            recording_record_sound = Properties.Resources.recording_record_sound;

            recording_square = Properties.Resources.recording_square;
            recording_square_hover = Properties.Resources.recording_square_hover;

            recording_stop = Properties.Resources.recording_stop;
            recording_stop_hover = Properties.Resources.recording_stop_hover;

            recording_arrow = Properties.Resources.recording_arrow;
            recording_arrow_down = Properties.Resources.recording_arrow_down;

            // recording_record_stop is separate from the recording_stop pair above. The two stop
            // images read different members.
            recording_record_stop = Properties.Resources.recording_record_stop;

            recording_start = Properties.Resources.recording_start;
            recording_start_hover = Properties.Resources.recording_start_hover;

            // recording_sound, recording_sound_none and recording_sound_none_sample are three
            // single images with no hover partners.
            recording_sound = Properties.Resources.recording_sound;
            recording_sound_none = Properties.Resources.recording_sound_none;
            recording_sound_none_sample = Properties.Resources.recording_sound_none_sample;

            // list_arrow_blue and list_arrow_gray differ only by a colour word in their names, not
            // by a state suffix. They are separate from list_input_arrow, loaded earlier.
            list_arrow_blue = Properties.Resources.list_arrow_blue;
            list_arrow_gray = Properties.Resources.list_arrow_gray;

            // loop and noloop are two full triples, six assignments, each read from a same-named
            // member.
            player_loop_down = Properties.Resources.player_loop_down;
            player_loop_hover = Properties.Resources.player_loop_hover;
            player_loop_normal = Properties.Resources.player_loop_normal;

            player_noloop_down = Properties.Resources.player_noloop_down;
            player_noloop_hover = Properties.Resources.player_noloop_hover;
            player_noloop_normal = Properties.Resources.player_noloop_normal;

            // Three size triples, half, once and twice, nine assignments in all.
            player_size_half_down = Properties.Resources.player_size_half_down;
            player_size_half_hover = Properties.Resources.player_size_half_hover;
            player_size_half_normal = Properties.Resources.player_size_half_normal;

            player_size_once_down = Properties.Resources.player_size_once_down;
            player_size_once_hover = Properties.Resources.player_size_once_hover;
            player_size_once_normal = Properties.Resources.player_size_once_normal;

            player_size_twice_down = Properties.Resources.player_size_twice_down;
            player_size_twice_hover = Properties.Resources.player_size_twice_hover;
            player_size_twice_normal = Properties.Resources.player_size_twice_normal;

            // The four adjust time images are not assigned in pairs: delaytime_normal,
            // addtime_hover, addtime_normal, delaytime_hover. No assignment depends on another, so
            // this order is harmless, and the declarations list them in the same order.
            edit_adjust_delaytime_normal = Properties.Resources.edit_adjust_delaytime_normal;
            edit_adjust_addtime_hover = Properties.Resources.edit_adjust_addtime_hover;
            edit_adjust_addtime_normal = Properties.Resources.edit_adjust_addtime_normal;
            edit_adjust_delaytime_hover = Properties.Resources.edit_adjust_delaytime_hover;

            // The gif family uses its own suffixes, same_as_source, large, middle and small, not
            // the six quality suffixes, and it has no _4k image.
            profile_gif = Properties.Resources.profile_gif;
            profile_gif_same_as_source = Properties.Resources.profile_gif_same_as_source;
            profile_gif_large = Properties.Resources.profile_gif_large;
            profile_gif_middle = Properties.Resources.profile_gif_middle;
            profile_gif_small = Properties.Resources.profile_gif_small;

            // poweredby is a single image. The pop_ images assigned after it complete the pop_
            // family started at the top of the method.
            poweredby = Properties.Resources.poweredby;
            pop_invalid = Properties.Resources.pop_invalid;
            pop_right = Properties.Resources.pop_right;
            pop_trial = Properties.Resources.pop_trial;

            // top_menu_account_ and top_menu_message_ are full normal, hover and down triples.
            // tutorial and forum have only normal and hover.
            top_menu_account_normal = Properties.Resources.top_menu_account_normal;
            top_menu_account_hover = Properties.Resources.top_menu_account_hover;
            top_menu_account_down = Properties.Resources.top_menu_account_down;
            top_menu_message_normal = Properties.Resources.top_menu_message_normal;
            top_menu_message_hover = Properties.Resources.top_menu_message_hover;
            top_menu_message_down = Properties.Resources.top_menu_message_down;
            tutorial_normal = Properties.Resources.tutorial_normal;
            tutorial_hover = Properties.Resources.tutorial_hover;
            forum_normal = Properties.Resources.forum_normal;
            forum_hover = Properties.Resources.forum_hover;

            // player_pic, logo and logo_img are assigned last, although they are declared near the
            // top of the Image region. If an earlier getter throws during a reload, these are
            // among the properties still holding their old values.
            player_pic = Properties.Resources.player_pic;
            logo = Properties.Resources.logo;
            logo_img = Properties.Resources.logo_img;
        }

        #region Icon

        /// <summary>
        /// Auto-property with a private setter: read-only from outside, and assigned only by
        /// Refresh. It is the single Icon in the class, so it is the only member usable where an
        /// Icon is required.
        /// </summary>
        public static Icon video_convert_inverse { get; private set; }

        #endregion

        #region Image

        /// <summary>
        /// Every property from here on is typed Image. Callers see only the Image API, whatever
        /// concrete object the resource getter returns, and need a cast for anything more specific.
        /// Reading a property twice returns the same reference until the next Refresh replaces it.
        /// </summary>
        public static Image other_popup_loading { get; private set; }
        public static Image other_list_play_normal { get; private set; }
        public static Image other_list_play_hover { get; private set; }
        public static Image other_list_play_down { get; private set; }
        public static Image pop_warning_old { get; private set; }
        public static Image pop_warning { get; private set; }
        public static Image pop_error { get; private set; }
        /// <summary>
        /// pop_information is declared before pop_question, while Refresh assigns them in the other
        /// order. Neither order matters.
        /// </summary>
        public static Image pop_information { get; private set; }
        public static Image pop_question { get; private set; }
        public static Image pop_ok { get; private set; }
        /// <summary>
        /// Declared near the top but assigned last in Refresh, together with logo and logo_img.
        /// </summary>
        public static Image player_pic { get; private set; }
        public static Image player_zoom_large_down { get; private set; }
        public static Image player_zoom_large_hover { get; private set; }
        /// <summary>
        /// The property keeps the _normal spelling even though the resource member it reads does
        /// not.
        /// </summary>
        public static Image player_zoom_large_normal { get; private set; }
        public static Image player_zoom_mini_down { get; private set; }
        public static Image player_zoom_mini_hover { get; private set; }
        public static Image player_zoom_mini_normal { get; private set; }
        public static Image add_down { get; private set; }
        public static Image add_hover { get; private set; }
        public static Image add_normal { get; private set; }
        public static Image arrow_down { get; private set; }
        public static Image arrow_single { get; private set; }
        public static Image arrow_up { get; private set; }
        public static Image cart_down { get; private set; }
        public static Image cart_hover { get; private set; }
        public static Image cart_normal { get; private set; }
        public static Image check_down { get; private set; }
        public static Image check_hover { get; private set; }
        public static Image check_normal { get; private set; }
        public static Image clear_list_down { get; private set; }
        public static Image clear_list_hover { get; private set; }
        public static Image clear_list_normal { get; private set; }
        public static Image close_down { get; private set; }
        public static Image close_hover { get; private set; }
        public static Image close_normal { get; private set; }
        public static Image control_video_bar { get; private set; }
        public static Image edit_down { get; private set; }
        public static Image edit_hover { get; private set; }
        public static Image edit_normal { get; private set; }
        public static Image icon_convert { get; private set; }
        public static Image icon_convert_large { get; private set; }
        /// <summary>
        /// logo and logo_img are two distinct resource members, both assigned at the very end of
        /// Refresh.
        /// </summary>
        public static Image logo { get; private set; }
        public static Image logo_img { get; private set; }
        public static Image max_down { get; private set; }
        public static Image max_hover { get; private set; }
        public static Image max_normal { get; private set; }
        public static Image menu_down { get; private set; }
        public static Image menu_hover { get; private set; }
        public static Image menu_normal { get; private set; }
        public static Image min_down { get; private set; }
        public static Image min_hover { get; private set; }
        public static Image min_normal { get; private set; }
        public static Image open_imge_down { get; private set; }
        public static Image open_imge_hover { get; private set; }
        public static Image open_imge_normal { get; private set; }
        public static Image output_down { get; private set; }
        public static Image output_hover { get; private set; }
        public static Image output_normal { get; private set; }
        public static Image play_down { get; private set; }
        public static Image play_hover { get; private set; }
        public static Image play_normal { get; private set; }
        public static Image produce_bg { get; private set; }
        public static Image produce_fg { get; private set; }
        public static Image profile_arrow_down { get; private set; }
        public static Image profile_arrow_hover { get; private set; }
        public static Image profile_arrow_normal { get; private set; }
        public static Image remove_selected_down { get; private set; }
        public static Image remove_selected_hover { get; private set; }
        public static Image remove_selected_normal { get; private set; }
        public static Image restore_down { get; private set; }
        public static Image restore_hover { get; private set; }
        public static Image restore_normal { get; private set; }
        public static Image screenshot_down { get; private set; }
        public static Image screenshot_hover { get; private set; }
        public static Image screenshot_normal { get; private set; }
        public static Image stop_down { get; private set; }
        public static Image stop_hover { get; private set; }
        public static Image stop_normal { get; private set; }
        public static Image stop_large { get; private set; }
        public static Image stop_large_hover { get; private set; }
        public static Image top_tab_line { get; private set; }
        public static Image video_bar { get; private set; }
        public static Image video_bar_bg { get; private set; }
        public static Image video_play_cover { get; private set; }
        public static Image volume_control { get; private set; }
        public static Image volume_control_bar { get; private set; }
        public static Image volume_control_bg { get; private set; }
        public static Image volume_control_frame_bg { get; private set; }
        public static Image volume_down { get; private set; }
        public static Image volume_hover { get; private set; }
        public static Image volume_normal { get; private set; }
        /// <summary>
        /// Declared with no before the state, matching the property names Refresh assigns, not the
        /// resource member names.
        /// </summary>
        public static Image volume_no_down { get; private set; }
        public static Image volume_no_hover { get; private set; }
        public static Image volume_no_normal { get; private set; }
        public static Image volume_disable { get; private set; }
        public static Image zoom_large_down { get; private set; }
        public static Image zoom_large_hover { get; private set; }
        public static Image zoom_large_normal { get; private set; }
        public static Image max_view_down { get; private set; }
        public static Image max_view_hover { get; private set; }
        public static Image max_view_normal { get; private set; }
        public static Image list_close_down { get; private set; }
        public static Image list_close_hover { get; private set; }
        public static Image list_close_normal { get; private set; }
        public static Image list_edit { get; private set; }
        public static Image list_edit_name { get; private set; }
        public static Image list_input_arrow { get; private set; }
        public static Image list_program_bar { get; private set; }
        public static Image list_program_bar_bg { get; private set; }
        public static Image list_subtitle { get; private set; }
        public static Image list_volume { get; private set; }
        public static Image list_converting { get; private set; }
        public static Image list_waiting { get; private set; }
        public static Image list_finish { get; private set; }
        public static Image list_fail { get; private set; }
        public static Image list_merge_lock { get; private set; }
        public static Image edit_add { get; private set; }
        public static Image edit_play_bar_bg { get; private set; }
        public static Image edit_play_control { get; private set; }
        public static Image edit_play_next_file { get; private set; }
        public static Image edit_play_next_file_disable { get; private set; }
        public static Image edit_play_next_file_down { get; private set; }
        public static Image edit_play_next_file_hover { get; private set; }
        public static Image edit_play_next_video { get; private set; }
        public static Image edit_play_next_video_down { get; private set; }
        public static Image edit_play_next_video_hover { get; private set; }
        public static Image edit_play_pre_file { get; private set; }
        public static Image edit_play_pre_file_disable { get; private set; }
        public static Image edit_play_pre_file_down { get; private set; }
        public static Image edit_play_pre_file_hover { get; private set; }
        public static Image edit_play_pre_video { get; private set; }
        public static Image edit_play_pre_video_down { get; private set; }
        public static Image edit_play_pre_video_hover { get; private set; }
        public static Image edit_play_select { get; private set; }
        public static Image edit_play_select_hover { get; private set; }
        public static Image edit_play_select_disable { get; private set; }
        public static Image edit_play_select_left { get; private set; }
        public static Image edit_play_select_right { get; private set; }
        public static Image edit_play_stop_down { get; private set; }
        public static Image edit_play_stop_hover { get; private set; }
        public static Image edit_reset { get; private set; }
        public static Image edit_reset_hover { get; private set; }
        public static Image edit_stop_select { get; private set; }
        public static Image edit_add_down { get; private set; }
        public static Image edit_add_hover { get; private set; }
        public static Image edit_crop { get; private set; }
        public static Image edit_crop_down { get; private set; }
        public static Image edit_crop_hover { get; private set; }
        public static Image mirror_down { get; private set; }
        public static Image mirror_right { get; private set; }
        public static Image rotate_left { get; private set; }
        public static Image rotate_right { get; private set; }
        public static Image edit_effect_control { get; private set; }
        public static Image edit_effect_control_bar { get; private set; }
        public static Image edit_effect_control_bg { get; private set; }
        public static Image edit_wartermark_fold { get; private set; }
        public static Image edit_wartermark_fold_down { get; private set; }
        public static Image edit_wartermark_fold_hover { get; private set; }
        public static Image edit_wartermark_font { get; private set; }
        public static Image edit_wartermark_font_down { get; private set; }
        public static Image edit_wartermark_font_hover { get; private set; }
        public static Image raduis_check { get; private set; }
        public static Image raduis_check_selected { get; private set; }
        public static Image wartermaker_control { get; private set; }
        public static Image subtitle_charset_normal { get; private set; }
        public static Image subtitle_charset_hover { get; private set; }
        public static Image subtitle_charset_down { get; private set; }
        public static Image player_subtitle_show_normal { get; private set; }
        public static Image player_subtitle_show_hover { get; private set; }
        public static Image player_subtitle_show_down { get; private set; }
        public static Image player_subtitle_hide_normal { get; private set; }
        public static Image player_subtitle_hide_hover { get; private set; }
        public static Image player_subtitle_hide_down { get; private set; }
        /// <summary>
        /// Declared after the subtitle images, although Refresh assigns it among the button images.
        /// </summary>
        public static Image music_pic { get; private set; }

        /// <summary>
        /// The profile_ declarations closely follow the family order of their assignments in
        /// Refresh. Adding a new family at the same position in both places makes it easy to check
        /// that every property has its assignment.
        /// </summary>
        public static Image profile_amv { get; private set; }
        public static Image profile_amv_icons { get; private set; }
        public static Image profile_android { get; private set; }
        public static Image profile_android_icons { get; private set; }
        public static Image profile_apple { get; private set; }
        public static Image profile_apple_1_3gs { get; private set; }
        public static Image profile_apple_4_4s { get; private set; }
        public static Image profile_apple_5_5s { get; private set; }
        public static Image profile_apple_6 { get; private set; }
        public static Image profile_apple_6plus { get; private set; }
        public static Image profile_apple_ipad3 { get; private set; }
        public static Image profile_apple_ipod { get; private set; }
        public static Image profile_apple_quicktime { get; private set; }
        public static Image profile_apple_same_as_source { get; private set; }
        public static Image profile_apple_touch { get; private set; }
        public static Image profile_apple_tv { get; private set; }
        public static Image profile_audio { get; private set; }
        public static Image profile_audio_aiff { get; private set; }
        public static Image profile_audio_aac { get; private set; }
        public static Image profile_audio_ac3 { get; private set; }
        /// <summary>
        /// profile_audio_flac and profile_audio_dts are declared in the opposite order to their
        /// assignments. Each is still assigned exactly once.
        /// </summary>
        public static Image profile_audio_flac { get; private set; }
        public static Image profile_audio_dts { get; private set; }
        public static Image profile_audio_m4a { get; private set; }
        public static Image profile_audio_m4r { get; private set; }
        public static Image profile_audio_mp2 { get; private set; }
        public static Image profile_audio_mp3 { get; private set; }
        public static Image profile_audio_ogg { get; private set; }
        public static Image profile_audio_real { get; private set; }
        public static Image profile_audio_wav { get; private set; }
        public static Image profile_audio_wma { get; private set; }
        public static Image profile_avi { get; private set; }
        public static Image profile_avi_dvd_quality { get; private set; }
        public static Image profile_avi_hd1080p { get; private set; }
        public static Image profile_avi_hd720 { get; private set; }
        public static Image profile_avi_mobile_quality { get; private set; }
        public static Image profile_avi_same_as_source { get; private set; }
        public static Image profile_avi_tv_quality { get; private set; }
        public static Image profile_dvd { get; private set; }
        public static Image profile_dvd_icons { get; private set; }
        public static Image profile_flv { get; private set; }
        public static Image profile_flv_dvd_quality { get; private set; }
        public static Image profile_flv_hd1080p { get; private set; }
        public static Image profile_flv_hd720 { get; private set; }
        public static Image profile_flv_mobile_quality { get; private set; }
        public static Image profile_flv_same_as_source { get; private set; }
        public static Image profile_flv_tv_quality { get; private set; }
        public static Image profile_hd1080p { get; private set; }
        public static Image profile_html5 { get; private set; }
        /// <summary>
        /// The html5 quality properties keep the html5 spelling; the html spelling appears only on
        /// the resource side of their assignments.
        /// </summary>
        public static Image profile_html5_dvd_quality { get; private set; }
        public static Image profile_html5_hd1080p { get; private set; }
        public static Image profile_html5_hd720 { get; private set; }
        public static Image profile_html5_mobile_quality { get; private set; }
        public static Image profile_html5_same_as_source { get; private set; }
        public static Image profile_html5_tv_quality { get; private set; }
        public static Image profile_mkv { get; private set; }
        public static Image profile_mkv_dvd_quality { get; private set; }
        public static Image profile_mkv_hd1080p { get; private set; }
        public static Image profile_mkv_hd720 { get; private set; }
        public static Image profile_mkv_mobile_quality { get; private set; }
        public static Image profile_mkv_same_as_source { get; private set; }
        public static Image profile_mkv_tv_quality { get; private set; }
        public static Image profile_mp4 { get; private set; }
        public static Image profile_mp4_dvd_quality { get; private set; }
        public static Image profile_mp4_hd1080p { get; private set; }
        public static Image profile_mp4_hd720 { get; private set; }
        public static Image profile_mp4_mobile_quality { get; private set; }
        public static Image profile_mp4_same_as_source { get; private set; }
        public static Image profile_mp4_tv_quality { get; private set; }
        public static Image profile_sony { get; private set; }
        public static Image profile_sony_hd1080p { get; private set; }
        public static Image profile_sony_hd720 { get; private set; }
        public static Image profile_sony_same_as_source { get; private set; }
        public static Image profile_swf { get; private set; }
        public static Image profile_swf_dvd_quality { get; private set; }
        public static Image profile_swf_hd1080p { get; private set; }
        public static Image profile_swf_hd720 { get; private set; }
        public static Image profile_swf_mobile_quality { get; private set; }
        public static Image profile_swf_same_as_source { get; private set; }
        public static Image profile_swf_tv_quality { get; private set; }
        public static Image profile_wmv { get; private set; }
        public static Image profile_wmv_dvd_quality { get; private set; }
        public static Image profile_wmv_hd1080p { get; private set; }
        public static Image profile_wmv_hd720 { get; private set; }
        public static Image profile_wmv_mobile_quality { get; private set; }
        public static Image profile_wmv_same_as_source { get; private set; }
        public static Image profile_wmv_tv_quality { get; private set; }
        public static Image profile_youtube { get; private set; }
        public static Image profile_youtube_dvd_quality { get; private set; }
        public static Image profile_youtube_hd1080p { get; private set; }
        public static Image profile_youtube_hd720 { get; private set; }
        public static Image profile_youtube_mobile_quality { get; private set; }
        public static Image profile_youtube_same_as_source { get; private set; }
        public static Image profile_youtube_tv_quality { get; private set; }

        /// <summary>
        /// Single-underscore names; the doubled underscore exists only in the resource members
        /// these read.
        /// </summary>
        public static Image profile_3gp { get; private set; }
        public static Image profile_3gp_icons { get; private set; }
        public static Image profile_asf { get; private set; }
        public static Image profile_dv { get; private set; }
        public static Image profile_hevc { get; private set; }
        public static Image profile_m4v { get; private set; }
        public static Image profile_mkv_hevc { get; private set; }
        public static Image profile_mov { get; private set; }
        public static Image profile_ogv { get; private set; }
        public static Image profile_vob { get; private set; }
        public static Image profile_asf_dvd_quality { get; private set; }
        public static Image profile_asf_hd1080p { get; private set; }
        public static Image profile_asf_hd720 { get; private set; }
        public static Image profile_asf_mobile_quality { get; private set; }
        public static Image profile_asf_same_as_source { get; private set; }
        public static Image profile_asf_tv_quality { get; private set; }
        public static Image profile_dv_dvd_quality { get; private set; }
        public static Image profile_dv_hd1080p { get; private set; }
        public static Image profile_dv_hd720 { get; private set; }
        public static Image profile_dv_mobile_quality { get; private set; }
        public static Image profile_dv_same_as_source { get; private set; }
        public static Image profile_dv_tv_quality { get; private set; }
        public static Image profile_hevc_dvd_quality { get; private set; }
        public static Image profile_hevc_hd1080p { get; private set; }
        public static Image profile_hevc_hd720 { get; private set; }
        public static Image profile_hevc_mobile_quality { get; private set; }
        public static Image profile_hevc_same_as_source { get; private set; }
        public static Image profile_hevc_tv_quality { get; private set; }
        public static Image profile_m4v_dvd_quality { get; private set; }
        public static Image profile_m4v_hd1080p { get; private set; }
        public static Image profile_m4v_hd720 { get; private set; }
        public static Image profile_m4v_mobile_quality { get; private set; }
        public static Image profile_m4v_same_as_source { get; private set; }
        public static Image profile_m4v_tv_quality { get; private set; }
        public static Image profile_mkv_hevc_dvd_quality { get; private set; }
        public static Image profile_mkv_hevc_hd1080p { get; private set; }
        public static Image profile_mkv_hevc_hd720 { get; private set; }
        public static Image profile_mkv_hevc_mobile_quality { get; private set; }
        public static Image profile_mkv_hevc_same_as_source { get; private set; }
        public static Image profile_mkv_hevc_tv_quality { get; private set; }
        public static Image profile_mov_dvd_quality { get; private set; }
        public static Image profile_mov_hd1080p { get; private set; }
        public static Image profile_mov_hd720 { get; private set; }
        public static Image profile_mov_mobile_quality { get; private set; }
        public static Image profile_mov_same_as_source { get; private set; }
        public static Image profile_mov_tv_quality { get; private set; }
        public static Image profile_ogv_dvd_quality { get; private set; }
        public static Image profile_ogv_hd1080p { get; private set; }
        public static Image profile_ogv_hd720 { get; private set; }
        public static Image profile_ogv_mobile_quality { get; private set; }
        public static Image profile_ogv_same_as_source { get; private set; }
        public static Image profile_ogv_tv_quality { get; private set; }
        public static Image profile_vob_dvd_quality { get; private set; }
        public static Image profile_vob_hd1080p { get; private set; }
        public static Image profile_vob_hd720 { get; private set; }
        public static Image profile_vob_mobile_quality { get; private set; }
        public static Image profile_vob_same_as_source { get; private set; }
        public static Image profile_vob_tv_quality { get; private set; }

        public static Image profile_archos { get; private set; }
        public static Image profile_blackberry { get; private set; }
        public static Image profile_game { get; private set; }
        public static Image profile_htc { get; private set; }
        public static Image profile_lg { get; private set; }
        public static Image profile_motorola { get; private set; }
        public static Image profile_nokia { get; private set; }
        public static Image profile_samsung { get; private set; }
        public static Image profile_tvs { get; private set; }
        /// <summary>
        /// The last of the ten brand-level single images.
        /// </summary>
        public static Image profile_others { get; private set; }

        public static Image profile_apple_apple_tv { get; private set; }
        public static Image profile_apple_ipad_2 { get; private set; }
        public static Image profile_apple_ipad_air { get; private set; }
        public static Image profile_apple_ipad_mini { get; private set; }
        public static Image profile_apple_ipad_mini2 { get; private set; }
        public static Image profile_apple_ipad { get; private set; }
        public static Image profile_apple_ipad4 { get; private set; }
        public static Image profile_apple_iphone_1_3gs { get; private set; }
        public static Image profile_apple_iphone4 { get; private set; }
        public static Image profile_apple_iphone4s { get; private set; }
        public static Image profile_apple_iphone5 { get; private set; }
        public static Image profile_apple_iphone5c { get; private set; }
        public static Image profile_apple_iphone5s { get; private set; }
        public static Image profile_apple_iphone6_plus { get; private set; }
        public static Image profile_apple_ipod_classic { get; private set; }
        public static Image profile_apple_ipod_nano { get; private set; }
        public static Image profile_apple_ipod_touch_1_3 { get; private set; }
        public static Image profile_apple_ipod_touch_4 { get; private set; }
        public static Image profile_apple_ipod_touch_5 { get; private set; }
        public static Image profile_apple_new_apple_tv { get; private set; }
        public static Image profile_apple_new_ipad { get; private set; }
        public static Image profile_apple_tv2 { get; private set; }
        public static Image profile_htc_aria { get; private set; }
        public static Image profile_htc_desire { get; private set; }
        public static Image profile_htc_diamond { get; private set; }
        public static Image profile_htc_droid_incredible { get; private set; }
        public static Image profile_htc_evo_4g { get; private set; }
        public static Image profile_htc_flyer { get; private set; }
        public static Image profile_htc_hd2 { get; private set; }
        public static Image profile_htc_hd7 { get; private set; }
        public static Image profile_htc_one { get; private set; }
        public static Image profile_htc_sensation { get; private set; }
        public static Image profile_htc_surround { get; private set; }
        public static Image profile_htc_vivid { get; private set; }
        public static Image profile_htc_wildfire { get; private set; }
        public static Image profile_samsung_captivate { get; private set; }
        public static Image profile_samsung_epic_4g { get; private set; }
        public static Image profile_samsung_fascinate { get; private set; }
        public static Image profile_samsung_focus_i917 { get; private set; }
        public static Image profile_samsung_galaxy_nexus { get; private set; }
        public static Image profile_samsung_galaxy_note { get; private set; }
        public static Image profile_samsung_galaxy_s { get; private set; }
        public static Image profile_samsung_galaxy_s2 { get; private set; }
        public static Image profile_samsung_galaxy_s3 { get; private set; }
        public static Image profile_samsung_galaxy_s4 { get; private set; }
        public static Image profile_samsung_galaxy_s5 { get; private set; }
        public static Image profile_samsung_galaxy_s6 { get; private set; }
        public static Image profile_samsung_galaxy_spica { get; private set; }
        public static Image profile_samsung_galaxy_tab { get; private set; }
        public static Image profile_samsung_i7500 { get; private set; }
        public static Image profile_samsung_intercept { get; private set; }
        public static Image profile_samsung_mesmerize { get; private set; }
        public static Image profile_samsung_moment { get; private set; }
        public static Image profile_samsung_mythic { get; private set; }

        /// <summary>
        /// Resting and hover images for five menu entries, ten properties in all.
        /// </summary>
        public static Image menu_preference { get; private set; }
        public static Image menu_preference_hover { get; private set; }
        public static Image menu_about { get; private set; }
        public static Image menu_about_hover { get; private set; }
        public static Image menu_help { get; private set; }
        public static Image menu_help_hover { get; private set; }
        public static Image menu_refresh { get; private set; }
        public static Image menu_refresh_hover { get; private set; }
        public static Image menu_register { get; private set; }
        public static Image menu_register_hover { get; private set; }

        public static Image register_lock { get; private set; }
        public static Image register_warning { get; private set; }
        public static Image register_ok { get; private set; }

        public static Image profile_arrow_in { get; private set; }
        public static Image profile_info { get; private set; }
        public static Image profile_file_audio { get; private set; }
        public static Image profile_file_audio_hover { get; private set; }
        public static Image profile_file_device { get; private set; }
        public static Image profile_file_device_hover { get; private set; }
        public static Image profile_file_video { get; private set; }
        public static Image profile_file_video_hover { get; private set; }
        public static Image profile_file_shadow { get; private set; }

        public static Image menu_add_pop_down { get; private set; }
        public static Image menu_add_pop_hover { get; private set; }
        public static Image menu_add_pop_normal { get; private set; }
        public static Image menu_cleartasklist_pop_down { get; private set; }
        public static Image menu_cleartasklist_pop_hover { get; private set; }
        public static Image menu_cleartasklist_pop_normal { get; private set; }
        public static Image menu_edit_pop_down { get; private set; }
        public static Image menu_edit_pop_hover { get; private set; }
        public static Image menu_edit_pop_normal { get; private set; }
        public static Image menu_play_pop_down { get; private set; }
        public static Image menu_play_pop_hover { get; private set; }
        public static Image menu_play_pop_normal { get; private set; }
        public static Image menu_removeselected_pop_down { get; private set; }
        public static Image menu_removeselected_pop_hover { get; private set; }
        public static Image menu_removeselected_pop_normal { get; private set; }

        public static Image menu_source_down { get; private set; }
        public static Image menu_source_hover { get; private set; }
        public static Image menu_source_normal { get; private set; }
        /// <summary>
        /// Only two menu_convert properties exist; no down image is declared or assigned.
        /// </summary>
        public static Image menu_convert_hover { get; private set; }
        public static Image menu_convert_normal { get; private set; }
        public static Image menu_folder_down { get; private set; }
        public static Image menu_folder_hover { get; private set; }
        public static Image menu_folder_normal { get; private set; }
        public static Image menu_delete_download_down { get; private set; }
        public static Image menu_delete_download_hover { get; private set; }
        public static Image menu_delete_download_normal { get; private set; }
        public static Image edit_trim { get; private set; }
        public static Image edit_adjust { get; private set; }
        public static Image edit_effect { get; private set; }
        public static Image edit_watermark { get; private set; }
        public static Image edit_subtitle { get; private set; }
        public static Image edit_trim_disable { get; private set; }
        public static Image edit_adjust_disable { get; private set; }
        public static Image edit_effect_disable { get; private set; }
        public static Image edit_watermark_disable { get; private set; }
        public static Image edit_subtitle_disable { get; private set; }

        /// <summary>
        /// The twelve _4k properties, declared in the same order as their assignments.
        /// </summary>
        public static Image profile_asf_4k { get; private set; }
        public static Image profile_avi_4k { get; private set; }
        public static Image profile_flv_4k { get; private set; }
        public static Image profile_hevc_4k { get; private set; }
        public static Image profile_html5_4k { get; private set; }
        public static Image profile_m4v_4k { get; private set; }
        public static Image profile_mkv_4k { get; private set; }
        public static Image profile_mov_4k { get; private set; }
        public static Image profile_mp4_4k { get; private set; }
        public static Image profile_ogv_4k { get; private set; }
        public static Image profile_wmv_4k { get; private set; }
        public static Image profile_youtube_4k { get; private set; }

        public static Image download_downloading { get; private set; }
        public static Image download_error { get; private set; }
        public static Image download_icon { get; private set; }
        public static Image download_initial { get; private set; }
        public static Image download_ok { get; private set; }
        public static Image download_paste { get; private set; }
        public static Image download_paste_hover { get; private set; }
        public static Image download_radar { get; private set; }
        public static Image download_radar_hover { get; private set; }
        public static Image download_stop { get; private set; }
        public static Image download_waiting { get; private set; }

        public static Image mv_view_eye_normal { get; private set; }
        public static Image mv_add_local_music { get; private set; }
        public static Image mv_delete_images { get; private set; }
        public static Image mv_delete_music { get; private set; }
        public static Image mv_delete_music_hover { get; private set; }
        public static Image mv_delete_one_image_down { get; private set; }
        public static Image mv_delete_one_image_hover { get; private set; }
        public static Image mv_delete_one_image_normal { get; private set; }
        public static Image mv_icon { get; private set; }
        public static Image mv_pictovideo_save { get; private set; }
        public static Image mv_video_addpics { get; private set; }
        public static Image mv_view_eye_hover { get; private set; }
        public static Image mv_bg { get; private set; }
        public static Image mv_preview { get; private set; }
        public static Image mv_preview_hover { get; private set; }
        /// <summary>
        /// Thirty-one effect properties, declared in the same alphabetical order as their
        /// assignments.
        /// </summary>
        public static Image mv_effect_Accord { get; private set; }
        public static Image mv_effect_Bubbles { get; private set; }
        public static Image mv_effect_Central { get; private set; }
        public static Image mv_effect_CentralTurn { get; private set; }
        public static Image mv_effect_Crumple { get; private set; }
        public static Image mv_effect_CrumpleClose { get; private set; }
        public static Image mv_effect_Disco { get; private set; }
        public static Image mv_effect_Door { get; private set; }
        public static Image mv_effect_DoorClose { get; private set; }
        public static Image mv_effect_FlipPage { get; private set; }
        public static Image mv_effect_FlipPageDown { get; private set; }
        public static Image mv_effect_Funnel { get; private set; }
        public static Image mv_effect_FunnelUp { get; private set; }
        public static Image mv_effect_Marbles { get; private set; }
        public static Image mv_effect_None { get; private set; }
        public static Image mv_effect_Peel { get; private set; }
        public static Image mv_effect_PeelDown { get; private set; }
        public static Image mv_effect_Push { get; private set; }
        public static Image mv_effect_Ripple { get; private set; }
        public static Image mv_effect_RippleNW { get; private set; }
        public static Image mv_effect_Scratch { get; private set; }
        public static Image mv_effect_ScratchMerge { get; private set; }
        public static Image mv_effect_SlideIn { get; private set; }
        public static Image mv_effect_SlideInSW { get; private set; }
        public static Image mv_effect_Swing { get; private set; }
        public static Image mv_effect_VenetianBlinds { get; private set; }
        public static Image mv_effect_VenetianBlindsCheq { get; private set; }
        public static Image mv_effect_VenetianBlindsDiam { get; private set; }
        public static Image mv_effect_VenetianBlindsHOR { get; private set; }
        public static Image mv_effect_Weave { get; private set; }
        public static Image mv_effect_WeaveHOR { get; private set; }

        public static Image recording_arrow_up { get; private set; }
        public static Image recording_arrow_hover { get; private set; }
        public static Image recording_audio_input { get; private set; }
        public static Image recording_audio_input_hover { get; private set; }
        public static Image recording_back { get; private set; }
        public static Image recording_back_hover { get; private set; }
        public static Image recording_brush { get; private set; }
        public static Image recording_brush_hover { get; private set; }

        public static Image recording_camera_add { get; private set; }
        public static Image recording_camera_arrow { get; private set; }
        public static Image recording_camera_none { get; private set; }
        public static Image recording_camera_remove { get; private set; }
        public static Image recording_connect_webcam { get; private set; }
        public static Image recording_edit { get; private set; }
        public static Image recording_edit_hover { get; private set; }

        public static Image recording_ellipse { get; private set; }
        public static Image recording_ellipse_hover { get; private set; }
        public static Image recording_eraser { get; private set; }
        public static Image recording_eraser_hover { get; private set; }
        public static Image recording_font { get; private set; }
        public static Image recording_font_hover { get; private set; }
        public static Image recording_icon { get; private set; }
        public static Image recording_line { get; private set; }
        public static Image recording_line_hover { get; private set; }

        public static Image recording_marker_pen { get; private set; }
        public static Image recording_marker_pen_hover { get; private set; }
        public static Image recording_options { get; private set; }
        public static Image recording_options_down { get; private set; }
        public static Image recording_options_hover { get; private set; }
        public static Image recording_pause { get; private set; }
        public static Image recording_pause_hover { get; private set; }
        public static Image recording_pen_large { get; private set; }
        public static Image recording_pen_middle { get; private set; }
        public static Image recording_pen_small { get; private set; }
        public static Image recording_record { get; private set; }
        public static Image recording_record_arrow { get; private set; }
        public static Image recording_record_arrow_hover { get; private set; }
        public static Image recording_record_camera { get; private set; }
        public static Image recording_record_display { get; private set; }
        public static Image recording_record_mouse { get; private set; }
        public static Image recording_record_select { get; private set; }
        public static Image recording_record_sound { get; private set; }
        public static Image recording_square { get; private set; }
        public static Image recording_square_hover { get; private set; }
        public static Image recording_stop { get; private set; }
        public static Image recording_stop_hover { get; private set; }

        /// <summary>
        /// The second half of the split recording_arrow images, matching their late assignment in
        /// Refresh.
        /// </summary>
        public static Image recording_arrow { get; private set; }
        public static Image recording_arrow_down { get; private set; }
        public static Image recording_record_stop { get; private set; }
        public static Image recording_start { get; private set; }
        public static Image recording_start_hover { get; private set; }
        public static Image recording_sound { get; private set; }
        public static Image recording_sound_none { get; private set; }
        public static Image recording_sound_none_sample { get; private set; }

        public static Image list_arrow_blue { get; private set; }
        public static Image list_arrow_gray { get; private set; }

        public static Image player_loop_down { get; private set; }
        public static Image player_loop_hover { get; private set; }
        public static Image player_loop_normal { get; private set; }
        public static Image player_noloop_down { get; private set; }
        public static Image player_noloop_hover { get; private set; }
        public static Image player_noloop_normal { get; private set; }

        public static Image player_size_half_down { get; private set; }
        public static Image player_size_half_hover { get; private set; }
        public static Image player_size_half_normal { get; private set; }
        public static Image player_size_once_down { get; private set; }
        public static Image player_size_once_hover { get; private set; }
        public static Image player_size_once_normal { get; private set; }
        public static Image player_size_twice_down { get; private set; }
        public static Image player_size_twice_hover { get; private set; }
        public static Image player_size_twice_normal { get; private set; }

        /// <summary>
        /// Declared in the same order as their assignments, with the add and delay pairs
        /// interleaved.
        /// </summary>
        public static Image edit_adjust_delaytime_normal { get; private set; }
        public static Image edit_adjust_addtime_hover { get; private set; }
        public static Image edit_adjust_addtime_normal { get; private set; }
        public static Image edit_adjust_delaytime_hover { get; private set; }

        /// <summary>
        /// Five gif properties: the base, same_as_source, and three size variants.
        /// </summary>
        public static Image profile_gif { get; private set; }
        public static Image profile_gif_same_as_source { get; private set; }
        public static Image profile_gif_large { get; private set; }
        public static Image profile_gif_middle { get; private set; }
        public static Image profile_gif_small { get; private set; }

        public static Image poweredby { get; private set; }
        public static Image pop_invalid { get; private set; }
        public static Image pop_right { get; private set; }
        public static Image pop_trial { get; private set; }

        public static Image top_menu_account_normal { get; private set; }
        public static Image top_menu_account_hover { get; private set; }
        public static Image top_menu_account_down { get; private set; }
        public static Image top_menu_message_normal { get; private set; }
        public static Image top_menu_message_hover { get; private set; }
        public static Image top_menu_message_down { get; private set; }
        public static Image tutorial_normal { get; private set; }
        public static Image tutorial_hover { get; private set; }
        public static Image forum_normal { get; private set; }
        /// <summary>
        /// The last property. A new image declared after it still needs its own assignment inside
        /// Refresh, or it stays null for the life of the process.
        /// </summary>
        public static Image forum_hover { get; private set; }
        #endregion
    }
}
