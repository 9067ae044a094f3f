using System;
using System.ComponentModel;
using System.Drawing;
using Zenvitor.Media.FFMpeg;

namespace Zenvitor.VideoConverter.Model.Controller
{
    /// <summary>
    /// Controller for the picture adjustments of one task: crop, rotation, flips, the output aspect
    /// and the audio delay. While the output preset keeps the source size, OutputSize follows the
    /// adjusted picture, so the watermark mask and a merge use the real frame size.
    /// </summary>
    internal class EditAdjustController : EditController
    {
        /// <summary>
        /// Width by height of the aspect choices after "original" (0) and "crop area" (1): 16:9,
        /// 4:3 and 2.35:1, in the order of the aspect ratio list.
        /// </summary>
        private static readonly double[] AspectRatios = { 16 / 9d, 4 / 3d, 2.35 };

        private Rectangle _cropRect;
        private bool _isEditingCrop;
        private int _selectedAspectRatioIndex;
        private int _rotation;
        private bool _isFlipHorizontal;
        private bool _isFlipVertical;
        private long _adelay;

        public EditAdjustController(Func<ConvertTask> getTask)
            : base(getTask)
        {
        }

        public override void Reset()
        {
            IsEditingCrop = false;
            CropRect = Rectangle.Empty;
            SelectedAspectRatioIndex = 0;
            Rotation = 0;
            IsFlipHorizontal = false;
            IsFlipVertical = false;
            Adelay = 0;
        }

        /// <summary>
        /// The kept part of the picture in source pixels; empty keeps the whole picture.
        /// </summary>
        public Rectangle CropRect
        {
            get { return _cropRect; }
            set { SetProperty(ref _cropRect, value); }
        }

        public bool IsEditingCrop
        {
            get { return _isEditingCrop; }
            set { SetProperty(ref _isEditingCrop, value); }
        }

        /// <summary>
        /// 0 scales a cropped picture back to the source size, 1 keeps the crop area size, 2 to 4
        /// give the picture a 16:9, 4:3 or 2.35:1 shape at its width.
        /// </summary>
        public int SelectedAspectRatioIndex
        {
            get { return _selectedAspectRatioIndex; }
            set { SetProperty(ref _selectedAspectRatioIndex, value); }
        }

        /// <summary>
        /// Quarter turns clockwise, 0 to 3.
        /// </summary>
        public int Rotation
        {
            get { return _rotation; }
            set { SetProperty(ref _rotation, value); }
        }

        public bool IsFlipHorizontal
        {
            get { return _isFlipHorizontal; }
            set { SetProperty(ref _isFlipHorizontal, value); }
        }

        public bool IsFlipVertical
        {
            get { return _isFlipVertical; }
            set { SetProperty(ref _isFlipVertical, value); }
        }

        /// <summary>
        /// Audio offset in microseconds: above 0 the sound starts later, below 0 earlier.
        /// </summary>
        public long Adelay
        {
            get { return _adelay; }
            set { SetProperty(ref _adelay, value); }
        }

        /// <summary>
        /// The picture size after crop, aspect and rotation, before the preset scales it; even,
        /// as most encoders need. Empty while the source size is unknown.
        /// </summary>
        public Size AdjustedSize
        {
            get
            {
                Size size = InputSize;
                if (size.Width <= 0 || size.Height <= 0)
                {
                    return Size.Empty;
                }
                if (!CropRect.IsEmpty && SelectedAspectRatioIndex != 0)
                {
                    size = CropRect.Size;
                }
                if (SelectedAspectRatioIndex >= 2 && SelectedAspectRatioIndex - 2 < AspectRatios.Length)
                {
                    size = new Size(size.Width, Convert.ToInt32(size.Width / AspectRatios[SelectedAspectRatioIndex - 2]));
                }
                size = new Size(Math.Max(2, size.Width - size.Width % 2), Math.Max(2, size.Height - size.Height % 2));
                return Rotation % 2 == 1 ? new Size(size.Height, size.Width) : size;
            }
        }

        public void RotateLeft()
        {
            Rotation = (Rotation + 3) % 4;
        }

        public void RotateRight()
        {
            Rotation = (Rotation + 1) % 4;
        }

        public void FlipHorizontal()
        {
            IsFlipHorizontal = !IsFlipHorizontal;
        }

        public void FlipVertical()
        {
            IsFlipVertical = !IsFlipVertical;
        }

        protected override void InnerOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            base.InnerOnPropertyChanged(sender, args);
            switch (args.PropertyName)
            {
                case nameof(OutputPreset):
                case nameof(CropRect):
                case nameof(SelectedAspectRatioIndex):
                case nameof(Rotation):
                    // A preset that keeps the source size carries the adjusted size as its size.
                    if (OutputPreset?.Video != null && OutputPreset.Video.IsUseOriginal && !AdjustedSize.IsEmpty)
                    {
                        OutputSize = AdjustedSize;
                    }
                    break;
            }
        }

        protected override IBackupBasic CreateBackupInfo()
        {
            return new BackupBasicAction<BackupInfo>(new BackupInfo
            {
                CropRect = CropRect,
                SelectedAspectRatioIndex = SelectedAspectRatioIndex,
                Rotation = Rotation,
                IsFlipHorizontal = IsFlipHorizontal,
                IsFlipVertical = IsFlipVertical,
                Adelay = Adelay,
            }, info =>
            {
                CropRect = info.CropRect;
                SelectedAspectRatioIndex = info.SelectedAspectRatioIndex;
                Rotation = info.Rotation;
                IsFlipHorizontal = info.IsFlipHorizontal;
                IsFlipVertical = info.IsFlipVertical;
                Adelay = info.Adelay;
            });
        }

        private class BackupInfo
        {
            public Rectangle CropRect { get; set; }
            public int SelectedAspectRatioIndex { get; set; }
            public int Rotation { get; set; }
            public bool IsFlipHorizontal { get; set; }
            public bool IsFlipVertical { get; set; }
            public long Adelay { get; set; }
        }
    }
}
