using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.Mvvm.Observable;
using Zenvitor.Infrastructure.SystemEx;
using Zenvitor.Infrastructure.Utility;
using Zenvitor.Media.FFMpeg;
using Zenvitor.VideoConverter.Resources;
using Zenvitor.VideoConverter.SubForm;

namespace Zenvitor.VideoConverter.Model
{
    /// <summary>
    /// State of the MV page: the pictures with their transitions, the music, the video size and
    /// the time each picture is shown. Preview and save get a ConversionTask that renders it.
    /// </summary>
    internal class MVController : BindableBase
    {
        /// <summary>
        /// Shared by all pictures loaded; only used inside NextEffect.
        /// </summary>
        private static readonly Random Random = new Random();

        /// <summary>
        /// Effects still to be handed out in the current round: every effect is given to a new
        /// picture once before any repeats.
        /// </summary>
        private readonly Queue<MvEffect> _effectsCache = new Queue<MvEffect>();

        private MvFile _currentMvFile;
        private MvMusic _currentMvMusic;
        private MvEffect _currentMvEffect;
        private bool _useSuggestedSize = true;
        private Size _suggestedSize;
        private int _customWidth = 1280;
        private int _customHeight = 720;
        private int _customAspectRatio;
        private int _duration = 4;

        private MVController()
        {
            MvEffects = new[]
            {
                new MvEffect(ImageEffect.None, "None", Images.mv_effect_None),
                new MvEffect(ImageEffect.TransAccord, "Accord", Images.mv_effect_Accord),
                new MvEffect(ImageEffect.TransBubbles, "Bubbles", Images.mv_effect_Bubbles),
                new MvEffect(ImageEffect.TransCentral, "Central", Images.mv_effect_Central),
                new MvEffect(ImageEffect.TransCentralTurn, "CentralTurn", Images.mv_effect_CentralTurn),
                new MvEffect(ImageEffect.TransCrumple, "Crumple", Images.mv_effect_Crumple),
                new MvEffect(ImageEffect.TransDisco, "Disco", Images.mv_effect_Disco),
                new MvEffect(ImageEffect.TransDoor, "Door", Images.mv_effect_Door),
                new MvEffect(ImageEffect.TransDoorClose, "DoorClose", Images.mv_effect_DoorClose),
                new MvEffect(ImageEffect.TransFlipPage, "FlipPage", Images.mv_effect_FlipPage),
                new MvEffect(ImageEffect.TransFlipPageDown, "FlipPageDown", Images.mv_effect_FlipPageDown),
                new MvEffect(ImageEffect.TransFunnel, "Funnel", Images.mv_effect_Funnel),
                new MvEffect(ImageEffect.TransFunnelUp, "FunnelUp", Images.mv_effect_FunnelUp),
                new MvEffect(ImageEffect.TransMarbles, "Marbles", Images.mv_effect_Marbles),
                new MvEffect(ImageEffect.TransPeel, "Peel", Images.mv_effect_Peel),
                new MvEffect(ImageEffect.TransPeelDown, "PeelDown", Images.mv_effect_PeelDown),
                new MvEffect(ImageEffect.TransPush, "Push", Images.mv_effect_Push),
                new MvEffect(ImageEffect.TransRipple, "Ripple", Images.mv_effect_Ripple),
                new MvEffect(ImageEffect.TransRippleNW, "RippleNW", Images.mv_effect_RippleNW),
                new MvEffect(ImageEffect.TransScratch, "Scratch", Images.mv_effect_Scratch),
                new MvEffect(ImageEffect.TransScratchMerge, "ScratchMerge", Images.mv_effect_ScratchMerge),
                new MvEffect(ImageEffect.TransSlideIn, "SlideIn", Images.mv_effect_SlideIn),
                new MvEffect(ImageEffect.TransSlideInSW, "SlideInSW", Images.mv_effect_SlideInSW),
                new MvEffect(ImageEffect.TransSwing, "Swing", Images.mv_effect_Swing),
                new MvEffect(ImageEffect.TransVenetianBlinds, "VenetianBlinds", Images.mv_effect_VenetianBlinds),
                new MvEffect(ImageEffect.TransVenetianBlindsHOR, "VenetianBlindsHOR", Images.mv_effect_VenetianBlindsHOR),
                new MvEffect(ImageEffect.TransVenetianBlindsCheq, "VenetianBlindsCheq", Images.mv_effect_VenetianBlindsCheq),
                new MvEffect(ImageEffect.TransVenetianBlindsDiam, "VenetianBlindsDiam", Images.mv_effect_VenetianBlindsDiam),
                new MvEffect(ImageEffect.TransWeave, "Weave", Images.mv_effect_Weave),
                new MvEffect(ImageEffect.TransWeaveHOR, "WeaveHOR", Images.mv_effect_WeaveHOR)
            };

            MvFiles = new ObservableBindingList<MvFile>();
            MvFiles.ListChanged += (sender, args) =>
            {
                // A picture that left the list stops being the current one.
                if (CurrentMvFile != null && !MvFiles.Contains(CurrentMvFile))
                {
                    CurrentMvFile = null;
                }
                _suggestedSize = GetSuggestedSize();
                OnPropertyChanged(nameof(MvFiles));
                // Also after every change, so the page's texts (the picture count) follow the list.
                OnPropertyChanged(nameof(SuggestedSize));
            };

            MvMusics = new MvMisicSortableBindingList(true);
            MvMusics.ListChanged += (sender, args) =>
            {
                MvMusics.Index = MvMusics.IndexOf(CurrentMvMusic);
                OnPropertyChanged(nameof(MvMusics));
            };
        }

        public event EventHandler<DataEventArgs<ConversionTask>> PlayEvent;

        public event EventHandler<DataEventArgs<ConversionTask>> ConvertEvent;

        /// <summary>
        /// The pictures in the order they are shown.
        /// </summary>
        public ObservableBindingList<MvFile> MvFiles { get; private set; }

        public MvMisicSortableBindingList MvMusics { get; private set; }

        public MvEffect[] MvEffects { get; private set; }

        public MvFile CurrentMvFile
        {
            get { return _currentMvFile; }
            set
            {
                _currentMvFile = value;
                OnPropertyChanged(nameof(CurrentMvFile));
            }
        }

        public MvMusic CurrentMvMusic
        {
            get { return _currentMvMusic; }
            set
            {
                _currentMvMusic = value;
                MvMusics.Index = MvMusics.IndexOf(value);
                OnPropertyChanged(nameof(CurrentMvMusic));
            }
        }

        /// <summary>
        /// The effect shown as selected: the transition into the current picture.
        /// </summary>
        public MvEffect CurrentMvEffect
        {
            get { return _currentMvEffect; }
            set
            {
                _currentMvEffect = value;
                OnPropertyChanged(nameof(CurrentMvEffect));
            }
        }

        public bool UseSuggestedSize
        {
            get { return _useSuggestedSize; }
            set { SetProperty(ref _useSuggestedSize, value); }
        }

        /// <summary>
        /// The size of the largest picture, upright, made to fit 1920 x 1080; empty without
        /// pictures.
        /// </summary>
        public Size SuggestedSize
        {
            get { return _suggestedSize; }
        }

        public int CustomWidth
        {
            get { return _customWidth; }
            set { SetProperty(ref _customWidth, value); }
        }

        public int CustomHeight
        {
            get { return _customHeight; }
            set { SetProperty(ref _customHeight, value); }
        }

        /// <summary>
        /// 0 for 16:9, 1 for 4:3, 2 for 1:1. A new ratio sets the height for the width.
        /// </summary>
        public int CustomAspectRatio
        {
            get { return _customAspectRatio; }
            set
            {
                if (SetProperty(ref _customAspectRatio, value))
                {
                    ValidatedX();
                }
            }
        }

        /// <summary>
        /// Seconds each picture is shown.
        /// </summary>
        public int Duration
        {
            get { return _duration; }
            set { SetProperty(ref _duration, value); }
        }

        /// <summary>
        /// Size of the thumbnails made for the picture list.
        /// </summary>
        public Size ThumbnailSize { get; set; }

        /// <summary>
        /// The video size that preview and save use.
        /// </summary>
        private Size OutputSize
        {
            get { return UseSuggestedSize && !SuggestedSize.IsEmpty ? SuggestedSize : new Size(CustomWidth, CustomHeight); }
        }

        /// <summary>
        /// Loads the pictures and adds them at the end, each with the next transition effect.
        /// Files that can't be read as pictures are left out.
        /// </summary>
        public void AddMvFiles(string[] files)
        {
            var thumbnailSize = ThumbnailSize.IsEmpty ? new Size(120, 100) : ThumbnailSize;
            var loaded = files.AsParallel().AsOrdered().Select(path => LoadMvFile(path, thumbnailSize)).Where(file => file != null).ToArray();
            if (loaded.Length == 0)
            {
                return;
            }

            loaded.ForEach(file =>
            {
                var effect = NextEffect();
                file.File.Trans_Effect = effect.Effect;
                file.Name = effect.Name;
            });
            // One notification for the whole batch, so the page rebuilds its list once.
            MvFiles.RaiseListChangedEvents = false;
            try
            {
                MvFiles.AddRange(loaded);
            }
            finally
            {
                MvFiles.RaiseListChangedEvents = true;
            }
            MvFiles.ResetBindings();
            if (CurrentMvFile == null)
            {
                CurrentMvFile = loaded[0];
            }
        }

        public void RemoveMvFile(ImageInfo info)
        {
            var file = MvFiles.FirstOrDefault(item => item.File == info);
            if (file != null)
            {
                MvFiles.Remove(file);
            }
        }

        public void SetCurrentMvFile(ImageInfo info)
        {
            CurrentMvFile = MvFiles.FirstOrDefault(item => item.File == info);
        }

        /// <summary>
        /// Selects the effect and makes it the transition into the current picture.
        /// </summary>
        public void SetCurrentMvEffect(ImageEffect effect)
        {
            var mvEffect = MvEffects.FirstOrDefault(item => item.Effect == effect) ?? MvEffects[0];
            CurrentMvEffect = mvEffect;
            var file = CurrentMvFile;
            if (file != null && file.File.Trans_Effect != mvEffect.Effect)
            {
                file.File.Trans_Effect = mvEffect.Effect;
                file.Name = mvEffect.Name;
                CurrentMvFile = file;
            }
        }

        /// <summary>
        /// Brings the typed width into 16..4096, even, and sets the height for the aspect ratio.
        /// </summary>
        public void ValidatedX()
        {
            CustomWidth = CustomWidth.EnsureRange(16, 4096) / 2 * 2;
            CustomHeight = Even(CustomWidth / AspectRatio);
        }

        /// <summary>
        /// Brings the typed height into 16..4096, even, and sets the width for the aspect ratio.
        /// </summary>
        public void ValidatedY()
        {
            CustomHeight = CustomHeight.EnsureRange(16, 4096) / 2 * 2;
            CustomWidth = Even(CustomHeight * AspectRatio);
        }

        /// <summary>
        /// Raises PlayEvent with a task for the slideshow as it is now. With restart the preview
        /// starts at the beginning, otherwise at the current picture.
        /// </summary>
        public void OnPlayEvent(bool restart)
        {
            var task = CreateConversionTask(restart);
            if (task != null)
            {
                PlayEvent?.Invoke(this, new DataEventArgs<ConversionTask>(task));
            }
        }

        /// <summary>
        /// Raises ConvertEvent with a task for the slideshow; the task is null without pictures.
        /// </summary>
        public void OnConvertEvent()
        {
            ConvertEvent?.Invoke(this, new DataEventArgs<ConversionTask>(CreateConversionTask(true)));
        }

        private double AspectRatio
        {
            get { return CustomAspectRatio == 1 ? 4d / 3d : CustomAspectRatio == 2 ? 1d : 16d / 9d; }
        }

        private static int Even(double value)
        {
            return Math.Max(2, (int)Math.Round(value / 2) * 2);
        }

        private ConversionTask CreateConversionTask(bool restart)
        {
            var files = MvFiles.ToArray();
            if (files.Length == 0)
            {
                return null;
            }
            var index = restart ? -1 : Array.IndexOf(files, CurrentMvFile);
            var slideshow = new MvSlideshow
            {
                Pictures = files.Select(file => file.File).ToArray(),
                Musics = MvMusics.ToArray(),
                Size = OutputSize,
                Duration = Duration,
                StartPosition = Math.Max(0, index) * Duration
            };
            return ConversionTask.CreateSlideshow(slideshow);
        }

        private MvEffect NextEffect()
        {
            if (_effectsCache.Count == 0)
            {
                // A random sort key per effect shuffles the round.
                MvEffects.OrderBy(effect => Random.Next()).ForEach(effect => _effectsCache.Enqueue(effect));
            }
            return _effectsCache.Dequeue();
        }

        private Size GetSuggestedSize()
        {
            var largest = MvFiles.Select(file => file.File)
                .Select(info => IsTurned(info.RotateFlip) ? new Size(info.Height, info.Width) : new Size(info.Width, info.Height))
                .OrderByDescending(size => (long)size.Width * size.Height)
                .FirstOrDefault();
            if (largest.IsEmpty)
            {
                return Size.Empty;
            }
            var scale = Math.Min(1d, Math.Min(1920d / largest.Width, 1080d / largest.Height));
            return new Size(Even(largest.Width * scale), Even(largest.Height * scale));
        }

        private static bool IsTurned(RotateFlipType rotateFlip)
        {
            return rotateFlip == RotateFlipType.Rotate90FlipNone || rotateFlip == RotateFlipType.Rotate90FlipX ||
                   rotateFlip == RotateFlipType.Rotate270FlipNone || rotateFlip == RotateFlipType.Rotate270FlipX;
        }

        /// <summary>
        /// Reads the picture's size and stored orientation and makes its thumbnail. A picture
        /// whose encoding ffmpeg does not read as a still, or whose extension does not name its
        /// encoding, is copied to the temporary folder as PNG. Null when the file is no picture.
        /// </summary>
        private static MvFile LoadMvFile(string path, Size thumbnailSize)
        {
            try
            {
                using (var stream = File.OpenRead(path))
                using (var img = Image.FromStream(stream))
                {
                    var format = img.RawFormat;
                    var extension = Path.GetExtension(path).ToLowerInvariant();
                    var readable = format.Equals(ImageFormat.Jpeg) ? extension == ".jpg" || extension == ".jpeg"
                        : format.Equals(ImageFormat.Png) ? extension == ".png"
                        : format.Equals(ImageFormat.Bmp) ? extension == ".bmp"
                        : format.Equals(ImageFormat.Tiff) && (extension == ".tiff" || extension == ".tif");
                    var info = new ImageInfo
                    {
                        Img_Path = path,
                        Width = img.Width,
                        Height = img.Height,
                        RotateFlip = FormWorkerMvLoading.GetImgRotateFlipType(img)
                    };
                    if (!readable)
                    {
                        info.Img_Path = PathExt.GetValidPath(Global.TempDir, Guid.NewGuid().ToString("N"), "png");
                        img.Save(info.Img_Path, ImageFormat.Png);
                    }
                    using (var upright = new Bitmap(img))
                    {
                        upright.RotateFlip(info.RotateFlip);
                        return new MvFile
                        {
                            File = info,
                            Thumbnail = upright.ScaleImage(thumbnailSize, ImageLayout.Zoom, InterpolationMode.HighQualityBicubic, false)
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                Log.E(path, ex);
                return null;
            }
        }
    }

    /// <summary>
    /// One picture of the MV: the picture, the name of its transition effect and its thumbnail.
    /// </summary>
    internal class MvFile
    {
        public ImageInfo File { get; set; }

        public string Name { get; set; }

        public Image Thumbnail { get; set; }
    }

    /// <summary>
    /// A transition effect as the effect list shows it.
    /// </summary>
    internal class MvEffect
    {
        public MvEffect(ImageEffect effect, string name, Image thumbnail)
        {
            Effect = effect;
            Name = name;
            Thumbnail = thumbnail;
        }

        public ImageEffect Effect { get; private set; }

        public string Name { get; private set; }

        public Image Thumbnail { get; private set; }
    }
}
