/*
 * Rich text box that resizes itself to fit its text. Text changes, font changes and a custom
 * Ctrl+V paste all end in measuring the text with StrFormat. Width is recalculated on each text
 * change. Height is recalculated only when the width reaches MaxSize, when the text ends in a
 * newline, or when the font changes. Both sizes stay between MinSize and MaxSize.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace Zenvitor.ScreenRecorder.Controls
{
  public class AutoSizeTextBox : RichTextBox
  {
    /// <summary>
    /// Used by both measurements; changes made through StrFormat affect every later measurement.
    /// </summary>
    private StringFormat strFormat = new StringFormat();
    private IContainer components;
    public StringFormat StrFormat
    {
      get
      {
        return this.strFormat;
      }
    }

    public Size MinSize { get; set; }

    public Size MaxSize { get; set; }

    public AutoSizeTextBox()
    {
      this.InitializeComponent();
      // The minimum is four font heights wide and one and a half high, so a font height of 16
      // gives 64 by 24.
      this.MinSize = new SizeF((float) (this.Font.Height * 4), (float) this.Font.Height * 1.5f).ToSize();
      this.MaxSize = Screen.PrimaryScreen.Bounds.Size;
      this.strFormat.FormatFlags |= StringFormatFlags.NoClip;
      this.strFormat.LineAlignment = StringAlignment.Near;
      this.TextChanged += new EventHandler(this.OnTextChanged);
      this.FontChanged += new EventHandler(this.OnFontChanged);
      this.KeyDown += new KeyEventHandler(this.OnKeyDown);
    }

    private void OnTextChanged(object sender, EventArgs e)
    {
      if (string.IsNullOrEmpty(this.Text))
      {
        this.Size = this.MinSize;
      }
      else
      {
        this.UpdateSizeWithText();
      }
    }

    private void OnFontChanged(object sender, EventArgs e)
    {
      this.MinSize = new SizeF((float) (this.Font.Height * 4), (float) this.Font.Height * 1.5f).ToSize();
      if (this.Text == "")
        this.Size = this.MinSize;
      else
      {
        this.UpdateHeight();
        this.UpdateTextLayout();
      }
    }

    private void OnKeyDown(object sender, KeyEventArgs e)
    {
      if (!e.Control || e.KeyCode != Keys.V)
        return;
      this.HandleCtrlV();
      e.Handled = true;
    }

    protected void HandleCtrlV()
    {
      IDataObject dataObject = Clipboard.GetDataObject();
      // With no string on the clipboard nothing is pasted, because OnKeyDown still marks the key
      // handled.
      if (!dataObject.GetDataPresent(DataFormats.StringFormat))
        return;
      string data = (string) Clipboard.GetData(DataFormats.StringFormat);
      if (string.IsNullOrEmpty(data))
        return;
      try
      {
        // The clipboard is replaced by the bare string before Paste, so only plain text is
        // inserted. Any failure is ignored, and the size is still updated.
        Clipboard.Clear();
        Clipboard.SetText(data);
        this.Paste();
        this.ScrollToCaret();
      }
      catch
      {
      }
      this.UpdateSizeWithText();
    }

    private void UpdateSizeWithText()
    {
      bool flag = false;
      using (Graphics graphics = this.CreateGraphics())
      {
        SizeF sizeF = graphics.MeasureString(this.Text, this.Font, this.MaxSize.Width, this.strFormat);
        // MinSize.Width is added as padding: a measured width of 100 with a MinSize width of 64
        // asks for 164, which is then clamped to the min and max.
        sizeF.Width = sizeF.Width + (float) this.MinSize.Width;
        Size size = sizeF.ToSize();
        if (size.Width < this.MinSize.Width)
          this.Width = this.MinSize.Width;
        else if (size.Width > this.MaxSize.Width)
        {
          this.Width = this.MaxSize.Width;
          flag = true;
        }
        else
          this.Width = size.Width;
        // Height is refit only when the width was capped or the text ends in a newline; otherwise
        // only the width changes.
        if (this.Text.EndsWith("\n"))
          flag = true;
      }
      if (!flag)
        return;
      this.UpdateHeight();
    }

    private void UpdateHeight()
    {
      int height = this.Height;
      using (Graphics graphics = this.CreateGraphics())
      {
        SizeF sizeF = graphics.MeasureString(this.Text, this.Font, this.Width, this.strFormat);
        Size size = sizeF.ToSize();
        height = size.Height + this.MinSize.Height;
      }
      // The height is at least one font height per line plus one more line, so font height 16 with
      // 3 lines gives 64.
      int num = this.Font.Height * (this.Lines.Length + 1);
      if (height < num)
        height = num;
      if (height < this.MinSize.Height)
        height = this.MinSize.Height;
      else if (height > this.MaxSize.Height)
        height = this.MaxSize.Height;
      if (height == this.Height)
        return;
      this.Height = height;
      this.UpdateTextLayout();
    }

    private void UpdateTextLayout()
    {
      // Selecting all and then clearing the selection refreshes the text layout, and the caret
      // returns to its earlier start position.
      this.SuspendLayout();
      int selectionStart = this.SelectionStart;
      this.SelectAll();
      this.DeselectAll();
      this.SelectionStart = selectionStart;
      this.ResumeLayout();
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
