namespace com.renrador.jnbproxy {
	using System;
	using System.CodeDom.Compiler;
	using System.Collections;
	using System.IO;
	using System.Reflection;
	using System.Text;
	using com.renrador.jnbcore;
	using com.renrador.jnbproxy.proxym;

	/// <summary>
	/// Writes directory/assemblyName.dll: a .NET proxy for each Java class (the form of ClassTree.cs), Java interfaces
	/// as .NET interfaces, Java exceptions as ObjectExceptionWrapper subclasses; compiled with the CodeDom C# compiler.
	/// </summary>
	public class ProxyAssembly {
		const String G = "global::com.renrador.jnbcore.";
		static readonly String[] javaPrims = { "boolean", "byte", "char", "short", "int", "long", "float", "double", "void" };
		static readonly String[] csPrims = { "bool", "sbyte", "char", "short", "int", "long", "float", "double", "void" };
		/// Java types whose values may come back as .NET strings or boxed primitives: object in signatures.
		static readonly String[] objects = { "java.lang.Object", "java.lang.Integer", "java.lang.Long", "java.lang.Short",
			"java.lang.Byte", "java.lang.Character", "java.lang.Boolean", "java.lang.Double", "java.lang.Float", "java.lang.Number",
			"java.lang.CharSequence", "java.lang.Comparable", "java.io.Serializable", "java.lang.constant.Constable",
			"java.lang.constant.ConstantDesc" };
		const String keywords = " as base bool checked decimal delegate event explicit extern fixed foreach implicit in internal is lock namespace object operator out override params readonly ref sbyte sealed sizeof stackalloc string struct typeof uint ulong unchecked unsafe ushort using virtual ";
		/// Turns Java answers into the proxies' types: an object of a class without proxy becomes the interface's
		/// __Impl proxy, or a plain Java object proxy where object is expected.
		const String helper = @"internal class BELTATRAJavaObject : " + G + @"ObjectWrapper {
	protected override string beltatraType { get { return ""java.lang.Object""; } }
	internal BELTATRAJavaObject(" + G + @"BELTATRAObjID o) { objID = o.javaObjID; objMap[objID] = new global::System.WeakReference(this); }
	internal static object convert(global::System.Type t, object v) {
		object[] a = v as object[];
		if (a != null && t.IsArray) {
			global::System.Array r = global::System.Array.CreateInstance(t.GetElementType(), a.Length);
			for (int i = 0; i < a.Length; i++) r.SetValue(convert(t.GetElementType(), a[i]), i);
			return r;
		}
		" + G + @"BELTATRAObjID id = v as " + G + @"BELTATRAObjID;
		if (id != null) {
			global::System.Type n = " + G + @"DotNetSide.getType(id.className.Replace('$', '_'));
			if (n == null || n.IsAbstract || !t.IsAssignableFrom(n) || !typeof(" + G + @"ObjectWrapper).IsAssignableFrom(n)) {
				if (t.IsInterface) t = t.Assembly.GetType(t.FullName + ""__Impl"");
				else if (t == typeof(object)) t = typeof(BELTATRAJavaObject);
			}
		}
		return convertObjFromJava(null, t, v);
	}
}
";

		private ArrayList missing = new ArrayList(), ee = new ArrayList();
		private Hashtable infos = new Hashtable();
		private bool noSupporting;
		private StringBuilder sb = new StringBuilder();

		public ArrayList MissingClasses { get { return missing; } }
		public ArrayList EEClasses { get { return ee; } }

		public ProxyAssembly(String[] classes, ConsoleReferenceValueData refValueData, Hashtable threadTrue, String assemblyName,
				String directory, bool append, bool verbose, bool noSupportingClasses, Version version, Signing signing,
				String keyFile, bool jsharpCompatible) {
			noSupporting = noSupportingClasses;
			String dll = Path.Combine(directory, assemblyName + ".dll");
			ArrayList names = new ArrayList();
			if (append && File.Exists(dll)) names.AddRange(previous(dll));
			bool isEE = ProxyMFactory.getInstance("PProxyManager").isEE();
			foreach (String c in classes) {
				if (names.Contains(c)) continue;
				if (!isEE && (c.StartsWith("javax.ejb.") || c.StartsWith("javax.jms."))) ee.Add(c);
				else names.Add(c);
			}
			String[] set = (String[])names.ToArray(typeof(String));
			ArrayList order = new ArrayList();
			foreach (String c in set) {
				try {
					ClassInfo ci = new ClassInfo(c, set);
					infos[c] = ci;
					order.Add(ci);
				} catch (ObjectExceptionWrapper e) when (e.JavaExceptionClass == "java.lang.ClassNotFoundException" || e.JavaExceptionClass == "java.lang.NoClassDefFoundError") {
					missing.Add(c);
				}
			}
			if (version != null) sb.AppendFormat("[assembly: global::System.Reflection.AssemblyVersion(\"{0}\")]\n", version);
			sb.Append("[assembly: global::System.Reflection.AssemblyMetadata(\"javaClasses\", \"");
			foreach (ClassInfo ci in order) sb.Append(ci.className).Append(';');
			sb.Append("\")]\n").Append(helper);
			for (int i = 0; i < order.Count; i++) {
				ClassInfo ci = (ClassInfo)order[i];
				if (verbose) StandardIO.Out.WriteLine("{0}/{1}: {2}...", i + 1, order.Count, ci.className);
				write(ci, refValueData.refOrValue(ci.className).ToString(), threadTrue[ci.className] is bool && (bool)threadTrue[ci.className]);
			}
			CompilerParameters cp = new CompilerParameters(new String[] { "System.dll", typeof(ObjectWrapper).Assembly.Location }, dll);
			cp.WarningLevel = 0;
			if (signing != Signing.None) cp.CompilerOptions = "/keyfile:\"" + keyFile + "\"" + (signing == Signing.DelaySignOnly ? " /delaysign+" : "");
			CompilerResults r = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(cp, sb.ToString());
			foreach (CompilerError e in r.Errors)
				if (!e.IsWarning) throw new InvalidOperationException(e.ToString());
		}

		/// The Java classes of an earlier proxy assembly, read without loading it for use.
		private static String[] previous(String dll) {
			foreach (CustomAttributeData d in CustomAttributeData.GetCustomAttributes(Assembly.ReflectionOnlyLoad(File.ReadAllBytes(dll))))
				if (d.ConstructorArguments.Count == 2 && "javaClasses".Equals(d.ConstructorArguments[0].Value))
					return ((String)d.ConstructorArguments[1].Value).Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
			return new String[0];
		}

		private void write(ClassInfo ci, String passing, bool threadTrue) {
			String n = ci.className, simple = n.Replace('$', '_'), me = name(n);
			int dot = simple.LastIndexOf('.');
			if (dot >= 0) {
				sb.Append("namespace ").Append(me.Substring(8, me.LastIndexOf('.') - 8)).Append(" {\n");
				simple = simple.Substring(dot + 1);
			}
			String sup = null, ifs = "";
			foreach (String s in ci.superclassChain)
				if (sup == null && infos[s] != null && !(s == "java.lang.Object" && throwable(ci))) sup = name(s);
			foreach (String s in ci.interfaces)
				if (infos[s] != null) ifs += ", " + name(s);
			String consts = "public " + (sup == null ? "" : "new ") + "const string beltatraPassing = \"" + passing + "\";\npublic "
				+ (sup == null ? "" : "new ") + "const bool beltatraThreadTrue = " + (threadTrue ? "true" : "false") + ";\n";
			if (ci.isInterface) {
				sb.Append("public interface ").Append(id(simple)).Append(ifs.Length == 0 ? "" : " :" + ifs.Substring(1)).Append(" {\n");
				foreach (BELTATRAMethodInfo m in usable(ci)) method(m, n, simple, null, true);
				sb.Append("}\npublic class ").Append(simple).Append("__Impl : ").Append(G).Append("ObjectWrapper, ").Append(me).Append(ifs).Append(" {\n");
				body(ci, simple + "__Impl");
			} else if (throwable(ci)) {
				sb.Append("public class ").Append(id(simple)).Append(" : ").Append(sup ?? G + "ObjectExceptionWrapper").Append(" {\n").Append(consts)
					.Append("public ").Append(id(simple)).Append("(string javaExceptionClass, string javaExceptionMessage, string javaStackTrace) : base(javaExceptionClass, javaExceptionMessage, javaStackTrace) {}\n");
			} else {
				sb.Append("public class ").Append(id(simple)).Append(" : ").Append(sup ?? G + "ObjectWrapper").Append(ifs).Append(" {\n").Append(consts);
				bool noArg = false;
				Hashtable seen = new Hashtable();
				if (!ci.isAbstract)
					foreach (BELTATRAConstructorInfo c in ci.constructors) {
						String ps = parameters(c.paramClasses);
						if (ps == null || seen.ContainsKey(ps)) continue;
						seen[ps] = true;
						noArg |= ps.Length == 0;
						sb.Append("public ").Append(id(simple)).Append("(").Append(ps).Append(") {\nif (this.beltatraType.Equals(\"").Append(n)
							.Append("\")) {\ntry {\n").Append(G).Append("BELTATRAObjID obj = beltatraDispatcher.construct(\"").Append(n).Append("\", ")
							.Append(args(c.paramClasses)).Append(");\nobjID = obj.javaObjID;\nobjMap[objID] = new global::System.WeakReference(this);\n")
							.Append(catchEnd("void")).Append("}\n");
					}
				if (!noArg) sb.Append("protected ").Append(id(simple)).Append("() {}\n");
				Hashtable names = new Hashtable();
				foreach (BELTATRAMethodInfo m in usable(ci)) {
					method(m, n, simple, null, false);
					names[m.methodName] = true;
				}
				foreach (BELTATRAFieldInfo f in ci.fields) {
					String t = cs(f.className), fn = member(f.fieldName, simple);
					if (t == null) continue;
					if (names.ContainsKey(f.fieldName)) fn += "_";
					bool st = has(f.modifiers, "static");
					String target = st ? "StaticField(\"" + n + "\", " : "Field(this.objID, ";
					sb.Append("public ").Append(st ? "static " : "").Append(t).Append(' ').Append(fn).Append(" {\nget {\ntry {\nreturn ")
						.Append(convert(t, "beltatraDispatcher.get" + target + "\"" + f.fieldName + "\")")).Append(";\n").Append(catchEnd(t));
					if (!has(f.modifiers, "final"))
						sb.Append("set {\ntry {\nbeltatraDispatcher.set").Append(target).Append('"').Append(f.fieldName)
							.Append("\", convertParamsToJava(new object[]{value})[0]);\n").Append(catchEnd("void"));
					sb.Append("}\n");
				}
				body(ci, simple);
			}
			sb.Append(dot >= 0 ? "}\n}\n" : "}\n");
		}

		/// beltatraType, the constructor from a BELTATRAObjID, and the explicit implementations of the interfaces.
		private void body(ClassInfo ci, String simple) {
			sb.Append("protected override string beltatraType { get { return \"").Append(ci.className).Append("\"; } }\ninternal ")
				.Append(id(simple)).Append("(").Append(G).Append("BELTATRAObjID theObj) {\nthis.objID = theObj.javaObjID;\nobjMap[objID] = new global::System.WeakReference(this);\n}\n");
			ArrayList all = new ArrayList(ci.interfaces);
			if (ci.isInterface) all.Add(ci.className);
			foreach (String s in all) {
				ClassInfo ii = (ClassInfo)infos[s];
				if (ii == null) continue;
				String si = s.Replace('$', '_');
				foreach (BELTATRAMethodInfo m in usable(ii)) method(m, s, si.Substring(si.LastIndexOf('.') + 1), name(s) + ".", false);
			}
		}

		/// The methods whose types all map, one per .NET signature.
		private ArrayList usable(ClassInfo ci) {
			ArrayList r = new ArrayList();
			Hashtable seen = new Hashtable();
			foreach (BELTATRAMethodInfo m in ci.methods) {
				String ps = parameters(m.paramClasses), key = m.methodName + "(" + ps;
				if (ps == null || cs(m.returnClass) == null || seen.ContainsKey(key)) continue;
				seen[key] = true;
				r.Add(m);
			}
			return r;
		}

		/// A proxy's method (iface null), an interface's declaration (decl) or an explicit implementation of interface iface.
		private void method(BELTATRAMethodInfo m, String cls, String simple, String iface, bool decl) {
			bool st = iface == null && has(m.modifiers, "static"), isVoid = m.returnClass == "void";
			String t = cs(m.returnClass);
			sb.Append(iface != null || decl ? "" : st ? "public static " : "public virtual ").Append(t).Append(' ').Append(iface)
				.Append(member(m.methodName, simple)).Append("(").Append(parameters(m.paramClasses)).Append(")");
			if (decl) {
				sb.Append(";\n");
				return;
			}
			String call = "beltatraDispatcher." + (isVoid ? "void" : "object") + (st ? "StaticCall(\"" + cls + "\", \"" : "VirtualCall(this.objID, \"")
				+ m.methodName + "\", " + args(m.paramClasses) + ")";
			sb.Append(" {\ntry {\n").Append(isVoid ? call : "return " + convert(t, call)).Append(";\n").Append(catchEnd(t));
		}

		private static String convert(String t, String v) {
			return "(" + t + ")BELTATRAJavaObject.convert(typeof(" + t + "), " + v + ")";
		}

		private static String catchEnd(String t) {
			return "} catch (" + G + "BELTATRAException e) { " + G + "ExceptionFactory.throwException(e, objMap); "
				+ (t == "void" ? "" : "return default(" + t + "); ") + "}\n}\n";
		}

		/// "T p0, U p1", or null when a type does not map.
		private String parameters(String[] ps) {
			String[] r = new String[ps.Length];
			for (int i = 0; i < ps.Length; i++) {
				String t = cs(ps[i]);
				if (t == null) return null;
				r[i] = t + " p" + i;
			}
			return String.Join(", ", r);
		}

		/// The dispatcher's sigs and args: new string[]{"I", ...}, (Array)convertParamsToJava(new object[]{p0, ...}).
		private static String args(String[] ps) {
			String[] s = new String[ps.Length], p = new String[ps.Length];
			for (int i = 0; i < ps.Length; i++) {
				s[i] = "\"" + sig(ps[i]) + "\"";
				p[i] = "p" + i;
			}
			return "new string[]{" + String.Join(", ", s) + "}, (global::System.Array)convertParamsToJava(new object[]{" + String.Join(", ", p) + "})";
		}

		/// The JVM descriptor with dots of a Java type name.
		private static String sig(String t) {
			if (t.EndsWith("[]")) return "[" + sig(t.Substring(0, t.Length - 2));
			int k = Array.IndexOf(javaPrims, t);
			return k >= 0 ? "ZBCSIJFDV"[k].ToString() : "L" + t + ";";
		}

		/// The .NET type of a Java type name; null where a member can't use it (an exception, or outside the set with /ns).
		private String cs(String t) {
			if (t.EndsWith("[]")) {
				String e = cs(t.Substring(0, t.Length - 2));
				return e == null ? null : e + "[]";
			}
			int k = Array.IndexOf(javaPrims, t);
			if (k >= 0) return csPrims[k];
			if (t == "java.lang.String") return "string";
			ClassInfo ci = (ClassInfo)infos[t];
			if (Array.IndexOf(objects, t) >= 0 || ci == null && !noSupporting) return "object";
			return ci == null || throwable(ci) ? null : name(t);
		}

		private static bool throwable(ClassInfo ci) {
			return ci.className == "java.lang.Throwable" || Array.IndexOf(ci.superclassChain, "java.lang.Throwable") >= 0;
		}

		private static bool has(String[] modifiers, String m) {
			return Array.IndexOf(modifiers, m) >= 0;
		}

		private static String name(String javaName) {
			return "global::" + String.Join(".", Array.ConvertAll(javaName.Replace('$', '_').Split('.'), id));
		}

		private static String member(String javaName, String simple) {
			return javaName == simple ? javaName + "_" : id(javaName);
		}

		private static String id(String s) {
			return keywords.Contains(" " + s + " ") ? "@" + s : s;
		}
	}
}
