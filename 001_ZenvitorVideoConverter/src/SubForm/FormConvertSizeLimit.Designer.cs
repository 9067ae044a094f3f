namespace Zenvitor.VideoConverter.SubForm
{
    partial class FormConvertSizeLimit
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private Controls.WControl.WImageTableLayoutPanel tablePanel;
        private Controls.WControl.WImagePanel panelUp;
        private Controls.WControl.WImageButton btClose;
        private Controls.WControl.WImagePanel panelDown;
        private Controls.WControl.WImageButtonRoundCorner btOK;
        private Controls.WControl.WImageButtonRoundCorner btCancel;
        private Controls.WControl.WImageTableLayoutPanel panelContent;
        private Controls.WControl.WImageRadioButton rbCustom;
        private Controls.WControl.WImageRadioButton rbAuto;
        private Controls.WControl.WImagePanel panelTextHost;
        private Controls.WControl.WImageTextBox textBoxLimit;
        private Controls.WControl.WImageLabel labelUnit;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormConvertSizeLimit));
            this.tablePanel = new Zenvitor.VideoConverter.Controls.WControl.WImageTableLayoutPanel();
            this.panelDown = new Zenvitor.VideoConverter.Controls.WControl.WImagePanel();
            this.btOK = new Zenvitor.VideoConverter.Controls.WControl.WImageButtonRoundCorner();
            this.btCancel = new Zenvitor.VideoConverter.Controls.WControl.WImageButtonRoundCorner();
            this.panelUp = new Zenvitor.VideoConverter.Controls.WControl.WImagePanel();
            this.btClose = new Zenvitor.VideoConverter.Controls.WControl.WImageButton();
            this.panelContent = new Zenvitor.VideoConverter.Controls.WControl.WImageTableLayoutPanel();
            this.labelUnit = new Zenvitor.VideoConverter.Controls.WControl.WImageLabel();
            this.panelTextHost = new Zenvitor.VideoConverter.Controls.WControl.WImagePanel();
            this.textBoxLimit = new Zenvitor.VideoConverter.Controls.WControl.WImageTextBox();
            this.rbCustom = new Zenvitor.VideoConverter.Controls.WControl.WImageRadioButton();
            this.rbAuto = new Zenvitor.VideoConverter.Controls.WControl.WImageRadioButton();
            this.tablePanel.SuspendLayout();
            this.panelDown.SuspendLayout();
            this.panelUp.SuspendLayout();
            this.panelContent.SuspendLayout();
            this.panelTextHost.SuspendLayout();
            this.SuspendLayout();
            // 
            // tablePanel
            // 
            this.tablePanel.BackBackColor = System.Drawing.Color.White;
            this.tablePanel.BackColor = System.Drawing.Color.Transparent;
            this.tablePanel.BorderColor = System.Drawing.Color.Empty;
            this.tablePanel.BorderSides = System.Windows.Forms.AnchorStyles.None;
            this.tablePanel.CellBorderPen = null;
            this.tablePanel.ColumnCount = 1;
            this.tablePanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tablePanel.Controls.Add(this.panelDown, 0, 2);
            this.tablePanel.Controls.Add(this.panelUp, 0, 0);
            this.tablePanel.Controls.Add(this.panelContent, 0, 1);
            this.tablePanel.CursorDefault = null;
            this.tablePanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tablePanel.ExStyleTransparent = false;
            this.tablePanel.Font = new System.Drawing.Font("Microsoft YaHei UI", 9F);
            this.tablePanel.ForeColor = System.Drawing.Color.Transparent;
            this.tablePanel.LeftImage = null;
            this.tablePanel.Location = new System.Drawing.Point(0, 0);
            this.tablePanel.Margin = new System.Windows.Forms.Padding(0);
            this.tablePanel.MiddleImage = null;
            this.tablePanel.Name = "tablePanel";
            this.tablePanel.RightImage = null;
            this.tablePanel.RowCount = 3;
            this.tablePanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 60F));
            this.tablePanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tablePanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 90F));
            this.tablePanel.Size = new System.Drawing.Size(800, 290);
            this.tablePanel.TabIndex = 0;
            // 
            // panelDown
            // 
            this.panelDown.BackBackColor = System.Drawing.Color.White;
            this.panelDown.BackColor = System.Drawing.Color.Transparent;
            this.panelDown.BackgroundDownImage = null;
            this.panelDown.BackgroundHoverImage = null;
            this.panelDown.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.panelDown.BackgroundNormalImage = null;
            this.panelDown.BorderColor = System.Drawing.Color.Empty;
            this.panelDown.BorderSides = System.Windows.Forms.AnchorStyles.None;
            this.tablePanel.SetColumnSpan(this.panelDown, 2);
            this.panelDown.Controls.Add(this.btOK);
            this.panelDown.Controls.Add(this.btCancel);
            this.panelDown.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelDown.Font = new System.Drawing.Font("Microsoft YaHei UI", 9F);
            this.panelDown.ForeColor = System.Drawing.Color.Transparent;
            this.panelDown.LeftImagePiece = null;
            this.panelDown.Location = new System.Drawing.Point(0, 200);
            this.panelDown.Margin = new System.Windows.Forms.Padding(0);
            this.panelDown.MiddleImagePiece = null;
            this.panelDown.Name = "panelDown";
            this.panelDown.RightImagePiece = null;
            this.panelDown.Size = new System.Drawing.Size(800, 90);
            this.panelDown.TabIndex = 2;
            // 
            // btOK
            // 
            this.btOK.AcceptReturn = true;
            this.btOK.AcceptSpace = true;
            this.btOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btOK.AutoEllipsis = true;
            this.btOK.BackColor = System.Drawing.Color.Transparent;
            this.btOK.BackgroundDisableImage = ((System.Drawing.Image)(resources.GetObject("btOK.BackgroundDisableImage")));
            this.btOK.BackgroundDownImage = ((System.Drawing.Image)(resources.GetObject("btOK.BackgroundDownImage")));
            this.btOK.BackgroundDownImagePiece = null;
            this.btOK.BackgroundHoverImage = ((System.Drawing.Image)(resources.GetObject("btOK.BackgroundHoverImage")));
            this.btOK.BackgroundHoverImagePiece = null;
            this.btOK.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btOK.BackgroundImage")));
            this.btOK.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btOK.BackgroundLine = null;
            this.btOK.BackgroundNormalImage = ((System.Drawing.Image)(resources.GetObject("btOK.BackgroundNormalImage")));
            this.btOK.BackgroundNormalImagePiece = null;
            this.btOK.BorderColor = System.Drawing.Color.Empty;
            this.btOK.BorderSides = System.Windows.Forms.AnchorStyles.None;
            this.btOK.CheckedBackColor = System.Drawing.Color.Transparent;
            this.btOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btOK.DisableBackColor = System.Drawing.Color.Empty;
            this.btOK.DisableBorderColor = System.Drawing.Color.Empty;
            this.btOK.Disabled = false;
            this.btOK.DisableForeColor = System.Drawing.Color.Empty;
            this.btOK.DisableImage = null;
            this.btOK.DownBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(23)))), ((int)(((byte)(134)))), ((int)(((byte)(191)))));
            this.btOK.DownBorderColor = System.Drawing.Color.Empty;
            this.btOK.DownForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(209)))), ((int)(((byte)(231)))), ((int)(((byte)(242)))));
            this.btOK.DownImage = null;
            this.btOK.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.btOK.FlatAppearance.BorderSize = 0;
            this.btOK.FlatAppearance.CheckedBackColor = System.Drawing.Color.Transparent;
            this.btOK.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.btOK.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.btOK.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btOK.Font = new System.Drawing.Font("Microsoft YaHei UI", 9F);
            this.btOK.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(205)))), ((int)(((byte)(207)))), ((int)(((byte)(210)))));
            this.btOK.HoverBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(28)))), ((int)(((byte)(163)))), ((int)(((byte)(233)))));
            this.btOK.HoverBorderColor = System.Drawing.Color.Empty;
            this.btOK.HoverForeColor = System.Drawing.Color.White;
            this.btOK.HoverImage = null;
            this.btOK.Location = new System.Drawing.Point(338, 0);
            this.btOK.Margin = new System.Windows.Forms.Padding(0);
            this.btOK.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.btOK.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.btOK.Name = "btOK";
            this.btOK.NormalBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(78)))), ((int)(((byte)(90)))), ((int)(((byte)(108)))));
            this.btOK.NormalBorderColor = System.Drawing.Color.Empty;
            this.btOK.NormalForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(205)))), ((int)(((byte)(207)))), ((int)(((byte)(210)))));
            this.btOK.NormalImage = null;
            this.btOK.Padding = new System.Windows.Forms.Padding(4);
            this.btOK.Size = new System.Drawing.Size(200, 64);
            this.btOK.TabIndex = 0;
            this.btOK.Text = "ok";
            this.btOK.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.btOK.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btOK.UseVisualStyleBackColor = false;
            // 
            // btCancel
            // 
            this.btCancel.AcceptReturn = true;
            this.btCancel.AcceptSpace = true;
            this.btCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btCancel.AutoEllipsis = true;
            this.btCancel.BackColor = System.Drawing.Color.Transparent;
            this.btCancel.BackgroundDisableImage = ((System.Drawing.Image)(resources.GetObject("btCancel.BackgroundDisableImage")));
            this.btCancel.BackgroundDownImage = ((System.Drawing.Image)(resources.GetObject("btCancel.BackgroundDownImage")));
            this.btCancel.BackgroundDownImagePiece = null;
            this.btCancel.BackgroundHoverImage = ((System.Drawing.Image)(resources.GetObject("btCancel.BackgroundHoverImage")));
            this.btCancel.BackgroundHoverImagePiece = null;
            this.btCancel.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btCancel.BackgroundImage")));
            this.btCancel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btCancel.BackgroundLine = null;
            this.btCancel.BackgroundNormalImage = ((System.Drawing.Image)(resources.GetObject("btCancel.BackgroundNormalImage")));
            this.btCancel.BackgroundNormalImagePiece = null;
            this.btCancel.BorderColor = System.Drawing.Color.Empty;
            this.btCancel.BorderSides = System.Windows.Forms.AnchorStyles.None;
            this.btCancel.CheckedBackColor = System.Drawing.Color.Transparent;
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.DisableBackColor = System.Drawing.Color.Empty;
            this.btCancel.DisableBorderColor = System.Drawing.Color.Empty;
            this.btCancel.Disabled = false;
            this.btCancel.DisableForeColor = System.Drawing.Color.Empty;
            this.btCancel.DisableImage = null;
            this.btCancel.DownBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(23)))), ((int)(((byte)(134)))), ((int)(((byte)(191)))));
            this.btCancel.DownBorderColor = System.Drawing.Color.Empty;
            this.btCancel.DownForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(209)))), ((int)(((byte)(231)))), ((int)(((byte)(242)))));
            this.btCancel.DownImage = null;
            this.btCancel.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.btCancel.FlatAppearance.BorderSize = 0;
            this.btCancel.FlatAppearance.CheckedBackColor = System.Drawing.Color.Transparent;
            this.btCancel.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.btCancel.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.btCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btCancel.Font = new System.Drawing.Font("Microsoft YaHei UI", 9F);
            this.btCancel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(205)))), ((int)(((byte)(207)))), ((int)(((byte)(210)))));
            this.btCancel.HoverBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(28)))), ((int)(((byte)(163)))), ((int)(((byte)(233)))));
            this.btCancel.HoverBorderColor = System.Drawing.Color.Empty;
            this.btCancel.HoverForeColor = System.Drawing.Color.White;
            this.btCancel.HoverImage = null;
            this.btCancel.Location = new System.Drawing.Point(566, 0);
            this.btCancel.Margin = new System.Windows.Forms.Padding(0);
            this.btCancel.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.btCancel.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.btCancel.Name = "btCancel";
            this.btCancel.NormalBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(89)))), ((int)(((byte)(94)))), ((int)(((byte)(100)))));
            this.btCancel.NormalBorderColor = System.Drawing.Color.Empty;
            this.btCancel.NormalForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(205)))), ((int)(((byte)(207)))), ((int)(((byte)(210)))));
            this.btCancel.NormalImage = null;
            this.btCancel.Padding = new System.Windows.Forms.Padding(4);
            this.btCancel.Size = new System.Drawing.Size(200, 64);
            this.btCancel.TabIndex = 1;
            this.btCancel.Text = "cancel";
            this.btCancel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.btCancel.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btCancel.UseVisualStyleBackColor = false;
            // 
            // panelUp
            // 
            this.panelUp.BackBackColor = System.Drawing.Color.White;
            this.panelUp.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(72)))), ((int)(((byte)(84)))), ((int)(((byte)(100)))));
            this.panelUp.BackgroundDownImage = null;
            this.panelUp.BackgroundHoverImage = null;
            this.panelUp.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.panelUp.BackgroundNormalImage = null;
            this.panelUp.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(85)))), ((int)(((byte)(99)))), ((int)(((byte)(118)))));
            this.panelUp.BorderSides = System.Windows.Forms.AnchorStyles.Bottom;
            this.panelUp.Controls.Add(this.btClose);
            this.panelUp.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelUp.Font = new System.Drawing.Font("Microsoft YaHei UI", 9F);
            this.panelUp.ForeColor = System.Drawing.Color.Transparent;
            this.panelUp.LeftImagePiece = null;
            this.panelUp.Location = new System.Drawing.Point(0, 0);
            this.panelUp.Margin = new System.Windows.Forms.Padding(0);
            this.panelUp.MiddleImagePiece = null;
            this.panelUp.Name = "panelUp";
            this.panelUp.RightImagePiece = null;
            this.panelUp.Size = new System.Drawing.Size(800, 60);
            this.panelUp.TabIndex = 0;
            this.panelUp.Paint += new System.Windows.Forms.PaintEventHandler(this.panelUp_Paint);
            // 
            // btClose
            // 
            this.btClose.AcceptReturn = true;
            this.btClose.AcceptSpace = true;
            this.btClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btClose.AutoEllipsis = true;
            this.btClose.BackColor = System.Drawing.Color.Transparent;
            this.btClose.BackgroundDisableImage = null;
            this.btClose.BackgroundDownImage = null;
            this.btClose.BackgroundDownImagePiece = null;
            this.btClose.BackgroundHoverImage = null;
            this.btClose.BackgroundHoverImagePiece = null;
            this.btClose.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btClose.BackgroundLine = null;
            this.btClose.BackgroundNormalImage = null;
            this.btClose.BackgroundNormalImagePiece = null;
            this.btClose.BorderColor = System.Drawing.Color.Empty;
            this.btClose.BorderSides = System.Windows.Forms.AnchorStyles.None;
            this.btClose.CheckedBackColor = System.Drawing.Color.Transparent;
            this.btClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btClose.Disabled = false;
            this.btClose.DisableForeColor = System.Drawing.Color.Empty;
            this.btClose.DisableImage = null;
            this.btClose.DownForeColor = System.Drawing.Color.Empty;
            this.btClose.DownImage = null;
            this.btClose.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.btClose.FlatAppearance.BorderSize = 0;
            this.btClose.FlatAppearance.CheckedBackColor = System.Drawing.Color.Transparent;
            this.btClose.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.btClose.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.btClose.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btClose.Font = new System.Drawing.Font("Microsoft YaHei UI", 9F);
            this.btClose.ForeColor = System.Drawing.Color.Transparent;
            this.btClose.HoverForeColor = System.Drawing.Color.Empty;
            this.btClose.HoverImage = null;
            this.btClose.Location = new System.Drawing.Point(736, 2);
            this.btClose.Margin = new System.Windows.Forms.Padding(0);
            this.btClose.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.btClose.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.btClose.Name = "btClose";
            this.btClose.NormalForeColor = System.Drawing.Color.Empty;
            this.btClose.NormalImage = null;
            this.btClose.Size = new System.Drawing.Size(56, 56);
            this.btClose.TabIndex = 0;
            this.btClose.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btClose.UseVisualStyleBackColor = false;
            // 
            // panelContent
            // 
            this.panelContent.BackBackColor = System.Drawing.Color.White;
            this.panelContent.BackColor = System.Drawing.Color.Transparent;
            this.panelContent.BorderColor = System.Drawing.Color.Empty;
            this.panelContent.BorderSides = System.Windows.Forms.AnchorStyles.None;
            this.panelContent.CellBorderPen = null;
            this.panelContent.ColumnCount = 3;
            this.panelContent.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.panelContent.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.panelContent.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.panelContent.Controls.Add(this.labelUnit, 2, 1);
            this.panelContent.Controls.Add(this.panelTextHost, 1, 1);
            this.panelContent.Controls.Add(this.rbCustom, 0, 1);
            this.panelContent.Controls.Add(this.rbAuto, 0, 0);
            this.panelContent.CursorDefault = null;
            this.panelContent.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelContent.ExStyleTransparent = false;
            this.panelContent.Font = new System.Drawing.Font("Microsoft YaHei UI", 9F);
            this.panelContent.ForeColor = System.Drawing.Color.Transparent;
            this.panelContent.LeftImage = null;
            this.panelContent.Location = new System.Drawing.Point(48, 60);
            this.panelContent.Margin = new System.Windows.Forms.Padding(48, 0, 32, 0);
            this.panelContent.MiddleImage = null;
            this.panelContent.Name = "panelContent";
            this.panelContent.RightImage = null;
            this.panelContent.RowCount = 2;
            this.panelContent.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.panelContent.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.panelContent.Size = new System.Drawing.Size(720, 140);
            this.panelContent.TabIndex = 1;
            // 
            // labelUnit
            // 
            this.labelUnit.AutoSize = true;
            this.labelUnit.BackColor = System.Drawing.Color.Transparent;
            this.labelUnit.BorderColor = System.Drawing.Color.Empty;
            this.labelUnit.BorderSides = System.Windows.Forms.AnchorStyles.None;
            this.labelUnit.CursorDefault = null;
            this.labelUnit.Disabled = false;
            this.labelUnit.DisableForeColor = System.Drawing.Color.Empty;
            this.labelUnit.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelUnit.DownForeColor = System.Drawing.Color.Empty;
            this.labelUnit.ExStyleTransparent = false;
            this.labelUnit.Font = new System.Drawing.Font("Microsoft YaHei UI", 9F);
            this.labelUnit.ForeColor = System.Drawing.SystemColors.WindowText;
            this.labelUnit.HoverForeColor = System.Drawing.Color.Empty;
            this.labelUnit.LeftImagePiece = null;
            this.labelUnit.Location = new System.Drawing.Point(561, 70);
            this.labelUnit.Margin = new System.Windows.Forms.Padding(0);
            this.labelUnit.MiddleImagePiece = null;
            this.labelUnit.Name = "labelUnit";
            this.labelUnit.NormalForeColor = System.Drawing.Color.Empty;
            this.labelUnit.RightImagePiece = null;
            this.labelUnit.Size = new System.Drawing.Size(159, 70);
            this.labelUnit.TabIndex = 3;
            this.labelUnit.Text = "MB (1~2MB)";
            this.labelUnit.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.labelUnit.UnderlinePen = null;
            // 
            // panelTextHost
            // 
            this.panelTextHost.BackBackColor = System.Drawing.Color.White;
            this.panelTextHost.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(246)))), ((int)(((byte)(247)))), ((int)(((byte)(247)))));
            this.panelTextHost.BackgroundDownImage = null;
            this.panelTextHost.BackgroundHoverImage = null;
            this.panelTextHost.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.panelTextHost.BackgroundNormalImage = null;
            this.panelTextHost.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(216)))), ((int)(((byte)(216)))), ((int)(((byte)(217)))));
            this.panelTextHost.BorderSides = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.panelTextHost.Controls.Add(this.textBoxLimit);
            this.panelTextHost.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelTextHost.Font = new System.Drawing.Font("Microsoft YaHei UI", 9F);
            this.panelTextHost.ForeColor = System.Drawing.Color.Transparent;
            this.panelTextHost.LeftImagePiece = null;
            this.panelTextHost.Location = new System.Drawing.Point(139, 76);
            this.panelTextHost.Margin = new System.Windows.Forms.Padding(6);
            this.panelTextHost.MiddleImagePiece = null;
            this.panelTextHost.Name = "panelTextHost";
            this.panelTextHost.Padding = new System.Windows.Forms.Padding(6, 8, 6, 6);
            this.panelTextHost.RightImagePiece = null;
            this.panelTextHost.Size = new System.Drawing.Size(416, 50);
            this.panelTextHost.TabIndex = 2;
            // 
            // textBoxLimit
            // 
            this.textBoxLimit.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(246)))), ((int)(((byte)(247)))), ((int)(((byte)(247)))));
            this.textBoxLimit.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBoxLimit.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxLimit.Font = new System.Drawing.Font("Microsoft YaHei UI", 9F);
            this.textBoxLimit.ForeColor = System.Drawing.SystemColors.WindowText;
            this.textBoxLimit.HideCaret = false;
            this.textBoxLimit.Location = new System.Drawing.Point(6, 8);
            this.textBoxLimit.Margin = new System.Windows.Forms.Padding(0);
            this.textBoxLimit.Name = "textBoxLimit";
            this.textBoxLimit.Size = new System.Drawing.Size(404, 36);
            this.textBoxLimit.TabIndex = 0;
            this.textBoxLimit.Text = "123";
            // 
            // rbCustom
            // 
            this.rbCustom.AcceptReturn = true;
            this.rbCustom.AcceptSpace = true;
            this.rbCustom.AutoSize = true;
            this.rbCustom.BackColor = System.Drawing.Color.Transparent;
            this.rbCustom.BackgroundDisableCheckedImage = null;
            this.rbCustom.BackgroundDisableImage = null;
            this.rbCustom.BackgroundDownImage = null;
            this.rbCustom.BackgroundHoverCheckedImage = null;
            this.rbCustom.BackgroundHoverImage = null;
            this.rbCustom.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.rbCustom.BackgroundNormalImage = null;
            this.rbCustom.BorderColor = System.Drawing.Color.Empty;
            this.rbCustom.BorderSides = System.Windows.Forms.AnchorStyles.None;
            this.rbCustom.CheckedColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(161)))), ((int)(((byte)(224)))));
            this.rbCustom.CheckedForeColor = System.Drawing.Color.Empty;
            this.rbCustom.DisableBackColor = System.Drawing.Color.Empty;
            this.rbCustom.DisableCheckedBackColor = System.Drawing.Color.Empty;
            this.rbCustom.DisableCheckedForeColor = System.Drawing.Color.Empty;
            this.rbCustom.Disabled = false;
            this.rbCustom.DisableForeColor = System.Drawing.Color.Empty;
            this.rbCustom.DisableImage = null;
            this.rbCustom.DisableImageChecked = null;
            this.rbCustom.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rbCustom.DownBackColor = System.Drawing.Color.Empty;
            this.rbCustom.DownForeColor = System.Drawing.Color.Empty;
            this.rbCustom.DownImage = null;
            this.rbCustom.DownImageChecked = null;
            this.rbCustom.Font = new System.Drawing.Font("Microsoft YaHei UI", 9F);
            this.rbCustom.ForeColor = System.Drawing.SystemColors.ControlText;
            this.rbCustom.HoverBackColor = System.Drawing.Color.Empty;
            this.rbCustom.HoverCheckedBackColor = System.Drawing.Color.Empty;
            this.rbCustom.HoverForeColor = System.Drawing.Color.Empty;
            this.rbCustom.HoverImage = null;
            this.rbCustom.HoverImageChecked = null;
            this.rbCustom.Location = new System.Drawing.Point(0, 70);
            this.rbCustom.Margin = new System.Windows.Forms.Padding(0);
            this.rbCustom.Name = "rbCustom";
            this.rbCustom.NormalBackColor = System.Drawing.Color.Empty;
            this.rbCustom.NormalForeColor = System.Drawing.Color.Empty;
            this.rbCustom.NormalImage = null;
            this.rbCustom.NormalImageChecked = null;
            this.rbCustom.PressOffset = false;
            this.rbCustom.RadioButtonBackColor = System.Drawing.SystemColors.ControlLightLight;
            this.rbCustom.RadioButtonColor = System.Drawing.SystemColors.ControlDarkDark;
            this.rbCustom.Size = new System.Drawing.Size(133, 70);
            this.rbCustom.TabIndex = 1;
            this.rbCustom.Text = "custom";
            this.rbCustom.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.rbCustom.TextImageSpace = 2;
            this.rbCustom.UseVisualStyleBackColor = false;
            // 
            // rbAuto
            // 
            this.rbAuto.AcceptReturn = true;
            this.rbAuto.AcceptSpace = true;
            this.rbAuto.AutoSize = true;
            this.rbAuto.BackColor = System.Drawing.Color.Transparent;
            this.rbAuto.BackgroundDisableCheckedImage = null;
            this.rbAuto.BackgroundDisableImage = null;
            this.rbAuto.BackgroundDownImage = null;
            this.rbAuto.BackgroundHoverCheckedImage = null;
            this.rbAuto.BackgroundHoverImage = null;
            this.rbAuto.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.rbAuto.BackgroundNormalImage = null;
            this.rbAuto.BorderColor = System.Drawing.Color.Empty;
            this.rbAuto.BorderSides = System.Windows.Forms.AnchorStyles.None;
            this.rbAuto.Checked = true;
            this.rbAuto.CheckedColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(161)))), ((int)(((byte)(224)))));
            this.rbAuto.CheckedForeColor = System.Drawing.Color.Empty;
            this.panelContent.SetColumnSpan(this.rbAuto, 3);
            this.rbAuto.DisableBackColor = System.Drawing.Color.Empty;
            this.rbAuto.DisableCheckedBackColor = System.Drawing.Color.Empty;
            this.rbAuto.DisableCheckedForeColor = System.Drawing.Color.Empty;
            this.rbAuto.Disabled = false;
            this.rbAuto.DisableForeColor = System.Drawing.Color.Empty;
            this.rbAuto.DisableImage = null;
            this.rbAuto.DisableImageChecked = null;
            this.rbAuto.Dock = System.Windows.Forms.DockStyle.Left;
            this.rbAuto.DownBackColor = System.Drawing.Color.Empty;
            this.rbAuto.DownForeColor = System.Drawing.Color.Empty;
            this.rbAuto.DownImage = null;
            this.rbAuto.DownImageChecked = null;
            this.rbAuto.Font = new System.Drawing.Font("Microsoft YaHei UI", 9F);
            this.rbAuto.ForeColor = System.Drawing.SystemColors.ControlText;
            this.rbAuto.HoverBackColor = System.Drawing.Color.Empty;
            this.rbAuto.HoverCheckedBackColor = System.Drawing.Color.Empty;
            this.rbAuto.HoverForeColor = System.Drawing.Color.Empty;
            this.rbAuto.HoverImage = null;
            this.rbAuto.HoverImageChecked = null;
            this.rbAuto.Location = new System.Drawing.Point(0, 20);
            this.rbAuto.Margin = new System.Windows.Forms.Padding(0, 20, 0, 0);
            this.rbAuto.Name = "rbAuto";
            this.rbAuto.NormalBackColor = System.Drawing.Color.Empty;
            this.rbAuto.NormalForeColor = System.Drawing.Color.Empty;
            this.rbAuto.NormalImage = null;
            this.rbAuto.NormalImageChecked = null;
            this.rbAuto.PressOffset = false;
            this.rbAuto.RadioButtonBackColor = System.Drawing.SystemColors.ControlLightLight;
            this.rbAuto.RadioButtonColor = System.Drawing.SystemColors.ControlDarkDark;
            this.rbAuto.Size = new System.Drawing.Size(101, 50);
            this.rbAuto.TabIndex = 0;
            this.rbAuto.TabStop = true;
            this.rbAuto.Text = "auto";
            this.rbAuto.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.rbAuto.TextImageSpace = 2;
            this.rbAuto.UseVisualStyleBackColor = false;
            // 
            // FormConvertSizeLimit
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(192F, 192F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.White;
            this.CancelButton = this.btClose;
            this.ClientSize = new System.Drawing.Size(800, 290);
            this.Controls.Add(this.tablePanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "FormConvertSizeLimit";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "FormConvertSizeLimit";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormConvertSizeLimit_FormClosed);
            this.Load += new System.EventHandler(this.FormConvertSizeLimit_Load);
            this.Shown += new System.EventHandler(this.FormConvertSizeLimit_Shown);
            this.tablePanel.ResumeLayout(false);
            this.panelDown.ResumeLayout(false);
            this.panelUp.ResumeLayout(false);
            this.panelContent.ResumeLayout(false);
            this.panelContent.PerformLayout();
            this.panelTextHost.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
