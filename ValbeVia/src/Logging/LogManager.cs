/*
 * Queues formatted log entries in memory and appends them to one shared log file from a single
 * background thread. Callers reach the logger through the lazily created singleton, and each level
 * method formats an entry and pushes it onto the queue. An auto-reset event wakes the writer
 * thread, which takes a named system-wide mutex, appends every queued entry and then releases the
 * mutex, so several processes can share the file. The log directory comes from the settings, and
 * if it cannot be created a folder under the user's documents is used and saved back to the
 * settings.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace ValbeVia.Logging
{
   /// <summary>
   /// LogManager is a singleton class that coordinates all access to the Application Logging system.
   /// </summary>
   public class LogManager
   {
      /// <summary>
      /// Initializes a new instance of the <see cref="LogManager"/> class.
      /// </summary>
      private LogManager()
      {
         // The queue and the event are created before the writer thread starts, so entries written
         // as soon as the constructor returns have somewhere to go and will wake the thread.
         _logQueue = new ConcurrentQueue<System.Runtime.CompilerServices.StrongBox<string>>();
         _logMessagePending = new AutoResetEvent(false);

         _logDirectory = Properties.Settings.Default.LogDirectory;
         // CreateDirectory must run before the Logger is built, because it sets the _logFileName
         // passed to the Logger.
         CreateDirectory();

         // The mutex is not owned when it is created, so each write takes it explicitly. The fixed
         // name makes it the same mutex in every process that uses this name.
         _fileAccessMutex = new Mutex(false, "PrivevelLogMutex");

         _logger = new Logger(_logFileName);
         // As a background thread it does not keep the process alive if ShutDown is never called.
         _writeThread = new Thread(LogWriteThread) { Name = "LogWriteThread", IsBackground = true };
         _writeThread.Start();
      }

      /// <summary>
      /// Create the necessary directory where we're asked to log.
      /// </summary>
      private void CreateDirectory()
      {
         // An existing directory is used as is. Only a failed creation switches to the fallback
         // folder.
         if (!Directory.Exists(this._logDirectory))
         {
            try
            {
               Directory.CreateDirectory(this._logDirectory);
            }
            catch (Exception)
            {
               // Use a sensible default.
               this._logDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\" + "Privevel\\";
               Directory.CreateDirectory(this._logDirectory);

               // Reflect this change in the persistent settings file.
               Properties.Settings.Default.LogDirectory = this._logDirectory;
               // Saving makes later runs start with the fallback folder, so they skip the failing
               // path.
               Properties.Settings.Default.Save();
            }
         }

         // The file name is appended with no separator, so the directory value has to end with a
         // path separator. The fallback path does.
         this._logFileName = this._logDirectory + "Privevel.log";
      }

      #region Singleton Code
      /// <summary>
      /// Returns the singleton instance of LogManager.
      /// </summary>
      public static LogManager Instance
      {
         get
         {
            // The unlocked check keeps the lock off the common path. The second check inside the
            // lock stops two threads that both saw null from each building an instance, since a
            // second instance would start a second writer thread.
            if (_instance == null)
            {
               lock (SyncRoot)
               {
                  if (_instance == null)
                  {
                     _instance = new LogManager();
                  }
               }
            }

            return _instance;
         }
      }

      /// <summary>
      /// Gets the full path of the file where logging is currently taking place.
      /// </summary>
      public string LogFileName
      {
         get { return this._logFileName; }
      }

      /// <summary>
      /// Gets or sets the logging level.
      /// </summary>
      public int LogLevel
      {
         get
         {
            return (int)LogManager.Instance._logger.LogLevel;
         }
         set
         {
            // If the value is unchanged, nothing is assigned. Any other int is cast to the enum
            // without a range check, and level tests compare it numerically.
            if ((int)LogManager.Instance._logger.LogLevel == value)
            {
               return;
            }

            LogManager.Instance._logger.LogLevel = (Logging.LogLevel)value;
         }
      }

      #endregion

      /// <summary>
      /// Returns the current Logger instance.
      /// </summary>
      public static ILogger GetCurrentLogger()
      {
         return Instance._logger;
      }

      /// <summary>
      /// Records the specified log entry to the current log file.
      /// </summary>
      public void Write(string logEntry)
      {
         // Queue the log entry for lazy writing.
         _logQueue.Enqueue(new System.Runtime.CompilerServices.StrongBox<string>(logEntry));
         // Several Writes before the thread wakes collapse into one signal. That is enough,
         // because each wake drains the whole queue.
         _logMessagePending.Set();
      }

      /// <summary>
      /// Shuts down the log manager system.
      /// </summary>
      public void ShutDown()
      {
         // The loop checks this flag only after a drain, so the Set below lets a waiting thread
         // finish one last drain and then exit.
         _shuttingDown = true;      // Force the log thread to terminate. Events may be left in the queue - this is ok.
         _logMessagePending.Set();  // Force the log thread out of the event loop.

         if (_writeThread != null)
         {
            // The thread gets up to 500 ms to finish its current drain.
            if (!_writeThread.Join(500))
            {
               // The thread did not respond to the above. Force it to exit.
               _writeThread.Abort();
            }
         }
      }

      /// <summary>
      /// Thread entry point for writing lazy log entries.
      /// </summary>
      private void LogWriteThread()
      {
         try
         {
            while (!_shuttingDown)
            {
               // An entry enqueued after a drain has started but before this wait sets the event
               // again, so it is written on the next pass rather than lost.
               _logMessagePending.WaitOne();
               WriteActiveLogs();
            }
         }
         catch (ThreadAbortException)
         {
            Thread.ResetAbort();
         }
         catch (Exception ex)
         {
            // This catch sits outside the loop, so any exception that reaches it ends the writer
            // thread. No queued entry is written to the file after that.
            _logger.Exception(ex, "Exception caught in LogManager WriteThread");
         }
      }

      /// <summary>
      /// Write any queued log entries contained in the queue to the active log file.
      /// </summary> 
      private void WriteActiveLogs()
      {
         try
         {
            // Attempt to acquire ownership of the log file before writing to it.
            try
            {
               // An AbandonedMutexException means another holder ended without releasing the
               // mutex. This thread still gets ownership, so writing goes ahead.
               this._fileAccessMutex.WaitOne();
            }
            catch (AbandonedMutexException)
            {
            }

            // Write all available log events to disk.
            using (StreamWriter wd = File.AppendText(this.LogFileName))
            {
               System.Runtime.CompilerServices.StrongBox<string> output;
               // The queue is drained until it is empty, including entries added while this loop
               // runs, so one pass can write more than was pending when it woke.
               while (_logQueue.TryDequeue(out output))       // Check if a log event exists in the queue.
               {
                  // Extract the output string from the thread smart string and set the thread smart string to null.
                  var outputText = output.Value;
                  output.Value = null;

                  // Write the log event string to file.
                  wd.WriteLine(outputText);
               }
            }
         }
         catch (Exception ex)
         {
            // This error, access denied included, goes back through the same queue, with the count
            // showing how many entries were still waiting, and the thread lives on. The signal its
            // entry set is cleared, so the next attempt waits for the next entry instead of
            // retrying at once.
            _logger.Exception(ex, "LogManager encountered an error when writing to the log file. Message queue count = {0}.", _logQueue.Count);
            _logMessagePending.Reset();
         }
         finally
         {
            try
            {
               // The release runs even when the exception is rethrown above, so other processes
               // are not left waiting on the file.
               this._fileAccessMutex.ReleaseMutex();
            }
            catch (Exception)
            {
            }
         }
      }

      #region Embedded class Logger

      /// <summary>
      /// Formats messages by level and hands each finished entry to LogManager.Instance.Write. Its
      /// level starts from the saved setting and is later changed through LogManager.LogLevel.
      /// </summary>
      internal class Logger : ILogger
      {
         public Logger(string logFileName)
         {
            this.LogFileName = logFileName;
            this.LogLevel = (LogLevel)Properties.Settings.Default.LogLevel;
         }

         public LogLevel LogLevel { get; set; }

         private void Write(LogLevel level, Exception exception, string format, params object[] args)
         {
            // Formatting is skipped when there are no args, so a plain message may hold braces.
            // Otherwise the format string goes through string.Format.
            var message = args == null || args.Length == 0 ? format : string.Format(format, args);

            // Encode the bar separator if the client almost certainly uses a different character.
            message = message.Replace('|', '¦');

            // Format the log message.
            var logEntry = string.Format("{0}|{1}|{2}|{3}|{4}", DateTime.Now.ToString("yyyy-MM-dd"), DateTime.Now.ToString("HH:mm:ss.fff"), level.ToString().ToUpper(), Thread.CurrentThread.ManagedThreadId, message);

            // The exception message and stack trace are added after the message, with bars
            // replaced the same way.
            if (exception != null)
            {
               logEntry += string.Format(" (Exception={0})", exception.Message.Replace('|', '¦'));
               logEntry += exception.StackTrace?.Replace('|', '¦');
            }

            // Encode the end-of-record character sequence if the user uses data that has them embedded.
            logEntry = logEntry.Replace("\n", "\n>");

            LogManager.Instance.Write(logEntry);
         }

         public string LogFileName { get; }

         #region ILogger Members

         public void Debug(string format, params object[] args)
         {
            // An entry is kept only when the configured level is at or below Debug in the enum's
            // ordering. Info, Warn, Error and Exception use the same test against their own
            // levels.
            if (this.LogLevel <= LogLevel.Debug)
               this.Write(LogLevel.Debug, null, format, args);
         }

         public void Info(string format, params object[] args)
         {
            if (this.LogLevel <= LogLevel.Info)
               this.Write(LogLevel.Info, null, format, args);
         }

         public void Warn(string format, params object[] args)
         {
            if (this.LogLevel <= LogLevel.Warn)
               this.Write(LogLevel.Warn, null, format, args);
         }

         public void Error(string format, params object[] args)
         {
            if (this.LogLevel <= LogLevel.Error)
               this.Write(LogLevel.Error, null, format, args);
         }

         public void Event(string format, params object[] args)
         {
            // An Event is always logged.
            this.Write(LogLevel.Event, null, format, args);
         }

         public void Exception(Exception ex, string format, params object[] args)
         {
            // An exception is logged under Error, so it is dropped whenever Error entries are.
            if (this.LogLevel <= LogLevel.Error)
               this.Write(LogLevel.Error, ex, format, args);
         }

         #endregion
      }

      #endregion

      /// <summary>
      /// The field is volatile so that the unlocked null check in Instance sees a fully built
      /// instance.
      /// </summary>
      private static volatile LogManager _instance;                                   //!<! Singleton
      private static readonly Object SyncRoot = new Object();

      private Logger _logger;                                                         //!< Instance of logger for this application.
      private string _logDirectory;                                                   //!< Folder to write log into.
      private string _logFileName;                                                    //!< Name of file where all logging events are written to.

      private Mutex _fileAccessMutex;                                                 //!< Prevents multiple apps from attempting to write to the log file simultaneously.
      private Thread _writeThread;                                                    //!< The thread writing app logs to the log file.
      private ConcurrentQueue<System.Runtime.CompilerServices.StrongBox<string>> _logQueue; //!< Log messages wait here until the log write thread flushes them to disk.
      private AutoResetEvent _logMessagePending;                                      //!< Event for signalling activity in the log queue.
      /// <summary>
      /// The field is volatile so that the writer thread sees the flag set by ShutDown on another
      /// thread.
      /// </summary>
      private volatile bool _shuttingDown;                                            //!< Signals the log write thread to shut down.
   }
}
