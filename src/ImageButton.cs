/*
 * A PictureBox that swaps its Image with the mouse state and can close its form like a Button
 * does. Setting NormalImage also shows it at once. Entering and releasing show HoverImage,
 * pressing shows DownImage, and leaving returns to NormalImage, which is also the fallback when
 * the other images are null.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Control
{
    /// <summary>
    /// 图片按钮：正常、鼠标经过、按下各显示一张图片
    /// </summary>
    public class ImageButton : PictureBox
    {
        private Image _normalImage;

        public Image NormalImage
        {
            get { return _normalImage; }
            set
            {
                _normalImage = value;
                Image = value;
            }
        }

        public Image HoverImage { get; set; }

        public Image DownImage { get; set; }

        public DialogResult DialogResult { get; set; }

        protected override void OnMouseEnter(EventArgs e)
        {
            Image = HoverImage ?? NormalImage;
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            Image = NormalImage;
            base.OnMouseLeave(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            Image = DownImage ?? NormalImage;
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            Image = HoverImage ?? NormalImage;
            base.OnMouseUp(e);
        }

        protected override void OnClick(EventArgs e)
        {
            var form = FindForm();
            // A DialogResult other than None is set on the containing form before the Click
            // handlers run, so a modal form closes after they return.
            if (form != null && DialogResult != DialogResult.None) form.DialogResult = DialogResult;
            base.OnClick(e);
        }
    }
}
