namespace com.renrador.jnbcore {
	using System;

	/// <summary>
	/// Generic type names and definitions, as DotNetClassTree reads them.
	/// </summary>
	public class TypeHelper {
		/// "Name&lt;A,B&gt;" becomes "Name`2"; other names stay.
		public static string adjustGenericClassName(string name) {
			int lt = name.IndexOf('<');
			if (lt < 0) return name;
			int n = 1, depth = 0;
			foreach (char c in name.Substring(lt)) {
				if (c == '<') depth++;
				else if (c == '>') depth--;
				else if (c == ',' && depth == 1) n++;
			}
			return name.Substring(0, lt) + "`" + n;
		}

		/// True for generic types and generic parameters.
		public static bool isGenericTypeDefinition(Type t) {
			return t.IsGenericType || t.IsGenericParameter;
		}

		/// The generic definition; a generic parameter is its own (its FullName is null).
		public static Type getUnboundGenericTypeDefinition(Type t) {
			return t.IsGenericType ? t.GetGenericTypeDefinition() : t;
		}

		public static string getRawTypeString(Type t) {
			return getUnboundGenericTypeDefinition(t).FullName;
		}
	}

	public class StandardIO {
		public static System.IO.TextWriter Out { get { return Console.Out; } }
		public static System.IO.TextWriter Error { get { return Console.Error; } }
	}

	public class TestLogger {
		public static void logMessage(string message) {
			System.Diagnostics.Trace.WriteLine(message);
		}
	}

	/// <summary>
	/// Set by the generator's test switch; nothing reads it.
	/// </summary>
	public class AFlag {
		public static bool flag;
	}
}
