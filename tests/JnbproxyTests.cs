using System;
using System.IO;
using System.Threading;
using Xunit;

namespace tests {
	/// <summary>jnbproxy from the command line, as a user runs it: mono bin/jnbproxy.exe ...</summary>
	public class JnbproxyTests {
		static readonly string sample = Path.Combine(Bin.dir, "tests", "tests.dll");
		readonly string dir = Bin.tempDir();

		[Fact]
		public void theLicenceStaysInForce() {
			foreach (string args in new[] { "/pd j2n /al tests/tests.dll J2NSample.Calc", "java.util.ArrayList", "/cf java.util.ArrayList" }) {
				string output = Bin.mono("jnbproxy.exe", args, "");
				Assert.Contains("No valid RenraDorPro licence was found on this machine.\nRun the registration tool", output);
				Assert.DoesNotContain("Generating", output);
			}
		}

		[Fact]
		public void usageListsEveryOptionAndBadValuesAreRefused() {
			string usage = Bin.mono("jnbproxy.exe", "/cf /pd j2n /h", "");
			foreach (string o in "al bp cp d f h a jp javamem java jvm ls n nj ns pd pp pro host port proxiespath js t50 v vn sn snd wd xp".Split(' '))
				Assert.Contains("/" + o + " ", usage);
			Assert.Equal(usage, Bin.mono("jnbproxy.exe", "/cf /pd j2n /ns", ""));
			Assert.Contains("Option error: bad is not a valid version number", Bin.mono("jnbproxy.exe", "/cf /pd j2n /vn bad X", ""));
			Assert.Contains("Option error: 12q is not a valid Java memory", Bin.mono("jnbproxy.exe", "/cf /pd j2n /javamem 12q X", ""));
			Assert.Contains("Option error: The key file /no.snk does not exist", Bin.mono("jnbproxy.exe", "/cf /pd j2n /snd /no.snk X", ""));
		}

		[Fact]
		public void listsTheSupportingClassesOfAClassFile() {
			string classFile = Path.Combine(dir, "classes.txt");
			File.WriteAllText(classFile, "J2NSample.Calc r\nJ2NSample.Color m\n\nNo.Such\n");
			string output = Bin.mono("jnbproxy.exe", "/cf /pd j2n /ls /ns /al " + sample + " /f " + classFile, "");
			Assert.Contains("J2NSample.Color can't be mapped", output);
			Assert.Contains("Class not found: No.Such", output);
			string list = output.Substring(output.IndexOf("The classes and their supporting classes:\n") + 42);
			Assert.Equal("System.Object\nSystem.Type\nJ2NSample.Color\nJ2NSample.Calc\n", list);
		}

		[Fact]
		public void writesAJarWithAJavaSideAlreadyRunning() {
			using (JavaSideFixture java = new JavaSideFixture()) {
				java.start("tcp");
				string output = Bin.mono("jnbproxy.exe", "/cf /pd j2n /nj /pro b /host localhost /port " + java.port + " /al " + sample
					+ " /d " + dir + " /n calc J2NSample.Calc No.Such", "");
				Assert.Contains("Class not found: No.Such", output);
				Assert.Contains("J2NSample.Calc.Numbers()", output);
				Assert.True(File.Exists(Path.Combine(dir, "calc.jar")));
				Assert.False(java.process.HasExited);
			}
		}

		[Fact]
		public void startsTheJavaSideAndEndsIt() {
			// No /pro: the Java side of jnbcore.properties (/pp), reached where jnbproxy's appSettings say.
			int port = JavaSideFixture.freePort();
			string props = Bin.tempDir(), app = Bin.tempDir();
			File.WriteAllText(Path.Combine(props, "jnbcore.properties"), "javaSide.serverType=http\njavaSide.port=" + port + "\n");
			foreach (string f in Directory.GetFiles(Bin.dir, "*.dll"))
				File.Copy(f, Path.Combine(app, Path.GetFileName(f)));
			File.Copy(Path.Combine(Bin.dir, "jnbproxy.exe"), Path.Combine(app, "jnbproxy.exe"));
			File.WriteAllText(Path.Combine(app, "jnbproxy.exe.config"), "<configuration><appSettings><add key=\"javaSide.serverType\" value=\"http\" />"
				+ "<add key=\"javaSide.port\" value=\"" + port + "\" /></appSettings></configuration>");
			string jar = Path.Combine(Bin.dir, "jnbcore.jar");
			string output = Bin.mono(Path.Combine(app, "jnbproxy.exe"), "/cf /pd j2n /java java /pp " + props + " /wd " + dir + " /javamem 256m /al " + sample
				+ " /d " + dir + " J2NSample.Color", "", "CLASSPATH=" + jar);
			Assert.Contains("Starting the Java side...", output);
			Assert.Contains("Java side: http server on port " + port, output);
			Assert.True(File.Exists(Path.Combine(dir, "jnbproxies.jar")));
			// /jp and /bp name the folder of the jars, with and without a trailing separator.
			port = JavaSideFixture.freePort();
			output = Bin.mono("jnbproxy.exe", "/cf /pd j2n /java java /jp " + Bin.dir + " /bp " + Bin.dir + Path.DirectorySeparatorChar + " /cp " + dir
				+ " /pro h /host localhost /port " + port + " /al " + sample + " /d " + dir + " /n http J2NSample.Color", "");
			Assert.Contains("Java side: http server on port " + port, output);
			Assert.True(File.Exists(Path.Combine(dir, "http.jar")));
		}

		[Fact]
		public void theSharedMemoryJavaSideEndsWithJnbproxyOnAnError() {
			string mark = Bin.tempDir();
			string output = Bin.mono("jnbproxy.exe", "/cf /pd j2n /al " + sample + " /d " + Path.Combine(dir, "none") + " /n x /pro s /jp "
				+ Path.Combine(Bin.dir, "jnbcore.jar") + " /cp " + mark + " J2NSample.Color", "");
			Assert.Contains("Java side: tcp server on port", output);
			Assert.Contains("An unexpected error occurred.", output);
			for (int i = 0; i < 50 && javaRunning(mark); i++) Thread.Sleep(100);
			Assert.False(javaRunning(mark));
		}

		static bool javaRunning(string mark) {
			foreach (string d in Directory.GetDirectories("/proc"))
				try {
					if (File.ReadAllText(Path.Combine(d, "cmdline")).Contains(mark)) return true;
				}
				catch (IOException) {}
			return false;
		}

		[Fact]
		public void anUnexpectedExceptionIsLogged() {
			string log = Path.Combine(Bin.dir, "error.log");
			File.Delete(log);
			Assert.Contains(log, Bin.mono("jnbproxy.exe", "/cf /pd j2n /ls /al " + sample + " /f " + Path.Combine(dir, "none.txt"), ""));
			Assert.Contains("System.IO.FileNotFoundException", File.ReadAllText(log));
		}
	}
}
