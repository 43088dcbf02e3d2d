// Stand-in for the third-party GlassPanel.HorizontalGlassPanel control, which no package registry
// serves: a plain control that paints its glass colour at the alpha level and its text at the
// alignment, with only the members the dialog uses.
namespace GlassPanel
{
    using System.Drawing;
    using System.Windows.Forms;

    public class HorizontalGlassPanel : Control
    {
        private int alphaLevel = 255;
        private Color glassColor = Color.Green;
        private string panelText = string.Empty;
        private ContentAlignment panelTextAlignment = ContentAlignment.MiddleCenter;

        public HorizontalGlassPanel()
        {
            this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
        }

        public int AlphaLevel
        {
            get
            {
                return this.alphaLevel;
            }
            set
            {
                this.alphaLevel = value;
                this.Invalidate();
            }
        }

        public Color GlassColor
        {
            get
            {
                return this.glassColor;
            }
            set
            {
                this.glassColor = value;
                this.Invalidate();
            }
        }

        public string PanelText
        {
            get
            {
                return this.panelText;
            }
            set
            {
                this.panelText = value;
                this.Invalidate();
            }
        }

        public ContentAlignment PanelTextAlignment
        {
            get
            {
                return this.panelTextAlignment;
            }
            set
            {
                this.panelTextAlignment = value;
                this.Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (SolidBrush glass = new SolidBrush(Color.FromArgb(this.alphaLevel, this.glassColor)))
            using (SolidBrush text = new SolidBrush(this.ForeColor))
            using (StringFormat format = new StringFormat())
            {
                // ContentAlignment has one bit per cell of a 3 x 3 grid: 0x111 is the left column,
                // 0x222 the centre column, 0x00F the top row and 0x0F0 the middle row.
                int alignment = (int) this.panelTextAlignment;
                format.Alignment = ((alignment & 0x111) != 0) ? StringAlignment.Near : (((alignment & 0x222) != 0) ? StringAlignment.Center : StringAlignment.Far);
                format.LineAlignment = ((alignment & 0x00F) != 0) ? StringAlignment.Near : (((alignment & 0x0F0) != 0) ? StringAlignment.Center : StringAlignment.Far);
                e.Graphics.FillRectangle(glass, this.ClientRectangle);
                e.Graphics.DrawString(this.panelText, this.Font, text, this.ClientRectangle, format);
            }
        }
    }
}
