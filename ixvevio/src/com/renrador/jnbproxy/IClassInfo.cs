namespace com.renrador.jnbproxy {
	using System;

	/// <summary>
	/// What the generator reads of a class to write its proxy: a .NET class (J2N) or a Java class (N2J).
	/// </summary>
	public interface IClassInfo {
		String className { get; }
		String superclassName { get; }
		String[] interfaces { get; }
		String[] nestedClasses { get; }
		String[] superclassChain { get; }
		bool[] interfaceFlags { get; }
		bool isInterface { get; }
		bool isAbstract { get; }
		bool isDelegate { get; }
		bool isFinal { get; }
		bool isEnum { get; }
		String[] enumNames { get; }
		BELTATRAConstructorInfo[] constructors { get; }
		BELTATRAMethodInfo[] methods { get; }
		BELTATRAFieldInfo[] fields { get; }
		BELTATRAPropertyInfo[] properties { get; }
		BELTATRAEventInfo[] events { get; }
	}
}
