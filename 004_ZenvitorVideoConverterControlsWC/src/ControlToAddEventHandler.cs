namespace Zenvitor.VideoConverter.Controls.WControl
{
    /// <summary>
    /// Handler of WImageFlowLayoutPanel.ControlToAdd; setting Canceled keeps the control out.
    /// </summary>
    public delegate void ControlToAddEventHandler(object sender, ControlToAddEventArgs e);
}
