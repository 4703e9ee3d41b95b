using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace tests {
	/// <summary>VSSetup on Mono's registry, and the Registration form.</summary>
	public class ProgramsTests {
		const string vs = @"software\microsoft\visualstudio\9.0\";
		static readonly string[] pluginKeys = {
			@"automationproperties\renradorpro", @"packages\{2df6d609-9511-4e7d-8eb9-f45fb95d560a}",
			@"clsid\{dc25c0b0-7de6-4ac2-9ebc-433e59bac4d6}", @"editors\{0f5809c9-31ad-4c48-ab9a-8d743e07e0d6}",
			@"installedproducts\renradorpro", "menus", @"projects\{ec0bade3-2ea6-4a12-b119-75ec6615fa29}",
			@"newprojecttemplates\templatedirs\{2df6d609-9511-4e7d-8eb9-f45fb95d560a}", @"toolsoptionspages\renradorpro" };

		// Mono keeps HKLM under $MONO_REGISTRY_PATH/LocalMachine, a folder a key with its values.xml.
		static void writeKey(string registry, string key, string name, string value) {
			string d = Path.Combine(registry, "LocalMachine", key.ToLower().Replace('\\', '/'));
			Directory.CreateDirectory(d);
			File.WriteAllText(Path.Combine(d, "values.xml"), "<values><value name=\"" + name + "\" type=\"string\">" + value + "</value></values>");
		}

		static string keyFile(string registry, string key) {
			return Path.Combine(registry, "LocalMachine", key.Replace('\\', '/'), "values.xml");
		}

		// A registry with the plug-in's keys and the product, and a stand-in devenv.exe where InstallDir points.
		static string setUpMachine(out string devenvDir) {
			string registry = Bin.tempDir();
			devenvDir = Bin.tempDir();
			foreach (string k in pluginKeys) writeKey(registry, vs + k, "{2df6d609-9511-4e7d-8eb9-f45fb95d560a}", k);
			writeKey(registry, vs, "InstallDir", devenvDir + "/");
			writeKey(registry, @"software\renrador\renradorpro v4.1 x64", "InstallationFolder", "/opt/renrador");
			File.WriteAllText(Path.Combine(devenvDir, "devenv.exe"), "#!/bin/sh\necho \"$@\" > \"$(dirname \"$0\")/ran\"\n");
			Process.Start("chmod", "+x " + Path.Combine(devenvDir, "devenv.exe")).WaitForExit();
			return registry;
		}

		[Fact]
		public void vsSetupCopiesTheKeysAndRunsDevenvSetup() {
			string devenvDir;
			string registry = setUpMachine(out devenvDir);
			string output = Bin.mono("VSSetup.exe", "/2008x64", "", "MONO_REGISTRY_PATH=" + registry);
			Assert.Contains("Setting up RenraDorPro plug-in for Visual Studio 2008", output);
			foreach (string k in pluginKeys)
				Assert.Contains(k, File.ReadAllText(keyFile(registry, @"software\wow6432node\microsoft\visualstudio\9.0\" + k)));
			Assert.Equal("/setup", File.ReadAllText(Path.Combine(devenvDir, "ran")).Trim());
			Assert.Contains("VSSetup.exe /2005", Bin.mono("VSSetup.exe", "", ""));
			// Visual Studio registered under Wow6432Node alone: devenv /setup runs all the same.
			registry = setUpMachine(out devenvDir);
			Directory.Delete(Path.Combine(registry, "LocalMachine", "software", "microsoft"), true);
			writeKey(registry, @"software\wow6432node\microsoft\visualstudio\9.0\", "InstallDir", devenvDir + "/");
			Bin.mono("VSSetup.exe", "/2008", "", "MONO_REGISTRY_PATH=" + registry);
			Assert.Equal("/setup", File.ReadAllText(Path.Combine(devenvDir, "ran")).Trim());
		}

		[Fact]
		public void vsSetupUninstallRemovesTheKeys() {
			string devenvDir;
			string registry = setUpMachine(out devenvDir);
			Bin.mono("VSSetup.exe", "/2008x64", "", "MONO_REGISTRY_PATH=" + registry);
			string output = Bin.mono("VSSetup.exe", "/u2008x64", "", "MONO_REGISTRY_PATH=" + registry);
			Assert.Contains("Uninstalling RenraDorPro plug-in for Visual Studio 2008", output);
			string wow = @"software\wow6432node\microsoft\visualstudio\9.0\";
			Assert.False(File.Exists(keyFile(registry, wow + @"toolsoptionspages\renradorpro")));
			Assert.False(File.Exists(keyFile(registry, wow + @"packages\{2df6d609-9511-4e7d-8eb9-f45fb95d560a}")));
			Assert.DoesNotContain("2df6d609", File.ReadAllText(keyFile(registry, wow + "menus")));
			Assert.True(File.Exists(keyFile(registry, vs + "menus")));
		}

		[Fact]
		public void vsSetupStopsWhileDevenvRuns() {
			string devenvDir;
			string registry = setUpMachine(out devenvDir);
			string devenv = Path.Combine(devenvDir, "devenv.exe");
			File.Copy("/bin/sleep", devenv, true);
			using (Process running = Process.Start(devenv, "60")) {
				try {
					string output = Bin.mono("VSSetup.exe", "/2005x64", "\n", "MONO_REGISTRY_PATH=" + registry);
					Assert.Contains("cannot set up the plug-in because Visual Studio is running", output);
				}
				finally { running.Kill(); }
			}
			Assert.False(Directory.Exists(Path.Combine(registry, "LocalMachine", "software", "wow6432node")));
		}

		[Fact]
		public void registrationFormRefusesAnActivationKey() {
			using (Form form = (Form)Activator.CreateInstance(Type.GetType("com.renrador.jnbproxyGui.RegistrationForm, Registration"))) {
				form.Show();
				Func<string, Control> control = name => (Control)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
				Assert.Contains("-dsk-", control("registrationKey").Text);
				Assert.EndsWith("invalid key", control("registrationStatus").Text);
				Assert.False(control("registerButton").Enabled);
				control("activationKey").Text = "1234-5678";
				Assert.True(control("registerButton").Enabled);
				((Button)control("registerButton")).PerformClick();
				Assert.StartsWith("Invalid key\r\nNo valid RenraDorPro licence", control("registrationStatus").Text);
			}
		}
	}
}
