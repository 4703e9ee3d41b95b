/*
 * Wraps a remote Java object of the same class name as a .NET proxy. Each constructor asks
 * beltatraDispatcher to create the Java object, keeps the returned javaObjID in objID and
 * registers this proxy in objMap under that id. Each method forwards its call by objID, method
 * name, Java parameter type strings and converted arguments. Any BELTATRAException goes to
 * ExceptionFactory.throwException together with objMap.
 */
namespace com.renrador.jnbproxy {
	using System;
	using com.renrador.jnbcore;
	
	
	/// Proxy class for 'jnbproxy.ClassTree'
	public class ClassTree
	:
		ObjectWrapper,
		IClassTree
	{
		
		protected override String beltatraType {
			get {
				return "com.renrador.jnbproxy.ClassTree";
			}
		}
		
		public ClassTree () {
    
            // A subclass that overrides beltatraType fails this check and skips creating a Java
            // object of this class here.
            if (this.beltatraType.Equals ("com.renrador.jnbproxy.ClassTree")) {
	            try {
				    BELTATRAObjID obj = beltatraDispatcher.construct("com.renrador.jnbproxy.ClassTree", new String[]{}, (Array)new Object[]{});

					objID = obj.javaObjID;
					// Storing a WeakReference lets objMap find this proxy by its Java id without
					// keeping the proxy alive.
					objMap[objID] = new WeakReference (this);

			    } catch (BELTATRAException e) { ExceptionFactory.throwException (e, objMap); }
    		}
		}

		
		
		public ClassTree (String jarFileName, bool skipMissingClasses) {
    
            if (this.beltatraType.Equals ("com.renrador.jnbproxy.ClassTree")) {
	            try {
				    // The type strings list the Java parameter types in the same order as the
				    // values passed, so both arrays must change together.
				    BELTATRAObjID obj = beltatraDispatcher.construct("com.renrador.jnbproxy.ClassTree", new String[]{"Ljava.lang.String;", "Z"}, (Array)convertParamsToJava (new Object[]{jarFileName, skipMissingClasses} ));

					objID = obj.javaObjID;
					objMap[objID] = new WeakReference (this);

			    } catch (BELTATRAException e) { ExceptionFactory.throwException (e, objMap); }
    		}
		}

		
		
		public virtual  void addClass (String className, bool inclSupported) {
			try {
				beltatraDispatcher.voidVirtualCall(this.objID, "addClass", new String[]{"Ljava.lang.String;", "Z"}, (Array)convertParamsToJava (new Object[]{className, inclSupported} ));
			} catch (BELTATRAException e) { ExceptionFactory.throwException (e, objMap); }

      
		}
		
		public virtual  void addClass (String className, bool inclSupported, bool inclNested) {
			try {
				beltatraDispatcher.voidVirtualCall(this.objID, "addClass", new String[]{"Ljava.lang.String;", "Z", "Z"}, (Array)convertParamsToJava (new Object[]{className, inclSupported, inclNested} ));
			} catch (BELTATRAException e) { ExceptionFactory.throwException (e, objMap); }

      
		}
		
		public virtual  String[] printSupportingClasses () {
			try {
				Object __result = beltatraDispatcher.objectVirtualCall(this.objID, "printSupportingClasses", new String[]{}, (Array)convertParamsToJava (new Object[]{} ));
				// The Java result is converted to a .NET string array; the return null below is
				// reached only if throwException returns.
				return (String[])convertObjFromJava (this, System.Type.GetType ("System.String[]"), __result);
			} catch (BELTATRAException e) { ExceptionFactory.throwException (e, objMap); return null;}
      
		}
		
	
		/// Constructs a C# proxy given the corresponding Java object.
		internal ClassTree (BELTATRAObjID theObj) {
			// Wraps an existing Java object by its id instead of constructing a new one.
			this.objID = theObj.javaObjID;

			// Register the object in the obj map
			objMap[objID] = new WeakReference(this);
		}
        
		~ClassTree () {
		}
	}
}
