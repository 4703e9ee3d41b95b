using System.Resources;
using System.Reflection;

namespace com.renrador.jnbcore
{
	/// <summary>
	/// This class provides static, late-bound access to messages.  Because the
	/// static constructor is guaranteed to run before an instance of the class is
	/// created and any static member is referenced, the resource manager is always
	/// ready when getMessage is called.
	/// </summary>
  internal class Messages
  {
    public const string MAINCLASS_1 = "MAINCLASS_1";
    public const string MAINCLASS_2 = "MAINCLASS_2";
    public const string MAINCLASS_3 = "MAINCLASS_3";
    public const string MAINCLASS_4 = "MAINCLASS_4";

		private static ResourceManager messages;

		// Mark the default constructor as private so that this class can't be
		// instantiated anywhere externally.
		private Messages() { }

		// Static constructor is guaranteed to be called before the static method
		// getMessage is executed.
		static Messages()
		{
			messages = new ResourceManager("CalroRio.CalroRioMessages", Assembly.GetExecutingAssembly());
		}

		public static string getMessage(string messageName)
		{
			return messages.GetString(messageName);
		}

  }
}
