namespace com.renrador.jnbcore {
	using System;
	using System.Collections;
	using System.Reflection;

	/// <summary>
	/// A Java-side object's id and class, as the Java side answers it.
	/// </summary>
	[Serializable]
	public class BELTATRAObjID {
		public int javaObjID;
		public string className;
	}

	/// <summary>
	/// Base of the .NET proxies of Java objects.
	/// </summary>
	public abstract class ObjectWrapper {
		protected abstract string beltatraType { get; }
		protected int objID;
		protected static Hashtable objMap = Hashtable.Synchronized(new Hashtable());

		protected static JavaSide beltatraDispatcher {
			get { return JavaSide.getInstance(); }
		}

		internal static void forget() {
			objMap.Clear();
		}

		protected static object[] convertParamsToJava(object[] ps) {
			object[] r = new object[ps.Length];
			for (int i = 0; i < ps.Length; i++) {
				ObjectWrapper w = ps[i] as ObjectWrapper;
				Array a = ps[i] as Array;
				if (w != null) r[i] = new BELTATRAObjID { javaObjID = w.objID, className = w.beltatraType };
				else if (a != null && !a.GetType().GetElementType().IsPrimitive) {
					object[] e = new object[a.Length];
					a.CopyTo(e, 0);
					r[i] = convertParamsToJava(e);
				}
				else r[i] = ps[i];
			}
			return r;
		}

		protected static object convertObjFromJava(ObjectWrapper caller, Type expected, object v) {
			return Wire.convert(v, expected);
		}

		/// The live proxy of id, else a new one of the loaded proxy type named as its Java class (when that fits expected), else of expected.
		internal static object proxyFor(BELTATRAObjID id, Type expected) {
			WeakReference wr = (WeakReference)objMap[id.javaObjID];
			object live = wr == null ? null : wr.Target;
			if (live != null && expected.IsInstanceOfType(live)) return live;
			Type t = DotNetSide.getType(id.className.Replace('$', '_'));
			if (t == null || t.IsAbstract || !expected.IsAssignableFrom(t)) t = expected;
			return Activator.CreateInstance(t, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { id }, null);
		}
	}
}
