/*
 * Prints to StandardIO.Out a report of the constructors, methods, fields, properties and events
 * that were left out, using message templates from Messages. show writes the header lines and then
 * routes each list entry, by its runtime type, to the matching addNotGenerated overload. Each
 * overload formats and prints one line per item.
 */
namespace com.renrador.jnbproxy {
	using System;
	using System.Collections;
	using com.renrador.jnbcore;

	/// <summary>
	/// Provides a method to show what items were not generated.
	/// </summary>
	public abstract class NotGeneratedInfo {
		// This class can't be instantiated.
		private NotGeneratedInfo() {}

		/// <summary>
		/// Not Generated Utility. Formats Java class info for console.
		/// </summary>
		/// <param name="notGenerated"></param>
		public static void show(ArrayList notGenerated) {
			// An empty list prints nothing at all, not even the headers.
			if (notGenerated.Count > 0) {
				StandardIO.Out.WriteLine();
				StandardIO.Out.WriteLine(Messages.getMessage("NOTGENERATEDINFO_1"));
				StandardIO.Out.WriteLine(Messages.getMessage("NOTGENERATEDINFO_2"));
				StandardIO.Out.WriteLine();
				
				foreach (Object o in notGenerated) {
					// Entries are tested type by type, and an entry of none of the five types is
					// skipped without output.
					BELTATRAConstructorInfo c = o as BELTATRAConstructorInfo;
					if (c != null) {
						addNotGenerated(c);
						continue;
					}
					BELTATRAMethodInfo m = o as BELTATRAMethodInfo;
					if (m != null) {
						addNotGenerated(m);
						continue;
					}
					BELTATRAFieldInfo f = o as BELTATRAFieldInfo;
					if (f != null) {
						addNotGenerated(f);
						continue;
					}
					BELTATRAPropertyInfo p = o as BELTATRAPropertyInfo;
					if (p != null) {
						addNotGenerated(p);
						continue;
					}
					BELTATRAEventInfo e = o as BELTATRAEventInfo;
					if (e != null) {
						addNotGenerated(e);
						continue;
					}
				}
			}
		}

		private static void addNotGenerated(BELTATRAConstructorInfo c) {
			string s = String.Format(Messages.getMessage("NOTGENERATEDINFO_3"), c.declaringClassName);
			// Parameter class names are appended after the formatted prefix, separated by ", ",
			// and ")" closes the list; for paramClasses {"int", "String"} the tail is "int,
			// String)", and with no parameters only ")" is added.
			for (int i = 0; i < c.paramClasses.Length; i++) {
				s += c.paramClasses[i];
				if (i < c.paramClasses.Length - 1)
					s += ", ";
			}
			s += ")";
			StandardIO.Out.WriteLine(s);
		}
		private static void addNotGenerated(BELTATRAFieldInfo f) {
			string s = String.Format(Messages.getMessage("NOTGENERATEDINFO_4"), f.declaringClassName, f.fieldName, f.className);
			StandardIO.Out.WriteLine(s);
		}
		private static void addNotGenerated(BELTATRAMethodInfo m) {
			string s = String.Format(Messages.getMessage("NOTGENERATEDINFO_5"), m.declaringClassName, m.methodName);
			for (int i = 0; i < m.paramClasses.Length; i++) {
				s += m.paramClasses[i];
				if (i < m.paramClasses.Length - 1)
					s += ", ";
			}
			s += ")";
			StandardIO.Out.WriteLine(s);
		}
		private static void addNotGenerated(BELTATRAPropertyInfo p) {
			string s = String.Format(Messages.getMessage("NOTGENERATEDINFO_6"), p.declaringClassName, p.propertyName, p.propertyType);
			// Indexer parameter classes are joined the same way but closed with "]", so a property
			// with no indexer classes still ends in "]".
			for (int i = 0; i < p.indexerClasses.Length; i++) {
				s += p.indexerClasses[i];
				if (i < p.indexerClasses.Length - 1)
					s += ", ";
			}
			s += "]";
			StandardIO.Out.WriteLine(s);
		}
		private static void addNotGenerated(BELTATRAEventInfo e) {
			string s = String.Format(Messages.getMessage("NOTGENERATEDINFO_7"), e.declaringClassName, e.eventName, e.eventType);
			StandardIO.Out.WriteLine(s);
		}
	}
}
