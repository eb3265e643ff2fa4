/*
 * Extracts a frame from a video one second in and saves it as a JPEG in a given folder.
 * CreateThumb checks the folder argument and runs ImportMediaThreadProc on the caller's thread.
 * That method opens the video in a muted MediaPlayer, waits nTime milliseconds, renders the frame
 * into a 100x100 bitmap and JPEG-encodes it into memory. CreateMediaItem then writes the file,
 * judges it by size and raises pictureCreateEvent. Media errors and exceptions raise
 * programExitEvent instead, and CMDChangeFilesExection renames a processed source to .tmp.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Drawing.Imaging;
using System.Drawing;
using System.Threading;
using System.Timers;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace FenviVik
{
    /// <summary>
    /// Defines the callback when the picture file is created
    /// </summary>
    public delegate void PictureCreateHandle(PictureCreateArgs e);

    /// <summary>
    /// Raised when extraction cannot continue; Program's handler for it ends the process.
    /// </summary>
    public delegate void ProgramExitHandle(ProgramExitArgs e);
    public class ThumbHelper
    {
        public event PictureCreateHandle pictureCreateEvent;
        public event ProgramExitHandle programExitEvent;
        /// <summary>
        /// Milliseconds the thread sleeps after the seek so the player can load the media before
        /// the frame is drawn; it is 0 when Main could not parse the wait.
        /// </summary>
        private int nTime;
        /// <summary>
        /// Serializes ImportMediaThreadProc calls on one instance, so only one player is driven at
        /// a time.
        /// </summary>
        private object importMediaLock = new object();
        public ThumbHelper(int time)
        {
            this.nTime = time;
        }
        public void CreateThumb(string srcPath, string savePath)
        {
            // A null or empty save path only logs and returns, raising no event.
            if (string.IsNullOrEmpty(savePath))
            {
                Trace.WriteLine("The thumb save path is Invalid!!!");
                return;
            }

            ImportMediaThreadProc(srcPath, savePath);
         }

        private void CreateMediaItem(MemoryStream ms, string srcPath, string savePath)
        {
            int isSuccess = 0;
            string fileName = "";
            try
            {
                // The encoder leaves the stream at its end; rewinding lets Bitmap read the JPEG
                // from the start.
                ms.Position = 0;
                System.Drawing.Bitmap image = new System.Drawing.Bitmap(ms);
                // Takes the text after the last backslash minus its last three characters, and the
                // trailing dot is removed below. For example, C:\v\clip.mp4 has its last backslash
                // at index 4 and length 13, so Substring(5, 5) gives "clip." and then "clip"; a
                // .tmp fallback source yields the same name.
                fileName = srcPath.Substring(srcPath.LastIndexOf("\\") + 1, srcPath.Length - srcPath.LastIndexOf("\\") - 4);
               
                if (fileName.EndsWith("."))
                {
                    fileName = fileName.Remove(fileName.LastIndexOf("."));
                }

                if (image != null)
                {
                    image.Save(savePath + "\\" + fileName + ".jpg");
                    isSuccess = 1;
                    FileInfo fileInfo = new FileInfo(savePath + "\\" + fileName + ".jpg");
                    // A saved file under 850 bytes is deleted and reported with isSuccess 0; the
                    // event below still fires, carrying the deleted path.
                    if (fileInfo.Length < 850)
                    {
                        File.Delete(savePath + "\\" + fileName + ".jpg");
                        isSuccess = 0;
                        
                        Trace.WriteLine("Video thumb create failed!!!");
                    }
                    else
                    {
                         Trace.WriteLine("Video thumb create Successed!!!\n Save path:" + savePath + "\\" + fileName + ".jpg");
                    }
                    
                    Trace.Flush();
                }
                else
                {
                    Trace.WriteLine("Video thumb create failed!!!");
                }
                
                ms.Close();
                PictureCreateArgs arg = new PictureCreateArgs(savePath + "\\" + fileName + ".jpg", fileName, isSuccess);
                // CompareExchange with null as both value and comparand only reads the delegate
                // atomically, so the null check and the call use the same snapshot even if a
                // handler is removed meanwhile.
                PictureCreateHandle eventHandler = Interlocked.CompareExchange(ref pictureCreateEvent, null, null);
                if (eventHandler != null)
                    eventHandler(arg);
            }
            catch (Exception ex)
            {
                // A failure while decoding, saving or measuring the file is reported through the
                // exit event instead of a picture event.
                ProgramExitMethod(ex);
            }
        }

        private void ImportMediaThreadProc(string srcPath, string savePath)
        {
            lock (importMediaLock)
            {
                MediaPlayer player = new MediaPlayer();
                player.Volume = 0.0; //静音
                // Scrubbing lets the paused player show the frame at a newly set Position, which
                // the drawing below relies on.
                player.ScrubbingEnabled = true;
                player.MediaFailed += new EventHandler<ExceptionEventArgs>(player_MediaFailed);

                //File Exist, check
                if (!System.IO.File.Exists(srcPath))
                {
                    // When the source is missing, its .tmp twin left by CMDChangeFilesExection is
                    // tried; if neither exists, the method returns without raising any event.
                    srcPath = Path.ChangeExtension(srcPath, ".tmp");
                    if (!System.IO.File.Exists(srcPath))
                    {
                        return;
                    }
                }

                try
                {
                    player.Open(new Uri(srcPath));

                    //跳转到1秒的位置，截取该位置视频图像
                    player.Position = TimeSpan.FromMilliseconds(1000);
                    // Opening and seeking complete asynchronously, and this sleep is the only wait
                    // before NaturalDuration is read, so a short nTime can leave it without a
                    // TimeSpan.
                    Thread.Sleep(this.nTime);

                    //wait for NaturalDuration
                    Duration d = player.NaturalDuration;
                    if (d.HasTimeSpan)
                    {
                        Trace.WriteLine("Has TimeSpan：" + d.TimeSpan.TotalMilliseconds.ToString() + "毫秒");

                        Trace.Flush();

                    }
                    else
                    {
                        Trace.WriteLine("视频解析失败：No TimeSpan!!!!!!!!!!\n");
                        Trace.Flush();
                        //退出
                        ProgramExitArgs arg = new ProgramExitArgs("视频解析失败");
                        // With Program's handler attached, the process ends inside this call;
                        // otherwise execution goes on to render the frame.
                        ProgramExitHandle eventHandler = Interlocked.CompareExchange(ref programExitEvent, null, null);
                        if (eventHandler != null)
                            eventHandler(arg);
                    }
                }
                catch (Exception ex)
                {
                    //退出
                    ProgramExitMethod(ex);
                }

                // The video is drawn into a 100x100 square at 96 DPI, which sets the thumbnail's
                // pixel size.
                RenderTargetBitmap targetBitmap = new RenderTargetBitmap(100, 100, 96, 96, PixelFormats.Default);
                DrawingVisual dVisual = new DrawingVisual();
                using (DrawingContext ctx = dVisual.RenderOpen())
                {
                    ctx.DrawVideo(player, new Rect(0, 0, 100, 100)); //thumbnail size
                }
                targetBitmap.Render(dVisual);
                // Takes a frozen copy of the rendered frame; a null result closes the player and
                // returns without raising an event.
                BitmapFrame frame = BitmapFrame.Create(targetBitmap).GetCurrentValueAsFrozen() as BitmapFrame;
                if (frame == null)
                {
                    player.Close();
                    return;
                }

                JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                encoder.Frames.Add(frame);
                MemoryStream stream = new MemoryStream();
                encoder.Save(stream);
                // The player is closed only after CreateMediaItem returns, so the picture event
                // handlers run while it is still open.
                CreateMediaItem(stream, srcPath, savePath);
                player.Close();
                return;
            }

        }

        /// <summary>
        /// Fires when the player cannot open or play the source, and reports the error text through
        /// the same exit event.
        /// </summary>
        private void player_MediaFailed(object sender, ExceptionEventArgs e)
        {
            Trace.WriteLine("发生了异常：" + e.ErrorException.ToString());
            Trace.Flush();
            //退出
            ProgramExitArgs arg = new ProgramExitArgs(e.ErrorException.ToString());
            ProgramExitHandle eventHandler = Interlocked.CompareExchange(ref programExitEvent, null, null);
            if (eventHandler != null)
                eventHandler(arg);
        }

        /// <summary>
        /// Logs the exception's stack trace and sends that same text as the exit message.
        /// </summary>
        private void ProgramExitMethod(Exception ex)
        {
            Trace.WriteLine("发生了异常：" + ex.StackTrace);
            Trace.Flush();
            //退出
            ProgramExitArgs arg = new ProgramExitArgs(ex.StackTrace);
            ProgramExitHandle eventHandler = Interlocked.CompareExchange(ref programExitEvent, null, null);
            if (eventHandler != null)
                eventHandler(arg);
        }

      
       /// <summary>
       /// Renames the file to the same name with a .tmp extension, e.g. C:\v\clip.mp4 to
       /// C:\v\clip.tmp. A missing file is skipped, and a failed move, such as when the .tmp name
       /// already exists, is only logged.
       /// </summary>
       public  void CMDChangeFilesExection(string strPath)
        {

            try
            {
                //修改文件格式为tmp 只是为了防止文件再次被读取
                if (File.Exists(strPath))
                {
                    string strNewName = Path.ChangeExtension(strPath, ".tmp");
                    File.Move(strPath, strNewName);
                }

            }
            catch (Exception ex)
            {
                Trace.WriteLine("CMDChangeFilesExection failed" + ex.Message);
            }


        }
    }
    //COPYDATASTRUCT在接收和发送进程都必须加的定义
    public struct COPYDATASTRUCT
    {
        /// <summary>
        /// Field order and types follow the Win32 COPYDATASTRUCT layout: dwData reaches the
        /// receiver as given, cbMessage is the byte count, and lpMessage becomes a pointer to an
        /// ANSI, null-terminated copy of the string.
        /// </summary>
        public IntPtr dwData;
        public int cbMessage;
        [MarshalAs(UnmanagedType.LPStr)]
        public string lpMessage;
    }
}
