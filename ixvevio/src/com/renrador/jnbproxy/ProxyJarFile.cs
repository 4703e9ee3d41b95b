namespace com.renrador.jnbproxy {
	using System;
	using System.Collections;
	using System.IO;
	using System.IO.Compression;
	using System.Text;

	/// <summary>
	/// The jar of Java proxies: one Java source file per .NET class, in its namespace's package folder, written by close().
	/// </summary>
	public class ProxyJarFile {
		readonly string jarPath;
		readonly ArrayList classes = new ArrayList();

		public ProxyJarFile(string jarPath, bool is50Targeted) {
			this.jarPath = jarPath;
		}

		public JavaProxyClass addInterface(string className, string[] interfaces, string[] nestedClasses, bool[] interfaceFlags,
				int refOrValue, bool is50Targeted, bool isFinal) {
			return add(new JavaProxyClass(className, null, interfaces, interfaceFlags, true, false, false, refOrValue, null));
		}

		/// A delegate's proxy is abstract; with /t50 an enum becomes a Java enum.
		public JavaProxyClass addClass(string className, string superclassName, string[] interfaces, string[] nestedClasses,
				string[] superclassChain, bool[] interfaceFlags, bool isAbstract, bool isDelegate, int refOrValue, bool is50Targeted,
				bool isFinal, bool isEnum, string[] enumNames) {
			return add(new JavaProxyClass(className, superclassName, interfaces, interfaceFlags, false, isDelegate, isFinal,
				refOrValue, is50Targeted && isEnum ? enumNames : null));
		}

		JavaProxyClass add(JavaProxyClass c) {
			classes.Add(c);
			return c;
		}

		public void close() {
			using (ZipArchive z = new ZipArchive(File.Create(jarPath), ZipArchiveMode.Create)) {
				foreach (JavaProxyClass c in classes) {
					using (StreamWriter w = new StreamWriter(z.CreateEntry(c.path).Open(), new UTF8Encoding(false))) {
						w.Write(c.source());
					}
				}
			}
		}
	}
}
