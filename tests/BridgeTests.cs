using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using com.renrador.jnbcore;
using com.renrador.jnbproxy;
using Xunit;

namespace Sample {
	public interface IShape { }
	public class Shape : IShape { public class Corner { } }
	public class Box<T> : Shape { public T item; }
	public interface IHolder<T> { }
	public interface IShapes : IHolder<Shape> { }
	public class Circle : Shape {
		public int radius;
		public static string unit = "cm";
		public void fail() { throw new InvalidOperationException("no"); }
	}
}

namespace tests {
	/// <summary>The bridge runtime: CalroRio's .NET side, the class trees, JavaSide over tcp, http and IpC.</summary>
	public class BridgeTests {
		// A copy of CalroRio serving serverType on a free port with tests.dll loaded, once it says it runs.
		static Process startCalroRio(string serverType, out int port) {
			string d = Bin.tempDir();
			File.Copy(Path.Combine(Bin.dir, "CalroRio.exe"), Path.Combine(d, "CalroRio.exe"));
			File.Copy(Path.Combine(Bin.dir, "jnbcore.dll"), Path.Combine(d, "jnbcore.dll"));
			port = JavaSideFixture.freePort();
			File.WriteAllText(Path.Combine(d, "CalroRio.exe.config"), File.ReadAllText(Path.Combine(Bin.dir, "CalroRio.exe.config")).Replace("\"tcp\"", "\"" + serverType + "\"")
				.Replace("8086", port.ToString()).Replace("assemblyList\" value=\"", "assemblyList\" value=\"" + Path.Combine(Bin.dir, "tests", "tests.dll")));
			ProcessStartInfo psi = new ProcessStartInfo("mono", "CalroRio.exe") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, WorkingDirectory = d };
			Process p = Process.Start(psi);
			while (!p.StandardOutput.ReadLine().Contains("Press Enter")) { }
			return p;
		}

		[Fact]
		public void calroRioServesUntilEnter() {
			int port;
			using (Process p = startCalroRio("tcp", out port)) {
				using (TcpClient c = new TcpClient("localhost", port)) {
					StreamReader r = new StreamReader(c.GetStream());
					StreamWriter w = new StreamWriter(c.GetStream()) { NewLine = "\n", AutoFlush = true };
					Func<string, string> ask = line => { w.WriteLine(line); return r.ReadLine(); };
					Assert.Equal("ok\to1:System.Text.StringBuilder", ask("new\tSystem.Text.StringBuilder\t\tSystem.String\tsa\\tb"));
					Assert.Equal("ok\to1:System.Text.StringBuilder", ask("call\t1\tAppend\tSystem.Int32\ti5"));
					Assert.Equal("ok\tsa\\tb5", ask("call\t1\tToString\t"));
					Assert.Equal("ok\ti9", ask("static\tSystem.Math\tMax\tSystem.Int32,System.Int32\ti3\ti9"));
					Assert.Equal("ok\tsa-b", ask("static\tSystem.String\tJoin\tSystem.String,System.String[]\ts-\ta2\tsa\tsb"));
					Assert.Equal("ok\to2:Sample.Circle", ask("new\tSample.Circle\t\t"));
					Assert.Equal("ok\tn", ask("set\t2\tradius\t\ti4"));
					Assert.Equal("ok\ti4", ask("get\t2\tradius"));
					Assert.Equal("ok\tscm", ask("get\tSample.Circle\tunit\t"));
					Assert.StartsWith("ex\tSystem.InvalidOperationException\tno\t", ask("call\t2\tfail\t"));
					Assert.StartsWith("ex\tSystem.TypeLoadException\t", ask("new\tSample.Nope\t\t"));
				}
				p.StandardInput.WriteLine();
				Assert.Equal("Stopping the .NET side.", p.StandardOutput.ReadToEnd().Trim());
				Assert.True(p.WaitForExit(20000));
			}
		}

		[Fact]
		public void calroRioOverHttpOutlivesADroppedClient() {
			int port;
			using (Process p = startCalroRio("http", out port)) {
				try {
					// A client that drops its connection while its request is answered.
					using (TcpClient c = new TcpClient("localhost", port) { LingerState = new LingerOption(true, 0) }) {
						string body = "static\tSystem.Threading.Thread\tSleep\tSystem.Int32\ti1000";
						byte[] b = Encoding.UTF8.GetBytes("POST / HTTP/1.1\r\nHost: localhost\r\nContent-Length: " + body.Length + "\r\n\r\n" + body);
						c.GetStream().Write(b, 0, b.Length);
						Thread.Sleep(200);
					}
					Thread.Sleep(1500);
					Task<string> next = Task.Run(() => new WebClient { Proxy = null }.UploadString("http://localhost:" + port + "/", "static\tSystem.Math\tMax\tSystem.Int32,System.Int32\ti3\ti9"));
					Assert.True(next.Wait(10000));
					Assert.Equal("ok\ti9", next.Result.Trim());
				}
				finally { p.Kill(); }
			}
		}

		[Fact]
		public void javaClassTree() {
			using (JavaSideFixture f = new JavaSideFixture()) {
				BELTATRARemotingConfiguration.specifyRemotingConfiguration(JavaScheme.Beep, "localhost", f.start("tcp"));
				IClassTree ct = ClassTreeFactory.createClassTree(CIOrigination.JAVA_SIDE_STATIC, null);
				ct.addClass("java.util.ArrayList", false);
				Assert.Equal(new[] { "java.lang.Object", "java.lang.Class", "java.util.ArrayList" }, ct.printSupportingClasses());
				ct = ClassTreeFactory.createClassTree(CIOrigination.JAVA_SIDE_STATIC, null);
				ct.addClass("java.util.AbstractMap", false, false);
				Assert.DoesNotContain("java.util.AbstractMap$SimpleEntry", ct.printSupportingClasses());
				ct.addClass("java.util.ArrayList", true);
				string[] all = ct.printSupportingClasses();
				Assert.True(Array.IndexOf(all, "java.util.AbstractList") < Array.IndexOf(all, "java.util.ArrayList"));
				Assert.True(Array.IndexOf(all, "java.util.List") < Array.IndexOf(all, "java.util.ArrayList"));
				ct = ClassTreeFactory.createClassTree(CIOrigination.JAVA_SIDE_STATIC, null);
				ct.addClass("java.util.AbstractMap", false, true);
				Assert.Contains("java.util.AbstractMap$SimpleEntry", ct.printSupportingClasses());
				var e = Assert.Throws<com.renrador.jnbcore.ClassNotFoundException>(() => ct.addClass("no.Such", true));
				Assert.Equal("java.lang.ClassNotFoundException", e.JavaExceptionClass);
				all = ClassTreeFactory.createClassTree(CIOrigination.JAVA_SIDE_STATIC, Path.Combine(Bin.dir, "jnbcore.jar"), false, null).printSupportingClasses();
				Assert.Contains("com.renrador.jnbproxy.ClassTree", all);
				Assert.Contains("com.renrador.jnbcore.BELTATRAMain", all);
				JavaSide.getInstance().close();
			}
		}

		[Fact]
		public void exceptionFactoryFallsBackToTheWrapper() {
			var e = Assert.Throws<ObjectExceptionWrapper>(() => ExceptionFactory.throwException(new BELTATRAException("java.lang.IllegalStateException", "m", "st"), null));
			Assert.Equal("m", e.Message);
			Assert.IsType<VerifyError>(Record.Exception(() => ExceptionFactory.throwException(new BELTATRAException("java.lang.VerifyError", "v", ""), null)));
		}

		[Fact]
		public void dotNetClassTree() {
			AppDomain ad = AppDomain.CreateDomain("dotNetAssemblies", null, new AppDomainSetup { ApplicationBase = Path.Combine(Bin.dir, "tests") });
			try {
				string dll = Path.Combine(Bin.dir, "tests", "tests.dll");
				((DotNetAssemblies)ad.CreateInstanceAndUnwrap("ixvevio", "com.renrador.jnbproxy.DotNetAssemblies")).loadAssemblies(new[] { dll });
				IClassTree ct = ClassTreeFactory.createClassTree(CIOrigination.J2NGENERATION, ad);
				ct.addClass("Sample.Circle", false);
				Assert.Equal(new[] { "System.Object", "System.Type", "Sample.Circle" }, ct.printSupportingClasses());
				ct = ClassTreeFactory.createClassTree(CIOrigination.J2NGENERATION, ad);
				ct.addClass("Sample.Shape", false, false);
				Assert.DoesNotContain("Sample.Shape+Corner", ct.printSupportingClasses());
				ct.addClass("Sample.Box<T>", true);
				string[] all = ct.printSupportingClasses();
				Assert.True(Array.IndexOf(all, "Sample.Shape") < Array.IndexOf(all, "Sample.Box`1"));
				Assert.Contains("Sample.IShape", all);
				Assert.Throws<MissingTypeException>(() => ct.addClass("Sample.Nope", true));
				all = ClassTreeFactory.createClassTree(CIOrigination.J2NGENERATION, dll, false, ad).printSupportingClasses();
				Assert.Contains("Sample.Shape+Corner", all);
				Assert.Contains("Sample.Box`1", all);
				ct = ClassTreeFactory.createClassTree(CIOrigination.J2NGENERATION, ad);
				ct.addClass("Sample.IHolder<T>", false);
				ct.addClass("Sample.IShapes", false);
				all = ct.printSupportingClasses();
				Assert.True(Array.IndexOf(all, "Sample.IHolder`1") < Array.IndexOf(all, "Sample.IShapes"));
				ct = ClassTreeFactory.createClassTree(CIOrigination.J2NGENERATION, ad);
				foreach (string c in new[] { "Sample.IShapes", "System.Object", "Sample.IHolder<T>" }) ct.addClass(c, false);
				all = ct.printSupportingClasses();
				Assert.True(Array.IndexOf(all, "Sample.IHolder`1") < Array.IndexOf(all, "Sample.IShapes"));
			}
			finally { AppDomain.Unload(ad); }
		}

		static void exercise(JavaSide js) {
			Assert.Equal(9, js.objectStaticCall("java.lang.Math", "max", new[] { "I", "I" }, new object[] { 3, 9 }));
			BELTATRAObjID sb = js.construct("java.lang.StringBuilder", new[] { "Ljava.lang.String;" }, new object[] { "a\tb" });
			js.voidVirtualCall(sb.javaObjID, "append", new[] { "I" }, new object[] { 5 });
			Assert.Equal("a\tb5", js.objectVirtualCall(sb.javaObjID, "toString", new string[0], new object[0]));
		}

		[Fact]
		public void javaSideOverTcp() {
			using (JavaSideFixture f = new JavaSideFixture()) {
				BELTATRARemotingConfiguration.specifyRemotingConfiguration(JavaScheme.Tcp, "localhost", f.start("tcp"));
				JavaSide js = JavaSide.getInstance();
				Assert.True(js.waitUntilReady(100, 50));
				exercise(js);
				BELTATRAObjID pt = js.construct("java.awt.Point", new[] { "I", "I" }, new object[] { 1, 2 });
				js.setField(pt.javaObjID, "x", 7);
				Assert.Equal(7, js.getField(pt.javaObjID, "x"));
				Assert.Equal(int.MaxValue, js.getStaticField("java.lang.Integer", "MAX_VALUE"));
				Assert.Equal("[1, 2]", js.objectStaticCall("java.util.Arrays", "toString", new[] { "[I" }, new object[] { new[] { 1, 2 } }));
				Assert.Equal(new object[] { 'A' }, js.objectStaticCall("java.lang.Character", "toChars", new[] { "I" }, new object[] { 65 }));
				var e = Assert.Throws<BELTATRAException>(() => js.objectStaticCall("java.lang.Integer", "parseInt", new[] { "Ljava.lang.String;" }, new object[] { "x" }));
				Assert.Equal("java.lang.NumberFormatException", e.javaClass);
				// The Java side goes and comes back: the call in between fails, the next one connects anew.
				f.stop();
				Assert.ThrowsAny<IOException>(() => exercise(js));
				f.start("tcp");
				exercise(js);
				js.close();
				Assert.True(f.process.WaitForExit(10000));
			}
		}

		[Fact]
		public void javaSideOverHttp() {
			using (JavaSideFixture f = new JavaSideFixture()) {
				BELTATRARemotingConfiguration.specifyRemotingConfiguration(JavaScheme.CallBack, "localhost", f.start("http"));
				JavaSide js = JavaSide.getInstance();
				Assert.True(js.waitUntilReady(100, 50));
				exercise(js);
				js.close();
				Assert.True(f.process.WaitForExit(10000));
			}
		}

		[Fact]
		public void javaSideInSharedMemoryStandIn() {
			BELTATRARemotingConfiguration.specifyRemotingConfiguration(JavaScheme.IpC, null, Path.Combine(Bin.dir, "jnbcore.jar"), "", "", new[] { "-Xmx64m" });
			JavaSide js = JavaSide.getInstance();
			Process child = js.process;
			exercise(js);
			js.close();
			Assert.True(child.HasExited);
		}

		[Fact]
		public void waitUntilReadyIsFalseWhenNothingAnswers() {
			BELTATRARemotingConfiguration.specifyRemotingConfiguration(JavaScheme.Beep, "localhost", JavaSideFixture.freePort());
			Assert.False(JavaSide.getInstance().waitUntilReady(10, 3));
		}
	}
}
