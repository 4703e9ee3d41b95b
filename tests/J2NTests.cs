using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using com.renrador.jnbcore;
using com.renrador.jnbproxy;
using Xunit;

namespace J2NSample {
	public enum Color { Red, Green = 5 }
	public interface INamed { string Name { get; } }
	public class Calc : INamed {
		public const int Answer = 42;
		public const string Hello = "a\"b\n";
		public int total;
		public Calc(int start) { total = start; }
		public int Add(int a, int b) { return a + b; }
		public int Sum(params int[] xs) { int s = 0; foreach (int x in xs) s += x; return s; }
		public string Name { get { return "calc" + total; } }
		public Color Paint { get; set; }
		public Calc Twin() { return new Calc(total + 1); }
		public List<int> Numbers() { return null; }
		public void Fail() { throw new InvalidOperationException("no"); }
		public void Bump(ref int x) { }
		public void Pick(byte b) { }
		public void Pick(sbyte b) { }
	}
}

namespace tests {
	/// <summary>J2N: Java proxies for .NET classes, through the pieces BELTATRAProxy.generateJavaProxies calls.</summary>
	public class J2NTests {
		static readonly string dll = Path.Combine(Bin.dir, "tests", "tests.dll");
		readonly string dir = Bin.tempDir();

		/// Writes dir/p.jar for names and their supporting classes as generateJavaProxies does; returns what it printed.
		string generate(bool t50, Hashtable refValue, params string[] names) {
			AppDomain ad = AppDomain.CreateDomain("dotNetAssemblies", null, new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(dll) });
			TextWriter old = Console.Out;
			StringWriter o = new StringWriter();
			Console.SetOut(o);
			try {
				((DotNetAssemblies)ad.CreateInstanceAndUnwrap("ixvevio", "com.renrador.jnbproxy.DotNetAssemblies")).loadAssemblies(new[] { dll });
				IClassTree ct = ClassTreeFactory.createClassTree(CIOrigination.J2NGENERATION, ad);
				foreach (string n in names) ct.addClass(n, true);
				string[] classes = ct.printSupportingClasses();
				ConsoleReferenceValueData rp = new ConsoleReferenceValueData(ProxyDirectionType.JavaToDotNet, ad);
				Hashtable set = new Hashtable();
				foreach (string c in classes) {
					rp.addData(c, refValue[c] == null ? ReferenceValueOptions.REFERENCE : (ReferenceValueOptions)refValue[c]);
					set[c] = null;
				}
				ProxyJarFile pjf = new ProxyJarFile(Path.Combine(dir, "p.jar"), t50);
				ArrayList ng = new ArrayList();
				foreach (string c in classes) {
					rp.dotNetValidate(c);
					IClassInfo ci = ClassInfoFactory.createClassInfo(CIOrigination.J2NGENERATION, c, classes, ad);
					int rv = (int)rp.refOrValue(c);
					JavaProxyClass j = ci.isInterface ? pjf.addInterface(ci.className, ci.interfaces, ci.nestedClasses, ci.interfaceFlags, rv, t50, ci.isFinal)
						: pjf.addClass(ci.className, ci.superclassName, ci.interfaces, ci.nestedClasses, ci.superclassChain, ci.interfaceFlags,
							ci.isAbstract, ci.isDelegate, rv, t50, ci.isFinal, ci.isEnum, ci.enumNames);
					if (t50 && ci.isEnum || ci.isDelegate) continue;
					if (rv != 0) j.addConstructor(new string[0]);
					else foreach (var x in ci.constructors)
						if (x.isGeneratable && !j.addConstructor(x.paramClasses, t50 && x.isVarArgs, x.refersToExistingClasses(set))) ng.Add(x);
					foreach (var x in ci.fields)
						if (x.isGeneratable && !j.addField(x.fieldName, x.className, x.modifiers, x.val, x.numClassGenericParams)) ng.Add(x);
					foreach (var x in ci.methods)
						if (!x.isSpecialName && x.isGeneratable && !j.addMethod(x.modifiers, x.methodName, x.paramClasses, x.returnClass, t50 && x.isVarArgs, x.refersToExistingClasses(set))) ng.Add(x);
					foreach (var x in ci.properties)
						if (x.isGeneratable && !j.addProperty(x.modifiers, x.propertyName, x.propertyType, x.hasGetMethod, x.hasSetMethod, x.indexerClasses, x.numClassGenericParams, t50 && x.isVarArgs, x.refersToExistingClasses(set))) ng.Add(x);
					foreach (var x in ci.events)
						if (!j.addEvent(x.modifiers, x.eventName, x.eventType, x.hasAddMethod, x.hasRemoveMethod, x.numClassGenericParams)) ng.Add(x);
				}
				pjf.close();
				NotGeneratedInfo.show(ng);
			}
			finally {
				Console.SetOut(old);
				AppDomain.Unload(ad);
			}
			return o.ToString();
		}

		string source(string entry) {
			run("jar", "xf p.jar " + entry, dir);
			return File.ReadAllText(Path.Combine(dir, entry));
		}

		static string run(string exe, string args, string wd) {
			ProcessStartInfo psi = new ProcessStartInfo(exe, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = wd };
			using (Process p = Process.Start(psi)) {
				string err = p.StandardError.ReadToEndAsync().Result, s = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				return s + err;
			}
		}

		[Fact]
		public void jarOfProxiesListsWhatIsNotGenerated() {
			string said = generate(false, new Hashtable(), "J2NSample.Calc");
			string calc = source("J2NSample/Calc.java");
			Assert.Contains("public class Calc extends Object implements INamed {", calc);
			Assert.Contains("public int Add(int p0, int p1)", calc);
			Assert.Contains("public static final java.lang.String Hello = \"a\\\"b\\012\";", calc);
			Assert.Contains("public class Object extends com.renrador.jnbcore.DotNetObject {", source("System/Object.java"));
			Assert.Contains("public interface INamed {", source("J2NSample/INamed.java"));
			Assert.Contains("method J2NSample.Calc.Numbers()", said);
			Assert.Contains("method J2NSample.Calc.Pick(System.SByte)", said);
			Assert.DoesNotContain("Bump", said + calc);
		}

		[Fact]
		public void javaProxiesCallDotNet() {
			generate(true, new Hashtable(), "J2NSample.Calc");
			run("jar", "xf p.jar", dir);
			File.WriteAllText(Path.Combine(dir, "Main.java"), "import J2NSample.*; public class Main { public static void main(String[] a) {"
				+ " Calc c = new Calc(5); c.set_Paint(Color.Green); Calc t = c.Twin();"
				+ " System.out.println(c.Add(2, 3) + \" \" + c.Sum(1, 2, 3) + \" \" + t.get_Name() + \" \" + c.get_Paint() + \" \" + Calc.Answer);"
				+ " try { c.Fail(); } catch (com.renrador.jnbcore.DotNetException e) { System.out.println(e.dotNetClass + \" \" + e.dotNetMessage); } } }");
			File.WriteAllLines(Path.Combine(dir, "files"), Directory.GetFiles(dir, "*.java", SearchOption.AllDirectories));
			string jar = Path.Combine(Bin.dir, "jnbcore.jar");
			Assert.Equal("", run("javac", "-nowarn -cp \"" + jar + "\" -d . @files", dir));
			File.Copy(Path.Combine(Bin.dir, "CalroRio.exe"), Path.Combine(dir, "CalroRio.exe"));
			File.Copy(Path.Combine(Bin.dir, "jnbcore.dll"), Path.Combine(dir, "jnbcore.dll"));
			int port = JavaSideFixture.freePort();
			File.WriteAllText(Path.Combine(dir, "CalroRio.exe.config"), File.ReadAllText(Path.Combine(Bin.dir, "CalroRio.exe.config"))
				.Replace("8086", port.ToString()).Replace("assemblyList\" value=\"", "assemblyList\" value=\"" + dll));
			ProcessStartInfo psi = new ProcessStartInfo("mono", "CalroRio.exe") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, WorkingDirectory = dir };
			using (Process p = Process.Start(psi)) {
				while (!p.StandardOutput.ReadLine().Contains("Press Enter")) { }
				string said = run("java", "-DdotNetSide.port=" + port + " -cp \"" + jar + Path.PathSeparator + ".\" Main", dir);
				p.StandardInput.WriteLine();
				p.WaitForExit(20000);
				Assert.Equal("5 6 calc6 Green 42\nSystem.InvalidOperationException no\n", said);
			}
		}

		[Fact]
		public void mappingVarArgsEnumsAndReferenceValue() {
			Hashtable rv = new Hashtable { { "J2NSample.Calc", ReferenceValueOptions.VALUE }, { "J2NSample.INamed", ReferenceValueOptions.VALUE } };
			generate(false, rv, "J2NSample.Calc");
			string calc = source("J2NSample/Calc.java");
			Assert.Contains("public static final int REF_OR_VALUE = 1;", calc);
			Assert.Contains("public Calc() {", calc);
			Assert.DoesNotContain("public Calc(int p0)", calc);
			Assert.Contains("REF_OR_VALUE = 0;", source("J2NSample/INamed.java"));
			Assert.Contains("public int Sum(int[] p0)", calc);
			Assert.Contains("public static Color get_Red()", source("J2NSample/Color.java"));
			generate(true, new Hashtable(), "J2NSample.Calc", "System.CharEnumerator");
			Assert.Contains("public int Sum(int... p0)", source("J2NSample/Calc.java"));
			Assert.Contains("public enum Color {\n\tRed, Green;", source("J2NSample/Color.java"));
			string ce = source("System/CharEnumerator.java");
			Assert.Contains("public char get_Current()", ce);
			Assert.DoesNotContain(" IEnumerator", ce);
			Assert.Contains("\tdefault java.lang.Object get_Current()", source("System/Collections/IEnumerator.java"));
			Assert.True(DotNetClassInfo.isMappable("System.DateTime"));
			Assert.False(DotNetClassInfo.isMappable("System.Text.StringBuilder"));
		}

		[Fact]
		public void missingClassReachesTheCallerInsideTargetInvocationException() {
			AppDomain ad = AppDomain.CreateDomain("dotNetAssemblies", null, new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(dll) });
			try {
				var e = Assert.Throws<TargetInvocationException>(() => ClassInfoFactory.createClassInfo(CIOrigination.J2NGENERATION, "No.Such", new string[0], ad));
				Assert.IsType<MissingTypeException>(e.InnerException);
			}
			finally { AppDomain.Unload(ad); }
		}
	}
}
