/*
 * Tool strip that gives focus to its parent control when a left click activates it, and then lets
 * the base class handle the message.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;

namespace Zenvitor.ScreenRecorder.Controls
{
  public class ToolStripEx : ToolStrip
  {
    private const uint WM_MOUSEACTIVATE = 33;
    private const uint WM_LBUTTONDOWN = 513;
    private IContainer components;

    public ToolStripEx()
    {
      this.InitializeComponent();
    }

    protected override void WndProc(ref Message m)
    {
      if ((long) m.Msg == 33L)
      {
        // The high word of WM_MOUSEACTIVATE's LParam is the mouse message that caused the
        // activation.
        uint num = (uint) (int) m.LParam;
        if (num >> 16 == 513U)
          this.Parent.Focus();
      }
      base.WndProc(ref m);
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
