/*
 * Routes a video page to a per-site parser chosen by its host, and publishes the list of hosts it
 * can route. SupportedSites rebuilds that host list on every read, and each listed host is also a
 * key in GetInfo's chain. GetInfo walks the chain top to bottom and tests each key as a substring
 * of host. On the first hit it creates a fresh parser, hands it url and returns that parser's
 * result directly. Any exception, whether from a null host or inside a parser, is swallowed and
 * yields null, as does a host that no branch returns for.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenvitor.Net.Video.Extend
{
    /// <summary>
    /// 独立视频资源网站下载插件集合
    /// </summary>

    /// <summary>
    /// 网站视频资源下载器
    /// </summary>
    public class VideoSpider
    {
        /// <summary>
        /// 支持获得资源的网站
        /// </summary>
        public static String[] SupportedSites
        {
            // A new List and array are built on every read, so a caller may sort or overwrite the
            // returned array without affecting later reads, at the cost of one full allocation per
            // access.
            get
            {
                // Nothing ties this list to GetInfo's branches, and their order differs: one key
                // listed here in the middle sits near the end of the chain. Adding a branch does
                // not add its key here, so both places must be edited together. The keys are bare
                // host names with no scheme and GetInfo matches them by substring, so code
                // checking a full host against this list needs the same Contains test rather than
                // equality, or subdomains will be missed.
                List<String> _value = new List<string>(){
                    
                    // 已对接合作网站
                    "video.mediaset.it", "mamtalent.tvn.pl", "nbcnewyork.com", "btvi.in", "flogymnastics.com", "t-online.de", "univision.com", "prime.md", "videakid.hu", "pokemonizle.net", "video.upmc.fr", "seaeagles.com.au", "mediasport.cz", "amwaymedia.eu", "bruzz.be", "rosenbergacademy.com", "gomovies.is", "yy.com", "antenne.de", "daazo.com", "lasvegasnow.com", "sensacine.com", "walesonline.co.uk", "hawthornfc.com.au", "au.news.yahoo.com", "studiobacklot.tv", "footballorgin.net", "reshet.tv", "tvanouvelles.ca", "1spotmedia.com", "uloz.to", "une-autre-histoire.org", "tvin.si", "minikacocuk.com.tr", "moviewatcher.io", "youwatchfilm.net", "tracks.arte.tv", "imdb.com", "mymusicmasterclass.com", "thowheedvideo.com", "yenisafak.com", "vod.sport5.co.il", "cinefox.com", "detail.tmall.com", "facecast.net", "kafenejagjirafa.gjirafa.com", "freshlive.tv", "webcast.in2p3.fr", "animeflavor.com", "express.co.uk", "recordtvrs.com.br", "qvc.com", "ciberpeliculashd.net", "antenastars.ro", "mediacenter.unilim.fr", "coture.com", "hva.mediamission.nl", "video.sport1.de", "mediathek.hhu.de", "gomovies.to", "novasports.gr", "weforum.org", "joyce-meyer.de", "solidworksvideo.com", "golfchannel.com", "webtv.ert.gr", "1plus1tv.ru", "moviesdbz.me", "1tvspb.ru", "reseau-canope.fr", "alphorm.com", "libre-stream.com", "altadefinizione01.uno", "kinokong.cc", "budejie.com", "dbvideos.bhaskar.com", "telenoche.com.uy", "vidyomani.tv", "ulozto.sk", "mycollection.net", "drsnysvet.cz", "sqor.com", "poovee.net", "fem3.hu", "sonuma.be", "espncricinfo.com", "tantifilm.me", "11alive.com", "m.tu.tv", "tvblik.nl", "tv.blesk.cz", "sitv.hu", "animepill.com", "xostreaming.co", "themovie4u.ch", "ntv.ca", "spreaker.com", "m.vidio.com", "calcioblog.it", "crtv.com", "wral.com", "shayef.com", "fakty.interia.pl", "wittytv.it", "media.ffvoile.fr", "bodybyboyleonline.com", "radiomontecarlo.net", "m4sport.hu", "protvplus.ro", "streaming-serie.me", "kinoger.com", "theblaze.com", "onkormanyzati.tv", "v.gaodun.com", "espnfc.com", "worldwushu.tv", "powernationtv.com", "gilli.tv", "jr-member.johnnys-net.jp", "tvspielfilm.de", "maritimetraining.com", "animemovil.com", "engormix.com", "hoofoot.com", "7goldtelepadova.tv", "movietubeonfire.net", "ww2.narutoget.io", "tevi.tv", "likeafool.com", "kathtv.org", "glasat.btv.bg", "fototv.de", "watchcartoononline.io", "ekino-tv.pl", "xiaoying.tv", "trt1.com.tr", "video.lefigaro.fr", "igtplus.lib.pu.edu.tw", "videos.lachainemeteo.com", "baidu.ku6.com", "v.baidu.com"
                };
                // ToArray copies the list, so the array holds every literal above in literal order
                // and its length equals their count.
                return _value.ToArray();
            }
        }
        /// <summary>
        /// 获得视频资源地址信息
        /// </summary>
        /// <param name="host"></param>
        /// <param name="url"></param>
        /// <returns></returns>
        public static SpideredVideoInfo GetInfo(String host,String url)
        {
            // Declared before the try so it stays in scope for the return after the catch; no
            // statement assigns it, so that return always yields null.
            SpideredVideoInfo _info = null;
            // The single try covers the whole chain. A NullReferenceException from a null host, or
            // any exception from a parser's constructor or GetInfo, ends the search at once and
            // reaches the final return, so a caller cannot tell a failure from an unhandled host.
            try
            {
                // String.Contains with a string argument compares ordinally and case-sensitively,
                // so host must already be lowercase; an upper-case or mixed-case host matches no
                // key. Unlike GetDomainFromUrl, this method neither parses a Uri nor lowercases,
                // so normalising the host is the caller's job.
                if (host.Contains("video.mediaset.it"))
                {
                    // A new parser instance is made for every call and dropped afterwards, so no
                    // state carries from one request to the next, and whatever that parser
                    // returns, null included, is GetInfo's result.
                    return new VideoInfoParser.video_mediaset_it().GetInfo(url);
                   
                }
                else if (host.Contains("mamtalent.tvn.pl"))
                {
                    return new VideoInfoParser.mamtalent_tvn_pl().GetInfo(url);
                    
                }
                else if (host.Contains("nbcnewyork.com"))
                {
                    // Branches are tried top to bottom and the first key found anywhere in host
                    // wins. Putting a short key, such as a bare parent domain, above a longer key
                    // that contains it would route the longer key's hosts to the wrong parser.
                    return new VideoInfoParser.nbcnewyork_com().GetInfo(url);
                   
                }
                else if (host.Contains("btvi.in"))
                {
                    // Only host chooses the branch. url is passed to the parser untouched and is
                    // never compared with host, so a url whose own host differs from the host
                    // argument still goes to this parser.
                    return new VideoInfoParser.btvi_in().GetInfo(url);
                    
                }
                else if (host.Contains("flogymnastics.com"))
                {
                    // No branch inspects the path or query, so every page on a matched host,
                    // whether or not it holds a video, goes to the same parser, and any handling
                    // of pages without a video rests with that parser.
                    return new VideoInfoParser.flogymnastics_com().GetInfo(url);

                }
                else if (host.Contains("t-online.de"))
                {
                    // Contains has no pattern syntax, so the '-' and '.' in a key match only
                    // themselves; a host spelling the same name without the hyphen does not match
                    // this key.
                    return new VideoInfoParser.t_online_de().GetInfo(url);

                }
                else if (host.Contains("univision.com"))
                {
                    return new VideoInfoParser.univision_com().GetInfo(url);

                }
                else if (host.Contains("prime.md"))
                {
                    return new VideoInfoParser.prime_md().GetInfo(url);

                }
                else if (host.Contains("videakid.hu"))
                {
                    return new VideoInfoParser.videakid_hu().GetInfo(url);

                }
                else if (host.Contains("pokemonizle.net"))
                {
                    return new VideoInfoParser.pokemonizle_net().GetInfo(url);

                }
                else if (host.Contains("video.upmc.fr"))
                {
                    return new VideoInfoParser.video_upmc_fr().GetInfo(url);

                }
                else if (host.Contains("thrashermagazine.com"))
                {
                }
                else if (host.Contains("seaeagles.com.au"))
                {
                    // A key ending in a two-part country suffix needs that whole suffix in host. A
                    // host with extra labels in front still matches, while the same name under a
                    // different suffix does not and keeps falling through.
                    return new VideoInfoParser.seaeagles_com_au().GetInfo(url);

                }
                else if (host.Contains("mediasport.cz"))
                {
                    return new VideoInfoParser.mediasport_cz().GetInfo(url);

                }
                else if (host.Contains("amwaymedia.eu"))
                {
                    return new VideoInfoParser.amwaymedia_eu().GetInfo(url);

                }
                else if (host.Contains("bruzz.be"))
                {
                    return new VideoInfoParser.bruzz_be().GetInfo(url);

                }
                else if (host.Contains("rosenbergacademy.com"))
                {
                    return new VideoInfoParser.rosenbergacademy_com().GetInfo(url);

                }
                else if (host.Contains("gomovies.is"))
                {
                    // A key further down differs from this one only in its top-level label, so
                    // each catches only its own hosts; a host of that other form does not contain
                    // this key and passes on.
                    return new VideoInfoParser.gomovies_is().GetInfo(url);

                }
                else if (host.Contains("yy.com"))
                {
                    // Short keys cast the widest net, since any host with extra letters glued to
                    // the front still contains them: a host such as 'abcyy.com' is routed to this
                    // parser as well.
                    return new VideoInfoParser.yy_com().GetInfo(url);

                }
                else if (host.Contains("antenne.de"))
                {
                    return new VideoInfoParser.antenne_de().GetInfo(url);

                }
                else if (host.Contains("daazo.com"))
                {
                    return new VideoInfoParser.daazo_com().GetInfo(url);

                }
                else if (host.Contains("lasvegasnow.com"))
                {
                    return new VideoInfoParser.lasvegasnow_com().GetInfo(url);

                }
                else if (host.Contains("sensacine.com"))
                {
                    return new VideoInfoParser.sensacine_com().GetInfo(url);

                }
                else if (host.Contains("walesonline.co.uk"))
                {
                    return new VideoInfoParser.walesonline_co_uk().GetInfo(url);

                }
                else if (host.Contains("hawthornfc.com.au"))
                {
                    return new VideoInfoParser.hawthornfc_com_au().GetInfo(url);

                }
                else if (host.Contains("au.news.yahoo.com"))
                {
                    // This key includes a regional label in front of the shared domain, so only
                    // that region's host matches. Hosts for other regions of the same domain carry
                    // a different label and are not routed here.
                    return new VideoInfoParser.au_news_yahoo_com().GetInfo(url);

                }
                else if (host.Contains("studiobacklot.tv"))
                {
                    return new VideoInfoParser.studiobacklot_tv().GetInfo(url);

                }
                else if (host.Contains("footballorgin.net"))
                {
                    return new VideoInfoParser.footballorgin_net().GetInfo(url);

                }
                else if (host.Contains("reshet.tv"))
                {
                    return new VideoInfoParser.reshet_tv().GetInfo(url);

                }
                else if (host.Contains("tvanouvelles.ca"))
                {
                    return new VideoInfoParser.tvanouvelles_ca().GetInfo(url);

                }
                else if (host.Contains("1spotmedia.com"))
                {
                    // Parser class names follow the key with '.' and '-' turned into '_', and gain
                    // a leading '_' when the key starts with a digit, because a C# identifier
                    // cannot begin with a digit or contain either character.
                    return new VideoInfoParser._1spotmedia_com().GetInfo(url);

                }
                else if (host.Contains("uloz.to"))
                {
                    // Another key further down begins with the same letters but places its dot
                    // elsewhere, so a host of that form does not contain this key and travels on
                    // to its own branch.
                    return new VideoInfoParser.uloz_to().GetInfo(url);

                }
                else if (host.Contains("une-autre-histoire.org"))
                {
                    return new VideoInfoParser.une_autre_histoire_org().GetInfo(url);

                }
                else if (host.Contains("tvin.si"))
                {
                    return new VideoInfoParser.tvin_si().GetInfo(url);

                }
                else if (host.Contains("caracolplay.com"))
                {
                }
                else if (host.Contains("minikacocuk.com.tr"))
                {
                    // Characters around the key are ignored, so a host string that still carries a
                    // port, such as this key followed by ':8080', is matched here just the same.
                    return new VideoInfoParser.minikacocuk_com_tr().GetInfo(url);

                }
                else if (host.Contains("moviewatcher.io"))
                {
                    return new VideoInfoParser.moviewatcher_io().GetInfo(url);

                }
                else if (host.Contains("youwatchfilm.net"))
                {
                    return new VideoInfoParser.youwatchfilm_net().GetInfo(url);

                }
                else if (host.Contains("tracks.arte.tv"))
                {
                    return new VideoInfoParser.tracks_arte_tv().GetInfo(url);

                }
                else if (host.Contains("imdb.com"))
                {
                    // Since each branch returns whatever its parser yields, a host that reaches
                    // here never tries any later key, even when the parser comes back with null.
                    return new VideoInfoParser.imdb_com().GetInfo(url);

                }
                else if (host.Contains("mymusicmasterclass.com"))
                {
                    return new VideoInfoParser.mymusicmasterclass_com().GetInfo(url);

                }
                else if (host.Contains("thowheedvideo.com"))
                {
                    return new VideoInfoParser.thowheedvideo_com().GetInfo(url);

                }
                else if (host.Contains("yenisafak.com"))
                {
                    return new VideoInfoParser.yenisafak_com().GetInfo(url);

                }
                else if (host.Contains("vod.sport5.co.il"))
                {
                    return new VideoInfoParser.vod_sport5_co_il().GetInfo(url);

                }
                else if (host.Contains("cinefox.com"))
                {
                    return new VideoInfoParser.cinefox_com().GetInfo(url);

                }
                else if (host.Contains("detail.tmall.com"))
                {
                    return new VideoInfoParser.detail_tmall_com().GetInfo(url);

                }
                else if (host.Contains("kafenejagjirafa.gjirafa.com"))
                {
                    return new VideoInfoParser.kafenejagjirafa_gjirafa_com().GetInfo(url);

                }
                else if (host.Contains("freshlive.tv"))
                {
                    return new VideoInfoParser.freshlive_tv().GetInfo(url);

                }
                else if (host.Contains("webcast.in2p3.fr"))
                {
                    return new VideoInfoParser.webcast_in2p3_fr().GetInfo(url);

                }
                else if (host.Contains("animeflavor.com"))
                {
                    return new VideoInfoParser.animeflavor_com().GetInfo(url);

                }
                else if (host.Contains("weibo.com"))
                {
                }
                else if (host.Contains("express.co.uk"))
                {
                    return new VideoInfoParser.express_co_uk().GetInfo(url);

                }
                else if (host.Contains("recordtvrs.com.br"))
                {
                    return new VideoInfoParser.recordtvrs_com_br().GetInfo(url);

                }
                else if (host.Contains("qvc.com"))
                {
                    return new VideoInfoParser.qvc_com().GetInfo(url);

                }
                else if (host.Contains("ciberpeliculashd.net"))
                {
                    return new VideoInfoParser.ciberpeliculashd_net().GetInfo(url);

                }
                else if (host.Contains("antenastars.ro"))
                {
                    return new VideoInfoParser.antenastars_ro().GetInfo(url);

                }
                else if (host.Contains("mediacenter.unilim.fr"))
                {
                    return new VideoInfoParser.mediacenter_unilim_fr().GetInfo(url);

                }
                else if (host.Contains("coture.com"))
                {
                    return new VideoInfoParser.coture_com().GetInfo(url);

                }
                else if (host.Contains("hva.mediamission.nl"))
                {
                    return new VideoInfoParser.hva_mediamission_nl().GetInfo(url);

                }
                else if (host.Contains("video.sport1.de"))
                {
                    return new VideoInfoParser.video_sport1_de().GetInfo(url);

                }
                else if (host.Contains("mediathek.hhu.de"))
                {
                    return new VideoInfoParser.mediathek_hhu_de().GetInfo(url);

                }
                else if (host.Contains("gomovies.to"))
                {
                    return new VideoInfoParser.gomovies_to().GetInfo(url);

                }
                else if (host.Contains("novasports.gr"))
                {
                    return new VideoInfoParser.novasports_gr().GetInfo(url);

                }
                else if (host.Contains("weforum.org"))
                {
                    return new VideoInfoParser.weforum_org().GetInfo(url);

                }
                else if (host.Contains("joyce-meyer.de"))
                {
                    return new VideoInfoParser.joyce_meyer_de().GetInfo(url);

                }
                else if (host.Contains("solidworksvideo.com"))
                {
                    return new VideoInfoParser.solidworksvideo_com().GetInfo(url);

                }
                else if (host.Contains("golfchannel.com"))
                {
                    return new VideoInfoParser.golfchannel_com().GetInfo(url);

                }
                else if (host.Contains("webtv.ert.gr"))
                {
                    return new VideoInfoParser.webtv_ert_gr().GetInfo(url);

                }
                else if (host.Contains("1plus1tv.ru"))
                {
                    return new VideoInfoParser._1plus1tv_ru().GetInfo(url);

                }
                else if (host.Contains("moviesdbz.me"))
                {
                    return new VideoInfoParser.moviesdbz_me().GetInfo(url);

                }
                else if (host.Contains("1tvspb.ru"))
                {
                    return new VideoInfoParser._1tvspb_ru().GetInfo(url);

                }
                else if (host.Contains("reseau-canope.fr"))
                {
                    return new VideoInfoParser.reseau_canope_fr().GetInfo(url);

                }
                else if (host.Contains("alphorm.com"))
                {
                    return new VideoInfoParser.alphorm_com().GetInfo(url);

                }
                else if (host.Contains("libre-stream.com"))
                {
                    return new VideoInfoParser.libre_stream_com().GetInfo(url);

                }
                else if (host.Contains("altadefinizione01.uno"))
                {
                    return new VideoInfoParser.altadefinizione01_uno().GetInfo(url);

                }
                else if (host.Contains("kinokong.cc"))
                {
                    return new VideoInfoParser.kinokong_cc().GetInfo(url);

                }
                else if (host.Contains("budejie.com"))
                {
                    return new VideoInfoParser.budejie_com().GetInfo(url);

                }
                else if (host.Contains("dbvideos.bhaskar.com"))
                {
                    return new VideoInfoParser.dbvideos_bhaskar_com().GetInfo(url);

                }
                else if (host.Contains("topseksleven.com"))
                {
                }
                else if (host.Contains("telenoche.com.uy"))
                {
                    return new VideoInfoParser.telenoche_com_uy().GetInfo(url);

                }
                else if (host.Contains("vidyomani.tv"))
                {
                    return new VideoInfoParser.vidyomani_tv().GetInfo(url);

                }
                else if (host.Contains("ulozto.sk"))
                {
                    return new VideoInfoParser.ulozto_sk().GetInfo(url);

                }
                else if (host.Contains("mycollection.net"))
                {
                    return new VideoInfoParser.mycollection_net().GetInfo(url);

                }
                else if (host.Contains("drsnysvet.cz"))
                {
                    return new VideoInfoParser.drsnysvet_cz().GetInfo(url);

                }
                else if (host.Contains("sqor.com"))
                {
                    return new VideoInfoParser.sqor_com().GetInfo(url);

                }
                else if (host.Contains("poovee.net"))
                {
                    return new VideoInfoParser.poovee_net().GetInfo(url);

                }
                else if (host.Contains("fem3.hu"))
                {
                    return new VideoInfoParser.fem3_hu().GetInfo(url);

                }
                else if (host.Contains("sonuma.be"))
                {
                    return new VideoInfoParser.sonuma_be().GetInfo(url);

                }
                else if (host.Contains("espncricinfo.com"))
                {
                    return new VideoInfoParser.espncricinfo_com().GetInfo(url);

                }
                else if (host.Contains("tantifilm.me"))
                {
                    return new VideoInfoParser.tantifilm_me().GetInfo(url);

                }
                else if (host.Contains("11alive.com"))
                {
                    return new VideoInfoParser._11alive_com().GetInfo(url);

                }
                else if (host.Contains("m.tu.tv"))
                {
                    return new VideoInfoParser.m_tu_tv().GetInfo(url);

                }
                else if (host.Contains("tvblik.nl"))
                {
                    return new VideoInfoParser.tvblik_nl().GetInfo(url);

                }
                else if (host.Contains("tv.blesk.cz"))
                {
                    return new VideoInfoParser.tv_blesk_cz().GetInfo(url);

                }
                else if (host.Contains("sitv.hu"))
                {
                    return new VideoInfoParser.sitv_hu().GetInfo(url);

                }
                else if (host.Contains("animepill.com"))
                {
                    return new VideoInfoParser.animepill_com().GetInfo(url);

                }
                else if (host.Contains("xostreaming.co"))
                {
                    return new VideoInfoParser.xostreaming_co().GetInfo(url);

                }
                else if (host.Contains("themovie4u.ch"))
                {
                    return new VideoInfoParser.themovie4u_ch().GetInfo(url);

                }
                else if (host.Contains("ntv.ca"))
                {
                    return new VideoInfoParser.ntv_ca().GetInfo(url);

                }
                else if (host.Contains("spreaker.com"))
                {
                    return new VideoInfoParser.spreaker_com().GetInfo(url);

                }
                else if (host.Contains("m.vidio.com"))
                {
                    return new VideoInfoParser.m_vidio_com().GetInfo(url);

                }
                else if (host.Contains("calcioblog.it"))
                {
                    return new VideoInfoParser.calcioblog_it().GetInfo(url);

                }
                else if (host.Contains("crtv.com"))
                {
                    return new VideoInfoParser.crtv_com().GetInfo(url);

                }
                else if (host.Contains("wral.com"))
                {
                    return new VideoInfoParser.wral_com().GetInfo(url);

                }
                else if (host.Contains("shayef.com"))
                {
                    return new VideoInfoParser.shayef_com().GetInfo(url);

                }
                else if (host.Contains("fakty.interia.pl"))
                {
                    return new VideoInfoParser.fakty_interia_pl().GetInfo(url);

                }
                else if (host.Contains("wittytv.it"))
                {
                    return new VideoInfoParser.wittytv_it().GetInfo(url);

                }
                else if (host.Contains("media.ffvoile.fr"))
                {
                    return new VideoInfoParser.media_ffvoile_fr().GetInfo(url);

                }
                else if (host.Contains("bodybyboyleonline.com"))
                {
                    // Branches stop at the first return, so the order of the remaining keys below
                    // only matters for hosts that contain more than one of them.
                    return new VideoInfoParser.bodybyboyleonline_com().GetInfo(url);
                }
                else if (host.Contains("radiomontecarlo.net"))
                {
                    return new VideoInfoParser.radiomontecarlo_net().GetInfo(url);

                }
                else if (host.Contains("ex-fs.net"))
                {
                }
                else if (host.Contains("m4sport.hu"))
                {
                    return new VideoInfoParser.m4sport_hu().GetInfo(url);

                }
                else if (host.Contains("protvplus.ro"))
                {
                    return new VideoInfoParser.protvplus_ro().GetInfo(url);

                }
                else if (host.Contains("streaming-serie.me"))
                {
                    return new VideoInfoParser.streaming_serie_me().GetInfo(url);

                }
                else if (host.Contains("kinoger.com"))
                {
                    return new VideoInfoParser.kinoger_com().GetInfo(url);

                }
                else if (host.Contains("theblaze.com"))
                {
                    return new VideoInfoParser.theblaze_com().GetInfo(url);

                }
                else if (host.Contains("onkormanyzati.tv"))
                {
                    return new VideoInfoParser.onkormanyzati_tv().GetInfo(url);

                }
                else if (host.Contains("v.gaodun.com"))
                {
                    return new VideoInfoParser.v_gaodun_com().GetInfo(url);

                }
                else if (host.Contains("gogoanime.to"))
                {
                }
                else if (host.Contains("espnfc.com"))
                {
                    return new VideoInfoParser.espnfc_com().GetInfo(url);

                }
                else if (host.Contains("worldwushu.tv"))
                {
                    return new VideoInfoParser.worldwushu_tv().GetInfo(url);

                }
                else if (host.Contains("powernationtv.com"))
                {
                    return new VideoInfoParser.powernationtv_com().GetInfo(url);

                }
                else if (host.Contains("gilli.tv"))
                {
                    return new VideoInfoParser.gilli_tv().GetInfo(url);

                }
                else if (host.Contains("jr-member.johnnys-net.jp"))
                {
                    // Several hyphens become several underscores in the class name. The key itself
                    // still needs every hyphen and dot present in host, in this order, to match.
                    return new VideoInfoParser.jr_member_johnnys_net_jp().GetInfo(url);

                }
                else if (host.Contains("tvspielfilm.de"))
                {
                    return new VideoInfoParser.tvspielfilm_de().GetInfo(url);

                }
                else if (host.Contains("maritimetraining.com"))
                {
                    return new VideoInfoParser.maritimetraining_com().GetInfo(url);

                }
                else if (host.Contains("watchitvideos.info"))
                {
                }
                else if (host.Contains("kika.de"))
                {
                }
                else if (host.Contains("animemovil.com"))
                {
                    // Lookup time grows with a key's position in the chain, since every branch
                    // above it first runs one Contains on host. Keys near the end, like this one,
                    // cost the most to reach, and a host matching nothing is compared with every
                    // key.
                    return new VideoInfoParser.animemovil_com().GetInfo(url);

                }
                else if (host.Contains("ekstrabladet.dk"))
                {
                }
                else if (host.Contains("baidu.baomihua.com"))
                {
                }
                else if (host.Contains("baishi.baidu.com"))
                {
                }
                else if (host.Contains("baidu.pptv.com"))
                {
                }
                else if (host.Contains("tw.video.yahoo.com"))
                {
                }
                else if (host.Contains("engormix.com"))
                {
                    return new VideoInfoParser.engormix_com().GetInfo(url);

                }
                else if (host.Contains("entretenimiento.terra.cl"))
                {
                }
                else if (host.Contains("v.pptv.com"))
                {
                }
                else if (host.Contains("hoofoot.com"))
                {
                    return new VideoInfoParser.hoofoot_com().GetInfo(url);

                }
                else if (host.Contains("aixifan.com"))
                {
                }
                else if (host.Contains("7goldtelepadova.tv"))
                {
                    return new VideoInfoParser._7goldtelepadova_tv().GetInfo(url);

                }
                else if (host.Contains("movietubeonfire.net"))
                {
                    return new VideoInfoParser.movietubeonfire_net().GetInfo(url);

                }
                else if (host.Contains("ww2.narutoget.io"))
                {
                    return new VideoInfoParser.ww2_narutoget_io().GetInfo(url);

                }
                else if (host.Contains("tevi.tv"))
                {
                    return new VideoInfoParser.tevi_tv().GetInfo(url);

                }
                else if (host.Contains("canal-sport.fr"))
                {
                }
                else if (host.Contains("neko-san.fr"))
                {
                }
                else if (host.Contains("likeafool.com"))
                {
                    return new VideoInfoParser.likeafool_com().GetInfo(url);

                }
                else if (host.Contains("xiankan.com"))
                {
                }
                else if (host.Contains("kathtv.org"))
                {
                    return new VideoInfoParser.kathtv_org().GetInfo(url);

                }
                else if (host.Contains("glasat.btv.bg"))
                {
                    return new VideoInfoParser.glasat_btv_bg().GetInfo(url);
                }
                else if (host.Contains("allustreaming.com"))
                {
                }
                else if (host.Contains("fototv.de"))
                {
                    return new VideoInfoParser.fototv_de().GetInfo(url);
                }
                else if (host.Contains("filmstreaming1.com"))
                {
                }
                else if (host.Contains("watchcartoononline.io"))
                {
                    return new VideoInfoParser.watchcartoononline_io().GetInfo(url);
                }
                else if (host.Contains("ekino-tv.pl"))
                {
                    // This class name drops the hyphen rather than turning it into an underscore,
                    // so parser class names cannot be derived mechanically from their keys.
                    return new VideoInfoParser.ekinotv_pl().GetInfo(url);
                }
                else if (host.Contains("xiaoying.tv"))
                {
                    return new VideoInfoParser.xiaoying_tv().GetInfo(url);
                }
                else if (host.Contains("trt1.com.tr"))
                {
                    return new VideoInfoParser.trt1_com_tr().GetInfo(url);
                }
                else if (host.Contains("video.lefigaro.fr"))
                {
                    return new VideoInfoParser.video_lefigaro_fr().GetInfo(url);
                }
                else if (host.Contains("dilidili.wang"))
                {
                }
                else if (host.Contains("facecast.net"))
                {
                    return new VideoInfoParser.facecast_net().GetInfo(url);
                }
                else if (host.Contains("v.xue.taobao.com"))
                {
                }
                else if (host.Contains("wydybf.com"))
                {
                }
                else if (host.Contains("puhutv.com"))
                {
                }
                else if (host.Contains("hdizlefilmi.org"))
                {
                }
                else if (host.Contains("igtplus.lib.pu.edu.tw"))
                {
                    // The key must appear whole. A host holding only its last labels, without the
                    // leading ones, is not matched, and the search goes on to the following keys.
                    return new VideoInfoParser.igtplus_lib_pu_edu_tw().GetInfo(url);
                }
                else if (host.Contains("corp.kaltura.com"))
                {
                }
                else if (host.Contains("tv2lorry.dk"))
                {
                }
                else if (host.Contains("videos.lachainemeteo.com"))
                {
                    return new VideoInfoParser.videos_lachainemeteo_com().GetInfo(url);
                }
                else if (host.Contains("baidu.ku6.com"))
                {
                    // Matching is not anchored to the end of host, so a host that has this key
                    // followed by further labels still arrives here, not only hosts that end with
                    // it.
                    return new VideoInfoParser.baidu_ku6_com().GetInfo(url);
                }
                else if (host.Contains("v.baidu.com"))
                {
                    return new VideoInfoParser.v_baidu_com().GetInfo(url);
                }
                else if (host.Contains("ehftv.com"))
                {
                }
            }
            catch (Exception) { }
            // Reached when no branch returned a parser's result or when an exception was caught.
            // Callers get null in either case and should treat it as no video information,
            // whatever the cause.
            return _info;
        }
    }
}
