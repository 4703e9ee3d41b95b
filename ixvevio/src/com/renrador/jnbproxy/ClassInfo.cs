namespace com.renrador.jnbproxy {
	using System;
	using System.Collections;
	using com.renrador.jnbcore;
	
	
	/// Proxy class for 'jnbproxy.ClassInfo': what the N2J generator reads of a Java class.
	public class ClassInfo
	:
		ObjectWrapper,
		IClassInfo
	{
		/// The Java classes whose values map to .NET ones (the 'm' flag of a class file).
		private static readonly String[] mappable = {
			"java.util.ArrayList", "java.util.Vector", "java.util.LinkedList", "java.util.HashSet", "java.util.TreeSet",
			"java.util.HashMap", "java.util.Hashtable", "java.util.TreeMap", "java.util.Date"
		};

		private String[] data;
		private BELTATRAConstructorInfo[] ctors;
		private BELTATRAMethodInfo[] meths;
		private BELTATRAFieldInfo[] flds;

		protected override String beltatraType {
			get {
				return "com.renrador.jnbproxy.ClassInfo";
			}
		}
		
		public ClassInfo (String className, String[] classes) {
    
            if (this.beltatraType.Equals ("com.renrador.jnbproxy.ClassInfo")) {
	            try {
				    BELTATRAObjID obj = beltatraDispatcher.construct("com.renrador.jnbproxy.ClassInfo", new String[]{"Ljava.lang.String;", "[Ljava.lang.String;"}, (Array)convertParamsToJava (new Object[]{className, classes} ));

					objID = obj.javaObjID;
					objMap[objID] = new WeakReference (this);

			    } catch (BELTATRAException e) { ExceptionFactory.throwException (e, objMap); }
    		}
			data = getClassData();
			read(getMembers());
		}

		public static bool isMappable (String name) {
			return Array.IndexOf(mappable, name) >= 0;
		}
		
		public virtual  String[] getClassData () {
			try {
				Object __result = beltatraDispatcher.objectVirtualCall(this.objID, "getClassData", new String[]{}, (Array)convertParamsToJava (new Object[]{} ));
				return (String[])convertObjFromJava (this, typeof(String[]), __result);
			} catch (BELTATRAException e) { ExceptionFactory.throwException (e, objMap); return null;}
		}

		public virtual  String[] getMembers () {
			try {
				Object __result = beltatraDispatcher.objectVirtualCall(this.objID, "getMembers", new String[]{}, (Array)convertParamsToJava (new Object[]{} ));
				return (String[])convertObjFromJava (this, typeof(String[]), __result);
			} catch (BELTATRAException e) { ExceptionFactory.throwException (e, objMap); return null;}
		}

		/// Entries kind|modifiers|declaring class|name|type|parameter types|varargs (see the Java twin).
		private void read (String[] members) {
			ArrayList c = new ArrayList(), m = new ArrayList(), f = new ArrayList();
			foreach (String e in members) {
				String[] p = e.Split('|');
				String[] mods = p[1].Split(' ');
				if (p[0] == "c")
					c.Add(new BELTATRAConstructorInfo { declaringClassName = p[2], modifiers = mods, paramClasses = list(p[5]),
						isPublic = true, isGeneratable = true, isVarArgs = p[6] == "1" });
				else if (p[0] == "m")
					m.Add(new BELTATRAMethodInfo { declaringClassName = p[2], modifiers = mods, methodName = p[3], returnClass = p[4],
						paramClasses = list(p[5]), isPublic = true, isGeneratable = true, isVarArgs = p[6] == "1" });
				else
					f.Add(new BELTATRAFieldInfo { declaringClassName = p[2], modifiers = mods, fieldName = p[3], className = p[4],
						isPublic = true, isGeneratable = true });
			}
			ctors = (BELTATRAConstructorInfo[])c.ToArray(typeof(BELTATRAConstructorInfo));
			meths = (BELTATRAMethodInfo[])m.ToArray(typeof(BELTATRAMethodInfo));
			flds = (BELTATRAFieldInfo[])f.ToArray(typeof(BELTATRAFieldInfo));
		}

		private static String[] list (String s) {
			return s.Length == 0 ? new String[0] : s.Split(',');
		}

		public String className { get { return data[0]; } }
		public String superclassName { get { return data[1].Length == 0 ? null : data[1]; } }
		public String[] interfaces { get { return list(data[3]); } }
		public String[] nestedClasses { get { return list(data[4]); } }
		public String[] superclassChain { get { return list(data[5]); } }
		public bool[] interfaceFlags { get { bool[] b = new bool[interfaces.Length]; for (int i = 0; i < b.Length; i++) b[i] = true; return b; } }
		public bool isInterface { get { return data[2].IndexOf('i') >= 0; } }
		public bool isAbstract { get { return data[2].IndexOf('a') >= 0; } }
		public bool isDelegate { get { return false; } }
		public bool isFinal { get { return data[2].IndexOf('f') >= 0; } }
		public bool isEnum { get { return data[2].IndexOf('e') >= 0; } }
		public String[] enumNames { get { return list(data[6]); } }
		public BELTATRAConstructorInfo[] constructors { get { return ctors; } }
		public BELTATRAMethodInfo[] methods { get { return meths; } }
		public BELTATRAFieldInfo[] fields { get { return flds; } }
		public BELTATRAPropertyInfo[] properties { get { return new BELTATRAPropertyInfo[0]; } }
		public BELTATRAEventInfo[] events { get { return new BELTATRAEventInfo[0]; } }
	}
}
