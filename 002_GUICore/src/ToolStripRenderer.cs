/*
 * A professional renderer with square corners and a bottom line under strips that are not menus.
 * It draws ICheckedToolStripItem items itself: their state image is centred on CheckboxBounds in
 * place of the normal image and check mark, and their background is drawn by the base class's
 * private RenderItemInternal, called through reflection. Text of items that are not menu items is
 * shifted by the item's padding, and separators become a thin filled bar.
 */
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using static infinity.helpers.Extensions;

namespace GUICore
{
    public class ToolStripRenderer : ToolStripProfessionalRenderer
    {
        readonly MethodInfo RenderItemInternalMethodInfo;
        public bool ShowBottomBorder { get; set; } = true;
        public ToolStripRenderer()
        {
            RoundedEdges = false;
            // The method is looked up once per renderer. If the framework has no such method, the
            // field is null and drawing an ICheckedToolStripItem background throws.
            RenderItemInternalMethodInfo = typeof(ToolStripProfessionalRenderer).GetMethod("RenderItemInternal", BindingFlags.Instance | BindingFlags.NonPublic);
        }
        protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
        {
            base.OnRenderToolStripBorder(e);
            // Menu strips, and any strip with ShowBottomBorder off, keep only the base border.
            if (!(e.ToolStrip is MenuStrip)&&ShowBottomBorder)
            {
                var rect = e.ToolStrip.ClientRectangle.Truncate(1);
                e.Graphics.DrawLine(SystemPens.ButtonShadow, rect.Left, rect.Bottom, rect.Right, rect.Bottom);
            }
        }
        protected override void OnRenderItemImage(ToolStripItemImageRenderEventArgs e)
        {
            if (e.Item is ICheckedToolStripItem cb)
            {
                // Checked and Indeterminate fall back to UncheckedImage when their own image is
                // null. With no image at all, nothing is drawn. A disabled item passes 0.2 instead
                // of 1.
                switch (cb.CheckState)
                {
                    case CheckState.Unchecked:
                        if (cb.UncheckedImage is Image img)
                            e.Graphics.DrawImageCentred(img, cb.CheckboxBounds.Centre(), e.Item.Enabled?1:0.2f);
                        break;
                    case CheckState.Checked:
                        if ((cb.CheckedImage ?? cb.UncheckedImage) is Image img2)
                            e.Graphics.DrawImageCentred(img2, cb.CheckboxBounds.Centre(),e.Item.Enabled ? 1 : 0.2f);
                        break;
                    case CheckState.Indeterminate:
                        if ((cb.IndeterminateImage ?? cb.UncheckedImage) is Image img3)
                            e.Graphics.DrawImageCentred(img3, cb.CheckboxBounds.Centre(), e.Item.Enabled ? 1 : 0.2f);
                        break;
                }
            }
            else
                base.OnRenderItemImage(e);
        }

        protected override void OnRenderButtonBackground(ToolStripItemRenderEventArgs e)
        {
            if (e.Item is ICheckedToolStripItem)
            {
                // Returns right away, so ICheckedToolStripItem backgrounds skip the base button
                // background.
                RenderItemInternalMethodInfo.Invoke(this, new object[] { e, true });
                return;
            }
            base.OnRenderButtonBackground(e);
        }
        protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
        {
            if (!(e.Item is ToolStripMenuItem))
                e.TextRectangle = e.TextRectangle.WithOffset(e.Item.Padding.Left, e.Item.Padding.Top);
            base.OnRenderItemText(e);
        }
        protected override void OnRenderItemCheck(ToolStripItemImageRenderEventArgs e)
        {
            // OnRenderItemImage already shows the state of ICheckedToolStripItem, so drawing the
            // base check mark too would show it twice.
            if (!(e.Item is ICheckedToolStripItem))
                base.OnRenderItemCheck(e);
        }
        protected override void OnRenderSeparator(ToolStripSeparatorRenderEventArgs e)
        {
            var r = new Rectangle(Point.Empty, e.Item.Size);
            // The bar is filled with SystemBrushes.Control and ignores the base separator drawing.
            e.Graphics.FillRectangle(SystemBrushes.Control, r.Centre().toRect(2,e.Item.Height));
        }
    }
}
