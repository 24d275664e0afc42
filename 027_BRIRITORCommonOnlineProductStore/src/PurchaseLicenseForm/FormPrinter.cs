using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace BRIRITOR.Common.OnlineProductStore.PurchaseLicenseForm {
    /// <summary>
    /// A <see cref="System.Drawing.Printing.PrintDocument"/> which handles printing a <see cref="Control"/> with a size larger than printer paper size.
    /// Supports multi page printing.
    /// </summary>
    public class FormPrinter : PrintDocument {
        /// <summary>
        /// <see cref="PrinterBase"/> look-up table, used to override the way <see cref="Control"/> gets printed onto <see cref="Graphics"/>.
        /// </summary>
        private Dictionary<Type, PrinterBase> _printerLut = new Dictionary<Type, PrinterBase>();

        /// <summary>
        /// Root <see cref="Control"/> to be printed.
        /// </summary>
        public Control RootControl { get; set; }
        /// <summary>
        /// Page margins.
        /// </summary>
        public Margins PageMargins { get; set; }
        /// <summary>
        /// Defines whether printer should compute positions of all controls when performing bound computation.
        /// </summary>
        public bool IgnoreRootBound { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public FormPrinter() {
            _printerLut.Add(typeof(Label), new PrinterLabel());
            _printerLut.Add(typeof(TableLayoutPanel), new PrinterTableLayoutPanel());
        }

        /// <summary>
        /// Overrides the way the page margin gets computed.
        /// </summary>
        protected override void OnQueryPageSettings(QueryPageSettingsEventArgs e) {
            // The base handler runs first, so PageMargins, when set, overrides whatever it chose.
            base.OnQueryPageSettings(e);
            // Override page margins with the value set in FormPrinter instance.
            if (PageMargins != null) { e.PageSettings.Margins = PageMargins; }
        }

        /// <summary>
        /// Paging state persists across OnPrintPage calls. OnBeginPrint resets it so the same
        /// document can be printed again.
        /// </summary>
        private int _printX;
        private int _printY;
        private BoundingBox _boundingBox;
        protected override void OnBeginPrint(PrintEventArgs e) {
            base.OnBeginPrint(e);
            // Reset printed area.
            _printX = 0;
            _printY = 0;

            if (IgnoreRootBound) {
                // Compute bounding box by calculating bound of all child controls of RootControl.
                _boundingBox = new BoundingBox();
                // RootControl must be set. Child bounds are in RootControl's client coordinates.
                // With no children the box stays empty and a single page prints.
                foreach (Control ctrl in RootControl.Controls) {
                    _boundingBox.Inflate(ctrl.Bounds);
                }
            } else {
                // Set bounding box as RootControl bound.
                _boundingBox = new BoundingBox(RootControl.Bounds);
                // Keeps the size but starts paging at the origin, so _printX and _printY count
                // from 0,0.
                _boundingBox.Location = Point.Empty;
            }
        }

        /// <summary>
        /// Overrides various ways controls are printed.
        /// </summary>
        protected override void OnPrintPage(PrintPageEventArgs e) {
            base.OnPrintPage(e);

            // Initial variables.
            Graphics g = e.Graphics;
            // This is the part of the control layout shown on this page, in control coordinates.
            // It is one margin-sized tile, offset by the pages already printed.
            Rectangle printableArea = new Rectangle(_boundingBox.X1 + _printX, _boundingBox.Y1 + _printY, e.MarginBounds.Width, e.MarginBounds.Height);

            // Save states and make changes for printing.
            GraphicsState origState = g.Save();

            // Begin offsetting draw position of all controls, hence called "OffsetX"/"OffsetY".
            // Because MarginBounds left value may change/be greater than zero. 
            g.TranslateTransform((float)e.MarginBounds.Left - printableArea.Left, (float)e.MarginBounds.Top - printableArea.Top);
            // Set clip to page margin, exclude unprintable area.
            Region origClip = g.Clip;
            Region printClip = new Region(printableArea);
            // The region is applied after TranslateTransform, so it is read in control
            // coordinates, the same space as printableArea.
            g.Clip = printClip;

            if (IgnoreRootBound) {
                foreach (Control ctrl in RootControl.Controls) {
                    // Print each children, ignore the bound of RootControl.
                    InternalPrint(g, ctrl, printableArea);
                }
            } else {
                // Print RootControl.
                InternalPrint(g, RootControl, printableArea);
            }

            // Restore states.
            g.Clip = origClip;
            // Clip and transform are restored in reverse order of setup, leaving the Graphics as
            // it was for the next page.
            printClip.Dispose();
            g.Restore(origState);

            // Determine whether there are more pages to print.
            if (e.HasMorePages = _printX + e.MarginBounds.Width < _boundingBox.Width) {
                // Pages go across first, then down. Example: box width 1500, margin width 600
                // gives X at 0, 600 and 1200, then _printY advances and X resets. When both tests
                // fail, HasMorePages stays false and the job ends.
                _printX += e.MarginBounds.Width;
            } else if (e.HasMorePages = _printY + e.MarginBounds.Height < _boundingBox.Height) {
                _printY += e.MarginBounds.Height;
                _printX = 0;
            }
        }

        /// <summary>
        /// Recursively prints all controls. Will view <see cref="Control"/> without custom <see cref="PrinterBase"/> printer as pure <see cref="Control"/>.
        /// </summary>
        private void InternalPrint(Graphics g, Control control, Rectangle bound) {
            Type controlType = control.GetType();
            // The lookup matches the exact runtime type, so subclasses of Label or
            // TableLayoutPanel draw nothing themselves. Controls without a printer draw nothing
            // and only have their children visited.
            if (_printerLut.ContainsKey(controlType)) {
                // Let printer handle drawing.
                _printerLut[controlType].Print(g, control);
            }

            // Computes the location of child controls.
            Rectangle totalBound = control.ClientRectangle;
            // A control with no parent is placed at the origin and its Location is ignored.
            // Otherwise its client area is moved into the parent's coordinates.
            if (control.Parent != null) { totalBound.Offset(control.Location); }
            // Narrowing to the intersection keeps every nested clip inside its ancestors. An empty
            // result skips the whole subtree, but this control's own printer has already drawn.
            bound.Intersect(totalBound);
            if (bound.IsEmpty) { return; }

            // Save states and make changes for printing children controls.
            GraphicsState origState = g.Save();
            // Child locations are relative to this control's client area, so translate into it and
            // shift the bound to match. Example: bound (0,0,600,800) intersected with
            // (100,50,300,200) becomes (0,0,300,200) after the offset.
            g.TranslateTransform(totalBound.Left, totalBound.Top);
            bound.Offset(-totalBound.Left, -totalBound.Top);
            Region origClip = g.Clip;
            Region printClip = new Region(bound);
            g.Clip = printClip;

            foreach (Control subCtrl in control.Controls) {
                InternalPrint(g, subCtrl, bound);
            }

            // Restore states.
            g.Clip = origClip;
            printClip.Dispose();
            g.Restore(origState);
        }

        #region BoundingBox

        /// <summary>
        /// Bounding box helper class for controls.
        /// </summary>
        private struct BoundingBox {
            public int X1 { get; set; }
            public int Y1 { get; set; }
            public int X2 { get; set; }
            public int Y2 { get; set; }
            public int Width { get { return X2 - X1; } }
            public int Height { get { return Y2 - Y1; } }
            public Point Location {
                get { return new Point(X1, Y1); }
                set {
                    // Moving keeps the size. Example: (5,5)-(105,55) moved to the origin becomes
                    // (0,0)-(100,50).
                    int w = this.Width, h = this.Height;
                    X1 = value.X; Y1 = value.Y;
                    X2 = X1 + w;  Y2 = Y1 + h;
                }
            }

            /// <summary>
            /// Initialize with <paramref name="rect"/>.
            /// </summary>
            public BoundingBox(Rectangle rect) : this() {
                X1 = rect.X;
                Y1 = rect.Y;
                X2 = rect.X + rect.Width;
                Y2 = rect.Y + rect.Height;
            }

            /// <summary>
            /// Inflates maximum bound.
            /// </summary>
            public void Inflate(Rectangle rect) {
                // If not initialized
                if (X1 == 0 && Y1 == 0 && X2 == 0 && Y2 == 0) {
                    // Initialize
                    X1 = rect.X;
                    Y1 = rect.Y;
                    X2 = rect.X + rect.Width;
                    Y2 = rect.Y + rect.Height;
                }
                // Normalize
                else {
                    // Each edge only grows outward, so the box becomes the union of all rectangles
                    // seen.
                    if (X1 > rect.Left) { X1 = rect.Left; }
                    if (Y1 > rect.Top) { Y1 = rect.Top; }
                    if (X2 < rect.Right) { X2 = rect.Right; }
                    if (Y2 < rect.Bottom) { Y2 = rect.Bottom; }
                }
            }

            /// <summary>
            /// Converts <see cref="BoundingBox"/> to  <see cref="Rectangle"/>.
            /// </summary>
            public Rectangle GetBounds() {
                return new Rectangle(X1, Y1, Width, Height);
            }
        }

        #endregion

        #region PrinterBase

        /// <summary>
        /// Base class for custom <see cref="Control"/> printers which defines how each control get drawn onto <see cref="Graphics"/>.
        /// </summary>
        private abstract class PrinterBase {
            /// <summary>
            /// Method for printing the specific <see cref="Control"/> onto <see cref="Graphics"/>.
            /// </summary>
            public abstract void Print(Graphics g, Control control);
        }

        /// <summary>
        /// Custom <see cref="Control"/> printer for <see cref="Label"/>.
        /// </summary>
        private class PrinterLabel : PrinterBase {
            /// <summary>
            /// Printers draw at the label's Location, in parent coordinates. They are called before
            /// InternalPrint translates into the control itself.
            /// </summary>
            public override void Print(Graphics g, Control control) {
                // Casting
                Label lbl = (Label)control;
                StringFormat format = new StringFormat();

                // Derive TextAlign to StringAlignment
                switch (lbl.TextAlign) {
                    case ContentAlignment.TopLeft: format.Alignment = StringAlignment.Near; format.LineAlignment = StringAlignment.Near; break;
                    case ContentAlignment.TopCenter: format.Alignment = StringAlignment.Center; format.LineAlignment = StringAlignment.Near; break;
                    case ContentAlignment.TopRight: format.Alignment = StringAlignment.Far; format.LineAlignment = StringAlignment.Near; break;

                    case ContentAlignment.MiddleLeft: format.Alignment = StringAlignment.Near; format.LineAlignment = StringAlignment.Center; break;
                    case ContentAlignment.MiddleCenter: format.Alignment = StringAlignment.Center; format.LineAlignment = StringAlignment.Center; break;
                    case ContentAlignment.MiddleRight: format.Alignment = StringAlignment.Far; format.LineAlignment = StringAlignment.Center; break;

                    case ContentAlignment.BottomLeft: format.Alignment = StringAlignment.Near; format.LineAlignment = StringAlignment.Far; break;
                    case ContentAlignment.BottomCenter: format.Alignment = StringAlignment.Center; format.LineAlignment = StringAlignment.Far; break;
                    case ContentAlignment.BottomRight: format.Alignment = StringAlignment.Far; format.LineAlignment = StringAlignment.Far; break;
                }

                // Draw Text
                g.DrawString(lbl.Text, lbl.Font, new SolidBrush(Control.DefaultForeColor), new RectangleF(lbl.Location, lbl.Size), format);
            }
        }

        /// <summary>
        /// Custom <see cref="Control"/> printer for <see cref="TableLayoutPanel"/>.
        /// </summary>
        private class PrinterTableLayoutPanel : PrinterBase {
            public override void Print(Graphics g, Control control) {
                // Casting
                TableLayoutPanel tlp = (TableLayoutPanel)control;

                // Draw grid
                if (tlp.CellBorderStyle != TableLayoutPanelCellBorderStyle.None) {
                    Point origin = tlp.Location;
                    int[] colWidths = tlp.GetColumnWidths();
                    int[] rowHeights = tlp.GetRowHeights();

                    // Draw horizontal lines
                    {
                        int totalColWidth = 0;
                        foreach (var width in colWidths) { totalColWidth += width; }

                        int offset = 0;
                        foreach (var height in rowHeights) {
                            // One line at each row's top plus a closing line, so n rows give n+1
                            // lines. Example: row heights 20 and 30 give lines at offsets 0, 20
                            // and 50.
                            g.DrawLine(Pens.LightGray, origin.X, origin.Y + offset, origin.X + totalColWidth, origin.Y + offset);
                            offset += height;
                        }
                        // Last line
                        g.DrawLine(Pens.LightGray, origin.X, origin.Y + offset, origin.X + totalColWidth, origin.Y + offset);
                    }

                    // Draw vertical lines
                    {
                        int totalRowHeight = 0;
                        foreach (var height in rowHeights) { totalRowHeight += height; }

                        int offset = 0;
                        foreach (var width in colWidths) {
                            g.DrawLine(Pens.LightGray, origin.X + offset, origin.Y, origin.X + offset, origin.Y + totalRowHeight);
                            offset += width;
                        }
                        // Last line
                        g.DrawLine(Pens.LightGray, origin.X + offset, origin.Y, origin.X + offset, origin.Y + totalRowHeight);
                    }
                }
            }
        }

        #endregion
    }
}
