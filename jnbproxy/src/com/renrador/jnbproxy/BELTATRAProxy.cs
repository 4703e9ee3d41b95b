using System;
using System.Collections;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Reflection;
using com.renrador.jnbcore;
using com.renrador.jnbproxy.proxym;
namespace com.renrador.jnbproxy {
  /// <summary>
  /// The Proxy Generator.
  /// </summary>
  public class BELTATRAProxy {

    // for start, when polling read first time
    private static int sleepInterval = 2000;
    private static int numTries = 6;
    private static StreamReader read = null;
    private static StreamReader error = null;
    private static bool readHalt = false;
    private static bool errorHalt = false;
    private static char[] refValSeparators = new char[] {' ', '\t'};

    private static Thread pollingThread;
    private static Thread errorPollingThread;


    private static Exception unwindException(TypeInitializationException ex) {
      Exception result = ex;

      while (result != null && result is TypeInitializationException) {
	result = result.InnerException;
      }

      return result;
    }

    /// <summary>
    /// The main program
    /// </summary>
    /// <param name="args">
    /// Command-line arguments.
    /// </param>
    private static void Main(string[] args) 
    {
      Process javaProcess = null;
      Hashtable refValueMap = new Hashtable();
      Hashtable threadTrue = new Hashtable();
      ArrayList printedClasses = new ArrayList();
      
      try {
        String[] allClasses = null;

	bool test = contains(args);
	if (test) {
	  AFlag.flag = true;
	}

	ProxyManager pm;
	try {
	  pm = ProxyMFactory.getInstance("PProxyManager");
	  if (!test) {
	    if (!pm.checkProxy(false)) {
	      StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_1"));
	      StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_2"));
	      return;
	    }
	    if (!pm.canGenerate()) {
	      StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_3"));
	      return;
	    }
	  }

	  StandardIO.Out.WriteLine(pm.getInfo());
	}
	catch (System.Security.Cryptography.CryptographicException) {
	  string dir = System.Environment.SystemDirectory;
	  string letter = Path.GetPathRoot(dir);
	  
	  StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_4"));
	  StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_5"));
	  StandardIO.Out.WriteLine(letter + "Documents and Settings\\All Users\\Application Data\\Microsoft\\Crypto\\RSA\\MachineKeys");
	  return;
	}
	catch (System.TypeInitializationException tie) {
	  if (tie.TypeName == "com.renrador.jnbproxy.proxym.ProxyMFactory") {
	    if(tie.InnerException != null && tie.InnerException.InnerException is System.Security.Cryptography.CryptographicException) {
	      string dir = System.Environment.SystemDirectory;
	      string letter = Path.GetPathRoot(dir);
	      System.Console.WriteLine(Messages.getMessage("JNBPROXY_4") + " " + Messages.getMessage("JNBPROXY_5") + letter + "Documents and Settings\\All Users\\Application Data\\Microsoft\\Crypto\\RSA\\MachineKeys", "Error");
	      return;
	    }
	    else {
	      throw tie;
	    }
	  }
	  else {
	    throw tie;
	  }
	}

	Options options = new Options(args);

	if (options.Help || options.EmptyCmdLine || (!options.Help && (options.ClassFile == null) && (options.FirstNonoptionArg == -1))) {
	  StandardIO.Out.WriteLine();
	  StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_6"));
	  StandardIO.Out.WriteLine();
	  StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_7"));
	  StandardIO.Out.WriteLine();
	  StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_8"));
	  StandardIO.Out.WriteLine();
	  StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_9"));
	  StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_10"));
	  StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_11"));
	  StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_12"));
	  StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_13"));
	  StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_14"));
	  StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_15"));
	  StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_16"));
	  StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_60"));
	  StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_17"));
	  StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_18"));
	  StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_19"));
	  StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_20"));
	  StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_21"));
	  StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_22"));
	  StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_23"));
	  StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_24"));
	  StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_25"));
	  StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_26"));
	  StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_27"));
	  StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_28"));
	  StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_29"));
	  StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_30"));
	  StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_31"));
	  StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_32"));
	  StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_33"));
	  StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_34"));
	  return;
	}

	/* Generation Direction Options of J2N and N2J 
         * J2N = Generate Java proxies for .NET classes (Java-to-C# interoperability)
         * N2J = Generate .NET proxies for Java classes (C#-to-Java interoperability)
         */
	AppDomain dotNetAssembliesAppDomain = null;
	DotNetAssemblies dotNetAssemblies = null;
	IClassTree ct = null;
	if (options.ProxyDirection == ProxyDirectionType.JavaToDotNet) {        // Generate Java proxies for .NET classes
          if (ProxyMFactory.getInstance("PProxyManager").isExpress()) {
            StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_35"));
            return;
          }
	  try {
	    if ((options.ListSupportClasses == false) && (options.Directory != null) && (options.AssemblyName != null)) {
	      String name = Path.Combine(options.Directory, options.AssemblyName + ".jar");
	      File.Delete(name);
	    }
	  }
	  catch (Exception) {
	    StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_36"));
	    return;
	  }
	  
	  dotNetAssembliesAppDomain = AppDomain.CreateDomain("dotNetAssemblies");
	  dotNetAssemblies = (DotNetAssemblies)dotNetAssembliesAppDomain.CreateInstanceAndUnwrap("ixvevio", "com.renrador.jnbproxy.DotNetAssemblies");

	  String[] assemblies = options.AssemblyList;
	  dotNetAssemblies.loadAssemblies(assemblies);	// loads 0 or more assemblies

	  ct = ClassTreeFactory.createClassTree(CIOrigination.J2NGENERATION, dotNetAssembliesAppDomain);

	  if (options.ClassFile == null) {                      // class names are on the command line
	    for (int i = options.FirstNonoptionArg; i < args.Length; i++) {
	      try {
		ct.addClass(args[i], !options.NoSupportingClasses);
	      }
	      catch (ClassNotFoundException) {
		if (!printedClasses.Contains(args[i])) {
		  StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_37"), args[i]);
		  printedClasses.Add(args[i]);
		}
	      }
	      catch (UnsupportedClassVersionError wcfe) {
		if (!printedClasses.Contains(wcfe.Message)) {
		  StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_38"), wcfe.Message);
		  printedClasses.Add(wcfe.Message);
		}
	      }
	      catch (VerifyError ve) {
		if (!printedClasses.Contains(ve.Message)) {
		  StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_61"), ve.Message);
		  printedClasses.Add(ve.Message);
		}
	      }
	      catch (IncompatibleClassChangeError icc) {
		if (!printedClasses.Contains(args[i])) {
		  StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_62"), args[i], icc.Message);
		  printedClasses.Add(args[i]);
		}
	      }
	      catch (MissingTypeException) {
		if (!printedClasses.Contains(args[i])) {
		  StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_37"), args[i]);
		  printedClasses.Add(args[i]);
		}
	      }
	      catch (NoClassDefFoundError nde) {

		String message = nde.JavaExceptionMessage.Replace('/', '.');
		if (!printedClasses.Contains(message)) {
		  StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_37"), message);
		  printedClasses.Add(message);
		}
	      }
	      catch (FileNotFoundException fnfe) {
		if (!printedClasses.Contains(args[i])) {
		  StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_39"), args[i], fnfe.FileName);
		  printedClasses.Add(string.Format(Messages.getMessage("JNBPROXY_40"), args[i], fnfe.FileName));
		}
	      }
	    }
	  }
	  else {		// file name with class names in it ...
      
	    StreamReader sr = new StreamReader(File.OpenRead(options.ClassFile));

	    string line = sr.ReadLine();
	    if (line != null) {
	      line = line.Trim();
	    }

	    while (line != null) {
	      if (!line.Equals("")) {
		/*
		  Parsing names
		*/
		int index = line.IndexOfAny(refValSeparators);
		ReferenceValueOptions refOrValueFlag;

		// org.apache.struts.action.ActionServlet -r

		if (index == -1) {	// no flags given
		  refOrValueFlag = ReferenceValueOptions.REFERENCE;
		}
		else {
		  String l = line;
		  line = l.Substring(0, index);
		  string temp = l.Substring(index).Trim();

		  if (temp.IndexOf('r') != -1) {	// if there's an r anywhere
		    refOrValueFlag = ReferenceValueOptions.REFERENCE;
		  }
		  else if (temp.IndexOf('f') != -1) {	// if there's an f anywhere
		    refOrValueFlag = ReferenceValueOptions.FRAGILE;
		  }
		  else if (temp.IndexOf('m') != -1) {
		    if (DotNetClassInfo.isMappable(line)) {

			refOrValueFlag = ReferenceValueOptions.VALUE_MAPPED;
		    }
		    else {
		      refOrValueFlag = ReferenceValueOptions.REFERENCE;
		      StandardIO.Out.WriteLine(string.Format(Messages.getMessage("JNBPROXY_41"),line));
		    }
		  }
		  else {
		    refOrValueFlag = ReferenceValueOptions.REFERENCE;
		  }
		}

		refValueMap[line] = refOrValueFlag;

		/*
		  Generating classes
		*/
		try {
		  ct.addClass(line, !options.NoSupportingClasses);
		}
		catch (ClassNotFoundException) {
		  if (!printedClasses.Contains(line)) {
		    StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_37"), line);
		    printedClasses.Add(line);
		  }
		}
		catch (UnsupportedClassVersionError wcfe) {
		  if (!printedClasses.Contains(wcfe.Message)) {
		    StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_38"), wcfe.Message);
		    printedClasses.Add(wcfe.Message);
		  }
		}
		catch (IncompatibleClassChangeError icc) {
		  if (!printedClasses.Contains(line)) {
		    StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_62"), line, icc.Message);
		    printedClasses.Add(line);
		  }
		}
		catch (VerifyError ve) {
		  if (!printedClasses.Contains(ve.Message)) {
		    StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_61"), ve.Message);
		    printedClasses.Add(ve.Message);
		  }
		}
		catch (NoClassDefFoundError nde) {
		    String message = nde.JavaExceptionMessage.Replace('/', '.');
		  if (!printedClasses.Contains(message)) {
		    StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_37"), message);
		    printedClasses.Add(message);
		  }
		}
		catch (MissingTypeException mte) {
		  if (!printedClasses.Contains(mte.Message)) {
		    StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_37"), mte.Message);
		    printedClasses.Add(mte.Message);
		  }
		}
		catch (FileNotFoundException fnfe) {
		  if (!printedClasses.Contains(line)) {
		    StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_39"), line, fnfe.FileName);
		    printedClasses.Add(string.Format(Messages.getMessage("JNBPROXY_40"), line, fnfe.FileName));
		  }
		}
	      }
	      line = sr.ReadLine();
	      if (line != null) {
		line = line.Trim();
	      }
	    }
	    sr.Close();
	  }
	  allClasses = ct.printSupportingClasses();
	  if (options.ListSupportClasses) {
	    StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_42"));
	    for (int i=0; i<allClasses.Length; i++) {
	      StandardIO.Out.WriteLine(allClasses[i]);
	    }
	    readHalt = true;
	    errorHalt = true;
	    return;
	  }
	}
	/*
	  Setup the remoting outpost.
	 */
	if ((options.HasNoProtocol == false) && options.Protocol == JavaScheme.IpC) {
	  try {
	    if ((options.JavaMem != null) && (!String.Empty.Equals(options.JavaMem))) {
	      String[] exargs = new String[] {"-Xmx" + options.JavaMem};
	      BELTATRARemotingConfiguration.specifyRemotingConfiguration(JavaScheme.IpC, options.Jvm, options.JnbcorePath, options.BcelPath, options.ClassPath, exargs);
	    }
	    else {
	      BELTATRARemotingConfiguration.specifyRemotingConfiguration(JavaScheme.IpC, options.Jvm, options.JnbcorePath, options.BcelPath, options.ClassPath);
	    }
	  }
	  catch (System.Runtime.Remoting.RemotingException re) {
	    StandardIO.Out.WriteLine(re.Message);
	    return;
	  }
	}
	else if (!options.HasNoProtocol) {
	  try {
	    BELTATRARemotingConfiguration.specifyRemotingConfiguration(options.Protocol, options.Host, options.Port);
	  }
	  catch (System.Runtime.Remoting.RemotingException re) {
	    StandardIO.Out.WriteLine(re.Message);
	    return;
	  }
	}

	if (needJavaSide(options)) {
	  /*
	    Compute the path for it.
	  */
	  String cp = null;
	  String prp = null;
	  String serverprop = null;
	  try {
	    cp = combinePaths(options.JaxpPath, options.JnbcorePath, options.BcelPath, options.ClassPath);
	    if (options.HasNoProtocol) {
	      prp = getPropsPath(options.PropsPath, options.JnbcorePath);
	    }
	    else {
	      if (options.Protocol == JavaScheme.Tcp) {
		serverprop = "/p javaSide.serverType=tcp";
	      }
	      else {
		serverprop = "/p javaSide.serverType=http";
	      }
	      try {
		serverprop = serverprop + " /p javaSide.port=" + options.Port;
	      }
	      catch (OptionsException oe) {
		StandardIO.Out.WriteLine(oe.Message);
		return;
	      }
	    }
	  }
	  catch (MissingClasspathException) {
	    StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_43"));
	    return;
	  }
	  catch (MissingPropspathException) {
	    StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_44"));
	    return;
	  }

	  /*
	    Run it
	  */

	  string xOption = "";
	  if ((options.JavaMem != null) && (!String.Empty.Equals(options.JavaMem)))
	    xOption = xOption + " -Xmx" + options.JavaMem;

	  try {
	    StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_45"));
	    ProcessStartInfo startInfo = new ProcessStartInfo();
	    if (options.JavaPath != null) {
	      startInfo.FileName = options.JavaPath;
	    }
	    else {
	      startInfo.FileName = "java.exe";
	    }
	    if (options.HasNoProtocol) {
	      startInfo.Arguments = "-cp " + cp + xOption + " com.renrador.jnbcore.BELTATRAMain /props \"" + Path.Combine(prp, "jnbcore.properties") + "\"";
	    }
	    else {
	      startInfo.Arguments = "-cp " + cp + xOption + " com.renrador.jnbcore.BELTATRAMain " + serverprop;
	    }
	    startInfo.UseShellExecute = false;
	    startInfo.RedirectStandardOutput = true;
	    startInfo.RedirectStandardError = true;
	    startInfo.WorkingDirectory = options.WorkingDirectory;
	    startInfo.CreateNoWindow = true;
	    javaProcess = Process.Start(startInfo);

	    // poll until exit from Java process
	    read = javaProcess.StandardOutput;



	    error = javaProcess.StandardError;
	    
	    readHalt = false;
	    errorHalt = false;
	    pollingThread = new Thread(new ThreadStart(javaOutputPoller));
	    pollingThread.Start();
	    errorPollingThread = new Thread(new ThreadStart(javaErrorPoller));
	    errorPollingThread.Start();


	    Thread.Sleep(500);
	  }
	  catch (System.ComponentModel.Win32Exception) {
	    string dir = System.Environment.SystemDirectory;
	    string letter = Path.GetPathRoot(dir);
	    
	    StandardIO.Out.WriteLine(string.Format(Messages.getMessage("JNBPROXY_46"), letter)
				  );
	    return;
	  }
	  catch (InvalidOperationException ioe) {
	    StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_47")  + " " + ioe.Message);
	    return;
	  }
	}

	/*
	  Instantiate Java side
	*/
	JavaSide js;
	try {
	  js = JavaSide.getInstance();
	}
	catch (JavaSideInitializationException) {
	  StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_48"));
	  if (javaProcess != null) {
	    if (!javaProcess.HasExited) {
	      javaProcess.Kill();
	      javaProcess = null;
	    }
	  }
	  readHalt = true;
	  errorHalt = true;
	  return;
	}

	bool javaSideReady = js.waitUntilReady(sleepInterval, numTries);

	if (!options.NoJava) {
	  if (options.HasNoProtocol || options.Protocol != JavaScheme.IpC) {

	    if ((javaSideReady == false) || javaProcess == null || javaProcess.HasExited) {
	      StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_49"));

	      readHalt = true;
	      errorHalt = true;
	      return;
	    }
	  }
	}

	/*
	  .Net to Java generation
	*/
	if (options.ProxyDirection == ProxyDirectionType.DotNetToJava) {   // Generate .NET proxies for Java classes
       
	  ct = null;
	  StreamReader sr = null;
	  try {
	    ct = new ClassTree();

	    if (options.ClassFile == null) {
	      for (int i = options.FirstNonoptionArg; i < args.Length; i++) {
		try {

		  ct.addClass(args[i], !options.NoSupportingClasses);
		}
		catch (ClassNotFoundException) {
		  if (!printedClasses.Contains(args[i])) {
		    StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_37"), args[i]);
		    printedClasses.Add(args[i]);
		  }
		}
		catch (NoClassDefFoundError nde) {
		  string message = nde.JavaExceptionMessage.Replace('/', '.');
		  if (!printedClasses.Contains(message)) {
		    StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_37"), message);
		    printedClasses.Add(message);
		  }
		}
		catch (UnsupportedClassVersionError wcfe) {
		  if (!printedClasses.Contains(wcfe.Message)) {
		    StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_38"), wcfe.Message);
		    printedClasses.Add(wcfe.Message);
		  }
		}
		catch (IncompatibleClassChangeError icc) {
		  if (!printedClasses.Contains(args[i])) {
		    StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_62"), args[i], icc.Message);
		    printedClasses.Add(args[i]);
		  }
		}
		catch (VerifyError ve) {
		  if (!printedClasses.Contains(ve.Message)) {
		    StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_61"), ve.Message);
		    printedClasses.Add(ve.Message);
		  }
		}
	      }
	    }
	    else {		// file name with class names in it ...
      
	      sr = new StreamReader(File.OpenRead(options.ClassFile));

	      string line = sr.ReadLine();
	      if (line != null) {
		line = line.Trim();
	      }
	      while (line != null) {
		if (!line.Equals("")) {

		  /*
		    Parse
		  */
		  int index = line.IndexOfAny(refValSeparators);


		  ReferenceValueOptions refOrValueFlag;
		  bool tFlag;

		  if (index == -1) {	// no flags given
		    refOrValueFlag = ReferenceValueOptions.REFERENCE;
		    tFlag = false;
		  }
		  else {
		    String l = line;
		    line = l.Substring(0, index);
		    string temp = l.Substring(index).Trim();

		    if (temp.IndexOf('r') != -1) {	// if there's an r anywhere
		      refOrValueFlag = ReferenceValueOptions.REFERENCE;
		    }
		    else if (temp.IndexOf('f') != -1) {	// if there's an f anywhere
		      refOrValueFlag = ReferenceValueOptions.FRAGILE;
		    }
		    else if (temp.IndexOf('j') != -1) {	// if there's a j anywhere
		      refOrValueFlag = ReferenceValueOptions.VALUE;
		    }
		    else if (temp.IndexOf('m') != -1) {
		      if (ClassInfo.isMappable(line)) {
			refOrValueFlag = ReferenceValueOptions.VALUE_MAPPED;
		      }
		      else {
			refOrValueFlag = ReferenceValueOptions.REFERENCE;
			StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_41"),line);
		      }
		    }
		    else {
		      refOrValueFlag = ReferenceValueOptions.REFERENCE;
		    }

		    if (temp.IndexOf('t') != -1) {
		      tFlag = true;
		    }
		    else {
		      tFlag = false;
		    }
		  }

		  refValueMap[line] = refOrValueFlag;
		  threadTrue[line] = tFlag;
		  /*
		    Generate
		  */
		  try {
		    ct.addClass(line, !options.NoSupportingClasses);
		  }
		  catch (ClassNotFoundException) {
		    if (!printedClasses.Contains(line)) {
		      StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_37"), line);
		      printedClasses.Add(line);
		    }
		  }
		  catch (NoClassDefFoundError nde) {
		    string message = nde.JavaExceptionMessage.Replace('/', '.');
		    if (!printedClasses.Contains(message)) {
		      StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_37"), message);
		      printedClasses.Add(message);
		    }
		  }
		  catch (UnsupportedClassVersionError wcfe) {
		    if (!printedClasses.Contains(wcfe.Message)) {
		      StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_38"), wcfe.Message);
		      printedClasses.Add(wcfe.Message);
		    }
		  }
		  catch (VerifyError ve) {
		    if (!printedClasses.Contains(ve.Message)) {
		      StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_61"), ve.Message);
		      printedClasses.Add(ve.Message);
		    }
		  }
		  catch (IncompatibleClassChangeError icc) {
		    if (!printedClasses.Contains(line)) {
		      StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_62"), line, icc.Message);
		      printedClasses.Add(line);
		    }
		  }
		}
		line = sr.ReadLine();
		if (line != null) {
		  line = line.Trim();
		}

	      }
	    }

	    allClasses = ct.printSupportingClasses();

	    if (options.ListSupportClasses) {
	      StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_42"));
	      for (int i=0; i<allClasses.Length; i++) {
		StandardIO.Out.WriteLine(allClasses[i]);
	      }
	      readHalt = true;
	      errorHalt = true;
	      return;
	    }
	  }
	  catch (TypeInitializationException tie) {
	    Exception ex = unwindException(tie);
	    if (ex != null && ex is InvalidLicenseException) {
	      StandardIO.Out.WriteLine(ex.Message);
	    }
	    else {
	      StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_50"));
	    }
	  
	    readHalt = true;
	    errorHalt = true;
	    return;
	  }
	  catch (System.Net.Sockets.SocketException) {
	    StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_51"));
	    readHalt = true;
	    errorHalt = true;
	    return;
	  }
	  catch (FileNotFoundException) {
	    StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_52"));
	    js.close();
	    readHalt = true;
	    errorHalt = true;
	    return;
	  }
	  finally {
	    if (sr != null) {
	      sr.Close();
	    }
	  }
	}
	ArrayList missingClasses = null;
        ArrayList eeClassNames = null;
	pm = ProxyMFactory.getInstance("PProxyManager");
	
	if (pm.isExpress() && allClasses.Length > 10) {
	  StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_53"), allClasses.Length, 10);
	  StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_54"));
	  return;
	}

	if (options.ProxyDirection == ProxyDirectionType.DotNetToJava) {   // Generate .NET proxies for Java classes
          GenProxyResult gpr = generateProxies(allClasses, options, refValueMap, threadTrue);
	  missingClasses = gpr.MissingClasses;
	  eeClassNames = gpr.EEClasses;
	}
	else { // (options.ProxyDirection == ProxyDirectionType.JavaToDotNet)     // Generate Java proxies for .NET classes
	  generateJavaProxies(allClasses, options, dotNetAssembliesAppDomain, refValueMap);
	}
	

	if (printedClasses.Count != 0) {
	  StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_55"));
	  for (int i=0; i<printedClasses.Count; i++) {
	    StandardIO.Out.WriteLine(printedClasses[i]);
	  }
	}

	if (missingClasses != null && missingClasses.Count != 0) {
	  StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_56"));
	  for (int i=0; i<missingClasses.Count; i++) {
	    StandardIO.Out.WriteLine(missingClasses[i]);
	  }
	}

	if (eeClassNames != null && eeClassNames.Count != 0) {
	  StandardIO.Out.WriteLine(Messages.getMessage("JNBPROXY_57"));
	  for (int i=0; i<eeClassNames.Count; i++) {
	    StandardIO.Out.WriteLine(eeClassNames[i]);
	  }
	}


	/*
	  Clean up open threads after we're done.
	 */
	if (!options.NoJava) {
	  js.close();
	  if (javaProcess != null) {
	    javaProcess.WaitForExit();
	  }
	  readHalt = true;
	  errorHalt = true;
	}
      } 
      catch (OptionsException oe) {
	System.Console.WriteLine(Messages.getMessage("JNBPROXY_58") + " " + oe.Message);
	if (javaProcess != null) {
	  if (!javaProcess.HasExited) {
	    javaProcess.Kill();
	    javaProcess = null;
	  }
	}
	try {
	  Process.GetCurrentProcess().Kill();
	}
	catch (System.InvalidOperationException) {};
      }
      catch (Exception e) {

	ErrorLogger.logException(e);
	System.Console.WriteLine(ErrorLogger.LogMessage);

	if (javaProcess != null) {
	  if (!javaProcess.HasExited) {
	    javaProcess.Kill();
	    javaProcess = null;
	  }
	}
	try {
	  Process.GetCurrentProcess().Kill();
	}
	catch (System.InvalidOperationException) {};
      }
      finally {
	// kill the Java process and the pollers
	try {
	  if ((javaProcess != null) && (!javaProcess.HasExited)) {
	    javaProcess.Kill();
	    javaProcess = null;
	  }
	  if (pollingThread != null && pollingThread.IsAlive) {
	    pollingThread.Abort();
	  }
	  if (errorPollingThread != null && errorPollingThread.IsAlive) {
	    errorPollingThread.Abort();
	  }
	}
	catch (InvalidOperationException) {};
      }
    }


  internal class GenProxyResult {

    private ArrayList missingClasses;
    private ArrayList eeClasses;

    public GenProxyResult(ArrayList missingClasses, ArrayList eeClasses) {
      this.missingClasses = missingClasses;
      this.eeClasses = eeClasses;
    }

    public ArrayList MissingClasses {
      get {
	return missingClasses;
      }
    }

    public ArrayList EEClasses {
      get {
	return eeClasses;
      }
    }
  }

    private static bool contains(String[] args) {
      bool classflag = false;
      bool path = false;
      foreach(String arg in args) {
	if ("/cf".Equals(arg)) {
	  classflag = true;
	  break;
	}
      }
      for (int i=0; i<args.Length; i++) {
	if ("/pd".Equals(args[i])) {
	    if ((i+1 < args.Length) && "j2n".Equals(args[i+1])) {
		path = true;
		break;
	    }
	}
      }
      if (classflag) {
	  return path;
      }
      return false;
    }
    private static bool needJavaSide(Options options) {
      return !(options.NoJava || 
	       (!options.HasNoProtocol && options.Protocol == JavaScheme.IpC) || 
	       (options.ProxyDirection != ProxyDirectionType.DotNetToJava && options.ListSupportClasses));
    }

    private static void javaOutputPoller() {
      String line;
      while (readHalt == false) {
	line = read.ReadLine();
	if (line != null) {
	  StandardIO.Out.WriteLine(line);
	}
      }
    }

    private static void javaErrorPoller() {
      String line;
      while (errorHalt == false) {
	line = error.ReadLine();
	if (line != null) {
	  StandardIO.Error.WriteLine(line);
	}
      }
    }

    /// Start .Net to Java Generation

    private static GenProxyResult generateProxies(string[] classes, Options options, Hashtable refValueMap, Hashtable threadTrue) {
      StandardIO.Out.WriteLine("\r\n" + Messages.getMessage("JNBPROXY_59") + "\r\n");
      ConsoleReferenceValueData rp = new ConsoleReferenceValueData(ProxyDirectionType.DotNetToJava);
      foreach (String s in classes) {
	if (refValueMap[s] != null) {
	  rp.addData(s, (ReferenceValueOptions)refValueMap[s]);
	}
	else {
	  rp.addData(s, ReferenceValueOptions.REFERENCE);
	}
      }
                    
        ProxyAssembly pa = new ProxyAssembly(classes, rp, threadTrue, options.AssemblyName, options.Directory, options.Append, options.Verbose, options.NoSupportingClasses, options.VersionNumber, options.SigningAction, options.KeyFile, options.IsJSharpCompatible);

	
        return new GenProxyResult(pa.MissingClasses, pa.EEClasses);
    }

    /// End .Net to Java Generation. Start Java to .Net Generation

    private static void generateJavaProxies(string[] classes, Options options, AppDomain dotNetAssembliesAppDomain, Hashtable refValueMap) {
      StandardIO.Out.WriteLine("\r\n" + Messages.getMessage("JNBPROXY_59") + "\r\n");
      ConsoleReferenceValueData rp = new ConsoleReferenceValueData(ProxyDirectionType.JavaToDotNet, dotNetAssembliesAppDomain);
      foreach (String s in classes) {
	if (refValueMap[s] != null) {
	  rp.addData(s, (ReferenceValueOptions)refValueMap[s]);
	}
	else {
	  rp.addData(s, ReferenceValueOptions.REFERENCE);
	}
      }

      ProxyJarFile pjf = new ProxyJarFile(Path.Combine(options.Directory, options.AssemblyName + ".jar"), options.Is50Targeted);

      ArrayList notGenerated = new ArrayList();
      // Hashtable for searching for existing classes


      Hashtable classHash = new Hashtable();

      foreach (string className in classes) {
	classHash[className] = null;
      }
      for (int i=0; i<classes.Length; i++) {
	rp.dotNetValidate(classes[i]);

	ReferenceValueOptions rvo = rp.refOrValue(classes[i]);

	try {
	  IClassInfo ci = ClassInfoFactory.createClassInfo(CIOrigination.J2NGENERATION,
							     classes[i],classes, dotNetAssembliesAppDomain);

	  StandardIO.Out.WriteLine("{0}/{1}: {2}...", i+1,classes.Length, classes[i]);

	  JavaProxyClass jpc;

	  if (ci.isInterface) {
	    jpc = pjf.addInterface(ci.className, ci.interfaces, 
				   ci.nestedClasses, ci.interfaceFlags,
				   (int) rp.refOrValue(ci.className),
				   options.Is50Targeted, ci.isFinal);
	  }
	  else {
	    jpc = pjf.addClass(ci.className, ci.superclassName, 
			       ci.interfaces, ci.nestedClasses, ci.superclassChain,
			       ci.interfaceFlags, ci.isAbstract, ci.isDelegate,
			       (int) rp.refOrValue(ci.className),
			       options.Is50Targeted, ci.isFinal, ci.isEnum, ci.enumNames);

	    if ((options.Is50Targeted) && (ci.isEnum)) {
	      continue;	// don't build any of the connected info for an enum!
	    }
	  }

	  if (ci.isDelegate) {
	    BELTATRAMethodInfo[] methInfs = ci.methods;
	    foreach(BELTATRAMethodInfo mInf in methInfs) {
	      if ((mInf.methodName == "Invoke") && (mInf.isPublic) &&(!mInf.isSpecialName) && (mInf.isGeneratable)) {
		int len = mInf.modifiers.Length;
		String[] methMods = new string[len+1];
		mInf.modifiers.CopyTo(methMods, 0);
		methMods[len] = "abstract";
		bool b = jpc.addMethod(methMods,
					      mInf.methodName,
					      mInf.paramClasses,
					      mInf.returnClass,
					      options.Is50Targeted && mInf.isVarArgs,
					      mInf.refersToExistingClasses(classHash));
	  
		if (!b) {
		  notGenerated.Add(mInf);
		}
	      }
	    }
	  }
	  else {
	    if (rvo != ReferenceValueOptions.REFERENCE) {
	      jpc.addConstructor(new String[0]);
	    }
	    else {
	      BELTATRAConstructorInfo[] conInfs = ci.constructors;
	      foreach(BELTATRAConstructorInfo cInf in conInfs) {
		if (cInf.isPublic && cInf.isGeneratable) {
		  bool b = jpc.addConstructor(cInf.paramClasses, options.Is50Targeted && cInf.isVarArgs, 
					      cInf.refersToExistingClasses(classHash));
		  
		  if (!b) {
		    notGenerated.Add(cInf);
		  }
		}
	      }
	    }

	    BELTATRAFieldInfo[] fInfs = ci.fields;
	    foreach(BELTATRAFieldInfo fInf in fInfs) {
	      if (fInf.isPublic && fInf.isGeneratable) {
		bool b = jpc.addField(
				      fInf.fieldName,
				      fInf.className,
				      fInf.modifiers,
				      fInf.val,
				      fInf.numClassGenericParams);
	  
		if (!b) {
		  notGenerated.Add(fInf);
		}
	      }
	    }

	    BELTATRAMethodInfo[] methInfs = ci.methods;
	    foreach(BELTATRAMethodInfo mInf in methInfs) {
	      if ((mInf.isPublic) &&(!mInf.isSpecialName) && (mInf.isGeneratable)) {
		bool b = jpc.addMethod(mInf.modifiers,
					      mInf.methodName,
					      mInf.paramClasses,
					      mInf.returnClass,
					      options.Is50Targeted && mInf.isVarArgs,
					      mInf.refersToExistingClasses(classHash));
	  
		if (!b) {
		  notGenerated.Add(mInf);
		}
	      }
	    }

	    BELTATRAPropertyInfo[] propInfs = ci.properties;
	    foreach(BELTATRAPropertyInfo pInf in propInfs) {
	      if (pInf.isPublic && pInf.isGeneratable) {
		bool b = jpc.addProperty(pInf.modifiers,
						pInf.propertyName,
						pInf.propertyType,
						pInf.hasGetMethod,
						pInf.hasSetMethod,
						pInf.indexerClasses,
						pInf.numClassGenericParams,
						options.Is50Targeted && pInf.isVarArgs,
						pInf.refersToExistingClasses(classHash));
					
		if (!b) {
		  notGenerated.Add(pInf);
		}
	      }
	    }

	    BELTATRAEventInfo[] eventInfs = ci.events;
	    foreach(BELTATRAEventInfo eInf in eventInfs) {
	      if (eInf.isPublic) {
		bool b = jpc.addEvent(eInf.modifiers,
				      eInf.eventName,
				      eInf.eventType,
				      eInf.hasAddMethod,
				      eInf.hasRemoveMethod,
				      eInf.numClassGenericParams);
	  
		if (!b) {
		  notGenerated.Add(eInf);
		}
	      }
	    }
	  }
	}
	catch (TargetInvocationException tie) {
	  Exception innerException = tie.InnerException;
	  if (innerException is MissingTypeException) {
	    continue;
	  }
	    throw;
	}
      }

      pjf.close();

      NotGeneratedInfo.show(notGenerated);
    }


    /// End Java to .Net Generation

    private static string combinePaths(string jaxpPath, string jnbcorePath, string bcelPath, string classPath) {
      if (classPath == null) {
	throw new MissingClasspathException();

      }
       
      char[] trimmers = {'\"'};

      jaxpPath = jaxpPath.Trim(trimmers);
      jnbcorePath = jnbcorePath.Trim(trimmers);
      classPath = classPath.Trim(trimmers);
      bcelPath = bcelPath.Trim(trimmers);

      string environmentEntry = "";
      if (jnbcorePath.Length == 0 || bcelPath.Length == 0) {
	environmentEntry = System.Environment.GetEnvironmentVariable("CLASSPATH");
	if (environmentEntry == null) {
	  throw new MissingClasspathException();
	}
	environmentEntry = environmentEntry.Trim(trimmers);
	environmentEntry = Path.PathSeparator + environmentEntry;
      }

      return "\"" + jaxpPath + Path.PathSeparator + jnbcorePath + Path.PathSeparator + bcelPath + Path.PathSeparator + classPath + environmentEntry + "\"";
    }

    private static string getPropsPath(string propsPath, string jnbcorePath) {
      string result = null;
      
      char[] trimmers = {'\"', ';'};

      string jp = "";
      if (jnbcorePath != null) {
	jp = jnbcorePath.Trim(trimmers);
      }

      if (propsPath != null) {
	propsPath = propsPath.Trim(trimmers);
	result = propsPath;
      }
      else {
	if (jp.Length == 0) {
	  throw new MissingPropspathException();
	}

	if (jp.IndexOf(';') != -1) {

	  throw new MissingPropspathException();
	}

	if (jp.EndsWith(".jar") || jp.EndsWith(".JAR")) {

	  result = jp.Substring(0, jp.Length - 11);	// substring eliminates jnbcore.jar 
	} 
	else {
	  result = jp;
	}
      }
      return result;
    }

  }
}
