/*
 * Loads an image file into an off-screen bitmap the size of the control and paints that bitmap
 * stretched over the control, with no separate background pass. Setting ImagePath runs playImage,
 * which checks that the file exists and that its type is image or unknown. It then calls
 * initBuffer, which reads the file and redraws it onto a fresh bitmap. The badFile and isMemoryOut
 * flags are shared: playImage resets them, initBuffer sets them on failure, and playImage reads
 * isMemoryOut afterwards to decide whether to repaint. The control owns the bitmap and releases it
 * on reload and in Dispose.
 */
namespace com.bramero.playControls
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Threading;
    using System.Windows.Forms;
    using com.bramero.logging;
    using com.bramero.util;

    public class TransparentImageControl : UserControl
    {
        private Bitmap buffer;
        private IContainer components;
        private string imagePath;
        private bool badFile;
        private bool isMemoryOut;

        public string ImagePath
        {
            get
            { return imagePath; }
            set
            {
                imagePath = value;
                // Every assignment reloads the file at once, even when the path is unchanged.
                playImage();
            }
        }

        // What the last playImage found: true when the file could not be shown.
        public bool BadFile
        {
            get
            { return badFile; }
        }

        public TransparentImageControl()
        {
            InitializeComponent();
        }

        

        public bool playImage()
        {
            try
            {
                // Starts as failed, so a missing file or a file of another type returns false
                // without loading.
                badFile = true;

                if (File.Exists(imagePath) == true)
                {
                    int filetype = FileUtil.GetFileType(imagePath);

                    if (filetype == FileUtil.IMAGE_FILE || filetype == FileUtil.UNKNOWN_FILE)
                    {
                        badFile = false;
                        isMemoryOut = false;

                        initBuffer();
                        // isMemoryOut is cleared before each load, so only a failure in this
                        // load skips the repaint by this call.
                        if (isMemoryOut == false)
                        {
                            Invalidate();
                        }
                    }
                }

                // True only when initBuffer left badFile false.
                return !badFile;
            }
            catch (Exception e)
            {
                Logger.severe("[ImageControl]playImage:" + e.Message);
                return false;
            }
        }

        public void RefreshUI()
        {
            // Although only a 1x1 area is invalidated, OnPaint draws through its own Graphics, so
            // the whole control is redrawn.
            Invalidate(new Rectangle(0, 0, 1, 1));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            try
            {
                if (buffer != null)
                {
                    // Drawing goes through a separate Graphics, not e.Graphics, so it is not
                    // clipped to the invalidated area. The bitmap is stretched from its own size
                    // to the control's current size.
                    Graphics graph = CreateGraphics();
                    RectangleF srcRect = new RectangleF(0, 0, buffer.Width, buffer.Height);
                    RectangleF destRect = new RectangleF(0, 0, Width, Height);
                    graph.DrawImage(buffer, destRect, srcRect, GraphicsUnit.Pixel);
                    graph.Dispose();

                }
                else
                {
                    e.Graphics.FillRectangle(new SolidBrush(BackColor), 0, 0, Width, Height);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Left empty so the background is not erased before OnPaint covers the whole area.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        private void initBuffer()
        {
            try
            {
                if (File.Exists(imagePath) == true)
                {
                    // A file of 20 bytes or less gets one more check after a one-second wait. If
                    // it is still that small, it counts as bad, and isMemoryOut stops playImage
                    // from repainting. For example, a 0-byte file that has grown to 5 KB by then
                    // is loaded normally.
                    FileInfo file = new FileInfo(imagePath);				//When the file length is small, it may be not ready to play.
                    long size = file.Length;
                    if (size <= 20)
                    {
                        Thread.Sleep(1000);
                        file = new FileInfo(imagePath);
                        size = file.Length;
                        if (size <= 20)
                        {
                            badFile = true;
                            isMemoryOut = true;
                            return;
                        }
                    }

                    if (buffer != null)
                    {
                        buffer.Dispose();
                        buffer = null;
                    }
                    // The new bitmap takes the control's size at load time and is not rebuilt when
                    // the control is resized. If loading fails after this point, the blank bitmap
                    // stays in place and is what gets painted.
                    buffer = new Bitmap(Width, Height);
                    Image image = Image.FromFile(imagePath);
                    if (image != null)
                    {
                        Graphics g = Graphics.FromImage(buffer);
                        // Also sets the control's BackColor to Transparent. The buffer is cleared
                        // to transparent first, so transparent pixels in the image stay
                        // see-through. For example, a 100x50 image in a 200x200 control fills all
                        // 200x200.
                        BackColor = Color.Transparent;
                        g.FillRectangle(new SolidBrush(BackColor), 0, 0, Width, Height);
                        RectangleF srcRect = new RectangleF(0, 0, image.Width, image.Height);
                        RectangleF destRect = new RectangleF(0, 0, buffer.Width, buffer.Height);
                        g.DrawImage(image, destRect, srcRect, GraphicsUnit.Pixel);
                        image.Dispose();
                    }
                }
                else
                {
                    badFile = true;
                }
            }
            catch (OutOfMemoryException ex) {
                // Every failure path sets both flags, so playImage returns false and skips
                // Invalidate.
                Logger.severe("[ImageControl]initImageWindow: " + ex.Message);
                badFile = true;
                isMemoryOut = true;
            }
            catch (FileNotFoundException ex)
            {
                Logger.severe("[ImageControl]initImageWindow: " + ex.Message);
                badFile = true;
                isMemoryOut = true;
            }
            catch (Exception ex)
            {
                Logger.severe("[ImageControl]initImageWindow: " + ex.Message);
                badFile = true;
                isMemoryOut = true;
            }
        }

        public void Round(Region region)
        {
            int x = Width / 2;
            int y = Height / 2;

            GraphicsPath p2 = new GraphicsPath();
            p2.AddEllipse(0, 0, Width, Height);
            p2.CloseAllFigures();
            // Clips the control to an ellipse matching its current bounds; a later resize does not
            // update the region.
            Region = new Region(p2);
        }

        protected override void Dispose(bool disposing)
        {
            // The buffer is released even when disposing is false.
            if (buffer != null)
            {
                buffer.Dispose();
                buffer = null;
            }

            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            SuspendLayout();
            AutoScaleMode = AutoScaleMode.None;
            Name = "TransparentImageControl";
            ResumeLayout(false);
        }
    }
}
