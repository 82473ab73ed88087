/*
 * Logs exceptions to a per-day file under ApplicationLog in the startup folder, doing the writing
 * on a separate thread. WriteLogFiles(Exception) queues each exception with its caller's method
 * name. An Interlocked counter lets only the first caller in a burst start the writer thread. The
 * writer drains the queue, resets the counter and runs again if entries arrived meanwhile.
 * StopErrorWrite makes later calls drop their entries and aborts a running writer.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections;
using System.Globalization;
using System.Windows.Forms;

internal class clsErrorWrite
{
    static System.Threading.Thread thWriteLog = null;
    /// <summary>
    /// Shared between callers and the writer thread; Synchronized wraps each Queue operation in a
    /// lock.
    /// </summary>
    static Queue qError = Queue.Synchronized(new Queue());
    static bool stopped = false;
    static Int32 iErrorWrite = 0;

    public static void WriteLogFiles(Exception E)
    {
        // Frame 1 is the method that called WriteLogFiles, for example "CopyAll".
        string sMethodName = new System.Diagnostics.StackFrame(1).GetMethod().Name;

        if (!stopped)
        {
            qError.Enqueue(new object[] { E, sMethodName });

            // Only the call that moves the counter from 0 to 1 starts a thread; later calls just
            // enqueue and rely on the running writer.
            if (Interlocked.Increment(ref iErrorWrite) == 1)
            {
                try
                {
                    thWriteLog = new System.Threading.Thread(new System.Threading.ThreadStart(WriteLogFiles));
                    // With en-US set on the writer thread, the month names in the file name and in
                    // each entry's timestamp are English.
                    thWriteLog.CurrentCulture = CultureInfo.GetCultureInfo("en-Us");
                    thWriteLog.CurrentUICulture = CultureInfo.GetCultureInfo("en-Us");
                    thWriteLog.Start();
                
                }
                catch (Exception ex)
                { }
            }
        }
    }

    /// <summary>
    /// Opens the day's log for appending, creating the folder or file if needed, and returns null
    /// if any step fails.
    /// </summary>
    private static StreamWriter CheckFileExist()
    {
        StreamWriter LogWrite = null;
        try
        {
            string logFilesFolder = System.Windows.Forms.Application.StartupPath + "\\ApplicationLog";
            string logFileName = logFilesFolder + "\\UpdaterLog_" + string.Format("{0:ddMMMyy}", DateTime.Now.Date) + ".log";

            if (Directory.Exists(logFilesFolder) == false)
            { Directory.CreateDirectory(logFilesFolder); }

            if (File.Exists(logFileName) == false)
            {
                LogWrite = File.CreateText(logFileName);
            }
            else
            {
                FileInfo fInfo = new FileInfo(logFileName);
                string sFileSize = GetFileSize(fInfo.Length);
                // Only sizes from 1 MB up to 1 GB contain "MB". Such a file keeps its second half,
                // starting at the first "+++=" separator so that it begins at a record. A 2 MB log
                // drops to about 1 MB.
                if (sFileSize.IndexOf("MB") >= 0)
                {
                    sFileSize = File.ReadAllText(logFileName);
                    sFileSize = sFileSize.Substring(sFileSize.Length / 2);
                    if (sFileSize.IndexOf("+++=") >= 0)
                        sFileSize = sFileSize.Substring(sFileSize.IndexOf("+++="));
                    File.WriteAllText(logFileName, sFileSize);
                }
                LogWrite = File.AppendText(logFileName);
            }
        }
        catch (Exception ex)
        { }
        return LogWrite;
    }

    private static void WriteLogFiles()
    {
        StreamWriter LogWrite = CheckFileExist();
        try
        {
            if (LogWrite != null)
            {
                while (qError.Count > 0)
                {
                    // The entry is only peeked here and is dequeued after writing. A write that
                    // throws is swallowed, so that entry is still dequeued and not retried.
                    object[] oError = (object[])qError.Peek();
                    Exception E = (Exception)oError[0];
                    string sMethodName = oError[1].ToString();
                    try
                    {
                        LogWrite.WriteLine("+++============================+++");
                        LogWrite.WriteLine("Method : " + sMethodName + " " + (E.TargetSite != null ? E.TargetSite.Name : "") + " || Date : " + string.Format("{0:MMM dd hh:mm:ss fff tt}", DateTime.Now));
                        LogWrite.WriteLine("Message : " + E.Message);

                        if (E.StackTrace != null && E.StackTrace.ToLower().LastIndexOf("\\") >= 0)
                            LogWrite.WriteLine("Line : " + E.StackTrace.Substring(E.StackTrace.LastIndexOf("\\") + 1, (E.StackTrace.Length - (E.StackTrace.LastIndexOf("\\") + 1))).Replace(".cs", ""));
                        else if (E.StackTrace != null && E.StackTrace.ToLower().LastIndexOf("at ") > -1)
                            LogWrite.WriteLine("Line : " + E.StackTrace.Substring(E.StackTrace.LastIndexOf("at ") + 3, (E.StackTrace.Length - (E.StackTrace.LastIndexOf("at ") + 3))));
                        else
                        {
                            LogWrite.WriteLine("Details : " + E.StackTrace);
                        }
                    }
                    catch (Exception EE)
                    { }
                    Thread.Sleep(5);
                    qError.Dequeue();
                }
            }
        }
        catch (Exception ex)
        { }
        finally
        { if (LogWrite != null) LogWrite.Close(); }
        // An enqueue that came after the loop ended but before this reset saw a count above 1 and
        // started no thread. This re-check writes such entries on the same thread. If the log
        // could not be opened, the entries stay queued until the next call starts a new writer.
        Interlocked.Exchange(ref iErrorWrite, 0);
        if (LogWrite != null && qError.Count > 0 && Interlocked.Increment(ref iErrorWrite) == 1)
            WriteLogFiles();
    }

    public static void StopErrorWrite()
    {
        stopped = true;
        if (thWriteLog != null && thWriteLog.IsAlive)
        {
            try
            {
                thWriteLog.Abort();
            }
            catch { }
        }
    }

    /// <summary>
    /// Example: 1572864 bytes is 1.5 MB and formats as "1.5 MB"; zero or negative sizes give "0
    /// Bytes".
    /// </summary>
    private static string GetFileSize(long Bytes)
    {
        if (Bytes >= 0x40000000) //Gigabyte 
        {
            decimal d = decimal.Divide(Bytes, (1024 * 1024 * 1024));
            return string.Format("{0:##.##} GB", d);
        }
        else if (Bytes >= 0x100000) //Megabyte 
        {
            decimal d = decimal.Divide(Bytes, (1024 * 1024));
            return string.Format("{0:##.##} MB", d);
        }
        else if (Bytes >= 0x400) //Kilobyte 
        {
            decimal d = decimal.Divide(Bytes, 1024);
            return string.Format("{0:##.##} KB", d);
        }
        else if ((Bytes > 0) & (Bytes < 0x400)) //Bytes 
        {
            decimal d = Bytes;
            return string.Format("{0:##.##} Bytes", d);
        }
        else
        {
            return "0 Bytes";
        }
    }
}
