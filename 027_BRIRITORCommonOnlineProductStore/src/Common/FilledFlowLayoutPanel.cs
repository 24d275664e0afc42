/*
 * Stretches each child control across the panel's client area in the direction perpendicular to
 * the flow, minus that child's own margins. A child is sized once when it is added, and every
 * child is sized again whenever the client size changes, so the two overrides must compute the
 * same extent. Auto-sized children also get that extent as their minimum size, so their own size
 * calculation cannot shrink them below it.
 */
using System.Windows.Forms;

namespace BRIRITOR.Common.OnlineProductStore.Common
{
    /// <summary>
    /// The FilledFlowLayoutPanel is a layout container that lays out its controls automatically based on the
    /// <see cref="P:System.Windows.Forms.FlowLayoutPanel.FlowDirection" />. Each child control is stretched across the
    /// client area perpendicular to the flow direction, taking its Margin property values into account.
    /// </summary>
    /// <seealso cref="P:System.Windows.Forms.FlowLayoutPanel.FlowDirection" />
    public class FilledFlowLayoutPanel : FlowLayoutPanel
    {
        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            switch (FlowDirection)
            {
                default:
                    return;
                case FlowDirection.LeftToRight:
                case FlowDirection.RightToLeft:
                    // For a client height of 100 and margins of 3 top and 5 bottom, the child
                    // becomes 92 high. BoundsSpecified.Height applies only the height, so the zero
                    // x, y and width are ignored.
                    var height = ClientSize.Height - e.Control.Margin.Top - e.Control.Margin.Bottom;
                    e.Control.SetBounds(0, 0, 0, height, BoundsSpecified.Height);
                    if (!e.Control.AutoSize)
                        return;

                    e.Control.MinimumSize = new System.Drawing.Size(0, height);
                    return;
                case FlowDirection.TopDown:
                case FlowDirection.BottomUp:
                    var width = ClientSize.Width - e.Control.Margin.Left - e.Control.Margin.Right;
                    // Only the width is applied; the child's location and height stay unchanged.
                    e.Control.SetBounds(0, 0, width, 0, BoundsSpecified.Width);
                    if (!e.Control.AutoSize)
                        return;

                    e.Control.MinimumSize = new System.Drawing.Size(width, 0);
                    return;
            }
        }

        protected override void OnClientSizeChanged(System.EventArgs e)
        {
            base.OnClientSizeChanged(e);
            switch (FlowDirection)
            {
                default:
                    return;
                case FlowDirection.LeftToRight:
                case FlowDirection.RightToLeft:
                    // Uses the same formula as OnControlAdded, so that an added child and a
                    // resized panel give the same height.
                    foreach (Control control in Controls)
                    {
                        var height = ClientSize.Height - control.Margin.Top - control.Margin.Bottom;
                        control.SetBounds(0, 0, 0, height, BoundsSpecified.Height);
                        if (!control.AutoSize)
                            continue;

                        // MinimumSize is replaced on every resize, so it also shrinks when the
                        // panel gets smaller.
                        control.MinimumSize = new System.Drawing.Size(0, height);
                    }
                    break;
                case FlowDirection.TopDown:
                case FlowDirection.BottomUp:
                    foreach (Control control in Controls)
                    {
                        var width = ClientSize.Width - control.Margin.Left - control.Margin.Right;
                        control.SetBounds(0, 0, width, 0, BoundsSpecified.Width);
                        if (!control.AutoSize)
                            continue;

                        control.MinimumSize = new System.Drawing.Size(width, 0);
                    }
                    break;
            }
        }
    }
}
