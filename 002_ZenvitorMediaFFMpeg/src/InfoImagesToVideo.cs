/*
 * Builds an AviSynth script that turns a list of still images into a slideshow video. Each image
 * gets a transition, a background, an optional rotation or flip and an optional pan-and-zoom, and
 * the script can also carry a soundtrack. Callers fill the fields, then call ImagesToVideoAVS
 * (transitions from ListTypes) or ImagesToVideoAVS1 (transitions from ListTypes1, plus pan and
 * zoom). Each builder returns the path of images.avs in the temp folder, or null on failure, and
 * every build overwrites that same file. Both builders first run SetImageSize, which derives the
 * canvas and overlay sizes that every later script line embeds. Helper methods then return text
 * fragments that are joined with "++" into the clip v, which is optionally dubbed with audio.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Drawing;

using System.Globalization;

using System.Windows.Forms;

using Zenvitor.Infrastructure.Utility;

namespace Zenvitor.Media.FFMpeg
{
    /// <summary>
    /// Serializable, so all fields are part of a serialized copy, including the sizes and offsets
    /// that SetImageSize rewrites on each build.
    /// </summary>
    [Serializable]
    public class InfoImagesToVideo
    {
        /// <summary>
        /// Full paths of the source images, one slideshow segment each, in list order. Entries
        /// whose file does not exist when the script is written are skipped, but they still count
        /// toward the video length, which is computed from the effect list's count.
        /// </summary>
        public List<string> ListImages = null;

        //===============from 1.30
        public List<ImageEffect> ListTypes = null;//effects with key frame
        /// <summary>
        /// Transitions read by ImagesToVideoAVS1, one per image. Its count must equal
        /// ListImages.Count and also sets the audio length in that builder. ListTypes above plays
        /// the same role for ImagesToVideoAVS.
        /// </summary>
        public List<ImageEffect1> ListTypes1 = null;//no key frame
        //-=================for 1.30

        public List<RotateFlipType> ListRotateAndFlip = null;//for rotate and flip images
        /// <summary>
        /// Read only by ImagesToVideoAVS1. It is optional, but when present its length must match
        /// the effect list. A None entry leaves that image without a KenBurnsEffect line.
        /// </summary>
        public List<LenPanZoom> ListPanAndZoom = null;
        /// <summary>
        /// Target output ratio used by SetImageSize. Its 200-pixel fallback only recognises values
        /// within 0.1 of 1.7 or 1.3.
        /// </summary>
        public double aspect_ration = 16.0 / 9.0; //16:9
        /// <summary>
        /// Optional per-image flag. A true entry makes that image's FFBlurBack or FFSingleBack call
        /// get 1 as its last argument, and 0 otherwise; the flag never carries over to the next
        /// image.
        /// </summary>
        public List<bool> ListOverKeepOrigin = null;

        /// <summary>
        /// Source size that SetImageSize works from. A zero in either dimension makes both builders
        /// return null before any file is written.
        /// </summary>
        public int Image_Width = 0;
        public int Image_Height = 0;

        /// <summary>
        /// Written by SetImageSize as the size of the image area inside the canvas. A dimension is
        /// widened to the full canvas when the centring margin would be under 10 px.
        /// </summary>
        public int Over_Width = 0;
        public int Over_Height = 0;

        /// <summary>
        /// Canvas size embedded in every clip call of the script. SetImageSize overwrites any
        /// preset value and leaves both dimensions as multiples of 4.
        /// </summary>
        public int Back_Width = 0;
        public int Back_Height = 0;

        /// <summary>
        /// Used only when BackgroudType is BackgroudImage, and written into the script verbatim
        /// between double quotes.
        /// </summary>
        public string BackImage_Path = null;
        /// <summary>
        /// Inserted unchanged as the color argument of FFPureColorClip when BackgroudType is
        /// PureColor, so it must already be in the form that script function accepts.
        /// </summary>
        public string Back_Color= "$000000";
        /// <summary>
        /// Title tiles the image through CreateTitleImage, while Fill and Streching hand it to
        /// script functions. Any other value makes the build fail when BackgroudType is
        /// BackgroudImage.
        /// </summary>
        public MVBackImageLayout BackImageLayout;
        /// <summary>
        /// Top-left offset of the image area, set by SetImageSize to half the spare margin, or to 0
        /// when that margin is under 10 px.
        /// </summary>
        public int X = 0;
        public int Y = 0;

        /// <summary>
        /// If this names an existing file, the audio is trimmed or looped to the video length and
        /// dubbed. Otherwise the script returns the video alone.
        /// </summary>
        public string Audio_Path = null;

        /// <summary>
        /// When 0 or negative, a builder queries the audio file and stores the result here. Later
        /// builds on the same instance then reuse that value, even if Audio_Path has changed.
        /// </summary>
        public double DurationAudio = 0.0; // seconds

        /// <summary>
        /// Offset in seconds where the audio window starts. It is applied only when the audio is at
        /// least as long as the video.
        /// </summary>
        public double StartAudio = 0.0;

        //from 1.31- to time base
        public int DurationPerImage = 1; //1s per image

        /// <summary>
        /// Blur gives each image its own FFBlurBack. PureColor and BackgroudImage define one shared
        /// clip named backgroud, which every FFSingleBack line reads.
        /// </summary>
        public MVBackgroudType BackgroudType = MVBackgroudType.Blur;

        //from 2.3
        internal bool PresentOneImage = false;


        //==============from 1.31
        internal string ImagesToVideoAVS(bool bconvert)
        {
            // Writes the script for the key-frame transitions in ListTypes and returns its path.
            // The checks require ListImages and ListTypes to be non-null, non-empty and the same
            // length, any optional list to match that length, and both image dimensions to be
            // nonzero. If any check fails, the method logs and returns null without touching the
            // disk. bconvert only chooses the memory cap line.
            if (ListImages == null 
                || ListTypes==null || ListTypes.Count == 0
                || ListImages.Count == 0
                || ListImages.Count != ListTypes.Count
                || (ListRotateAndFlip!=null && ListRotateAndFlip.Count != ListTypes.Count)
                || (ListOverKeepOrigin != null && ListOverKeepOrigin.Count != ListTypes.Count)
                || Image_Width == 0 || Image_Height == 0)
            {
                Log.E("ImagesToVideoAVS params error");
                return null;
            }

            // gen_avs is both the file path and the result. It is reset to null in the catch, so
            // the caller sees null whenever a step threw, even though a partly written file stays
            // on disk.
            string gen_avs = null;
            string fold = null;

            StreamWriter sw = null;

            //set a back_image are the same aspect_ration
            try
            {
                // Must run before any line that uses Back_Width or Back_Height. Without it those
                // would be 0 on a fresh instance, or stale from an earlier image size.
                SetImageSize();

                //create avs
                fold = Path.Combine(Path.GetTempPath(), @"Zenvitor\Video Converter Studio");
                // Creates the folder on first use. Directory.CreateDirectory also creates any
                // missing parent folders.
                if (!Directory.Exists(fold))
                    Directory.CreateDirectory(fold);

                // The file name is fixed, so each build replaces the previous script, and two
                // builds running at once would write to the same file.
                gen_avs = fold + @"\images.avs";

                //false not append
                sw = new StreamWriter(gen_avs, false, Encoding.Default);

                string info = null;
                // Plugin paths are absolute, built from the folder the running application started
                // from, so the script refers to that installation's files.
                info = string.Format("LoadPlugin(\"{0}{1}\")",
                    Application.StartupPath,
                    "\\avs\\plugins\\TransAll.dll");
                sw.WriteLine(info);

                //need!!!
                info = string.Format("LoadPlugin(\"{0}{1}\")",
                    Application.StartupPath,
                    "\\avs\\plugins\\variableblur.dll");
                sw.WriteLine(info);

                //from 1.31, no Zoom plugin

                //BassAudio
                info = string.Format("LoadPlugin(\"{0}{1}\")",
                    Application.StartupPath,
                    "\\avs\\plugins\\BassAudio\\BassAudio.dll");
                sw.WriteLine(info);

                // true writes a 150 MB cap and false writes 250; this builder's only use of the
                // flag.
                if (bconvert)
                {
                    info = "SetMemoryMax(150)";
                }
                else
                {
                    info = "SetMemoryMax(250)";
                }
                
                sw.WriteLine(info);


                // Imported after the plugins and before the first FF-prefixed call below, which
                // all come from this script or the plugins.
                info = string.Format("Import(\"{0}{1}\")", 
                        Application.StartupPath,
                        "\\avs\\scripts\\ImageTrans.avs");
                sw.WriteLine(info);

                // left is a black clip the size of the canvas. It is the outgoing side of the
                // first image's transition, so the video opens from black.
                info = string.Format("left=FFBlackClip(width={0},height={1})", Back_Width,Back_Height);
                sw.WriteLine(info);


                //7.10.2009============================
                //new TEST: 300 frames(12s) FFRotate(FFImage_Source:1600x900), 1 GB memory used, memory not ouput, very slow
                if (BackgroudType == MVBackgroudType.PureColor)
                {
                    // A one-frame solid clip stored as backgroud, which every FFSingleBack line
                    // for the images refers to.
                    info = string.Format("backgroud=FFPureColorClip(frame_num=1,width={0},height={1},color={2})", 
                        Back_Width, Back_Height,Back_Color);
                    sw.WriteLine(info);
                }
                //7.10.2009

                if (BackgroudType == MVBackgroudType.BackgroudImage)
                {
                    // Each layout sets info to the script text defining backgroud. For Title this
                    // is several lines joined with \n, written by the one WriteLine below.
                    switch (BackImageLayout)
                    {
                        case MVBackImageLayout.Title:
                            //7.10.2009============================
                            //need convert   to AVS
                            info = CreateTitleImage(BackImage_Path, Back_Width, Back_Height);
                            //7.10.2009============================
                            break;
                        case MVBackImageLayout.Fill:
                            //7.10.2009
                            info = string.Format("backgroud=FFImageFillBack(source=\"{0}\",width={1},height={2})", BackImage_Path, Back_Width, Back_Height);
                            break;
                        case MVBackImageLayout.Streching:
                            //7.10.2009
                            info = string.Format("backgroud=FFImageStrechBack(source=\"{0}\",width={1},height={2})", BackImage_Path, Back_Width, Back_Height);
                            break;
                        default:
                            info = null;
                            break;
                    }
                    // Reached when CreateTitleImage rejected its input or the layout is not
                    // handled. The throw is caught at the end of the method and turns the build's
                    // result into null.
                    if (string.IsNullOrEmpty(info))
                        throw new Exception(string.Format("backimage error:imgsource={0},layout={1}",
                            BackImage_Path, BackImageLayout));// "CreateBackImage info == null;
                    sw.WriteLine(info);
                }


                // Accumulates "v=" followed by every segment, each followed by " ++ ", the clip
                // splice operator.
                string images_09 = "v=";
                string left = null;//=left{0}.FadeIn2(0.5)
                string right = null;//=right{0}.FadeIn2(0.5)=FFImage_Source

                //from 1.30
                bool bOver = false;
                for (int i = 0; i < ListImages.Count; i++)
                {
                    right = ListImages[i];
                    // A missing file skips the whole iteration, but i still names the variables.
                    // With image 1 missing, the script holds right0 and right2 only.
                    if (File.Exists(right))
                    {                        //LoadJpg cannot reset width and height
                        // Each image becomes the script variable right{i}. The rotation,
                        // background and loop lines below each reassign that same name, so their
                        // order is the order of processing.
                        info = string.Format("right{0} = FFImage_Source(\"{1}\")",
                            i, right);

                        sw.WriteLine(info);

                        //*************************
                        //no impact on png and bmp
                        if (ListRotateAndFlip != null
                            && ListRotateAndFlip[i] != RotateFlipType.RotateNoneFlipNone)
                        {
                            // Only non-identity values reach here. SetRotateAndFlipFunction
                            // returns null for RotateNoneFlipNone or an undefined enum value, and
                            // the throw aborts the build.
                            info = SetRotateAndFlipFunction("right" + i, ListRotateAndFlip[i]);
                            if (info == null)
                            {
                                Log.E("SetRotateAndFlipFunction params error");
                                throw new Exception("SetRotateAndFlipFunction error");
                            }

                            sw.WriteLine(info);
                        }

                        if (ListOverKeepOrigin != null)
                        {
                            // bOver only ever becomes true here, and it is reset right after the
                            // background line, so the flag applies to image i alone.
                            if (ListOverKeepOrigin[i])
                                bOver = true;
                        }


                        # region video effect
                        if (BackgroudType == MVBackgroudType.Blur)
                        {
                            // InvariantCulture writes the ratio with a '.' decimal separator
                            // whatever the current culture, for example 640x360 gives 1.777…. A
                            // comma-decimal culture would otherwise split it into two arguments.
                            info = string.Format(CultureInfo.InvariantCulture,
                                "right{0} = FFBlurBack(right{0},{1},{2},{3},{4})",
                                i,//{0}
                                Back_Width, Back_Height,
                                (double)Back_Width / (double)Back_Height, 
                                bOver==true ? 1 : 0);
                        }
                        else
                        {
                            info = string.Format(CultureInfo.InvariantCulture,
                                "right{0} = FFSingleBack(right{0},backgroud,{1},{2},{3},{4})",
                                i,//{0}
                                Back_Width, Back_Height,
                                (double)Back_Width / (double)Back_Height,
                                bOver == true ? 1 : 0);
                        }

                        //reset for use next time
                        bOver = false;

                        #endregion

                        sw.WriteLine(info);
                        //***************************

                        
                        //trim in FFLoopVideo: padding image with blank to DurationPerImage*25(frmae_rate)
                        info = string.Format("right{0} =FFLoopVideo(right{0},{1})",
                            i,
                            DurationPerImage == 1 ? 25 : (DurationPerImage - 1) * 25); // 1 image=25 frame
                        // Requests 25 frames when DurationPerImage is 1, otherwise
                        // (DurationPerImage-1)*25, so 3 seconds gives 50. GetVideobyImageEffect
                        // then plays the transition on frames 0-24 and appends this whole clip
                        // after it.
                        sw.WriteLine(info);



                        // The first image transitions from the black clip. Each later image
                        // transitions from the first 25 frames of the previous image's looped clip
                        // (Trim is inclusive, 0 to 24). The result of GetVideobyImageEffect plus "
                        // ++ " is then appended to images_09.
                        if (i == 0)
                        {
                            left = "left";
                        }
                        else
                        {
                            //Trim left image
                            left = string.Format("right{0}.Trim({1},{2})", (i - 1), 0,
                                24);
                        }

                        //the key frame
                        images_09 = images_09 + this.GetVideobyImageEffect(left,
                            "right" + i.ToString(),
                            ListTypes[i],
                            DurationPerImage) + " ++ ";

                    }
                }

                // "v=" alone is 2 characters and every added segment brings at least " ++ ", so a
                // length under 3 means no image file existed.
                if (images_09.Length < 3)
                {
                    Log.E("video_avs error");
                    throw new Exception("video_avs error");
                }
                //video +=right10 cut: remove last " ++ "
                images_09 = images_09.Substring(0, images_09.Length - 4);
                sw.WriteLine(images_09);



                //sound
                if (File.Exists(Audio_Path))
                {
                    // FFAudioSource opens the soundtrack as clip a. The lines below reassign a
                    // once, looped or trimmed, before it is dubbed onto v.
                    info = string.Format("a=FFAudioSource(\"{0}\")", Audio_Path);
                    sw.WriteLine(info);


                    // Counts every entry of ListTypes, including images skipped as missing, times
                    // the seconds per image; 10 entries at 2 s give 20 s.
                    double video_duration = ListTypes.Count*DurationPerImage;


                    // Filled only when not already positive. The value is stored in the field, so
                    // it persists for later builds on this instance.
                    if (DurationAudio <= 0)
                        DurationAudio = CommonClass.GetMediaDuration(Audio_Path, true) / 1000000.0; // ns----seconds


                    // Audio shorter than the video is looped a whole number of times, and a tail
                    // slice may be added to get closer to the video length.
                    if (DurationAudio < video_duration)
                    {
                        //cut loop
                        int iLoop = (int)(video_duration / DurationAudio);

                        // all---set time only need trim one time
                        info = string.Format("a = FFLoopAudio(a,{0})", iLoop);

                        // Example: 20 s of video and 6 s of audio give iLoop 3, which covers 18 s.
                        // The 2 s remainder exceeds 0.5, so " ++ a.AudioTrim(0,2)" is appended. A
                        // remainder that CompareDouble does not report above 0.5 gets no tail,
                        // leaving the audio up to half a second short.
                        if (CommonClass.CompareDouble(video_duration - iLoop * DurationAudio, 0.5) > 0)
                        {
                            info += string.Format(CultureInfo.InvariantCulture,
                                            " ++ a.AudioTrim({0},{1})",
                                            0, video_duration - iLoop * DurationAudio);
                        }

                        //not trim in FF28Source-optimize
                        Console.WriteLine(string.Format(CultureInfo.InvariantCulture,
                                "video:{0} audio:{1} trim:{2}",
                                video_duration, DurationAudio, video_duration - iLoop * DurationAudio));
                    }
                    else
                    {
                        // Audio at least as long as the video is cut to a window starting at
                        // StartAudio. A start of 5 with 20 s of video writes AudioTrim(5,25).
                        info = string.Format(CultureInfo.InvariantCulture, "a=a.AudioTrim({0},{1})",
                            StartAudio, StartAudio + video_duration);
                    }

                    sw.WriteLine(info);


                    // As the script's last statement, the dubbed clip is its output, so no return
                    // line is needed on this branch.
                    info = "AudioDubEx(v,a)";
                    sw.WriteLine(info);
                }
                else
                {
                    //video only
                    info = "return v";
                    sw.WriteLine(info);
                }

            }
            catch (Exception ex)
            {
                // Any exception, such as the background or rotation throws above or a failed image
                // load in CreateTitleImage, is logged here, and the method then reports failure
                // with null.
                Log.E(ex.Message);
                gen_avs = null;
            }
            finally
            {
                // Runs on success and failure alike, so the file handle is released even when the
                // build result is null.
                if (sw != null)
                {
                    sw.Flush();
                    sw.Close();
                }
            }


            return gen_avs;
        }

        //version:1.31

        internal string ImagesToVideoAVS1(bool bconvert)
        {
            // Same pipeline as ImagesToVideoAVS but for the ListTypes1 transitions, with pan and
            // zoom from ListPanAndZoom, which is also length-checked. It loads zoom.dll and writes
            // higher memory caps. Each image's clip is looped longer than it is shown, so the next
            // transition can pick up where the previous segment stopped.
            if (ListImages == null
                || ListTypes1 == null || ListTypes1.Count == 0
                || ListImages.Count == 0
                || ListImages.Count != ListTypes1.Count
                || (ListRotateAndFlip != null && ListRotateAndFlip.Count != ListTypes1.Count)
                || (ListPanAndZoom != null && ListPanAndZoom.Count != ListTypes1.Count)
                || (ListOverKeepOrigin != null && ListOverKeepOrigin.Count != ListTypes1.Count)
                || Image_Width == 0 || Image_Height == 0)
            {
                Log.E("ImagesToVideoAVS params error");
                return null;
            }

            // As in the other builder, null here after the catch means failure even if images.avs
            // was partly written.
            string gen_avs = null;
            string fold = null;
            StreamWriter sw = null;

            //set a back_image are the same aspect_ration
            try
            {
                // Sets Back_Width and Back_Height, which every clip call below embeds, so it must
                // come first.
                SetImageSize();

                //create avs
                fold = Path.Combine(Path.GetTempPath(), @"Zenvitor\Video Converter Studio");
                if (!Directory.Exists(fold))
                    Directory.CreateDirectory(fold);

                gen_avs = fold + @"\images.avs";

                //false not append
                sw = new StreamWriter(gen_avs, false, Encoding.Default);

                string info = null;
                info = string.Format("LoadPlugin(\"{0}{1}\")",
                    Application.StartupPath,
                    "\\avs\\plugins\\TransAll.dll");
                sw.WriteLine(info);

                //need!!!
                info = string.Format("LoadPlugin(\"{0}{1}\")",
                    Application.StartupPath,
                    "\\avs\\plugins\\variableblur.dll");
                sw.WriteLine(info);

                //from 1.31, Zoom plugin
                info = string.Format("LoadPlugin(\"{0}{1}\")",
                    Application.StartupPath,
                    "\\avs\\plugins\\zoom.dll");
                // Loaded only by this builder, which is the one that can emit the KenBurnsEffect
                // pan-and-zoom lines.
                sw.WriteLine(info);

                //BassAudio
                info = string.Format("LoadPlugin(\"{0}{1}\")",
                    Application.StartupPath,
                    "\\avs\\plugins\\BassAudio\\BassAudio.dll");
                sw.WriteLine(info);

                //from 1.36.0330.1---in case low memory
                if (bconvert)
                {
                    // true writes a 250 MB cap and false writes 400.
                    info = "SetMemoryMax(250)";
                }
                else
                {
                    info = "SetMemoryMax(400)";//old 400
                }
                sw.WriteLine(info);


                info = string.Format("Import(\"{0}{1}\")",
                         Application.StartupPath,
                         "\\avs\\scripts\\ImageTrans.avs");
                sw.WriteLine(info);

                // Black canvas-sized clip used as the outgoing side of the first transition.
                info = string.Format("left=FFBlackClip(width={0},height={1})", Back_Width, Back_Height);
                sw.WriteLine(info);


                //7.10.2009============================
                //new TEST: 300 frames(12s) FFRotate(FFImage_Source:1600x900), 1 GB memory used, memory not ouput, very slow
                if (BackgroudType == MVBackgroudType.PureColor)
                {
                    // Shared one-frame colour clip that the FFSingleBack lines read as backgroud.
                    info = string.Format("backgroud=FFPureColorClip(frame_num=1,width={0},height={1},color={2})",
                        Back_Width, Back_Height, Back_Color);
                    sw.WriteLine(info);
                }
                //7.10.2009


                if (BackgroudType == MVBackgroudType.BackgroudImage)
                {
                    // Same layout handling as in ImagesToVideoAVS. Title may return several
                    // \n-joined lines.
                    switch (BackImageLayout)
                    {
                        case MVBackImageLayout.Title:
                            //7.10.2009============================
                            //need convert   to AVS
                            info = CreateTitleImage(BackImage_Path, Back_Width, Back_Height);
                            //7.10.2009============================
                            break;
                        case MVBackImageLayout.Fill:
                            //7.10.2009
                            info = string.Format("backgroud=FFImageFillBack(source=\"{0}\",width={1},height={2})", BackImage_Path, Back_Width, Back_Height);
                            break;
                        case MVBackImageLayout.Streching:
                            //7.10.2009
                            info = string.Format("backgroud=FFImageStrechBack(source=\"{0}\",width={1},height={2})", BackImage_Path, Back_Width, Back_Height);
                            break;
                        default:
                            info = null;
                            break;
                    }
                    // A null or empty result aborts the build through the catch below, so the
                    // method returns null.
                    if (string.IsNullOrEmpty(info))
                        throw new Exception(string.Format("backimage error:imgsource={0},layout={1}",
                            BackImage_Path, BackImageLayout));// "CreateBackImage info == null;
                    sw.WriteLine(info);
                }


                // Collects "v=" plus each segment and its " ++ " splice.
                string images_09 = "v=";

                //information from ListImages, Transition form ListTyes
                string left = null;//=left{0}.FadeIn2(0.5)
                string right = null;//=right{0}.FadeIn2(0.5)=FFImage_Source

                //from 1.30
                bool bOver = false;
                for (int i = 0; i < ListImages.Count; i++)
                {
                    right = ListImages[i];
                    // Missing files are skipped, but i keeps naming the variables after the list
                    // position.
                    if (File.Exists(right))
                    {//LoadJpg cannot reset width and height
                        // right{i} is reassigned by each following step in the order they are
                        // written.
                        info = string.Format("right{0} = FFImage_Source(\"{1}\")",
                            i, right);

                        sw.WriteLine(info);

                        //*************************
                        //no impact on png and bmp
                        if (ListRotateAndFlip != null
                            && ListRotateAndFlip[i] != RotateFlipType.RotateNoneFlipNone)
                        {
                            // Emitted only for non-identity values. A null result, possible only
                            // for values with no case in SetRotateAndFlipFunction, aborts the
                            // build.
                            info = SetRotateAndFlipFunction("right" + i, ListRotateAndFlip[i]);
                            if (info == null)
                            {
                                Log.E("SetRotateAndFlipFunction params error");
                                throw new Exception("SetRotateAndFlipFunction error");
                            }

                            sw.WriteLine(info);
                        }

                        if (ListOverKeepOrigin != null)
                        {
                            // The flag covers this image only; bOver is cleared after the
                            // background line.
                            if (ListOverKeepOrigin[i])
                                bOver = true;
                        }


                        # region video effect
                        if (BackgroudType == MVBackgroudType.Blur)
                        {
                            // InvariantCulture keeps the ratio's decimal point as '.', so the
                            // value stays one script argument in any culture.
                            info = string.Format(CultureInfo.InvariantCulture,
                                "right{0} = FFBlurBack(right{0},{1},{2},{3},{4})",
                                i,//{0}
                                Back_Width, Back_Height,
                                (double)Back_Width / (double)Back_Height,
                                bOver == true ? 1 : 0);
                        }
                        else
                        {
                            info = string.Format(CultureInfo.InvariantCulture,
                                "right{0} = FFSingleBack(right{0},backgroud,{1},{2},{3},{4})",
                                i,//{0}
                                Back_Width, Back_Height,
                                (double)Back_Width / (double)Back_Height,
                                bOver == true ? 1 : 0);
                        }

                        //reset for use next time
                        bOver = false;

                        #endregion

                        sw.WriteLine(info);
                        //***************************



                        //add a frame(not trim) in to workspace-no general
                        //trim in FFLoopVideo: padding image with blank to DurationPerImage*25(frmae_rate)
                        info = string.Format("right{0} =FFLoopVideo(right{0},{1})",
                            i,
                            DurationPerImage == 1 ? 25 : (DurationPerImage + 1) * 25); // 2 frame means the last one-not add
                        // Requests 25 frames when DurationPerImage is 1, otherwise
                        // (DurationPerImage+1)*25, so 3 seconds gives 100. That is 25 more frames
                        // than the segment shows; the extra frames feed the next image's
                        // transition.
                        sw.WriteLine(info);

                        //from 1.30
                        //pan and zoom
                        if (ListPanAndZoom != null && ListPanAndZoom[i] != LenPanZoom.None)
                        {
                            // Pan and zoom wrap the clip after looping, so the motion spans all
                            // (DurationPerImage+1)*25 frames, including the ones the next image
                            // later uses as its left side.
                            info = string.Format("right{0} ={1}", i,
                                this.SetPanAndZoom("right" + i, ListPanAndZoom[i]));
                            sw.WriteLine(info);
                        }


                        // For 1 second, left is Trim(0,24), the previous clip's whole 25 frames.
                        // For 3 seconds it is Trim(75,99), the last 25 of the previous 100 frames.
                        // It begins at frame 75, the last frame that image's segment showed
                        // (Trim(25,75) in GetVideobyImageEffect1), so a moving pan continues into
                        // the transition instead of restarting.
                        if (i == 0)
                        {
                            left = "left";
                        }
                        else
                        {
                            //add a frame(not trim) in to workspace-no general
                            //Trim left image
                            left = string.Format("right{0}.Trim({1},{2})", (i - 1),
                                DurationPerImage == 1 ? 0 : DurationPerImage * 25,
                                DurationPerImage == 1 ? 24 : (DurationPerImage + 1) * 25 - 1);
                        }

                        //the key frame
                        images_09 = images_09 + this.GetVideobyImageEffect1(left,
                            "right" + i.ToString(),
                            ListTypes1[i],
                            DurationPerImage) + " ++ ";

                    }
                }

                // Under 3 characters means only "v=" was written, because no image file existed.
                if (images_09.Length < 3)
                {
                    Log.E("video_avs error");
                    throw new Exception("video_avs error");
                }
                //video +=right10 cut: remove last " ++ "
                images_09 = images_09.Substring(0, images_09.Length - 4);
                sw.WriteLine(images_09);



                //sound
                if (File.Exists(Audio_Path))
                {
                    // The soundtrack opens as clip a, which is looped or trimmed once below.
                    info = string.Format("a=FFAudioSource(\"{0}\")", Audio_Path);
                    sw.WriteLine(info);


                    // Uses the ListTypes1 count, which includes missing images, times the seconds
                    // per image.
                    double video_duration = ListTypes1.Count * DurationPerImage;


                    // Only queried when not already positive, and the result is stored in the
                    // field for later builds on this instance.
                    if (DurationAudio <= 0)
                        DurationAudio = CommonClass.GetMediaDuration(Audio_Path, true) / 1000000.0; // ns----seconds


                    // Shorter audio is repeated whole, with an optional tail slice.
                    if (DurationAudio < video_duration)
                    {
                        //cut loop
                        int iLoop = (int)(video_duration / DurationAudio);

                        // all---set time only need trim one time
                        info = string.Format("a = FFLoopAudio(a,{0})", iLoop);

                        // With 20 s of video and 6 s of audio, three loops give 18 s and the 2 s
                        // remainder is appended as AudioTrim(0,2). Remainders not reported above
                        // 0.5 s are dropped.
                        if (CommonClass.CompareDouble(video_duration - iLoop * DurationAudio, 0.5) > 0)
                        {
                            info += string.Format(CultureInfo.InvariantCulture,
                                            " ++ a.AudioTrim({0},{1})",
                                            0, video_duration - iLoop * DurationAudio);
                        }

                        //not trim in FF28Source-optimize
                        Console.WriteLine(string.Format(CultureInfo.InvariantCulture,
                                "video:{0} audio:{1} trim:{2}",
                                video_duration, DurationAudio, video_duration - iLoop * DurationAudio));
                    }
                    else
                    {
                        // Longer audio is windowed from StartAudio, so a start of 5 with 20 s of
                        // video gives AudioTrim(5,25).
                        info = string.Format(CultureInfo.InvariantCulture, "a=a.AudioTrim({0},{1})",
                            StartAudio, StartAudio + video_duration);
                    }

                    sw.WriteLine(info);


                    // Last statement, so the dubbed clip is what the script yields.
                    info = "AudioDubEx(v,a)";
                    sw.WriteLine(info);
                }
                else
                {
                    //video only
                    info = "return v";
                    sw.WriteLine(info);
                }

            }
            catch (Exception ex)
            {
                // Logs the failure message. The null assigned here is what the caller receives.
                Log.E(ex.Message);
                gen_avs = null;
            }
            finally
            {
                // Closes the writer on every path, leaving any partly written script on disk.
                if (sw != null)
                {
                    sw.Flush();
                    sw.Close();
                }
            }


            return gen_avs;
        }

        /// <summary>
        /// Returns one assignment line that replaces the named clip with its rotated or flipped
        /// version. For example, "right2" with Rotate90FlipNone gives "right2 =
        /// FFImage_Rotate90FlipNone(right2)". RotateFlipType has only eight distinct values:
        /// Rotate180FlipX equals RotateNoneFlipY and Rotate270FlipX equals Rotate90FlipY, hence the
        /// FlipY names below. Every other alias lands on one of these cases, so only
        /// RotateNoneFlipNone and undefined values return null.
        /// </summary>
        private string SetRotateAndFlipFunction(string right, RotateFlipType RotateAndFlip)
        {
            string info = null;
            switch (RotateAndFlip)
            {
                case RotateFlipType.Rotate90FlipNone:
                    info = string.Format("{0} = FFImage_Rotate90FlipNone({0})", right);
                    break;
                case RotateFlipType.Rotate180FlipNone:
                    info = string.Format("{0} = FFImage_Rotate180FlipNone({0})", right);
                    break;
                case RotateFlipType.Rotate270FlipNone:
                    info = string.Format("{0} = FFImage_Rotate270FlipNone({0})", right);
                    break;
                case RotateFlipType.RotateNoneFlipX:
                    info = string.Format("{0} = FFImage_RotateNoneFlipX({0})", right);
                    break;
                case RotateFlipType.Rotate90FlipX:
                    info = string.Format("{0} = FFImage_Rotate90FlipX({0})", right);
                    break;
                case RotateFlipType.Rotate180FlipX:
                    info = string.Format("{0} = FFImage_RotateNoneFlipY({0})", right);
                    break;
                case RotateFlipType.Rotate270FlipX:
                    info = string.Format("{0} = FFImage_Rotate90FlipY({0})", right);
                    break;
                default:
                    info = null;
                    break;
            }
            return info;
        }



        //from 1.31, use KenBurnsEffect instead of zoom
        private string SetPanAndZoom(string right, LenPanZoom panzoom)
        {
            // Returns the KenBurnsEffect expression for one clip, or the bare clip name for None,
            // or null for an unhandled value. The zoom percentage grows with DurationPerImage.
            // Straight pans and the zooms use the larger factor, and diagonal pans use the smaller
            // one.
            string info = null;


            //up-right===> 830x528: 120 VS 130
            //std 120%--
            int Zoom_w_all = 120;

            //std 110%--
            int Zoom_w_slide = 110;


            // Up to 5 s per image keeps 120 and 110. 6 to 10 s uses 130 and 120, 11 to 20 s uses
            // 140 and 130, 21 to 40 s uses 160 and 140, and anything longer uses 200 and 150.
            if (DurationPerImage > 5)
            {
                if (DurationPerImage <= 10)
                {
                    Zoom_w_all = 130;
                    Zoom_w_slide = 120;
                }
                else if (DurationPerImage <= 20)
                {
                    Zoom_w_all = 140;
                    Zoom_w_slide = 130;
                }
                else if (DurationPerImage <= 40)
                {
                    Zoom_w_all = 160;
                    Zoom_w_slide = 140;
                }
                else
                {
                    Zoom_w_all = 200;
                    Zoom_w_slide = 150;
                }
            }



            // For pans the start and end zoom are equal, so only the alignment moves. Opposite
            // directions use mirrored alignment pairs: PanDown 8 to 2 against PanUp 2 to 8, and
            // PanLeftDown 3 to 7 against PanRightUp 7 to 3.
            switch (panzoom)
            {
                case LenPanZoom.PanDown:
                    info = string.Format("KenBurnsEffect({0},startZoomFactor={1},endZoomFactor={1},StartAlign=8,EndAlign=2)", right, Zoom_w_all);
                    break;
                case LenPanZoom.PanUp:
                    info = string.Format("KenBurnsEffect({0},startZoomFactor={1},endZoomFactor={1},StartAlign=2,EndAlign=8)", right, Zoom_w_all);
                    break;
                case LenPanZoom.PanLeft:
                    //new KenBurnEffect
                    info = string.Format("KenBurnsEffect({0},startZoomFactor={1},endZoomFactor={1},StartAlign=6,EndAlign=4)", right, Zoom_w_all);
                    break;
                case LenPanZoom.PanRight:
                    //new KenBurnEffect
                    info = string.Format("KenBurnsEffect({0},startZoomFactor={1},endZoomFactor={1},StartAlign=4,EndAlign=6)", right, Zoom_w_all);
                    break;
                // Diagonal pans use Zoom_w_slide, so 8 s per image writes factor 120, where a
                // straight pan of the same length writes 130.
                case LenPanZoom.PanLeftDown:
                    info = string.Format("KenBurnsEffect({0},startZoomFactor={1},endZoomFactor={1},StartAlign=3,EndAlign=7)", right, Zoom_w_slide);
                    break;
                case LenPanZoom.PanLeftUp:
                    info = string.Format("KenBurnsEffect({0},startZoomFactor={1},endZoomFactor={1},StartAlign=9,EndAlign=1)", right, Zoom_w_slide);
                    break;
                case LenPanZoom.PanRightDown:
                    info = string.Format("KenBurnsEffect({0},startZoomFactor={1},endZoomFactor={1},StartAlign=1,EndAlign=9)", right, Zoom_w_slide);
                    break;
                case LenPanZoom.PanRightUp:
                    info = string.Format("KenBurnsEffect({0},startZoomFactor={1},endZoomFactor={1},StartAlign=7,EndAlign=3)", right, Zoom_w_slide);
                    break;
                // Both zooms stay centred (alignment 5) and run between 100 and Zoom_w_all;
                // ZoomOut is the same pair reversed.
                case LenPanZoom.ZoomIn:
                    info = string.Format("KenBurnsEffect({0},startZoomFactor=100,endZoomFactor={1},StartAlign=5,EndAlign=5)", right, Zoom_w_all);
                    break;
                case LenPanZoom.ZoomOut:
                    info = string.Format("KenBurnsEffect({0},startZoomFactor={1},endZoomFactor=100,StartAlign=5,EndAlign=5)", right, Zoom_w_all);
                    break;
                // Returns the clip name itself. The builder skips None before calling, so this
                // case only matters for other callers.
                case LenPanZoom.None:
                    info = right;
                    break;
                // An unlisted value logs and returns null, and the caller writes that into its
                // assignment line as empty text.
                default:
                    info = null;
                    Log.E("SetPanAndZoom error:no panzoom type");
                    break;
            }
            return info;
        }


        //7.10.2009
        private string CreateTitleImage(string source, int width, int height)
        {
            // Returns script text defining backgroud as the source image repeated in a grid and
            // cropped to width by height, or null on bad input. When the image already covers the
            // area, it returns a single crop instead.
            string info = null;
            // Rejects a missing file or a non-positive size. The single | still checks both sizes
            // and gives the same result as ||.
            if (!File.Exists(source) || width <= 0 | height <= 0)
            {
                Log.E("CreateTitleImage param error: {0} doesn't exit or width={1} height={2}", source, width, height);
                return null;
            }


            // Image.FromFile throws on an unreadable file. The exception is not caught here, so it
            // reaches the builder's catch and the build returns null.
            Image img = Image.FromFile(source);
            if (img == null || img.Width <= 0 || img.Height <= 0)
            {
                Log.E("source img error: img=null or width={1} height={2}", img.Width, img.Height);
                return null;
            }


            // The first line loads the image into backgroud. Later lines are appended after \n
            // characters, so one WriteLine emits them all.
            info = string.Format("backgroud=FFImage_Source(\"{0}\")", source);

            // An image at least as large as the canvas in both directions is just cropped from its
            // top-left corner.
            if (width <= img.Width && height <= img.Height)
            {
                info += string.Format("\nbackgroud=Crop(backgroud, 0, 0, {0}, {1})", width, height);
                return info;
            }

            //image*w=width
            int h_num = (int)height / img.Height + 1;
            // One more tile than fits, in each direction. A 300x200 image on a 640x360 canvas
            // gives h_num 360/200+1 = 2 and w_num 640/300+1 = 3. That produces a 900x400 grid,
            // which is then cropped.
            int w_num = (int)width / img.Width + 1;

            // hor and ver accumulate comma-separated argument lists. The trailing comma is removed
            // before the closing parenthesis.
            string hor = "hor=StackHorizontal(";
            string ver = "ver=StackVertical(";

            //important: vertical backgroud ==> ver
            for (int i = 0; i < h_num; i++)
            {
                // The column is built from copies of the image, and the row is built from copies
                // of that column. This order makes ver exist before hor refers to it.
                ver += "backgroud" + ",";
            }

            // StackVertical is written only for two or more clips. A single tile becomes a plain
            // assignment.
            if (h_num == 1)
            {
                ver = "ver=backgroud";
            }
            else
            {
                ver = ver.Substring(0, ver.Length - 1);
                ver += ")";
            }



            // Each row entry is the whole column ver, so the grid has h_num times w_num tiles.
            for (int j = 0; j < w_num; j++)
            {
                hor += "ver" + ",";
            }

            // One column needs no StackHorizontal either.
            if (w_num == 1)
            {
                hor = "hor=ver";
            }
            else
            {
                hor = hor.Substring(0, hor.Length - 1);
                hor += ")";
            }

            // Writes ver and then hor before the crop, because hor reads ver. The crop keeps the
            // top-left width by height of the grid.
            info += string.Format("\n{0}\n{1}", ver, hor);
            info += string.Format("\nbackgroud=Crop(hor, 0, 0, {0}, {1})", width, height);


            return info;
        }



        //filename1=C     filename2=D  FFTransPrallel(C,D)
        private string GetVideobyImageEffect(string left, string right, ImageEffect effect, int seconds)
        {
            // Builds one segment for ImagesToVideoAVS: a transition from left into the first 25
            // frames of right, followed by the rest of right when seconds is over 1. It returns
            // null for empty names, seconds under 1, or an unhandled effect.
            string info = null;
            // All three checks must pass before any text is built. Otherwise the method logs and
            // returns null.
            if (string.IsNullOrEmpty(left) || string.IsNullOrEmpty(right) || seconds < 1)
            {
                Log.E("GetVideobyImageEffect error:left or right IsNullOrEmpty,or seconds<1");
                return null;
            }

            string right_temp = right;
            // With more than 1 second, only the first 25 frames (Trim 0 to 24) go into the
            // transition. With 1 second, the clip's 25 frames are passed whole.
            if (seconds > 1)
            {
                right_temp = right + ".Trim(0,24)";
            }
            else
            {
                right_temp = right;
            }

            switch (effect)
            {
                // No transition: the segment starts directly with the new image's frames.
                case ImageEffect.None:
                    info += right_temp;
                    break;
                case ImageEffect.TransAccord:
                    info += string.Format("FFTransAccord({0},{1})", left, right_temp);
                    break;
                case ImageEffect.TransBubbles:
                    info += string.Format("FFTransBubbles({0},{1})", left, right_temp);
                    break;
                case ImageEffect.TransCentral:
                    info += string.Format("FFTransCentral({0},{1})", left, right_temp);
                    break;

                // Same function as TransCentral, with the extra nturns=-1 argument.
                case ImageEffect.TransCentralTurn:
                    info += string.Format("FFTransCentral({0},{1},nturns=-1)", left, right_temp);
                    break;


                case ImageEffect.TransCrumple:
                    info += string.Format("FFTransCrumple({0},{1})", left, right_temp);
                    break;
                case ImageEffect.TransDisco:
                    info += string.Format("FFTransDisco({0},{1})", left, right_temp);
                    break;
                case ImageEffect.TransDoor:
                    info += string.Format("FFTransDoor({0},{1})", left, right_temp);
                    break;
                case ImageEffect.TransDoorClose:
                    info += string.Format("FFTransDoor({0},{1},open=false)", left, right_temp);
                    break;
                case ImageEffect.TransFlipPage:
                    info += string.Format("FFTransFlipPage({0},{1})", left, right_temp);
                    break;
                case ImageEffect.TransFlipPageDown:
                    info += string.Format("FFTransFlipPage({0},{1},dir=\"down\")", left, right_temp);
                    break;

                case ImageEffect.TransFunnel:
                    info += string.Format("FFTransFunnel({0},{1})", left, right_temp);
                    break;
                case ImageEffect.TransFunnelUp:
                    info += string.Format("FFTransFunnel({0},{1},dir=\"up\")", left, right_temp);
                    break;
                case ImageEffect.TransMarbles:
                    info += string.Format("FFTransMarbles({0},{1})", left, right_temp);
                    break;


                case ImageEffect.TransPeel:
                    info += string.Format("FFTransPeel({0},{1})", left, right_temp);
                    break;

                case ImageEffect.TransPeelDown:
                    info += string.Format("FFTransPeel({0},{1},dir=\"down\")", left, right_temp);
                    break;
                case ImageEffect.TransPush:
                    info += string.Format("FFTransPush({0},{1})", left, right_temp);
                    break;
                case ImageEffect.TransRipple:
                    info += string.Format("FFTransRipple({0},{1})", left, right_temp);
                    break;

                case ImageEffect.TransRippleNW:
                    info += string.Format("FFTransRipple({0},{1},origin=\"nw\")", left, right_temp);
                    break;
                case ImageEffect.TransScratch:
                    info += string.Format("FFTransScratch({0},{1})", left, right_temp);
                    break;
                case ImageEffect.TransScratchMerge:
                    info += string.Format("FFTransScratch({0},{1},style=\"merge\")", left, right_temp);
                    break;
                case ImageEffect.TransShuffle:
                    info += string.Format("FFTransShuffle({0},{1})", left, right_temp);
                    break;

                case ImageEffect.TransSlantRollIn:
                    info += string.Format("FFTransSlantRollIn({0},{1})", left, right_temp);
                    break;

                case ImageEffect.TransSlideIn:
                    info += string.Format("FFTransSlideIn({0},{1})", left, right_temp);
                    break;
                case ImageEffect.TransSlideInSW:
                    info += string.Format("FFTransSlideIn({0},{1},dir=\"sw\")", left, right_temp);
                    break;
                case ImageEffect.TransSwing:
                    info += string.Format("FFTransSwing({0},{1})", left, right_temp);
                    break;
                case ImageEffect.TransVenetianBlinds:
                    info += string.Format("FFTransVenetianBlinds({0},{1})", left, right_temp);
                    break;

                case ImageEffect.TransVenetianBlindsHOR:
                    info += string.Format("FFTransVenetianBlinds({0},{1},dir=\"hor\")", left, right_temp);
                    break;
                case ImageEffect.TransVenetianBlindsCheq:
                    info += string.Format("FFTransVenetianBlinds({0},{1},dir=\"cheq\")", left, right_temp);
                    break;
                case ImageEffect.TransVenetianBlindsDiam:
                    info += string.Format("FFTransVenetianBlinds({0},{1},dir=\"diam\")", left, right_temp);
                    break;
                case ImageEffect.TransWeave:
                    info += string.Format("FFTransWeave({0},{1})", left, right_temp);
                    break;
                case ImageEffect.TransWeaveHOR:
                    info += string.Format("FFTransWeave({0},{1},type=\"hor\")", left, right_temp);
                    break;

                // Unlisted effects make info null, and the check below returns before anything is
                // appended.
                default:
                    info = null;
                    break;
            }

            if (info == null)
                return null;

            // Appends the whole right clip after the transition. With seconds 3, the 25 transition
            // frames come from right.Trim(0,24), followed by all 50 looped frames.
            if (seconds > 1)
                info += string.Format(" ++ {0}", right);
            return info;
        }


        //modify: no keyframe
        private string GetVideobyImageEffect1(string left, string right, ImageEffect1 effect, int seconds)
        {
            // Builds one segment for ImagesToVideoAVS1: a transition from left into the first 25
            // frames of right, then frames 25 onward of right, ending where the builder's next
            // left slice begins. It returns null for empty names, seconds under 1, or an unhandled
            // effect.
            string info = null;
            if (string.IsNullOrEmpty(left) || string.IsNullOrEmpty(right) || seconds < 1)
            {
                Log.E("GetVideobyImageEffect error:left or right IsNullOrEmpty,or seconds<1");
                return null;
            }

            string right_temp = right;
            // More than 1 second passes only frames 0 to 24 into the transition. Exactly 1 second
            // passes the whole 25-frame clip.
            if (seconds > 1)
            {
                right_temp = right + ".Trim(0,24)";
            }
            else
            {
                right_temp = right;
            }

            switch (effect)
            {
                // No transition, so the segment opens on the image itself.
                case ImageEffect1.None:
                    info += right_temp;
                    break;

                // The four Accord variants call the same function and differ only in the three
                // boolean arguments passed after the clips.
                case ImageEffect1.TransAccordSingleCloseVert:
                    info += string.Format("FFTransAccord({0},{1},false,false,false)", left, right_temp);
                    break;
                case ImageEffect1.TransAccordSingleCloseHor:
                    info += string.Format("FFTransAccord({0},{1},true,false,false)", left, right_temp);
                    break;
                case ImageEffect1.TransAccordTwinsCloseHor:
                    info += string.Format("FFTransAccord({0},{1},true,true,false)", left, right_temp);
                    break;
                case ImageEffect1.TransAccordTwinsCloseVert:
                    info += string.Format("FFTransAccord({0},{1},false,true,false)", left, right_temp);
                    break;
                case ImageEffect1.TransBubblesDynamic:
                    info += string.Format("FFTransBubbles({0},{1},bstatic=false)", left, right_temp);
                    break;
                case ImageEffect1.TransCentralEmerge:
                    info += string.Format("FFTransCentral({0},{1})", left, right_temp);
                    break;

                // TransCentral variants differ only in the optional boolean and -1 arguments
                // appended after the two clips.
                case ImageEffect1.TransCentralTurnClockwise:
                    info += string.Format("FFTransCentral({0},{1},true,-1)", left, right_temp);
                    break;
                case ImageEffect1.TransCentralDisappear:
                    info += string.Format("FFTransCentral({0},{1},false)", left, right_temp);
                    break;
                case ImageEffect1.TransCentralTurnClockwiseDisappear:
                    info += string.Format("FFTransCentral({0},{1},false,-1)", left, right_temp);
                    break;


                case ImageEffect1.TransCrumple:
                    info += string.Format("FFTransCrumple({0},{1})", left, right_temp);
                    break;
                case ImageEffect1.TransCrumpleClose:
                    info += string.Format("FFTransCrumple({0},{1},fold=false)", left, right_temp);
                    break;
                case ImageEffect1.TransDiscoEmerge:
                    info += string.Format("FFTransDisco({0},{1},0,true)", left, right_temp);
                    break;

                case ImageEffect1.TransDiscoClockwiseEmerge:
                    info += string.Format("FFTransDisco({0},{1},-1,true)", left, right_temp);
                    break;
                case ImageEffect1.TransDoor:
                    info += string.Format("FFTransDoor({0},{1})", left, right_temp);
                    break;
                case ImageEffect1.TransDoorClose:
                    info += string.Format("FFTransDoor({0},{1},open=false)", left, right_temp);
                    break;
                case ImageEffect1.TransFlipPageRight:
                    info += string.Format("FFTransFlipPage({0},{1},dir=\"right\")", left, right_temp);
                    break;
                case ImageEffect1.TransFlipPageDown:
                    info += string.Format("FFTransFlipPage({0},{1},dir=\"down\")", left, right_temp);
                    break;

                case ImageEffect1.TransHFlipNoTurn:
                    info += string.Format("FFTransFlipTurn({0},{1},2,0,0)", left, right_temp);
                    break;

                case ImageEffect1.TransVFlipNoTurn:
                    info += string.Format("FFTransFlipTurn({0},{1},0,2,0)", left, right_temp);
                    break;

                case ImageEffect1.TransFunnelRight:
                    info += string.Format("FFTransFunnel({0},{1},dir=\"right\")", left, right_temp);
                    break;

                case ImageEffect1.TransFunnelLeft:
                    info += string.Format("FFTransFunnel({0},{1},dir=\"left\")", left, right_temp);
                    break;
                case ImageEffect1.TransFunnelDown:
                    info += string.Format("FFTransFunnel({0},{1},dir=\"down\")", left, right_temp);
                    break;
                case ImageEffect1.TransFunnelUp:
                    info += string.Format("FFTransFunnel({0},{1},dir=\"up\")", left, right_temp);
                    break;
                case ImageEffect1.TransMarbles:
                    info += string.Format("FFTransMarbles({0},{1})", left, right_temp);
                    break;


                // One script function, three styles chosen by the string argument.
                case ImageEffect1.TransPaintFence:
                    info += string.Format("FFTransPaint({0},{1},\"fence\")", left, right_temp);
                    break;

                case ImageEffect1.TransPaintBricks:
                    info += string.Format("FFTransPaint({0},{1},\"bricks\")", left, right_temp);
                    break;

                case ImageEffect1.TransPaintStrokes:
                    info += string.Format("FFTransPaint({0},{1},\"paint\")", left, right_temp);
                    break;

                case ImageEffect1.TransPeelRight:
                    info += string.Format("FFTransPeel({0},{1},\"right\")", left, right_temp);
                    break;


                case ImageEffect1.TransPeelLeft:
                    info += string.Format("FFTransPeel({0},{1},\"left\")", left, right_temp);
                    break;
                case ImageEffect1.TransPushDown:
                    info += string.Format("FFTransPush({0},{1},\"down\")", left, right_temp);
                    break;
                case ImageEffect1.TransPushUp:
                    info += string.Format("FFTransPush({0},{1},\"up\")", left, right_temp);
                    break;

                case ImageEffect1.TransRippleCenter:
                    info += string.Format("FFTransRipple({0},{1},\"center\")", left, right_temp);
                    break;
                case ImageEffect1.TransRippleSE:
                    info += string.Format("FFTransRipple({0},{1},\"se\")", left, right_temp);
                    break;
                case ImageEffect1.TransRippleNW:
                    info += string.Format("FFTransRipple({0},{1},origin=\"nw\")", left, right_temp);
                    break;


                case ImageEffect1.TransScratchRain:
                    info += string.Format("FFTransScratch({0},{1},\"rain\")", left, right_temp);
                    break;

                case ImageEffect1.TransScratchHline:
                    info += string.Format("FFTransScratch({0},{1},\"hline\")", left, right_temp);
                    break;

                case ImageEffect1.TransScratchVline:
                    info += string.Format("FFTransScratch({0},{1},style=\"vline\")", left, right_temp);
                    break;

                case ImageEffect1.TransSlantRollInSE:
                    info += string.Format("FFTransSlantRollIn({0},{1},\"se\")", left, right_temp);
                    break;

                case ImageEffect1.TransSlantRollOutNE:
                    info += string.Format("FFTransSlantRollOut({0},{1},\"ne\")", left, right_temp);
                    break;


                case ImageEffect1.TransSlideInEast:
                    info += string.Format("FFTransSlideIn({0},{1},\"east\")", left, right_temp);
                    break;
                case ImageEffect1.TransSlideInWest:
                    info += string.Format("FFTransSlideIn({0},{1},\"west\")", left, right_temp);
                    break;

                case ImageEffect1.TransSlideInNW:
                    info += string.Format("FFTransSlideIn({0},{1},\"nw\")", left, right_temp);
                    break;

                case ImageEffect1.TransSlideInSW:
                    info += string.Format("FFTransSlideIn({0},{1},dir=\"sw\")", left, right_temp);
                    break;

                case ImageEffect1.TransSlideInNE:
                    info += string.Format("FFTransSlideIn({0},{1},\"ne\")", left, right_temp);
                    break;

                case ImageEffect1.TransSlideInSE:
                    info += string.Format("FFTransSlideIn({0},{1},dir=\"se\")", left, right_temp);
                    break;

                case ImageEffect1.TransSlideInCenter:
                    info += string.Format("FFTransSlideIn({0},{1},\"center\")", left, right_temp);
                    break;


                case ImageEffect1.TransSpriteDown:
                    info += string.Format("FFTransSprite({0},{1},\"down\")", left, right_temp);
                    break;
                case ImageEffect1.TransSpriteUp:
                    info += string.Format("FFTransSprite({0},{1},\"up\")", left, right_temp);
                    break;
                case ImageEffect1.TransSpriteLeft:
                    info += string.Format("FFTransSprite({0},{1},\"left\")", left, right_temp);
                    break;
                case ImageEffect1.TransSpriteRight:
                    info += string.Format("FFTransSprite({0},{1},\"right\")", left, right_temp);
                    break;


                // Swing variants keep false and true fixed and vary the two middle numbers, which
                // come in pairs of 1, 2 or 4 with 1 to 4.
                case ImageEffect1.TransSwingInOneDoorFirstCorner:
                    info += string.Format("FFTransSwing({0},{1},false,1,1,true)", left, right_temp);
                    break;
                case ImageEffect1.TransSwingInTwoDoorsFirstCorner:
                    info += string.Format("FFTransSwing({0},{1},false,2,1,true)", left, right_temp);
                    break;

                case ImageEffect1.TransSwingInTwoDoorsSecondCorner:
                    info += string.Format("FFTransSwing({0},{1},false,2,2,true)", left, right_temp);
                    break;

                case ImageEffect1.TransSwingInTwoDoorsThirdCorner:
                    info += string.Format("FFTransSwing({0},{1},false,2,3,true)", left, right_temp);
                    break;
                case ImageEffect1.TransSwingInTwoDoorsFourthCorner:
                    info += string.Format("FFTransSwing({0},{1},false,2,4,true)", left, right_temp);
                    break;

                case ImageEffect1.TransSwingInFourDoorsFirstCorner:
                    info += string.Format("FFTransSwing({0},{1},false,4,1,true)", left, right_temp);
                    break;

                case ImageEffect1.TransSwingInFourDoorsSecondCorner:
                    info += string.Format("FFTransSwing({0},{1},false,4,2,true)", left, right_temp);
                    break;

                case ImageEffect1.TransSwingInfourDoorsThirdCorner:
                    info += string.Format("FFTransSwing({0},{1},false,4,3,true)", left, right_temp);
                    break;

                case ImageEffect1.TransSwingInFourDoorsFourthCorner:
                    info += string.Format("FFTransSwing({0},{1},false,4,4,true)", left, right_temp);
                    break;

                case ImageEffect1.TransVenetianBlinds:
                    info += string.Format("FFTransVenetianBlinds({0},{1})", left, right_temp);
                    break;
                case ImageEffect1.TransVenetianBlindsHOR:
                    info += string.Format("FFTransVenetianBlinds({0},{1},dir=\"hor\")", left, right_temp);
                    break;

                case ImageEffect1.TransVenetianBlindsCheq:
                    info += string.Format("FFTransVenetianBlinds({0},{1},dir=\"cheq\")", left, right_temp);
                    break;

                case ImageEffect1.TransVenetianBlindsDiam:
                    info += string.Format("FFTransVenetianBlinds({0},{1},dir=\"diam\")", left, right_temp);
                    break;
                case ImageEffect1.TransWeave:
                    info += string.Format("FFTransWeave({0},{1})", left, right_temp);
                    break;
                case ImageEffect1.TransWeaveHOR:
                    info += string.Format("FFTransWeave({0},{1},type=\"hor\")", left, right_temp);
                    break;

                case ImageEffect1.TransWeaveJigsawPuzzle:
                    info += string.Format("FFTransWeave({0},{1},type=\"jigsaw\")", left, right_temp);
                    break;

                // Unlisted effects give null, and the builder then appends nothing usable for this
                // image.
                default:
                    info = null;
                    break;
            }

            // After this check, more than 1 second appends " ++ right.Trim(25,
            // DurationPerImage*25)". For 3 seconds this is Trim(25,75), 51 inclusive frames. The
            // end frame comes from the DurationPerImage field rather than from seconds; the
            // builder passes the same value for both.
            if (info == null)
                return null;

            //==============from 1.31 key frame
            if (seconds > 1)
                info += string.Format(" ++ {0}.Trim(25,{1})", right, DurationPerImage * 25);

            return info;
        }

        /// <summary>
        /// Computes the canvas (Back_Width, Back_Height), the image area inside it (Over_Width,
        /// Over_Height) and its offset (X, Y) from Image_Width, Image_Height and aspect_ration. It
        /// always returns 0, and its results reach the callers only through these fields.
        /// </summary>
        private int SetImageSize()
        {
            Rectangle back_rect = new Rectangle();

            // CommonClass.GetCropRect fills back_rect from the source size and the target ratio.
            // The rectangle is then sized and rounded below.
            CommonClass.GetCropRect(ref back_rect, 
                Image_Width, Image_Height, aspect_ration);


            // A result under 200 px tall is replaced by a fixed size 200 px high. The width is 356
            // for ratios strictly within 0.1 of 1.7 (16:9 is about 1.78), 268 near 1.3 (4:3 is
            // about 1.33), and 200 otherwise.
            if (back_rect.Height < 200)
            {
                back_rect.Height = 200;

                if (Math.Abs(aspect_ration - 1.7) < 0.1)
                {
                    back_rect.Width = 356;
                }
                else if (Math.Abs(aspect_ration - 1.3) < 0.1)
                {
                    back_rect.Width = 268;
                }
                else
                {
                    back_rect.Width = 200;
                }

            }

            //aspact ratio is close, convert to be the same aspact_ration(e.g.img=400x223; rel1=360x202; 400x720;)
            int res = back_rect.Width % 4;
            // Rounds the width up to a multiple of 4: 358 leaves remainder 2 and becomes 360,
            // while 360 stays 360.
            if (res != 0)
            {
                Back_Width = back_rect.Width + 4 - res;
            }
            else
            {
                Back_Width = back_rect.Width;
            }

            // Height is rounded up the same way, so 202 becomes 204.
            res = back_rect.Height % 4;
            if (res != 0)
            {
                Back_Height = back_rect.Height + 4 - res;
            }
            else
            {
                Back_Height = back_rect.Height;
            }

            //bannery image: back_rect==
            //to recalculate:  e.g. 1600x300==>>{552x376}==>>{608x340):diff****
            double image_ratio = (double)Image_Width / (double)Image_Height;
            // When the image's own ratio differs from the target by more than 0.1, back_rect is
            // recomputed inside the rounded canvas using the image's ratio. Over then describes an
            // image-shaped area rather than the canvas shape.
            if (Math.Abs(aspect_ration - image_ratio) > 0.1)
                       CommonClass.GetCropRect(ref back_rect,  Back_Width, Back_Height, image_ratio);


            // With close ratios, back_rect is still the unrounded rectangle, so the canvas can
            // exceed it by a few pixels, for example 358x202 inside 360x204.
            Over_Width = back_rect.Width;
            Over_Height = back_rect.Height;


            //image start position
            X = (Back_Width - Over_Width) / 2;
            // Centres the image area, with integer division dropping any odd pixel. For 358x202
            // inside 360x204, X and Y are both 1.
            Y = (Back_Height - Over_Height) / 2;


            // A margin under 10 px is treated as none: the offset becomes 0 and the image area
            // spans the full canvas in that direction. The check is made separately for X and Y.
            if (X < 10)
            {
                X = 0;
                Over_Width = Back_Width;
            }

            if (Y < 10)
            {
                Y = 0;
                Over_Height = Back_Height;
            }

            // There is no failure value. Callers only use the fields set above.
            return 0;
        }
    }
}
