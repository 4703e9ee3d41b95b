using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using com.renrador.jnbcore;
using com.renrador.jnbproxy;
using com.renrador.jnbproxy.proxym;
using Xunit;

namespace tests {
	/// <summary>N2J: .NET proxies for Java classes, through the pieces BELTATRAProxy.generateProxies calls, against a Java side
	/// whose class path holds classes javac'd here.</summary>
	public class N2JTests : IDisposable {
		static readonly string classes = javac(
			"package demo; public class Greeter { public static int made; public String name;"
			+ " public Greeter(String name) { this.name = name; made++; }"
			+ " public String greet(String who) { return \"Hello \" + who + \", \" + name; }"
			+ " public int add(int a, int b) { return a + b; }"
			+ " public Helper helper() { return new Helper(); }"
			+ " public java.util.List<String> names() { return java.util.List.of(name, \"x\"); }"
			+ " public void fail(String m) throws BadThing { throw new BadThing(m); }"
			+ " public static class Helper { public long twice(long x) { return 2 * x; } } }",
			"package demo; public class BadThing extends Exception { public BadThing(String m) { super(m); } }",
			"package javax.jms; public class Queue { }");
		static ProxyAssembly fullPa;
		static Assembly full;
		readonly JavaSideFixture java = new JavaSideFixture();
		readonly string dir = Bin.tempDir();

		static string javac(params string[] sources) {
			string d = Bin.tempDir(), files = "";
			foreach (string s in sources) {
				string f = s.Substring(s.IndexOf("public class ") + 13).Split(' ')[0] + ".java";
				File.WriteAllText(Path.Combine(d, f), s);
				files += " " + f;
			}
			using (Process p = Process.Start(new ProcessStartInfo("javac", "-d ." + files) { UseShellExecute = false, WorkingDirectory = d }))
				p.WaitForExit();
			return d;
		}

		public N2JTests() {
			java.port = JavaSideFixture.freePort();
			java.process = Process.Start(new ProcessStartInfo("java", "-cp \"" + Path.Combine(Bin.dir, "jnbcore.jar") + Path.PathSeparator + classes
				+ "\" com.renrador.jnbcore.BELTATRAMain /p javaSide.port=" + java.port) { UseShellExecute = false });
			BELTATRARemotingConfiguration.specifyRemotingConfiguration(JavaScheme.Beep, "localhost", java.port);
			Assert.True(JavaSide.getInstance().waitUntilReady(100, 100));
		}

		public void Dispose() {
			java.Dispose();
		}

		static string[] tree(bool supporting, params string[] names) {
			IClassTree ct = ClassTreeFactory.createClassTree(CIOrigination.JAVA_SIDE_STATIC, null);
			foreach (string n in names) ct.addClass(n, supporting);
			return ct.printSupportingClasses();
		}

		ProxyAssembly generate(string name, string[] cls, bool noSupporting, bool append = false, bool verbose = false,
				Version v = null, ReferenceValueOptions rvo = ReferenceValueOptions.REFERENCE, bool thread = false) {
			ConsoleReferenceValueData rv = new ConsoleReferenceValueData(ProxyDirectionType.DotNetToJava);
			Hashtable threadTrue = new Hashtable();
			foreach (string c in cls) {
				rv.addData(c, rvo);
				threadTrue[c] = thread;
			}
			return new ProxyAssembly(cls, rv, threadTrue, name, dir, append, verbose, noSupporting, v, Signing.None, null, false);
		}

		Assembly load(string name) {
			return Assembly.LoadFrom(Path.Combine(dir, name + ".dll"));
		}

		Assembly fullAssembly() {
			if (full == null) {
				fullPa = generate("n2jfull", tree(true, "demo.Greeter", "demo.BadThing", "java.util.ArrayList").Concat(new[] { "demo.Nope" }).ToArray(), false);
				full = load("n2jfull");
			}
			return full;
		}

		static object call(object o, string m, params object[] args) {
			return o.GetType().InvokeMember(m, BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, o, args);
		}

		[Fact]
		public void generatesAssembliesWithAndWithoutSupportingClasses() {
			Assembly a = fullAssembly();
			Assert.Equal(new object[] { "demo.Nope" }, fullPa.MissingClasses.ToArray());
			Type list = a.GetType("java.util.ArrayList");
			Assert.Equal(a.GetType("java.util.AbstractList"), list.BaseType);
			Assert.True(a.GetType("java.util.List").IsInterface);
			Assert.Contains(a.GetType("java.util.List"), list.GetInterfaces());
			Assert.True(a.GetType("demo.BadThing").IsSubclassOf(typeof(ObjectExceptionWrapper)));
			Assert.Equal(a.GetType("java.util.List"), a.GetType("demo.Greeter").GetMethod("names").ReturnType);

			string[] few = tree(false, "demo.Greeter");
			Assert.Equal(new[] { "demo.Greeter", "demo.Greeter$Helper", "java.lang.Object", "java.lang.Class" }.OrderBy(s => s), few.OrderBy(s => s));
			generate("n2jns", few, true);
			generate("n2jsome", few, false);
			Assembly ns = load("n2jns"), some = load("n2jsome");
			Assert.Null(ns.GetType("java.util.List"));
			Assert.Null(ns.GetType("demo.Greeter").GetMethod("names"));
			Assert.Equal(typeof(object), some.GetType("demo.Greeter").GetMethod("names").ReturnType);
			Assert.Equal(ns.GetType("demo.Greeter_Helper"), ns.GetType("demo.Greeter").GetMethod("helper").ReturnType);
		}

		[Fact]
		public void proxiesCallTheJavaSide() {
			Assembly a = fullAssembly();
			object g = Activator.CreateInstance(a.GetType("demo.Greeter"), "Ann");
			Assert.Equal("Hello Bob, Ann", call(g, "greet", "Bob"));
			Assert.Equal(5, call(g, "add", 2, 3));
			Assert.Equal("Ann", call(g, "name"));
			object h = call(g, "helper");
			Assert.Equal("demo.Greeter_Helper", h.GetType().FullName);
			Assert.Equal(42L, call(h, "twice", 21L));
			object names = call(g, "names");
			Assert.Equal(2, a.GetType("java.util.List").GetMethod("size").Invoke(names, null));

			object list = Activator.CreateInstance(a.GetType("java.util.ArrayList"));
			call(list, "add", "x");
			call(list, "add", g);
			Assert.Equal(2, call(list, "size"));
			Assert.Equal("x", call(list, "get", 0));
			Assert.Same(g, call(list, "get", 1));

			Exception e = Assert.Throws<TargetInvocationException>(() => call(g, "fail", "boom")).InnerException;
			Assert.Equal(a.GetType("demo.BadThing"), e.GetType());
			Assert.Equal("boom", e.Message);
			e = Assert.Throws<TargetInvocationException>(() => call(list, "get", 7)).InnerException;
			Assert.Equal("java.lang.IndexOutOfBoundsException", ((ObjectExceptionWrapper)e).JavaExceptionClass);
		}

		[Fact]
		public void eeClassesNeedTheEnterpriseEdition() {
			ProxyManager pm = ProxyMFactory.getInstance("PProxyManager");
			Assert.Equal(new object[] { "javax.jms.Queue" }, generate("n2jse", new[] { "javax.jms.Queue", "java.lang.Object" }, true).EEClasses.ToArray());
			Assert.Null(load("n2jse").GetType("javax.jms.Queue"));
			pm.toggleEESE(true);
			try {
				Assert.Empty(generate("n2jee", new[] { "javax.jms.Queue", "java.lang.Object" }, true).EEClasses);
			} finally {
				pm.rollback();
			}
			Assert.NotNull(load("n2jee").GetType("javax.jms.Queue"));
		}

		[Fact]
		public void versionVerboseAppendAndFlags() {
			Assert.True(ClassInfo.isMappable("java.util.HashMap"));
			Assert.False(ClassInfo.isMappable("demo.Greeter"));
			TextWriter old = Console.Out;
			StringWriter o = new StringWriter();
			Console.SetOut(o);
			try {
				generate("n2japp", new[] { "java.lang.Object", "demo.Greeter$Helper" }, true, false, true);
				generate("n2japp", new[] { "demo.Greeter" }, true, true, false, new Version(1, 2, 3, 4), ReferenceValueOptions.VALUE, true);
			} finally {
				Console.SetOut(old);
			}
			Assert.Equal("1/2: java.lang.Object...\n2/2: demo.Greeter$Helper...\n", o.ToString().Replace("\r", ""));
			Assert.Equal(new Version(1, 2, 3, 4), AssemblyName.GetAssemblyName(Path.Combine(dir, "n2japp.dll")).Version);
			Assembly a = load("n2japp");
			Type g = a.GetType("demo.Greeter");
			Assert.NotNull(g.GetMethod("helper"));
			Assert.Equal("VALUE", g.GetField("beltatraPassing").GetValue(null));
			Assert.Equal(true, g.GetField("beltatraThreadTrue").GetValue(null));
			Assert.Equal("REFERENCE", a.GetType("demo.Greeter_Helper").GetField("beltatraPassing").GetValue(null));
		}
	}
}
