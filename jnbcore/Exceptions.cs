namespace com.renrador.jnbcore {
	using System;
	using System.Runtime.Serialization;

	/// <summary>
	/// An "ex" answer of the Java side.
	/// </summary>
	public class BELTATRAException : Exception {
		public string javaClass, javaMessage, javaStackTrace;

		public BELTATRAException(string javaClass, string javaMessage, string javaStackTrace) : base(javaClass + ": " + javaMessage) {
			this.javaClass = javaClass;
			this.javaMessage = javaMessage;
			this.javaStackTrace = javaStackTrace;
		}
	}

	/// <summary>
	/// A Java exception seen from .NET; Message is the Java message.
	/// </summary>
	[Serializable]
	public class ObjectExceptionWrapper : Exception {
		string javaClass, javaStack;

		public ObjectExceptionWrapper(string javaExceptionClass, string javaExceptionMessage, string javaStackTrace) : base(javaExceptionMessage) {
			javaClass = javaExceptionClass;
			javaStack = javaStackTrace;
		}

		protected ObjectExceptionWrapper(SerializationInfo info, StreamingContext context) : base(info, context) {
			javaClass = info.GetString("javaClass");
			javaStack = info.GetString("javaStack");
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);
			info.AddValue("javaClass", javaClass);
			info.AddValue("javaStack", javaStack);
		}

		public string JavaExceptionClass { get { return javaClass; } }
		public string JavaExceptionMessage { get { return Message; } }
		public string JavaStackTrace { get { return javaStack; } }
	}

	[Serializable]
	public class ClassNotFoundException : ObjectExceptionWrapper {
		public ClassNotFoundException(string c, string m, string s) : base(c, m, s) {}
		protected ClassNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context) {}
	}

	[Serializable]
	public class NoClassDefFoundError : ObjectExceptionWrapper {
		public NoClassDefFoundError(string c, string m, string s) : base(c, m, s) {}
		protected NoClassDefFoundError(SerializationInfo info, StreamingContext context) : base(info, context) {}
	}

	[Serializable]
	public class UnsupportedClassVersionError : ObjectExceptionWrapper {
		public UnsupportedClassVersionError(string c, string m, string s) : base(c, m, s) {}
		protected UnsupportedClassVersionError(SerializationInfo info, StreamingContext context) : base(info, context) {}
	}

	[Serializable]
	public class VerifyError : ObjectExceptionWrapper {
		public VerifyError(string c, string m, string s) : base(c, m, s) {}
		protected VerifyError(SerializationInfo info, StreamingContext context) : base(info, context) {}
	}

	[Serializable]
	public class IncompatibleClassChangeError : ObjectExceptionWrapper {
		public IncompatibleClassChangeError(string c, string m, string s) : base(c, m, s) {}
		protected IncompatibleClassChangeError(SerializationInfo info, StreamingContext context) : base(info, context) {}
	}

	/// <summary>
	/// A .NET type that no loaded assembly holds; Message is the type's name.
	/// </summary>
	[Serializable]
	public class MissingTypeException : Exception {
		public MissingTypeException(string className) : base(className) {}
		protected MissingTypeException(SerializationInfo info, StreamingContext context) : base(info, context) {}
	}

	public class JavaSideInitializationException : Exception {
		public JavaSideInitializationException(string message, Exception inner) : base(message, inner) {}
	}

	public class ExceptionFactory {
		/// Throws the ObjectExceptionWrapper type named as the Java class, else jnbcore's of its simple name, else ObjectExceptionWrapper.
		public static void throwException(BELTATRAException e, System.Collections.Hashtable objMap) {
			Type t = DotNetSide.getType(e.javaClass.Replace('$', '_'));
			if (t == null || !typeof(ObjectExceptionWrapper).IsAssignableFrom(t))
				t = typeof(ObjectExceptionWrapper).Assembly.GetType("com.renrador.jnbcore." + e.javaClass.Substring(e.javaClass.LastIndexOf('.') + 1));
			if (t == null || !typeof(ObjectExceptionWrapper).IsAssignableFrom(t))
				t = typeof(ObjectExceptionWrapper);
			throw (Exception)Activator.CreateInstance(t, e.javaClass, e.javaMessage, e.javaStackTrace);
		}
	}
}
