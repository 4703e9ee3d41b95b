/*
 * Looks up localized message text by key from the ixvevio.IxveVioMessages resources embedded in
 * the executing assembly, through one shared ResourceManager. Each constant below has its own name
 * as its value, so callers pass the constant straight in as the resource key. The private
 * constructor keeps the class from being instantiated.
 */
using System;
using System.Resources;
using System.Reflection;

namespace com.renrador.jnbcore
{
  class Messages
  {

    private static ResourceManager messages =
                  new ResourceManager("ixvevio.IxveVioMessages", Assembly.GetExecutingAssembly());

    private Messages()
    {
    }

    public static string getMessage(String messageName)
    {
      // ResourceManager.GetString returns null when the resources have no entry for the key.
      return messages.GetString(messageName);
    }

    public const String ERRORLOGGER_1 = "ERRORLOGGER_1";
    public const String NOTGENERATEDINFO_1 = "NOTGENERATEDINFO_1";
    public const String NOTGENERATEDINFO_2 = "NOTGENERATEDINFO_2";
    public const String NOTGENERATEDINFO_3 = "NOTGENERATEDINFO_3";
    public const String NOTGENERATEDINFO_4 = "NOTGENERATEDINFO_4";
    public const String NOTGENERATEDINFO_5 = "NOTGENERATEDINFO_5";
    public const String NOTGENERATEDINFO_6 = "NOTGENERATEDINFO_6";
    public const String NOTGENERATEDINFO_7 = "NOTGENERATEDINFO_7";
    public const String OPTIONS_1 = "OPTIONS_1";
    public const String OPTIONS_2 = "OPTIONS_2";
    public const String OPTIONS_3 = "OPTIONS_3";
    public const String OPTIONS_4 = "OPTIONS_4";
    public const String OPTIONS_5 = "OPTIONS_5";
    public const String OPTIONS_6 = "OPTIONS_6";
    public const String OPTIONS_7 = "OPTIONS_7";
  }
}
