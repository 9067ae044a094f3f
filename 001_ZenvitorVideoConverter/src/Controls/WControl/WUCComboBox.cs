/*
 * A generic drop-down selector drawn as a rounded image button that fills the control, with a
 * borderless text box inside it and a popup list that is built each time it opens. Every
 * appearance property is stored here and raises PropertyChanged, and OnCreateControl binds the
 * matching properties of the inner button and text box to this control, so later changes reach
 * them through those bindings. Selection lives in SelectedItem: setting it rewrites Text and
 * raises SelectedItemChanged and SelectedIndexChanged. The button shows Text cut to fit with an
 * ellipsis, and the text box shows it in full. A mouse-down on the button opens or closes the
 * popup, whose list writes the chosen item back into SelectedItem, and the open popup is kept in
 * the button's Tag so later clicks and text-box focus can close it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Zenvitor.Infrastructure;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.Utility;

namespace Zenvitor.VideoConverter.Controls.WControl
{
    /// <summary>
    /// Implements INotifyPropertyChanged so that the data bindings made in OnCreateControl, whose
    /// data source is this control, are refreshed whenever a setter calls OnPropertyChanged.
    /// </summary>
    public class WUCComboBox<TItem> : UserControl, INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Owns the tooltip, so disposing it in Dispose also disposes the tooltip.
        /// </summary>
        private readonly IContainer _components;
        
        /// <summary>
        /// Shows the full, untruncated display text when the button text has been cut to fit; it is
        /// updated from BindText's Format handler.
        /// </summary>
        private readonly ToolTip _toolTip;

        private Color _borderColor;

        private AnchorStyles _borderSides;

        private ArcRadiusF _cornerRadius;

        private ArcRadiusF _cornerRadiusDropDown;

        private ComboBoxStyle _dropDownStyle;

        private bool _droppedDown;

        private bool _disabled;

        /// <summary>
        /// Created lazily by the Items getter. The constructor touches Items, so in practice it
        /// exists from construction on.
        /// </summary>
        private BindingList<TItem> _itemsCollection;

        /// <summary>
        /// The Normal/Down/Hover/Disable colour and image fields style the inner button and text
        /// box. The fields ending in DropDown style the popup list instead, and that list has no
        /// disabled state.
        /// </summary>
        private Color _normalForeColor;

        private Color _downForeColor;

        private Color _hoverForeColor;

        private Color _disableForeColor;

        private Color _normalBackColor;

        private Color _downBackColor;

        private Color _hoverBackColor;

        private Color _disableBackColor;

        private Color _normalBorderColor;

        private Color _downBorderColor;

        private Color _hoverBorderColor;

        private Color _disableBorderColor;

        private Color _normalForeColorDropDown;

        private Color _downForeColorDropDown;

        private Color _hoverForeColorDropDown;

        private Color _normalBackColorDropDown;

        private Color _downBackColorDropDown;

        private Color _hoverBackColorDropDown;

        private Color _normalBorderColorDropDown;

        private Color _downBorderColorDropDown;

        private Color _hoverBorderColorDropDown;

        private Image _normalImage;

        private Image _downImage;

        private Image _hoverImage;

        private Image _disableImage;

        private Image _arrowImage;

        /// <summary>
        /// May hold a value that is not in Items, in which case SelectedIndex reports -1.
        /// </summary>
        private TItem _selectedItem;

        private ContentAlignment _textAlign;

        private ContentAlignment _imageAlign;

        /// <summary>
        /// Applied only to the popup list, which copies it when the list is built on each open.
        /// </summary>
        private ContentAlignment _textAlignDropDown;
        #endregion

        #region Constructors
        public WUCComboBox()
        {
            // Must exist before the tooltip is created, because the tooltip is registered with
            // this container.
            _components = new Container();

            _toolTip = new ToolTip(_components){ShowAlways = true};

            // Goes through the property setter, so it also raises PropertyChanged. No listeners
            // are attached yet, so nothing reacts.
            DropDownStyle = ComboBoxStyle.DropDownList;

            MaxDropDownItems = 8;

            // Stored unscaled; the popup multiplies it by the vertical DPI scale when it builds
            // the list.
            ItemHeight = 18;

            TextAlign = ContentAlignment.MiddleLeft;

            ImageAlign = ContentAlignment.MiddleLeft;

            AutoSize = false;

            Font = GlobalFonts.Font12;

            // ResizeRedraw repaints the whole control on every resize, and double buffering avoids
            // flicker while it does.
            DoubleBuffered = ResizeRedraw = true;

            SetStyle(ControlStyles.SupportsTransparentBackColor, true);

            SetStyle(ControlStyles.Opaque, false);

            Margin = Padding = Padding.Empty;

            // The transparent BackColor relies on the SupportsTransparentBackColor style set just
            // above; without it, setting a transparent BackColor is rejected.
            BackColor = ForeColor = Color.Transparent;

            // When the first item goes into an empty-text control, it is selected at once. For
            // example, adding "A" to an empty list makes SelectedItem "A" and Text "A".
            Items.ListChanged += (sender, args) =>
            {
                if (args.NewIndex == 0
                    && args.ListChangedType == ListChangedType.ItemAdded
                    && String.IsNullOrEmpty(Text))
                {
                    // Goes through SelectedIndex and then SelectedItem, so the selection events
                    // fire here too.
                    SelectedIndex = 0;
                }
            };

            // Covers items that were added while Text was already non-empty, so the control never
            // opens with items and nothing selected.
            Load += (sender, args) =>
            {
                if (SelectedIndex == -1 && Items.Count > 0)
                {
                    SelectedIndex = 0;
                }
            };
            
            // Resets the parent's cursor to its default when the pointer enters this control.
            MouseEnter += (o, eventArgs) =>
            {
                if (o is Control && (o as Control).Parent != null)
                {
                    (o as Control).Parent.ResetCursor();
                }
            };
            
            // Forwards mouse events from each child, such as the inner button, to this control's
            // own handlers. Code that subscribes to this control's mouse events therefore sees
            // clicks on its children too.
            ControlAdded += (sender, args) =>
            {
                if (sender is WUCComboBox<TItem>)
                {
                    var control = sender as WUCComboBox<TItem>;

                    // These calls go through the overrides below, so forwarded events are also
                    // dropped while Disabled.
                    args.Control.MouseEnter += (o, eventArgs) => control.OnMouseEnter(EventArgs.Empty);
                    args.Control.MouseLeave += (o, eventArgs) => control.OnMouseLeave(EventArgs.Empty);
                    args.Control.MouseDown += (o, eventArgs) =>
                    {
                        // The child's event coordinates are relative to the child. Recomputing the
                        // point from the cursor position turns them into this control's client
                        // coordinates.
                        var point = control.PointToClient(MousePosition);
                        control.OnMouseDown(new MouseEventArgs(eventArgs.Button, eventArgs.Clicks, point.X, point.Y,
                            eventArgs.Delta));
                    };
                    args.Control.MouseUp += (o, eventArgs) =>
                    {
                        var point = control.PointToClient(MousePosition);
                        control.OnMouseUp(new MouseEventArgs(eventArgs.Button, eventArgs.Clicks, point.X, point.Y,
                            eventArgs.Delta));
                    };
                }
            };
        }
        #endregion

        #region Properties
        /// <summary>
        /// Null until OnCreateControl runs; GetPreferredSize checks for that.
        /// </summary>
        protected WImageButtonRoundCorner BtnBackground { get; private set; }

        /// <summary>
        /// 用于显示的TItem-String转换函数，默认值为null，以Convert转换
        /// </summary>
        public Func<TItem, string> ToDisplayString { get; set; }

        /// <summary>
        /// Alignment of the item text inside the popup list.
        /// </summary>
        public ContentAlignment TextAlignDropDown
        {
            get { return _textAlignDropDown; }
            set
            {
                _textAlignDropDown = value;
                OnPropertyChanged(() => TextAlignDropDown);
            }
        }

        public Color NormalForeColorDropDown
        {
            get { return _normalForeColorDropDown; }
            set
            {
                _normalForeColorDropDown = value;
                OnPropertyChanged(() => NormalForeColorDropDown);
            }
        }

        public Color DownForeColorDropDown
        {
            get { return _downForeColorDropDown; }
            set
            {
                _downForeColorDropDown = value;
                OnPropertyChanged(() => DownForeColorDropDown);
            }
        }

        public Color HoverForeColorDropDown
        {
            get { return _hoverForeColorDropDown; }
            set
            {
                _hoverForeColorDropDown = value;
                OnPropertyChanged(() => HoverForeColorDropDown);
            }
        }

        public Color NormalBackColorDropDown
        {
            get { return _normalBackColorDropDown; }
            set
            {
                _normalBackColorDropDown = value;
                OnPropertyChanged(() => NormalBackColorDropDown);
            }
        }

        public Color DownBackColorDropDown
        {
            get { return _downBackColorDropDown; }
            set
            {
                _downBackColorDropDown = value;
                OnPropertyChanged(() => DownBackColorDropDown);
            }
        }

        public Color HoverBackColorDropDown
        {
            get { return _hoverBackColorDropDown; }
            set
            {
                _hoverBackColorDropDown = value;
                OnPropertyChanged(() => HoverBackColorDropDown);
            }
        }

        public Color NormalBorderColorDropDown
        {
            get { return _normalBorderColorDropDown; }
            set
            {
                _normalBorderColorDropDown = value;
                OnPropertyChanged(() => NormalBorderColorDropDown);
            }
        }

        public Color DownBorderColorDropDown
        {
            get { return _downBorderColorDropDown; }
            set
            {
                _downBorderColorDropDown = value;
                OnPropertyChanged(() => DownBorderColorDropDown);
            }
        }

        public Color HoverBorderColorDropDown
        {
            get { return _hoverBorderColorDropDown; }
            set
            {
                _hoverBorderColorDropDown = value;
                OnPropertyChanged(() => HoverBorderColorDropDown);
            }
        }

        /// <summary>
        /// Corner radius of the popup list, copied when the list is built.
        /// </summary>
        public ArcRadiusF CornerRadiusDropDown
        {
            get { return _cornerRadiusDropDown; }
            set
            {
                _cornerRadiusDropDown = value;
                OnPropertyChanged(() => CornerRadiusDropDown);
            }
        }

        /// <summary>
        /// Bound to the inner button and, for TextAlign, also to the text box, so a change here
        /// after creation reaches both.
        /// </summary>
        public ContentAlignment ImageAlign
        {
            get { return _imageAlign; }
            set
            {
                _imageAlign = value;
                OnPropertyChanged(() => ImageAlign);
            }
        }

        public ContentAlignment TextAlign
        {
            get { return _textAlign; }
            set
            {
                _textAlign = value;
                OnPropertyChanged(() => TextAlign);
            }
        }

        public Color NormalForeColor
        {
            get { return _normalForeColor; }
            set
            {
                _normalForeColor = value;
                OnPropertyChanged(() => NormalForeColor);
            }
        }

        public Color DownForeColor
        {
            get { return _downForeColor; }
            set
            {
                _downForeColor = value;
                OnPropertyChanged(() => DownForeColor);
            }
        }

        public Color HoverForeColor
        {
            get { return _hoverForeColor; }
            set
            {
                _hoverForeColor = value;
                OnPropertyChanged(() => HoverForeColor);
            }
        }

        public Color DisableForeColor
        {
            get { return _disableForeColor; }
            set
            {
                _disableForeColor = value;
                OnPropertyChanged(() => DisableForeColor);
            }
        }

        public Color NormalBackColor
        {
            get { return _normalBackColor; }
            set
            {
                _normalBackColor = value;
                OnPropertyChanged(() => NormalBackColor);
            }
        }

        public Color DownBackColor
        {
            get { return _downBackColor; }
            set
            {
                _downBackColor = value;
                OnPropertyChanged(() => DownBackColor);
            }
        }

        public Color HoverBackColor
        {
            get { return _hoverBackColor; }
            set
            {
                _hoverBackColor = value;
                OnPropertyChanged(() => HoverBackColor);
            }
        }

        public Color DisableBackColor
        {
            get { return _disableBackColor; }
            set
            {
                _disableBackColor = value;
                OnPropertyChanged(() => DisableBackColor);
            }
        }

        public Color NormalBorderColor
        {
            get { return _normalBorderColor; }
            set
            {
                _normalBorderColor = value;
                OnPropertyChanged(() => NormalBorderColor);
            }
        }

        public Color DownBorderColor
        {
            get { return _downBorderColor; }
            set
            {
                _downBorderColor = value;
                OnPropertyChanged(() => DownBorderColor);
            }
        }

        public Color HoverBorderColor
        {
            get { return _hoverBorderColor; }
            set
            {
                _hoverBorderColor = value;
                OnPropertyChanged(() => HoverBorderColor);
            }
        }

        public Color DisableBorderColor
        {
            get { return _disableBorderColor; }
            set
            {
                _disableBorderColor = value;
                OnPropertyChanged(() => DisableBorderColor);
            }
        }

        /// <summary>
        /// Corner radius of the inner button, which receives it through a binding.
        /// </summary>
        public ArcRadiusF CornerRadius
        {
            get { return _cornerRadius; }
            set
            {
                _cornerRadius = value;
                OnPropertyChanged(() => CornerRadius);
            }
        }

        public Image NormalImage
        {
            get { return _normalImage; }
            set
            {
                _normalImage = value;
                OnPropertyChanged(() => NormalImage);
            }
        }

        public Image DownImage
        {
            get { return _downImage; }
            set
            {
                _downImage = value;
                OnPropertyChanged(() => DownImage);
            }
        }

        public Image HoverImage
        {
            get { return _hoverImage; }
            set
            {
                _hoverImage = value;
                OnPropertyChanged(() => HoverImage);
            }
        }

        public Image DisableImage
        {
            get { return _disableImage; }
            set
            {
                _disableImage = value;
                OnPropertyChanged(() => DisableImage);
            }
        }

        /// <summary>
        /// Drawn at the right edge by the inner button's Paint handler, and drawn upside down while
        /// the popup is open. A null value draws no arrow.
        /// </summary>
        public Image ArrowImage
        {
            get { return _arrowImage; }
            set
            {
                _arrowImage = value;
                OnPropertyChanged(() => ArrowImage);
            }
        }

        /// <summary>
        /// Which edges of the inner button get a border.
        /// </summary>
        public AnchorStyles BorderSides
        {
            get { return _borderSides; }
            set
            {
                _borderSides = value;
                OnPropertyChanged(() => BorderSides);
            }
        }

        public Color BorderColor
        {
            get { return _borderColor; }
            set
            {
                _borderColor = value;
                OnPropertyChanged(() => BorderColor);
            }
        }

        /// <summary>
        /// DropDown shows the editable text box and DropDownList hides it; the text box's Visible
        /// binding turns this value into a bool.
        /// </summary>
        public ComboBoxStyle DropDownStyle
        {
            get { return _dropDownStyle; }
            set
            {
                if (value == ComboBoxStyle.Simple)
                {
                    // Only the two styles that use a popup are supported.
                    throw new NotSupportedException("ComboBoxStyle.Simple");
                }

                _dropDownStyle = value;

                OnPropertyChanged(() => DropDownStyle);
            }
        }

        /// <summary>
        /// Set only when the popup raises Opened or Closed. The equality check means repeated
        /// events neither repaint nor notify again.
        /// </summary>
        public bool DroppedDown
        {
            get { return _droppedDown; }
            protected set
            {
                if (_droppedDown != value)
                {
                    _droppedDown = value;

                    // Repaints so the arrow's orientation matches the new state.
                    Invalidate();

                    OnPropertyChanged(() => DroppedDown);
                }
            }
        }

        /// <summary>
        /// Disabling the control is done here, not through Enabled. The mouse overrides and WndProc
        /// read this flag.
        /// </summary>
        public bool Disabled
        {
            get { return _disabled; }
            set
            {
                _disabled = value;

                // Visual updates need a live handle, but the notifications below run in every
                // case.
                if (IsHandleCreated && !Disposing && !IsDisposed)
                {
                    if (value)
                    {
                        // Sends a mouse-up and a mouse-leave when disabling, so any pressed or
                        // hover look is cleared first. The mouse handlers then ignore input while
                        // Disabled.
                        var point = MousePosition;
                        OnMouseUp(new MouseEventArgs(MouseButtons, 1, point.X, point.Y, 0));
                        OnMouseLeave(new MouseEventArgs(MouseButtons, 1, point.X, point.Y, 0));
                    }
                    
                    // Leaves ForeColor untouched when no NormalForeColor was set. When disabled,
                    // DisableForeColor is used only if it has been set.
                    if (!NormalForeColor.IsEmpty)
                    {
                        ForeColor = Disabled && !DisableForeColor.IsEmpty ? DisableForeColor : NormalForeColor;
                    }

                    Refresh();
                }

                OnPropertyChanged(() => Disabled);

                // Raised after PropertyChanged, so the bound inner button already has the new
                // value when listeners run.
                DisabledChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public int ItemHeight { get; set; }

        /// <summary>
        /// Number of rows shown before the popup list needs a scroll bar; the popup then also gets
        /// 20 pixels of extra width for it.
        /// </summary>
        public int MaxDropDownItems { get; set; }

        /// <summary>
        /// When true, a single click only moves the selection and a double click is needed to close
        /// the popup; when false, a single click closes it.
        /// </summary>
        public bool CloseOnDoubleClick { get; set; }
        public BindingList<TItem> Items
        {
            // Synchronized locks on this instance, so two threads reading Items at the same time
            // cannot create two separate lists.
            [MethodImpl(MethodImplOptions.Synchronized)]
            get { return _itemsCollection ?? (_itemsCollection = new BindingList<TItem>()); }
        }

        public int SelectedIndex
        {
            // Computed from SelectedItem each time rather than stored. If the selected item is
            // removed from Items, the getter returns -1 without any change event.
            get { return Items.IndexOf(SelectedItem); }
            set
            {
                // An index that fails the Between check is ignored silently, leaving the selection
                // as it was.
                if (value.Between(-1, Items.Count))
                {
                    SelectedItem = Items[value];
                }
            }
        }

        public TItem SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                // The old item and its index are read before the field changes, so both events can
                // report old and new values.
                var oldValue = SelectedItem;
                var oldIndex = Items.IndexOf(oldValue);

                // No equality check: setting the same item again still rewrites Text, repaints and
                // raises both events.
                _selectedItem = value;

                // Rewrites Text from the new item, which the Text bindings then pass on to the
                // inner button and text box.
                SetText();

                Invalidate();

                SelectedItemChanged?.Invoke(this,
                    new SelectedItemChangedEventArgs<TItem>(oldValue, SelectedItem));
                SelectedIndexChanged?.Invoke(this,
                    new SelectedItemChangedEventArgs<int>(oldIndex, Items.IndexOf(SelectedItem)));
            }
        }

        #endregion

        #region Overrides
        /// <summary>
        /// 100 by 26 pixels unless the designer or the caller changes it.
        /// </summary>
        protected override Size DefaultSize
        {
            get { return new Size(100, 26); }
        }

        /// <summary>
        /// Hides the focus rectangle.
        /// </summary>
        protected override bool ShowFocusCues
        {
            get { return false; }
        }
        #endregion

        #region Events
        public event EventHandler DisabledChanged;

        public event EventHandler<SelectedItemChangedEventArgs<int>> SelectedIndexChanged;

        public event EventHandler<SelectedItemChangedEventArgs<TItem>> SelectedItemChanged;

        /// <summary>
        /// Raised with this control as sender when the inner text box finishes validating, for
        /// example after editing in DropDown mode.
        /// </summary>
        public event EventHandler TextBoxValidated;
        #endregion

        #region Override Methods

        protected override void Dispose(bool disposing)
        {
            if (disposing && _components != null)
            {
                // Disposes the tooltip through the container that owns it.
                _components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the inner controls when the control is first created, which is after the
        /// constructor and property setup. Properties set before this point are copied into the
        /// initializer below; later changes arrive through the bindings.
        /// </summary>
        protected override void OnCreateControl()
        {
            SuspendLayout();
            // The property copies in this initializer give the button correct values right away;
            // the bindings below only keep them in step afterwards.
            BtnBackground = new WImageButtonRoundCorner
            {
                Dock = DockStyle.Fill,
                Padding = DpiEx.GetScaledPadding(2, 0, 0, 0),
                TextImageRelation = TextImageRelation.ImageBeforeText,
                AutoEllipsis = false,
                Font = Font,
                ImageAlign = ImageAlign,
                TextAlign = TextAlign,
                NormalForeColor = NormalForeColor,
                DownForeColor = DownForeColor,
                HoverForeColor = HoverForeColor,
                DisableForeColor = DisableForeColor,
                NormalBackColor = NormalBackColor,
                DownBackColor = DownBackColor,
                HoverBackColor = HoverBackColor,
                DisableBackColor = DisableBackColor,
                NormalBorderColor = NormalBorderColor,
                DownBorderColor = DownBorderColor,
                HoverBorderColor = HoverBorderColor,
                DisableBorderColor = DisableBorderColor,
                CornerRadius = CornerRadius,
                BorderSides = BorderSides,
                BorderColor = BorderColor,
                NormalImage = NormalImage,
                DownImage = DownImage,
                HoverImage = HoverImage,
                DisableImage = DisableImage,
                Disabled = Disabled
            };
            // 双向数据绑定
            BtnBackground.AddDataBinding(control => control.ImageAlign, this, control => control.ImageAlign, false);
            // Each call binds the button property chosen by the first lambda to the property of
            // this control chosen by the second, with the same name. The bool is passed as the
            // formatting flag.
            BtnBackground.AddDataBinding(control => control.TextAlign, this, control => control.TextAlign, false);
            BtnBackground.AddDataBinding(control => control.NormalForeColor, this, control => control.NormalForeColor, false);
            BtnBackground.AddDataBinding(control => control.DownForeColor, this, control => control.DownForeColor, false);
            BtnBackground.AddDataBinding(control => control.HoverForeColor, this, control => control.HoverForeColor, false);
            BtnBackground.AddDataBinding(control => control.DisableForeColor, this, control => control.DisableForeColor, false);
            BtnBackground.AddDataBinding(control => control.NormalBackColor, this, control => control.NormalBackColor, false);
            BtnBackground.AddDataBinding(control => control.DownBackColor, this, control => control.DownBackColor, false);
            BtnBackground.AddDataBinding(control => control.HoverBackColor, this, control => control.HoverBackColor, false);
            BtnBackground.AddDataBinding(control => control.DisableBackColor, this, control => control.DisableBackColor, false);
            BtnBackground.AddDataBinding(control => control.NormalBorderColor, this, control => control.NormalBorderColor, false);
            BtnBackground.AddDataBinding(control => control.DownBorderColor, this, control => control.DownBorderColor, false);
            BtnBackground.AddDataBinding(control => control.HoverBorderColor, this, control => control.HoverBorderColor, false);
            BtnBackground.AddDataBinding(control => control.DisableBorderColor, this, control => control.DisableBorderColor, false);
            BtnBackground.AddDataBinding(control => control.CornerRadius, this, control => control.CornerRadius, false);
            BtnBackground.AddDataBinding(control => control.BorderSides, this, control => control.BorderSides, false);
            BtnBackground.AddDataBinding(control => control.BorderColor, this, control => control.BorderColor, false);
            // Images use OnPropertyChanged update mode, so a change made on the button side is
            // written back to this control at once.
            BtnBackground.AddDataBinding(control => control.NormalImage, this, control => control.NormalImage, true, DataSourceUpdateMode.OnPropertyChanged);
            BtnBackground.AddDataBinding(control => control.DownImage, this, control => control.DownImage, true, DataSourceUpdateMode.OnPropertyChanged);
            BtnBackground.AddDataBinding(control => control.HoverImage, this, control => control.HoverImage, true, DataSourceUpdateMode.OnPropertyChanged);
            BtnBackground.AddDataBinding(control => control.DisableImage, this, control => control.DisableImage, true, DataSourceUpdateMode.OnPropertyChanged);
            // 显示属性
            BtnBackground.AddDataBinding(control => control.Font, this, control => control.Font, true, DataSourceUpdateMode.OnPropertyChanged);
            // Keeps the button's disabled look in step with this control's Disabled flag.
            BtnBackground.AddDataBinding(control => control.Disabled, this, control => control.Disabled, false, DataSourceUpdateMode.OnPropertyChanged);

            // Must run after BtnBackground exists, because BindText binds the button's Text and
            // measures against its size.
            BindText();

            // Re-reads the Text binding when the button is resized, so the Format handler in
            // BindText cuts the text again for the new width.
            BtnBackground.SizeChanged += (sender, args) => BtnBackground.DataBindings["Text"]?.ReadValue();
            // Draws the arrow over the button after the button has painted itself.
            BtnBackground.Paint += (sender, args) =>
            {
                if (sender is Button)
                {
                    var control = sender as Button;
                    var bounds = control.ClientRectangle;
                    if (ArrowImage != null)
                    {
                        float dpiScaleX, dpiScaleY;
                        // Returns the horizontal and vertical DPI scale used to size the arrow
                        // image.
                        control.RefreshDpi(out dpiScaleX, out dpiScaleY);
                        var graphics = args.Graphics;
                        // The right margin equals the vertical gap above and below the arrow, so
                        // the arrow sits square in the right end of the button.
                        if (DroppedDown)
                        {
                            // The three points give the image's top-left, top-right and
                            // bottom-left corners, with the top edge placed at the lower y, which
                            // draws the image upside down. With a 100x26 button and a 10x6 arrow
                            // at scale 1 they are (80,16), (90,16) and (80,10).
                            graphics.DrawImage(ArrowImage,
                                new[]
                                {
                                    new PointF(bounds.Right - ArrowImage.Width * dpiScaleX
                                               - (bounds.Height - ArrowImage.Height * dpiScaleY) * 0.5f,
                                        (bounds.Height + ArrowImage.Height * dpiScaleY) * 0.5f),
                                    new PointF(
                                        bounds.Right - (bounds.Height - ArrowImage.Height * dpiScaleY) * 0.5f,
                                        (bounds.Height + ArrowImage.Height * dpiScaleY) * 0.5f),
                                    new PointF(
                                        bounds.Right - ArrowImage.Width * dpiScaleX
                                        - (bounds.Height - ArrowImage.Height * dpiScaleY) * 0.5f,
                                        (bounds.Height - ArrowImage.Height * dpiScaleY) * 0.5f)
                                });
                        }
                        else
                        {
                            // Same box drawn the right way up: for a 100x26 button and a 10x6
                            // arrow at scale 1, the margin is (26-6)/2 = 10 and the rectangle is x
                            // 80, y 10, 10x6.
                            graphics.DrawImage(ArrowImage,
                                new RectangleF(bounds.Right - ArrowImage.Width * dpiScaleX
                                               - (bounds.Height - ArrowImage.Height * dpiScaleY) * 0.5f,
                                    (bounds.Height - ArrowImage.Height * dpiScaleY) * 0.5f,
                                    ArrowImage.Width * dpiScaleX, ArrowImage.Height * dpiScaleY));
                        }
                    }
                }
            };

            // The text box starts a few scaled pixels in from the top-left and 36 pixels narrower
            // than the button, which leaves room for the arrow. Anchoring all four sides makes it
            // grow and shrink with the button.
            var textbox = new WImageTextBox
            {
                Bounds = new Rectangle(
                    (int) DpiEx.GetScaledValue(3.5f, DpiEx.ScaleXY.X),
                    (int) DpiEx.GetScaledValue(2.5f, DpiEx.ScaleXY.Y),
                    BtnBackground.Width - 36,
                    16),
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                BorderStyle = BorderStyle.None,
                ForeColor = NormalForeColor,
                BackColor = NormalBackColor,
                Font = Font
            };
            // Passes validation on to this control's own TextBoxValidated event, with this control
            // as the sender.
            textbox.Validated += (sender, args) => TextBoxValidated?.Invoke(this, args);
            textbox.EnabledChanged +=
                (sender, args) =>
                {
                    if (sender is TextBox)
                    {
                        var control = sender as TextBox;
                        // Hides the text box when it is disabled, and in DropDownList mode, as the
                        // Visible binding below also does.
                        control.Visible = control.Enabled && DropDownStyle == ComboBoxStyle.DropDown;
                    }
                };
            textbox.Enter += (sender, args) =>
            {
                // Focusing the text box closes an open popup, which the popup's Opened handler
                // stored in the button's Tag.
                if (DroppedDown)
                {
                    // 关闭下拉
                    var dropDown = BtnBackground.Tag as ToolStripDropDown;
                    dropDown?.Close();
                }
            };
            // 双向数据绑定
            textbox.AddDataBinding(control => control.Text, this, control => control.Text, true, DataSourceUpdateMode.OnPropertyChanged);
            // One-way binding: Format turns DropDownStyle into a bool, shown only when the style
            // is DropDown and the text box is enabled. Never keeps that bool from being written
            // back into DropDownStyle.
            textbox.AddDataBinding(control => control.Visible, this, control => control.DropDownStyle, false,
                DataSourceUpdateMode.Never).Format +=
                (sender, args) => args.Value = textbox.Enabled && (ComboBoxStyle) args.Value == ComboBoxStyle.DropDown;
            // 转换对齐枚举
            var textAlignBinding = textbox.AddDataBinding(control => control.TextAlign, this, control => control.TextAlign, false, DataSourceUpdateMode.OnPropertyChanged);
            // The text box only aligns horizontally, so the column of the ContentAlignment decides
            // the result. For example, BottomRight becomes Right.
            textAlignBinding.Format += (sender, args) =>
            {
                switch ((ContentAlignment)args.Value)
                {
                    case ContentAlignment.TopLeft:
                    case ContentAlignment.MiddleLeft:
                    case ContentAlignment.BottomLeft:
                        args.Value = HorizontalAlignment.Left;
                        break;
                    case ContentAlignment.TopCenter:
                    case ContentAlignment.MiddleCenter:
                    case ContentAlignment.BottomCenter:
                        args.Value = HorizontalAlignment.Center;
                        break;
                    case ContentAlignment.TopRight:
                    case ContentAlignment.MiddleRight:
                    case ContentAlignment.BottomRight:
                        args.Value = HorizontalAlignment.Right;
                        break;
                }
            };
            // Going back keeps only the column and always uses the middle row. For example,
            // TopLeft goes in as Left and comes back as MiddleLeft.
            textAlignBinding.Parse += (sender, args) =>
            {
                switch ((HorizontalAlignment) args.Value)
                {
                    case HorizontalAlignment.Left:
                        args.Value = ContentAlignment.MiddleLeft;
                        break;
                    case HorizontalAlignment.Right:
                        args.Value = ContentAlignment.MiddleRight;
                        break;
                    case HorizontalAlignment.Center:
                        args.Value = ContentAlignment.MiddleCenter;
                        break;
                }
            };
            
            // The text box has no state colours of its own, so these handlers copy the button's
            // hover, normal and pressed background colours onto it.
            BtnBackground.MouseEnter += (sender, args) => textbox.BackColor = HoverBackColor;
            BtnBackground.MouseLeave += (sender, args) => textbox.BackColor = NormalBackColor;
            BtnBackground.MouseDown += (sender, args) => textbox.BackColor = DownBackColor;
            BtnBackground.MouseUp += (sender, args) =>
            {
                // A release inside the button goes back to the hover colour, and a release outside
                // goes back to the normal colour.
                if (sender is Control && (sender as Control).ClientRectangle.Contains(args.Location))
                {
                    textbox.BackColor = HoverBackColor;
                }
                else
                {
                    textbox.BackColor = NormalBackColor;
                }
            };

            // Adding the text box to the button means its mouse events do not reach this control
            // through the ControlAdded handler, which is attached only to this control.
            BtnBackground.Controls.Add(textbox);

            // Adding the button raises ControlAdded, which forwards the button's mouse events to
            // this control.
            Controls.AddRange(new Control[] {BtnBackground});

            // Attached after the colour handlers, so the colour change runs before the popup opens
            // or closes.
            BtnBackground.MouseDown += (sender, args) => { BtnBackgroundOnMouseDown(sender, args); };
            ResumeLayout();
            base.OnCreateControl();
        }
        #endregion

        #region Methods

        /// <summary>
        /// Display text comes from ToDisplayString when it is set, and from Convert.ToString
        /// otherwise; a null item gives an empty string.
        /// </summary>
        protected virtual void SetText()
        {
            // Clearing Text first makes the next assignment count as a change even when the new
            // string equals the old one, so the Text bindings run again.
            Text = null;
            Text = ToDisplayString?.Invoke(SelectedItem) ?? Convert.ToString(SelectedItem);
        }

        /// <summary>
        /// Virtual so a subclass can change how the button shows Text; OnCreateControl calls it
        /// once the button exists.
        /// </summary>
        protected virtual void BindText()
        {
            // One-way binding: the button never writes its Text back, because it holds the
            // truncated string, not the real one.
            var binding = BtnBackground.AddDataBinding(control => control.Text, this, control => control.Text, true,
                DataSourceUpdateMode.Never);
            // 添加格式转换
            binding.Format += (sender, args) =>
                {
                    float scaleX, scaleY;
                    BtnBackground.RefreshDpi(out scaleX, out scaleY);
                    var toolTip = Convert.ToString(args.Value);
                    // The full text is handed to the tooltip later through BeginInvoke instead of
                    // being set inside the binding's Format callback. It needs a window handle,
                    // which exists by the time OnCreateControl runs.
                    BeginInvoke(new Action<string>(arg => { _toolTip.SetToolTip(BtnBackground, arg); }), toolTip);
                    // Available width is the button width minus the normal image plus 4 scaled
                    // pixels, minus the arrow plus 4 scaled pixels, minus another 4 scaled pixels.
                    // For example, a 100-pixel button with no image, a 10-pixel arrow and scale 1
                    // leaves 100 - 14 - 4 = 82 pixels before the text gets an ellipsis.
                    args.Value = toolTip.GetEllipsisText(BtnBackground.Font,
                        BtnBackground.ClientSize.Width -
                        (NormalImage == null ? 0 : NormalImage.Width + 4*scaleX) -
                        (ArrowImage == null ? 0 : ArrowImage.Width + 4*scaleX) - 4*scaleX,
                        StringExt.EllipsisFormat.End);
                };
        }

        /// <summary>
        /// Opens the popup when it is closed and closes it when it is open. A new list box and
        /// popup are built on each open, so any change to Items or to a colour shows up the next
        /// time the popup opens.
        /// </summary>
        protected virtual void BtnBackgroundOnMouseDown(object o, MouseEventArgs mouseEventArgs)
        {
            if (DroppedDown)
            {
                // 关闭下拉
                var openDropDown = ((Control) o).Tag as ToolStripDropDown;
                openDropDown?.Close();
                return;
            }
            // 显示下拉
            float dpiScaleX, dpiScaleY;
            (o as Control).RefreshDpi(out dpiScaleX, out dpiScaleY);
            // ItemHeight is scaled here because the list is built at display time, and the
            // DropDown colours are copied once because no bindings link the list to this control.
            var listBox = new WImageListBox
            {
                Dock = DockStyle.Fill,
                DrawMode = DrawMode.OwnerDrawFixed,
                ItemHeight = Convert.ToInt32(ItemHeight*dpiScaleY),
                TextAlign = TextAlignDropDown,
                NormalForeColor = NormalForeColorDropDown,
                DownForeColor = DownForeColorDropDown,
                HoverForeColor = HoverForeColorDropDown,
                NormalBackColor = NormalBackColorDropDown,
                DownBackColor = DownBackColorDropDown,
                HoverBackColor = HoverBackColorDropDown,
                NormalBorderColor = NormalBorderColorDropDown,
                DownBorderColor = DownBorderColorDropDown,
                HoverBorderColor = HoverBorderColorDropDown,
                CornerRadius = CornerRadiusDropDown,
                Font = Font,
                FormattingEnabled = true
            };
            // A snapshot of Items: changes made to Items while the popup is open do not show in
            // it.
            listBox.Items.AddRange(Items.OfType<object>().ToArray());
            using (var g = listBox.CreateGraphics())
            {
                // Measures the widest display string. DefaultIfEmpty gives Max one value to work
                // with, because Max throws on an empty sequence; with no items the width is 0 and
                // so is the height.
                var maxWidth = listBox.Items.OfType<TItem>()
                    .Select(obj => ToDisplayString?.Invoke(obj) ?? Convert.ToString(obj))
                    .DefaultIfEmpty(string.Empty)
                    .Max(s => Math.Ceiling(g.MeasureString(s, listBox.Font).Width));
                // Width is the larger of the button width minus 2 and the widest text plus 32
                // scaled pixels, plus 20 when a scroll bar is needed. For example, 12 items with
                // MaxDropDownItems 8, ItemHeight 18 at scale 1 and widest text 70 next to a
                // 100-pixel button give a width of max(98, 122) = 122 and a height of 8 x 18 =
                // 144.
                listBox.Size = new Size((int) Math.Max(BtnBackground.Width - 2,
                    maxWidth + 32*dpiScaleX + (listBox.Items.Count > MaxDropDownItems ? 20 : 0)),
                    Convert.ToInt32(Math.Min(listBox.Items.Count, MaxDropDownItems)*listBox.ItemHeight));
            }
            var dropDown = new WPopup(listBox)
            {
                Padding = new Padding(1),
                ShowingAnimation = PopupAnimations.TopToBottom | PopupAnimations.Slide,
                HidingAnimation = PopupAnimations.BottomToTop | PopupAnimations.Slide
            };
            // Colours the popup's host so its one-pixel padding shows the drop-down back colour
            // around the list.
            dropDown.Host.BackColor = NormalBackColorDropDown;
            // Preselects the current item. When the item is not in Items, for example typed text,
            // the list is given the item or Text to match instead.
            if (SelectedIndex != -1)
            {
                if (listBox.Items.Count >= SelectedIndex)
                {
                    listBox.SelectedIndex = SelectedIndex;
                }
            }
            else
            {
                listBox.SelectedItem = (object) SelectedItem ?? Text;
            }
            // 绑定事件
            listBox.Format += (sender, args) => args.Value = ToDisplayString?.Invoke((TItem) args.Value) ?? args.Value;
            // Every change of selection in the list, whether by keyboard or mouse, updates
            // SelectedItem at once, before the popup closes.
            listBox.SelectedIndexChanged += (sender, args) => SelectedItem = (TItem) ((WImageListBox) sender).SelectedItem;
            listBox.Click += (sender, args) =>
            {
                if (!CloseOnDoubleClick)
                {
                    dropDown.Close();
                }
            };
            listBox.DoubleClick += (sender, args) =>
            {
                if (CloseOnDoubleClick)
                {
                    dropDown.Close();
                }
            };
            // Opened and Closed keep DroppedDown and the button's Tag in step. Tag is what later
            // clicks and text-box focus use to find the popup and close it.
            dropDown.Opened += (sender, args) =>
            {
                DroppedDown = true;
                ((Control) o).Tag = sender;
            };
            dropDown.Closed += (sender, args) =>
            {
                DroppedDown = false;
                ((Control) o).Tag = null;
            };
            // A click on the button itself while the popup is open is not allowed to close the
            // popup here. The button's own MouseDown handler then closes it, instead of the popup
            // closing and being opened again at once.
            dropDown.Closing += (sender, args) =>
            {
                args.Cancel =
                    (args.CloseReason == ToolStripDropDownCloseReason.AppFocusChange
                     || args.CloseReason == ToolStripDropDownCloseReason.AppClicked
                     || args.CloseReason == ToolStripDropDownCloseReason.ItemClicked)
                    && BtnBackground.Parent.RectangleToScreen(BtnBackground.Bounds).Contains(MousePosition);
            };
            // Shown just below the button, with its top-left corner at the button's bottom-left.
            dropDown.Show(BtnBackground, 0, BtnBackground.Height);
        }

        public override Size GetPreferredSize(Size proposedSize)
        {
            // Before OnCreateControl has built the button there is nothing to measure, so the base
            // size is used.
            return BtnBackground == null ? base.GetPreferredSize(proposedSize) : BtnBackground.GetPreferredSize(proposedSize);
        }
        #endregion

        #region Processing Methods
        protected override void WndProc(ref Message m)
        {
            // The base handler runs first, so its result is what gets replaced below.
            base.WndProc(ref m);
            if (Disabled)
            {
                // Only the one message listed is changed, and only while Disabled; its result is
                // replaced with -1.
                switch (m.Msg)
                {
                    case 0x84:
                        m.Result = (IntPtr) (-1);
                        break;
                }
            }
        }

        /// <summary>
        /// These overrides drop clicks and mouse events while Disabled. Forwarded events from child
        /// controls go through them too, so they are dropped as well.
        /// </summary>
        protected override void OnClick(EventArgs e)
        {
            if (!Disabled)
            {
                base.OnClick(e);
            }
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            if (!Disabled) base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            if (!Disabled) base.OnMouseLeave(e);
        }

        protected override void OnMouseUp(MouseEventArgs mevent)
        {
            if (!Disabled) base.OnMouseUp(mevent);
        }

        protected override void OnMouseDown(MouseEventArgs mevent)
        {
            if (!Disabled) base.OnMouseDown(mevent);
        }

        protected override void OnMouseMove(MouseEventArgs mevent)
        {
            if (!Disabled)
                base.OnMouseMove(mevent);
        }
        #endregion

        #region Property-Changed
        /// <summary>
        /// Carries the old and new values for the selection events: TItem values for
        /// SelectedItemChanged and int indexes for SelectedIndexChanged.
        /// </summary>
        public class SelectedItemChangedEventArgs<T> : EventArgs
        {
            public SelectedItemChangedEventArgs(T oldValue, T newValue)
            {
                OldValue = oldValue;
                
                NewValue = newValue;
            }

            public T OldValue { get; private set; }

            public T NewValue { get; private set; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Reads the property name from a lambda such as () =&gt; TextAlign, so the setters pass no
        /// string literals that could go out of date when a property is renamed.
        /// </summary>
        protected void OnPropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            OnPropertyChanged(propertyExpression.ExtractPropertyName());
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // Copies the delegate to a local first, so a handler removed between the null check
            // and the call cannot cause a null reference.
            var changed = PropertyChanged;
            if (changed != null)
            {
                changed(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
