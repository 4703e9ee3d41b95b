/*
 * Appends exception reports to error.log in the directory of the process's entry assembly; the
 * static constructor fixes that path once. logException writes a separator and the current time.
 * Next comes the exception's type and message, or, for an ObjectExceptionWrapper, the Java-side
 * class, message and stack trace. It ends with the .NET stack trace and then each inner exception
 * in turn. LogMessage formats the ERRORLOGGER_1 text with the path.
 */
using System;
using System.IO;

using com.renrador.jnbcore;

namespace com.renrador.jnbproxy
{
  public abstract class ErrorLogger
  {

    private static string logFilePath;
    private static string logFileName = "error.log";

    public static string LogMessage
    {
      get
      {
        return String.Format(Messages.getMessage("ERRORLOGGER_1"), logFilePath);
      }

    }

    static ErrorLogger()
    {
      string exeName = System.Reflection.Assembly.GetEntryAssembly().Location;
      // Cutting after the last separator keeps it, so app/run.exe gives app/ and then
      // app/error.log. With no separator, last is -1 and the path is just error.log.
      int last = exeName.LastIndexOf(Path.DirectorySeparatorChar);
      string logFileDir = exeName.Substring(0, last + 1);
      logFilePath = logFileDir + logFileName;
    }

    private ErrorLogger()
    {
    }

    public static void logException(Exception e)
    {
      FileStream f = File.Open(logFilePath, FileMode.Append, FileAccess.Write);
      StreamWriter fw = new StreamWriter(f);

      fw.WriteLine("======================");
      fw.WriteLine(DateTime.Now);
      if (e is ObjectExceptionWrapper)
      {
        ObjectExceptionWrapper cwe = (ObjectExceptionWrapper)e;
        fw.WriteLine("Java-side exception: " + cwe.JavaExceptionClass);
        fw.WriteLine("Java-side exception message: " + cwe.JavaExceptionMessage);
        fw.WriteLine("Java-side stack trace: " + cwe.JavaStackTrace);
      }
      else
      {
        fw.WriteLine(".NET exception = " + e.GetType());
        fw.WriteLine(".NET exception message = " + e.Message);
      }
      fw.WriteLine(".NET-side stack trace = " + e.StackTrace);
      Exception inner = e.InnerException;
      while (inner != null)
      {
        fw.WriteLine("\t.NET inner exception = " + inner.GetType());
        fw.WriteLine("\t.NET exception message = " + inner.Message);
        fw.WriteLine("\t.NET-side inner exception stack trace = " + inner.StackTrace);
        fw.WriteLine("\t-------------------------------------------");
        inner = inner.InnerException;
      }

      fw.Close();
    }
  }
}
