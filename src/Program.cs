/*
 * Runs as a one-shot command-line helper that grabs a video thumbnail and reports the result to
 * another window. Main reads its arguments, starts a one-second watchdog timer, then calls
 * ThumbHelper.CreateThumb on its own thread. ThumbHelper's events land in the two handlers here,
 * which either post the result to the window through WM_COPYDATA or end the process. The static
 * fields are shared by Main, the timer callback and both handlers. The normal, timeout and failure
 * endings each rename the source file to a .tmp extension.
 */
using System;
using System.Text;
using System.Windows;
using System.Drawing.Imaging;
using System.Timers;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace FenviVik
{
    public class Program
    {
        private const int WM_COPYDATA = 0x004A;

        [DllImport("User32.dll", EntryPoint = "SendMessage")]
        static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, ref COPYDATASTRUCT lParam);
        [DllImport("User32.dll", EntryPoint = "FindWindow")]
        static extern int FindWindow(string lpClassName, string lpWindowName);
        /// <summary>
        /// Elapsed runs on a thread-pool thread, so the timeout can end the process while
        /// CreateThumb is still blocked on the main thread.
        /// </summary>
        static System.Timers.Timer timer;
        static void Main(string[] args)
        {
            timer = new System.Timers.Timer();
            timer.Interval = 1000;
            timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
            timer.Start();

            // Arguments by position: 0 is the source video, 1 the folder for the JPEG, 2 and 3
            // values echoed back in the message, 4 the wait in milliseconds, and 5 the receiving
            // window handle as a decimal number. Fewer than six arguments throws before any work
            // starts.
            strPath = args[0];

            strType = args[2];
            strCount = args[3];

            Handle = new IntPtr(long.Parse(args[5]));

            int time;
            if (int.TryParse(args[4], out time))
            {
                thumbHelp = new ThumbHelper(time);
                thumbHelp.pictureCreateEvent += new PictureCreateHandle(thumbHelp_pictureCreateEvent);
                thumbHelp.programExitEvent += new ProgramExitHandle(thumbHelp_programExitEvent);                
                                
                
                    // CreateThumb returns only after the picture event has been handled or
                    // skipped.
                    thumbHelp.CreateThumb(args[0], args[1]);

                    Trace.WriteLine("VideoThumb30.exe exit!!!\n");
                    Trace.Flush();
            }
            else
            {
                thumbHelp = new ThumbHelper(0);
                thumbHelp.CMDChangeFilesExection(strPath);
                Trace.WriteLine("Set Time error:VideoThumb30.exe exit!!!\n");
                Environment.Exit(0);
            }

            // Reached after a normal run, so the source is renamed even when no picture event was
            // raised.
            thumbHelp.CMDChangeFilesExection(strPath);
        }

        private static void timer_Elapsed(object sender, EventArgs e)
        {
            // nCount goes up once per second; the first tick past 15, about 16 seconds in, forces
            // the exit.
            nCount++;
            if(nCount > 15)
            {
                thumbHelp.CMDChangeFilesExection(strPath);
                Trace.WriteLine("TimeOut:VideoThumb30.exe exit!!!\n");
                Environment.Exit(0);
            }


        }
        static private ThumbHelper thumbHelp = null;
        static string strPath = "";
        static string strType = "";
        static string strCount = "";
        static IntPtr Handle = IntPtr.Zero;
        static int nCount = 0;
        static void thumbHelp_pictureCreateEvent(PictureCreateArgs e)
        {
            try
            {
                if (Handle == IntPtr.Zero)
                {
                    thumbHelp.CMDChangeFilesExection(strPath);
                    Trace.WriteLine("Not found window Syromex Dr.Fone for Android!!!");
                    Trace.Flush();
                    Trace.WriteLine("VideoThumb30.exe exit!!!\n");
                    Environment.Exit(0);
                }
                else
                {
                    // Fields are joined with '|' after a fixed prefix; for example, path
                    // C:\t\clip.jpg, success 1, type A and count 3 give the prefix +
                    // "C:\t\clip.jpg|1|A|3".
                    string strText = "DrFoneforAndroid" + e.filePath + "|" + e.IsSuccessed + "|" + strType + "|" + strCount;
                    byte[] arrSend = Encoding.Default.GetBytes(strText);
                    COPYDATASTRUCT cdata;
                    cdata.dwData = (IntPtr)12;
                    // The +1 counts the terminating null that LPStr marshaling appends; the byte
                    // count comes from the Default (ANSI) encoding, the same encoding the
                    // marshaler uses.
                    cdata.cbMessage = arrSend.Length + 1;
                    cdata.lpMessage = strText;
                    
                    // SendMessage blocks until the receiving window has processed the message, so
                    // the marshaled text stays valid for the receiver during the call.
                    SendMessage(Handle, WM_COPYDATA, 0, ref cdata);

                }
                
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.StackTrace);
            }
            

        }
        static void thumbHelp_programExitEvent(ProgramExitArgs e)
        {
            thumbHelp.CMDChangeFilesExection(strPath);
            // Sends a failure report with path "fail" and success 0 before exiting, so the
            // receiving window also learns of the failure.
            thumbHelp_pictureCreateEvent(new PictureCreateArgs("fail", "fail", 0));
            Environment.Exit(0);
        }
    }
}
