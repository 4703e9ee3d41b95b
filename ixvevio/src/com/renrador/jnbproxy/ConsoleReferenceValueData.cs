namespace com.renrador.jnbproxy {
	using System;
	using System.Collections;
	using System.Reflection;

	/// <summary>
	/// The reference/value choice of each class to generate (REFERENCE where none was given).
	/// </summary>
	public class ConsoleReferenceValueData {
		readonly Hashtable data = new Hashtable();
		readonly AppDomain domain;

		public ConsoleReferenceValueData(ProxyDirectionType direction) : this(direction, null) {}

		/// <param name="domain">the AppDomain of the user's assemblies, for dotNetValidate</param>
		public ConsoleReferenceValueData(ProxyDirectionType direction, AppDomain domain) {
			this.domain = domain;
		}

		public void addData(string className, ReferenceValueOptions option) {
			data[className] = option;
		}

		public ReferenceValueOptions refOrValue(string className) {
			object o = data[className];
			return o == null ? ReferenceValueOptions.REFERENCE : (ReferenceValueOptions)o;
		}

		/// An interface, delegate or abstract .NET class has no value to copy: it goes back to REFERENCE.
		public void dotNetValidate(string className) {
			if (refOrValue(className) == ReferenceValueOptions.REFERENCE) return;
			string[] all = new string[data.Count];
			data.Keys.CopyTo(all, 0);
			try {
				IClassInfo ci = ClassInfoFactory.createClassInfo(CIOrigination.J2NGENERATION, className, all, domain);
				if (ci.isInterface || ci.isAbstract || ci.isDelegate) data[className] = ReferenceValueOptions.REFERENCE;
			}
			catch (TargetInvocationException) {}
		}
	}
}
