/*
 * Shows sample data in the custom WDragListView, a plain ListView and a UCDropDownButton. The
 * constructor fills both lists with entries tied to imageList1 by index and removes a drag-list
 * entry whenever that control raises DeleteOneImageEvent. The button overwrites the first entry's
 * text with a long string, and the Load handler assigns the drop-down button's images and text.
 */
using Zenvitor.VideoConverter.SubForm;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Zenvitor.VideoConverter.Theme;
using Zenvitor.VideoConverter.Resources;
using Zenvitor.VideoConverter.Properties;
using Zenvitor.VideoConverter.Component;
using Zenvitor.VideoConverter.Controls.WControl;

namespace Zenvitor.VideoConverter
{
    public class Form1 : Form
    {
        /// <summary>
        /// Owns the image list and context menu created with it; disposed in Dispose.
        /// </summary>
        private IContainer components;
        private WDragListView wDragListView1;
        private WHScrollbar whScrollbar1;
        private ImageList imageList1;
        private Button button1;
        private ListView listView1;
        private UCDropDownButton ucDropDownButton1;
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem toolStripMenuItem2;

        public Form1()
        {
            InitializeComponent();
            // The handler removes the item the control passes as sender.
            wDragListView1.DeleteOneImageEvent += deleteimage;
            // Twenty entries cycle the texts 1 to 8, each text n using image index n - 1 of the
            // eight images keyed in InitializeComponent.
            this.wDragListView1.Items.Add("1",0);
            this.wDragListView1.Items.Add("2", 1);
            this.wDragListView1.Items.Add("3", 2);
            this.wDragListView1.Items.Add("4", 3);
            this.wDragListView1.Items.Add("5", 4);
            this.wDragListView1.Items.Add("6", 5);
            this.wDragListView1.Items.Add("7", 6);
            this.wDragListView1.Items.Add("8", 7);
            this.wDragListView1.Items.Add("1", 0);
            this.wDragListView1.Items.Add("2", 1);
            this.wDragListView1.Items.Add("3", 2);
            this.wDragListView1.Items.Add("4", 3);
            this.wDragListView1.Items.Add("5", 4);
            this.wDragListView1.Items.Add("6", 5);
            this.wDragListView1.Items.Add("7", 6);
            this.wDragListView1.Items.Add("8", 7);
            this.wDragListView1.Items.Add("1", 0);
            this.wDragListView1.Items.Add("2", 1);
            this.wDragListView1.Items.Add("3", 2);
            this.wDragListView1.Items.Add("4", 3);

            // Nine entries repeat texts 6, 7 and 8 with image indexes 5, 6 and 7.
            this.listView1.Items.Add("6", 5);
            this.listView1.Items.Add("7", 6);
            this.listView1.Items.Add("8", 7);
            this.listView1.Items.Add("6", 5);
            this.listView1.Items.Add("7", 6);
            this.listView1.Items.Add("8", 7);
            this.listView1.Items.Add("6", 5);
            this.listView1.Items.Add("7", 6);
            this.listView1.Items.Add("8", 7);
        }
        private void deleteimage(ListViewItem sender, EventArgs e)
        {
            wDragListView1.Items.Remove(sender);
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // Items[0] throws ArgumentOutOfRangeException once every drag-list entry has been
            // deleted.
            wDragListView1.Items[0].Text = "你哈哈哈哈哈哈哈哈哈哈哈哈哈哈哈哈哈哈哈哈哈哈哈哈哈哈哈哈哈哈哈哈哈哈哈哈哈哈哈哈哈哈哈哈哈哈";
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            // Load runs after InitializeComponent, so these images replace the nulls the designer
            // code assigned.
            ucDropDownButton1.NormalImage = Images.recording_start;

            ucDropDownButton1.HoverImage = Images.recording_start_hover;

            ucDropDownButton1.DownImage = Images.recording_pause;

            // Replaces the designer-set text.
            ucDropDownButton1.Text = "啊傻空的机会";
        }

        protected override void Dispose(bool disposing)
        {
            // Only the components container is disposed here; child controls are disposed by
            // base.Dispose.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and configures the controls; the form autoscales by DPI from a 192 DPI design,
        /// and the drag list is owner-drawn with drag-and-drop reordering enabled.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Form1));
            this.imageList1 = new ImageList(this.components);
            this.wDragListView1 = new WDragListView();
            this.whScrollbar1 = new WHScrollbar();
            this.button1 = new Button();
            this.listView1 = new ListView();
            this.ucDropDownButton1 = new UCDropDownButton();
            this.contextMenuStrip1 = new ContextMenuStrip(this.components);
            this.toolStripMenuItem2 = new ToolStripMenuItem();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = (ImageListStreamer)resources.GetObject("imageList1.ImageStream");
            this.imageList1.TransparentColor = Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "Chrysanthemum.jpg");
            this.imageList1.Images.SetKeyName(1, "Desert.jpg");
            this.imageList1.Images.SetKeyName(2, "Hydrangeas.jpg");
            this.imageList1.Images.SetKeyName(3, "Jellyfish.jpg");
            this.imageList1.Images.SetKeyName(4, "Koala.jpg");
            this.imageList1.Images.SetKeyName(5, "Lighthouse.jpg");
            this.imageList1.Images.SetKeyName(6, "Penguins.jpg");
            this.imageList1.Images.SetKeyName(7, "Tulips.jpg");
            // 
            // wDragListView1
            // 
            this.wDragListView1.AllowDrop = true;
            this.wDragListView1.AllowReorder = true;
            this.wDragListView1.BackColor = Color.FromArgb(48, 56, 66);
            this.wDragListView1.Dock = DockStyle.Top;
            this.wDragListView1.Font = new Font("Microsoft YaHei UI", 182.8239F, FontStyle.Regular, GraphicsUnit.Pixel);
            this.wDragListView1.LineColor = Color.Red;
            this.wDragListView1.Location = new Point(0, 0);
            this.wDragListView1.Margin = new Padding(6);
            this.wDragListView1.MinimumSize = new Size(238, 186);
            this.wDragListView1.MultiSelect = false;
            this.wDragListView1.Name = "wDragListView1";
            this.wDragListView1.OwnerDraw = true;
            this.wDragListView1.Size = new Size(1918, 276);
            this.wDragListView1.SmallImageList = this.imageList1;
            this.wDragListView1.TabIndex = 0;
            this.wDragListView1.UseCompatibleStateImageBehavior = false;
            this.wDragListView1.View = View.List;
            // 
            // whScrollbar1
            // 
            this.whScrollbar1.BackColor = Color.FromArgb(48, 56, 66);
            this.whScrollbar1.BorderColor = Color.FromArgb(69, 76, 85);
            this.whScrollbar1.ChannelColor = Color.FromArgb(78, 90, 108);
            this.whScrollbar1.Dock = DockStyle.Bottom;
            this.whScrollbar1.LargeChange = 10;
            this.whScrollbar1.Location = new Point(0, 159);
            this.whScrollbar1.Maximum = 100;
            this.whScrollbar1.Minimum = 0;
            this.whScrollbar1.MinimumSize = new Size(200, 8);
            this.whScrollbar1.Name = "whScrollbar1";
            this.whScrollbar1.Size = new Size(1279, 12);
            this.whScrollbar1.SmallChange = 1;
            this.whScrollbar1.TabIndex = 1;
            this.whScrollbar1.Thumb_width = 7;
            this.whScrollbar1.Value = 0;
            this.whScrollbar1.Visible = false;
            // 
            // button1
            // 
            this.button1.Location = new Point(872, 290);
            this.button1.Margin = new Padding(6);
            this.button1.Name = "button1";
            this.button1.Size = new Size(150, 46);
            this.button1.TabIndex = 3;
            this.button1.Text = "button1";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new EventHandler(this.button1_Click);
            // 
            // listView1
            // 
            this.listView1.Location = new Point(84, 442);
            this.listView1.Margin = new Padding(6);
            this.listView1.Name = "listView1";
            this.listView1.Size = new Size(1750, 338);
            this.listView1.SmallImageList = this.imageList1;
            this.listView1.TabIndex = 4;
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = View.List;
            // 
            // ucDropDownButton1
            // 
            this.ucDropDownButton1.AutoSize = true;
            this.ucDropDownButton1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.ucDropDownButton1.BackColor = Color.Transparent;
            this.ucDropDownButton1.BorderStyle = BorderStyle.FixedSingle;
            this.ucDropDownButton1.ContextMenuStrip = this.contextMenuStrip1;
            this.ucDropDownButton1.DisableImage = null;
            this.ucDropDownButton1.DownBackColor = Color.Empty;
            this.ucDropDownButton1.DownForeColor = Color.Empty;
            this.ucDropDownButton1.DownImage = null;
            this.ucDropDownButton1.DropDownButtonImage = null;
            this.ucDropDownButton1.DropDownMenu = null;
            this.ucDropDownButton1.Font = new Font("Microsoft YaHei UI", 9F);
            this.ucDropDownButton1.HoverBackColor = Color.Empty;
            this.ucDropDownButton1.HoverForeColor = Color.Empty;
            this.ucDropDownButton1.HoverImage = null;
            this.ucDropDownButton1.Location = new Point(687, 812);
            this.ucDropDownButton1.Margin = new Padding(0);
            this.ucDropDownButton1.Name = "ucDropDownButton1";
            this.ucDropDownButton1.NormalBackColor = Color.Empty;
            this.ucDropDownButton1.NormalForeColor = Color.Empty;
            this.ucDropDownButton1.NormalImage = null;
            this.ucDropDownButton1.SeparatorLineColor = SystemColors.Control;
            this.ucDropDownButton1.Size = new Size(318, 43);
            this.ucDropDownButton1.SplitMode = false;
            this.ucDropDownButton1.TabIndex = 5;
            this.ucDropDownButton1.Text = "1234345123213213qwe";
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.ImageScalingSize = new Size(32, 32);
            this.contextMenuStrip1.Items.AddRange(new ToolStripItem[] { this.toolStripMenuItem2 });
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new Size(184, 42);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new Size(183, 38);
            this.toolStripMenuItem2.Text = "23123";
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new SizeF(192F, 192F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.ClientSize = new Size(1918, 976);
            this.Controls.Add(this.ucDropDownButton1);
            this.Controls.Add(this.listView1);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.wDragListView1);
            this.Margin = new Padding(6);
            this.MinimumSize = new Size(566, 507);
            this.Name = "Form1";
            this.Text = "Form1";
            this.Load += new EventHandler(this.Form1_Load);
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
