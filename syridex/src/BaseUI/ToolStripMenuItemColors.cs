using System.Drawing;
using System.Windows.Forms;

namespace BaseUI
{
    /// <summary>
    /// 菜单配色：白底，选中项浅灰
    /// </summary>
    public class ToolStripMenuItemColors : ToolStripProfessionalRenderer
    {
        public ToolStripMenuItemColors() : base(new MenuColors())
        {
            RoundedEdges = false;
        }

        private class MenuColors : ProfessionalColorTable
        {
            public override Color MenuItemSelected => Color.FromArgb(240, 240, 240);
            public override Color MenuItemBorder => MenuItemSelected;
            public override Color MenuBorder => Color.FromArgb(220, 220, 220);
            public override Color ToolStripDropDownBackground => Color.White;
            public override Color ImageMarginGradientBegin => Color.White;
            public override Color ImageMarginGradientMiddle => Color.White;
            public override Color ImageMarginGradientEnd => Color.White;
        }
    }
}
