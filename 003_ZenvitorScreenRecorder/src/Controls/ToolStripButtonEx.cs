/*
 * Tool strip button that shows a different image for its normal, hovered and pressed states by
 * overriding Image. The three images are plain stored fields.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace Zenvitor.ScreenRecorder.Controls
{
  public class ToolStripButtonEx : ToolStripButton
  {
    private Image normalImage;
    private Image hoverImage;
    private Image downImage;
    private IContainer components;

    public Image NormalImage
    {
      get
      {
        return this.normalImage;
      }
      set
      {
        this.normalImage = value;
      }
    }

    public Image HoverImage
    {
      get
      {
        return this.hoverImage;
      }
      set
      {
        this.hoverImage = value;
      }
    }

    public Image DownImage
    {
      get
      {
        return this.downImage;
      }
      set
      {
        this.downImage = value;
      }
    }

    public override Image Image
    {
      get
      {
        // Pressed takes priority over hover. A missing state image falls back to NormalImage, then
        // to the base image, so hovering with no HoverImage shows NormalImage.
        Image image = this.Pressed ? this.DownImage : (this.Selected ? this.HoverImage : this.NormalImage);
        if (image == null)
        {
          if (this.NormalImage == null)
            return base.Image;
          return this.NormalImage;
        }
        return image;
      }
      // Setting Image only stores the base image, which is shown only while NormalImage is null.
      set
      {
        base.Image = value;
      }
    }

    public ToolStripButtonEx()
    {
      this.InitializeComponent();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && this.components != null)
        this.components.Dispose();
      base.Dispose(disposing);
    }

    [DebuggerNonUserCode]
    private void InitializeComponent()
    {
      this.components = (IContainer) new System.ComponentModel.Container();
    }
  }
}
