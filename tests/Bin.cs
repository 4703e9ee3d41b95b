using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace tests {
	/// <summary>
	/// The built programs in bin/, started as a user starts them: under mono.
	/// </summary>
	static class Bin {
		public static readonly string dir = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(new Uri(typeof(Bin).Assembly.CodeBase).LocalPath), ".."));

		public static string tempDir() {
			string d = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(d);
			return d;
		}

		/// <summary>Runs `mono bin/exe args` to its end with stdin and env (NAME=value) given; returns what it printed.</summary>
		public static string mono(string exe, string args, string stdin, params string[] env) {
			ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(dir, exe) + "\" " + args);
			psi.UseShellExecute = false;
			psi.RedirectStandardInput = psi.RedirectStandardOutput = true;
			psi.WorkingDirectory = dir;
			foreach (string e in env) {
				int i = e.IndexOf('=');
				psi.EnvironmentVariables[e.Substring(0, i)] = e.Substring(i + 1);
			}
			using (Process p = Process.Start(psi)) {
				p.StandardInput.Write(stdin);
				p.StandardInput.Close();
				Task<string> output = p.StandardOutput.ReadToEndAsync();
				if (!p.WaitForExit(300000)) p.Kill();
				// A child process that outlives the program holds its output open.
				return output.Wait(10000) ? output.Result : "The output stayed open after " + exe + " ended.";
			}
		}
	}
}
