namespace com.renrador.jnbproxy {
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Reflection;
	using com.renrador.jnbcore;

	/// <summary>
	/// What a Java proxy needs of a .NET class, read by reflection in the AppDomain of the user's assemblies.
	/// Members are the class's own public ones (inherited ones come with the super class's proxy).
	/// </summary>
	public class DotNetClassInfo : MarshalByRefObject, IClassInfo {
		const BindingFlags BF = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
		readonly Type t;
		readonly Hashtable set = new Hashtable();
		readonly int gen;

		/// <param name="classes">the classes being generated: the super class and interfaces are chosen among them</param>
		public DotNetClassInfo(string className, string[] classes) {
			t = DotNetSide.getType(className);
			if (t == null) throw new MissingTypeException(className);
			foreach (string c in classes) set[c] = true;
			gen = t.IsGenericTypeDefinition ? t.GetGenericArguments().Length : 0;
		}

		/// 'm' is allowed for the framework's value types (primitives, structs, enums, e.g. System.DateTime) and System.String.
		public static bool isMappable(string name) {
			Type m = Type.GetType(name);
			return m != null && (m.IsValueType || m == typeof(string));
		}

		/// The name a member's type is listed by: a generic instance or parameter gets a name no class has (List`1[System.Int32], T).
		static string name(Type x) {
			if (x.HasElementType) return name(x.GetElementType()) + (x.IsArray ? "[]" : x.IsPointer ? "*" : "&");
			return x.FullName == null || x.IsGenericType ? x.ToString() : x.FullName;
		}

		static string raw(Type x) {
			return TypeHelper.getRawTypeString(x);
		}

		/// A Java proxy can't express pointers, by-ref parameters or multi-dimensional arrays.
		static bool ok(Type x) {
			if (x.IsPointer || x.IsByRef || x.IsArray && x.GetArrayRank() > 1) return false;
			return !x.IsArray || ok(x.GetElementType());
		}

		static string[] mods(bool isStatic, bool isFinal) {
			List<string> r = new List<string> { "public" };
			if (isStatic) r.Add("static");
			if (isFinal) r.Add("final");
			return r.ToArray();
		}

		static string[] pars(ParameterInfo[] ps, out bool varArgs, ref bool gen) {
			string[] r = new string[ps.Length];
			for (int i = 0; i < ps.Length; i++) {
				r[i] = name(ps[i].ParameterType);
				gen &= ok(ps[i].ParameterType);
			}
			varArgs = ps.Length > 0 && ps[ps.Length - 1].IsDefined(typeof(ParamArrayAttribute), false);
			return r;
		}

		public string className { get { return raw(t); } }
		public bool isInterface { get { return t.IsInterface; } }
		public bool isAbstract { get { return t.IsAbstract && !t.IsInterface; } }
		public bool isDelegate { get { return t.BaseType == typeof(MulticastDelegate); } }
		public bool isFinal { get { return t.IsSealed; } }
		public bool isEnum { get { return t.IsEnum; } }
		public string[] enumNames { get { return t.IsEnum ? Enum.GetNames(t) : new string[0]; } }

		/// The nearest super class in the set (null if none).
		public string superclassName {
			get {
				foreach (string s in superclassChain) {
					if (set.ContainsKey(s)) return s;
				}
				return null;
			}
		}

		public string[] superclassChain {
			get {
				List<string> r = new List<string>();
				for (Type b = t.BaseType; b != null; b = b.BaseType) r.Add(raw(b));
				return r.ToArray();
			}
		}

		public string[] interfaces {
			get { return Array.ConvertAll(t.GetInterfaces(), raw); }
		}

		/// interfaceFlags[i]: the proxy implements (or extends) interfaces[i]'s proxy. True when it is in the set and its
		/// default methods fit in Java: none has the signature of a method of this class with another return type, or of an
		/// unrelated interface taken before it (Java would want an override), and every interface it extends is taken.
		public bool[] interfaceFlags {
			get {
				Type[] its = t.GetInterfaces();
				Hashtable own = sigs(t), by = new Hashtable();
				List<Type> taken = new List<Type>();
				foreach (Type i in its) {
					Hashtable m = sigs(i);
					bool fits = set.ContainsKey(raw(i));
					foreach (DictionaryEntry e in m) {
						Type j = (Type)by[e.Key];
						fits &= own.ContainsKey(e.Key) ? (string)own[e.Key] == (string)e.Value : j == null || j.IsAssignableFrom(i) || i.IsAssignableFrom(j);
					}
					if (!fits) continue;
					taken.Add(i);
					foreach (object k in m.Keys) by[k] = i;
				}
				return Array.ConvertAll(its, i => taken.Contains(i) && Array.TrueForAll(i.GetInterfaces(), x => taken.Contains(x) || !set.ContainsKey(raw(x))));
			}
		}

		/// The public instance methods' signatures (name and parameter types) and return types.
		static Hashtable sigs(Type x) {
			Hashtable r = new Hashtable();
			foreach (MethodInfo m in x.GetMethods(BindingFlags.Public | BindingFlags.Instance)) {
				bool v = true;
				r[m.Name + "(" + string.Join(",", pars(m.GetParameters(), out v, ref v))] = name(m.ReturnType);
			}
			return r;
		}

		public string[] nestedClasses {
			get { return Array.ConvertAll(t.GetNestedTypes(), raw); }
		}

		// Constructors and static members of a generic class can't be called (the class isn't closed).
		public BELTATRAConstructorInfo[] constructors {
			get {
				List<BELTATRAConstructorInfo> r = new List<BELTATRAConstructorInfo>();
				foreach (ConstructorInfo c in t.GetConstructors()) {
					BELTATRAConstructorInfo i = new BELTATRAConstructorInfo { declaringClassName = className, modifiers = mods(false, false), isPublic = true };
					bool g = gen == 0;
					i.paramClasses = pars(c.GetParameters(), out i.isVarArgs, ref g);
					i.isGeneratable = g;
					r.Add(i);
				}
				return r.ToArray();
			}
		}

		public BELTATRAMethodInfo[] methods {
			get {
				List<BELTATRAMethodInfo> r = new List<BELTATRAMethodInfo>();
				foreach (MethodInfo m in t.GetMethods(BF)) {
					BELTATRAMethodInfo i = new BELTATRAMethodInfo { declaringClassName = className, methodName = m.Name, modifiers = mods(m.IsStatic, false),
						returnClass = name(m.ReturnType), isPublic = true, isSpecialName = m.IsSpecialName };
					bool g = ok(m.ReturnType) && !m.IsGenericMethodDefinition && !(m.IsStatic && gen > 0) && (m.CallingConvention & CallingConventions.VarArgs) == 0;
					i.paramClasses = pars(m.GetParameters(), out i.isVarArgs, ref g);
					i.isGeneratable = g;
					r.Add(i);
				}
				return r.ToArray();
			}
		}

		/// Constants (literals) carry their value in val.
		public BELTATRAFieldInfo[] fields {
			get {
				List<BELTATRAFieldInfo> r = new List<BELTATRAFieldInfo>();
				foreach (FieldInfo f in t.GetFields(BF)) {
					r.Add(new BELTATRAFieldInfo { declaringClassName = className, fieldName = f.Name, className = name(f.FieldType),
						modifiers = mods(f.IsStatic, f.IsLiteral || f.IsInitOnly), val = f.IsLiteral ? f.GetRawConstantValue() : null,
						numClassGenericParams = gen, isPublic = true, isGeneratable = ok(f.FieldType) && !f.IsSpecialName && !(f.IsStatic && gen > 0) });
				}
				return r.ToArray();
			}
		}

		public BELTATRAPropertyInfo[] properties {
			get {
				List<BELTATRAPropertyInfo> r = new List<BELTATRAPropertyInfo>();
				foreach (PropertyInfo p in t.GetProperties(BF)) {
					MethodInfo get = p.GetGetMethod(), a = get ?? p.GetSetMethod();
					BELTATRAPropertyInfo i = new BELTATRAPropertyInfo { declaringClassName = className, propertyName = p.Name, propertyType = name(p.PropertyType),
						modifiers = mods(a.IsStatic, false), hasGetMethod = get != null, hasSetMethod = p.GetSetMethod() != null,
						numClassGenericParams = gen, isPublic = true };
					bool g = ok(p.PropertyType) && !(a.IsStatic && gen > 0);
					i.indexerClasses = pars(p.GetIndexParameters(), out i.isVarArgs, ref g);
					i.isGeneratable = g;
					r.Add(i);
				}
				return r.ToArray();
			}
		}

		public BELTATRAEventInfo[] events {
			get {
				List<BELTATRAEventInfo> r = new List<BELTATRAEventInfo>();
				foreach (EventInfo e in t.GetEvents(BF)) {
					MethodInfo add = e.GetAddMethod(), a = add ?? e.GetRemoveMethod();
					r.Add(new BELTATRAEventInfo { declaringClassName = className, eventName = e.Name, eventType = name(e.EventHandlerType),
						modifiers = mods(a.IsStatic, false), hasAddMethod = add != null, hasRemoveMethod = e.GetRemoveMethod() != null,
						numClassGenericParams = gen, isPublic = true });
				}
				return r.ToArray();
			}
		}
	}
}
