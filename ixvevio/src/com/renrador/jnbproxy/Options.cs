/*
 * Parses the proxy generator's command-line switches, or takes settings from a caller that builds
 * them directly, and exposes them as read-only properties; OptionsException reports a bad or
 * missing value. The string-array constructor walks args left to right, accepts each switch with
 * either a '/' or '-' prefix and stops at the first argument that is not a switch. The version
 * format, key file existence and Java memory size are checked while parsing. Protocol, Host and
 * Port check their values only when read. ClassPath and AssemblyList are recomputed on each read.
 */
namespace com.renrador.jnbproxy {
	using System;
	using System.IO;
	using System.Collections;
	using System.Reflection;
	using com.renrador.jnbcore;
	using System.Runtime.CompilerServices;

	/// <summary>
	/// Exception for bad command-line options.
	/// </summary>
	public class OptionsException : ApplicationException {
		public OptionsException(String message) : base(message) {}
	}

	/// <summary>
	/// Class to hold command line options.
	/// </summary>
	public class Options {  
		private string javaPath;
		private string propsPath;
		private bool append;
		private bool help;
		private bool listSupportClasses;
		private bool noSupportingClasses;
		private bool verbose;
		private bool noJava;
		private string classFile;
		private Version versionNumber;
		private Signing signingAction;
		private string keyFile;
		private bool isJSharpCompatible;
		private bool is50Targeted;
		private string jvm;
		private string protocol;
		private string remoteHost;
		private string remotePort;
		private string javaMem;
		private string assemblyList = "";
		private string bcelPath = "";
		/// <summary>
		/// Defaults to the CLASSPATH environment variable, which can be unset and so null; only the
		/// command-line constructor turns null into an empty string.
		/// </summary>
		private string classPath = System.Environment.GetEnvironmentVariable("CLASSPATH");
		private string jaxpPath = "";
		private string jnbcorePath = "";
		private string directory = System.Environment.CurrentDirectory;
		private string assemblyName = "jnbproxies";
		private string workingDirectory = "";
		private string proxiesPath = "";
		private ProxyDirectionType proxyDirection = ProxyDirectionType.DotNetToJava;
		/// <summary>
		/// Stays -1 when every argument was consumed as a switch; otherwise it is the index where
		/// parsing stopped.
		/// </summary>
		private int firstNonoptionArg = -1;
		private bool emptyCmdLine = true;
		private static readonly char[] toTrim = {'"'};
		public Options(String[] args) {
			if (classPath == null) classPath = "";
			int i = 0;
			// Set before parsing, so any argument at all, even an unrecognized one, makes the
			// command line non-empty.
			if (args.Length > 0) emptyCmdLine = false;
			try {
			// Flags advance i by one and switches that take a value advance it by two; reading
			// args[i+1] past the end throws IndexOutOfRangeException, which the handler below
			// turns into a message naming the switch.
			while (i < args.Length) {
				if (args[i] == "/al" || args[i] == "-al") {
					assemblyList = args[i+1];
					// Only double quotes are stripped, and only from the ends, so a quoted list
					// loses its quotes but keeps any inner spaces.
					assemblyList = assemblyList.Trim(toTrim);
					i += 2;
				}
				else if (args[i] == "/cf" || args[i] == "-cf") {
					// /cf is consumed as a flag and sets nothing.
					i++;
				}
				else if (args[i] == "/cp" || args[i] == "-cp") {
					classPath = args[i+1];
					i += 2;
				}
				else if (args[i] == "/bp" || args[i] == "-bp") {
					bcelPath = args[i + 1];
					// A value not ending in .jar or .JAR is treated as a directory and the jar
					// name is appended, adding a separator only when the value lacks a trailing
					// one: on Windows "C:\lib" becomes "C:\lib\" plus the jar name.
					if (!(bcelPath.EndsWith(".jar") || bcelPath.EndsWith(".JAR"))) {
						if (bcelPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
							bcelPath = bcelPath + "bcel-5.1-renrador.jar";
						else
							bcelPath = bcelPath + Path.DirectorySeparatorChar + "bcel-5.1-renrador.jar";
					}
					i += 2;
				}
				else if (args[i] == "/pd" || args[i] == "-pd") {
					// Only "j2n" selects JavaToDotNet; "n2j" and any other value give
					// DotNetToJava.
					if (args[i + 1] == "j2n")
						proxyDirection = ProxyDirectionType.JavaToDotNet;
					else if (args[i + 1] == "n2j")
						proxyDirection = ProxyDirectionType.DotNetToJava;
					else
						// Default if unrecognized
						proxyDirection = ProxyDirectionType.DotNetToJava;
					i += 2;
				}
				else if (args[i] == "/jp" || args[i] == "-jp") {
					jnbcorePath = args[i+1];
					if (!(jnbcorePath.EndsWith(".jar") || jnbcorePath.EndsWith(".JAR"))) {
						if (jnbcorePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
							jnbcorePath = jnbcorePath + "jnbcore.jar";
						else
							jnbcorePath = jnbcorePath + Path.DirectorySeparatorChar + "jnbcore.jar";
					}
					i += 2;
				}
				else if (args[i] == "/xp" || args[i] == "-xp") {
					jaxpPath = args[i+1];
					i += 2;
				}
				else if (args[i] == "/pp" || args[i] == "-pp") {
					propsPath = args[i+1];
					i += 2;
				}
				else if (args[i] == "/d" || args[i] == "-d") {
					directory = args[i+1];
					i += 2;
				}
				else if (args[i] == "/f" || args[i] == "-f") {
					classFile	= args[i+1];
					i += 2;
				}
				else if (args[i] == "/h" || args[i] == "-h") {
					help = true;
					i++;
				}
				else if (args[i] == "/a" || args[i] == "-a") {
					append = true;
					i++;
				}
				else if (args[i] == "/ls" || args[i] == "-ls") {
					listSupportClasses = true;
					i++;
				}
				else if (args[i] == "/n" || args[i] == "-n") {
					assemblyName = args[i+1];
					i += 2;
				}
				else if (args[i] == "/ns" || args[i] == "-ns") {
					noSupportingClasses = true;
					i++;
				}
				else if (args[i] == "/nj" || args[i] == "-nj") {
					noJava = true;
					i++;
				}
				else if (args[i] == "/js" || args[i] == "-js") {
					isJSharpCompatible = true;
					i++;
				}
				else if (args[i] == "/v" || args[i] == "-v") {
					verbose = true;
					i++;
				}
				else if (args[i] == "/t50" || args[i] == "-t50") {
					is50Targeted = true;
					i++;
				}
				else if (args[i] == "/vn" || args[i] == "-vn") {				
					try {
						// A missing value also ends up as "needs a value": the inner catch takes
						// the IndexOutOfRangeException, then reading args[i+1] for the message
						// throws it again for the outer handler.
						versionNumber = new Version(args[i+1]);
					}
					catch (Exception) {
						throw new OptionsException(String.Format(Messages.getMessage("OPTIONS_1"), args[i+1]));
					}
					i += 2;
				}
				else if (args[i] == "/sn" || args[i] == "-sn") {			
					signingAction = Signing.Key;
					keyFile = args[i+1];
					// The key file must already exist when the switch is parsed.
					if (!File.Exists(keyFile))
						throw new OptionsException(String.Format(Messages.getMessage("OPTIONS_2"), keyFile));
					i += 2;
				}
				else if (args[i] == "/snd" || args[i] == "-snd") {
					// /sn and /snd share keyFile and signingAction, so whichever appears last
					// wins.
					signingAction = Signing.DelaySignOnly;
					keyFile = args[i+1];			
					if (!File.Exists(keyFile))
						throw new OptionsException(String.Format(Messages.getMessage("OPTIONS_2"), keyFile));
					i += 2;
				}
				else if (args[i] == "/wd" || args[i] == "-wd") {
					workingDirectory = args[i+1];			
					i += 2;
				}
				else if (args[i] == "/jvm" || args[i] == "-jvm") {
					jvm = args[i+1];
					i += 2;
				}
				else if (args[i] == "/java" || args[i] == "-java") {			
					javaPath = args[i+1];
					i += 2;
				}
				else if (args[i] == "/pro" || args[i] == "-pro") {
					protocol = args[i+1];
					i += 2;
				}
				else if (args[i] == "/host" || args[i] == "-host") {
					remoteHost = args[i+1];
					i += 2;
				}
				else if (args[i] == "/port" || args[i] == "-port") {
					remotePort = args[i+1];
					i += 2;
				}
				else if (args[i] == "/proxiespath" || args[i] == "-proxiespath") {
					proxiesPath = args[i+1];
					i += 2;
				}
				else if (args[i] == "/javamem" || args[i] == "-javamem") {			
					javaMem = args[i+1];
					if (!isValidJavaMemoryValue(javaMem))
						throw new OptionsException(javaMem + " is not a valid Java memory allocation size value");
					i += 2;
				}
				else {
					// The first unrecognized argument ends parsing; it and everything after it are
					// left to the caller through FirstNonoptionArg.
					firstNonoptionArg = i;
					break;
				}
			}
			}
			catch (IndexOutOfRangeException) {
				// the last option takes a value and has none
				throw new OptionsException(args[i] + " needs a value");
			}
		}

		/// <summary>
		/// Null or blank means no setting and passes. Otherwise the text must end in a digit or
		/// k/K/m/M, the part before any suffix must parse as a positive long, and a plain byte
		/// count must be a multiple of 1024. "512m" and "2048" pass, "1000" fails (1000 % 1024 =
		/// 1000), "0k" fails as not positive and "12x" fails on its last character.
		/// </summary>
		public static bool isValidJavaMemoryValue(String javaMemString) {
			if (javaMemString == null || string.Empty.Equals(javaMemString.Trim()))
				return true;
			char lastChar = javaMemString[javaMemString.Length-1];
			if (!(Char.IsDigit(lastChar) || lastChar == 'k' || lastChar == 'K' || lastChar == 'm' || lastChar == 'M'))
				return false;
			bool hasSuffix = false;
			string valueString = javaMemString;
			if (!Char.IsDigit(lastChar)) {
				hasSuffix = true;
				valueString = javaMemString.Substring(0, javaMemString.Length - 1);
			}
			long value;
			try {
				// Non-numeric text, or a value beyond the long range, makes Parse throw, which
				// counts as invalid.
				value = Int64.Parse(valueString);
			}
			catch (Exception) {
				// I'm sure I must be using Exception incorrectly here, but I can't pin down what exception type is raised,
				// so instead I'll catch them all
				return false;
			}
			if (value <= 0)
				return false;
			if (!hasSuffix && ((value % 1024) != 0))
				return false;
			return true;
		}

		/// <summary>
		/// Alternative constructor for cases where the Options object is being created dynamically, either by the GUI
		/// or the build tasks
		/// </summary>
		public Options(String proxyPath, bool isVerbose, String versionString, Signing signingAction, 
			String keyFile, bool isJSharpCompatible, bool is50Targeted) : this(proxyPath, isVerbose, versionString, 
			signingAction, keyFile, isJSharpCompatible, is50Targeted, null) {
		}

		/// <summary>
		/// Supporting classes and Java output are switched off, and proxyPath is split at its last
		/// '/' or '\' into directory and file name, with the file's last extension dropped.
		/// "C:\out\proxies.dll" gives directory "C:\out" and assemblyName "proxies".
		/// "C:\proxies.dll" gives "C:", which becomes "C:\" so it names the drive root. proxyPath
		/// needs a separator and the file name a '.', or Substring throws on the -1 returned.
		/// </summary>
		public Options(String proxyPath, bool isVerbose, String versionString, Signing signingAction, 
			String keyFile, bool isJSharpCompatible, bool is50Targeted, String javaMem) {

			this.noSupportingClasses = true;
			this.noJava = true;
			this.verbose = isVerbose;
			this.isJSharpCompatible = isJSharpCompatible;
			this.is50Targeted = is50Targeted;
			this.javaMem = javaMem;
			char[] sepchar = new Char[] {'/', '\\'};
			int i = proxyPath.LastIndexOfAny(sepchar);
			directory = proxyPath.Substring(0, i);
			if (directory.EndsWith(":"))
				directory += '\\';
			assemblyName = proxyPath.Substring(i+1);
			int j = assemblyName.LastIndexOf('.');
			assemblyName = assemblyName.Substring(0, j);
			try {
				// A null or malformed versionString is reported as OptionsException with the same
				// message as /vn.
				this.versionNumber = new Version(versionString);
			}
			catch (Exception) {
				throw new OptionsException(String.Format(Messages.getMessage("OPTIONS_1"), versionString));
			}
			this.signingAction = signingAction;
			// The key file is checked only when signing is requested, so keyFile may be null with
			// Signing.None.
			if (this.signingAction != Signing.None)
				if (!File.Exists(keyFile))
					throw new OptionsException(String.Format(Messages.getMessage("OPTIONS_3"), keyFile));
			this.keyFile = keyFile;
		}

		/// <summary>
		/// proxiesPath, when set, goes in front of the class path, joined by the platform path
		/// separator: "p.jar" and "a.jar" give "p.jar;a.jar" on Windows.
		/// </summary>
		public String ClassPath { 
			get {
				if (proxiesPath == null || proxiesPath == "")
					return classPath;
				else
					return proxiesPath + Path.PathSeparator + classPath;
			}
		}
		public String JnbcorePath { get { return jnbcorePath; } }
		public String JavaPath { get { return javaPath; } }
		public String JaxpPath { get { return jaxpPath; } }
		public String PropsPath { get { return propsPath; } }
		public String Directory { get { return directory; } }
		public bool Help { get { return help; } }
		public bool ListSupportClasses { get { return listSupportClasses; } }
		public String AssemblyName { get { return assemblyName; } }
		public bool NoSupportingClasses { get { return noSupportingClasses; } }
		public String JavaMem { get { return javaMem; } }
		/// <summary>
		/// Trims whitespace from the stored list and splits it on ';': "a.dll;b.dll" gives two
		/// names, a trailing ';' as in "a.dll;" adds no empty entry, ";;" in the middle keeps an
		/// empty one, and an empty list gives an empty array.
		/// </summary>
		public String[] AssemblyList {
			get {
				assemblyList = assemblyList.Trim();
				int len = assemblyList.Length;
				ArrayList result = new ArrayList();
				int start = 0;
				int end = assemblyList.IndexOf(';', start);
				while (end != -1) {
					string fileName = assemblyList.Substring(start, end - start);
					result.Add(fileName);
					start = end + 1;
					if (start >= len)
						break;
					end = assemblyList.IndexOf(';', start);
				}
				if (end == -1 && len > 0) {
					string fileName = assemblyList.Substring(start);
					result.Add(fileName);
				}
				return (String[]) result.ToArray(typeof(String));
			}
		}
		public String BcelPath { get { return bcelPath; } }
		public ProxyDirectionType ProxyDirection { get { return proxyDirection; } }
		public int FirstNonoptionArg { get { return firstNonoptionArg; } }
		/// <summary>
		/// True only when no arguments were given and no class file was set; the constructors that
		/// take a proxy path leave emptyCmdLine at its initial true, so it reports true for them
		/// too.
		/// </summary>
		public bool EmptyCmdLine { get { return classFile == null && emptyCmdLine; } }
		public bool Append { get { return append; } }
		public String WorkingDirectory { get { return workingDirectory; } }
		public bool Verbose { get { return verbose; } }
		public bool NoJava { get { return noJava; } }
		public String ClassFile { get { return classFile; } }
		public Version VersionNumber { get { return versionNumber; } }
		public Signing SigningAction { get { return signingAction; } }
		public String KeyFile { get { return keyFile; } }
		public bool IsJSharpCompatible { get { return isJSharpCompatible; } }
		public bool Is50Targeted { get { return is50Targeted; } }		
		public String Jvm { get { return jvm; } }
		/// <summary>
		/// Lets callers test for a missing protocol before reading Protocol, which throws on null.
		/// </summary>
		public bool HasNoProtocol { get { return protocol == null; } }
		/// <summary>
		/// Returns a JavaScheme enum corresponding to the string specifying
		/// the communication protocol between the .NET proxies and the Java objects.
		/// </summary>
		public JavaScheme Protocol {
			get {
				if (protocol == null)
					throw new OptionsException(Messages.getMessage("OPTIONS_4"));
				// Case-sensitive single-letter codes: "s" maps to Socket, "b" to Beep and "h" to
				// CallBack; anything else throws.
				switch (protocol) {
					case "s":
						return JavaScheme.Socket;
					case "b":
						return JavaScheme.Beep;
					case "h":
						return JavaScheme.CallBack;
					default:
						throw new OptionsException(String.Format(Messages.getMessage("OPTIONS_5"), protocol));
				}
			}
		}
		public String Host {
			get {
				// Reading Host without a non-blank /host value throws OptionsException.
				if (remoteHost == null || remoteHost.Trim() == "")
					throw new OptionsException(Messages.getMessage("OPTIONS_6"));
				return remoteHost;
			}
		}
		public int Port {
			get {
				try {
					// A missing, non-numeric or out-of-range port makes Parse throw, which is
					// reported as OptionsException.
					return Int32.Parse(remotePort);
				}
				catch (Exception) {
					throw new OptionsException(String.Format(Messages.getMessage("OPTIONS_7"), remotePort));
				}
			}
		}
		public String ProxiesPath { get { return proxiesPath; } }

		/// <summary>
		/// Lists one setting per line with "\r\n" endings and shows the raw classPath without
		/// proxiesPath. The signing, version, protocol, host, port and BCEL, Java and proxies path
		/// settings are not included.
		/// </summary>
		public override String ToString() {
			String ret = "";
			ret += "classPath = "				+ classPath + "\r\n";
			ret += "jnbcorePath = "				+ jnbcorePath + "\r\n";
			ret += "jaxpPath = "				+ jaxpPath + "\r\n";
			ret += "propsPath = "				+ propsPath + "\r\n";
			ret += "directory = "				+ directory + "\r\n";
			ret += "help = "					+ help + "\r\n";
			ret += "listSupportClasses = "		+ listSupportClasses + "\r\n";
			ret += "assemblyName = "			+ assemblyName + "\r\n";
			ret += "noSupportingClasses = "		+ noSupportingClasses + "\r\n";
			ret += "noJava = "					+ noJava + "\r\n";
			ret += "firstNonoptionArg = "		+ firstNonoptionArg + "\r\n";
			ret += "emptyCmdLine = "			+ emptyCmdLine + "\r\n";
			ret += "append = "					+ append + "\r\n";
			ret += "verbose = "					+ verbose + "\r\n";
			ret += "workingDirectory = "		+ workingDirectory + "\r\n";
			ret += "javamem = "					+ javaMem + "\r\n";

			return ret;
		}
	}
}
