/*
 * Collects .NET types by reflection, orders them by inheritance and returns their full names.
 * Types enter through addClass, either by name or from an assembly's public types. With
 * inclSupporting, getSupportingClasses first gathers every type reachable through base types,
 * interfaces and public member signatures, and addToLinearTree inserts each one into the ordered
 * list. The instance tables classesCovered and classesInTree stop repeated calls from adding a
 * type twice. Because the class derives from MarshalByRefObject, it can be used through a proxy
 * from another AppDomain.
 */
using System;
using System.Reflection;
using System.Collections;
using com.renrador.jnbcore;

namespace com.renrador.jnbproxy
{

  public class DotNetClassTree : MarshalByRefObject, IClassTree
  {
    /// <summary>
    /// Full names of types that printSupportingClasses adds before building its result; only the
    /// keys are read.
    /// </summary>
    static private Hashtable coreClasses;

    static DotNetClassTree()
    {
      coreClasses = new Hashtable();
      coreClasses[typeof(System.Object).FullName] = true;
      coreClasses[typeof(Type).FullName] = true;
    }

    /// <summary>
    /// Result list, kept in inheritance order; addToLinearTree is the only code that inserts into
    /// it.
    /// </summary>
    ArrayList linearTree = new ArrayList();
    /// <summary>
    /// Types already processed by the private addClass, so a type and its nested types are walked
    /// once; getSupportingClasses also stops at these.
    /// </summary>
    Hashtable classesCovered = new Hashtable();
    /// <summary>
    /// Names that addClass could not resolve, each recorded once before MissingTypeException is
    /// thrown.
    /// </summary>
    ArrayList missingClasses = new ArrayList();
    /// <summary>
    /// Mirrors the membership of linearTree, so addToLinearTree can reject duplicates without
    /// scanning the list.
    /// </summary>
    Hashtable classesInTree = new Hashtable();  // hashtable used for efficient lookup

    public DotNetClassTree()
    {
    }

    /// <summary>
    /// Adds the assembly's public types without supporting types; nested types report IsPublic as
    /// false, so they come in only through the nested walk in addClass. A null assembly raises
    /// NullReferenceException. When GetTypes fails, the type and message of a non-null loader
    /// exception become the message of a DotNetClassTreeTypeLoadException.
    /// </summary>
    public DotNetClassTree(string assemblyFileName, bool skipMissingClasses)
    {
      Assembly a = DotNetSide.getAssembly(assemblyFileName);
      if (a == null) throw new NullReferenceException();

      try
      {
        Type[] types = a.GetTypes();
        foreach (Type t in types)
        {
          if (t.IsPublic)
            addClass(t, false);
        }
      }
      // handle loader problem
      catch (System.Reflection.ReflectionTypeLoadException ex)
      {
        System.Exception[] loaderExceptions = ex.LoaderExceptions;
        if (loaderExceptions.Length > 0)
        {
          int i;
          for (i = 0; i < loaderExceptions.Length; i++)
          {
            if (loaderExceptions[i] != null) break;
          }
          throw new DotNetClassTreeTypeLoadException(loaderExceptions[i].GetType().FullName + ": " + loaderExceptions[i].Message);
        }
        else
        {
          throw new DotNetClassTreeTypeLoadException();
        }
      }
    }

    /// <summary>
    /// Writes one line per slot of Types: the name for a loaded type, otherwise the loader
    /// exception at the same index.
    /// </summary>
    private static void logReflectionTypeLoadException(ReflectionTypeLoadException e)
    {
      Type[] types = e.Types;
      for (int i = 0; i < types.Length; i++)
      {
        if (types[i] != null)
        {
          TestLogger.logMessage(i + ": successfully loaded type " + types[i].FullName);
        }
        else
        {
          Exception ex = e.LoaderExceptions[i];
          TestLogger.logMessage(i + ": unsuccessfully loaded type -- exception = " + ex.GetType().FullName);
          TestLogger.logMessage("\tMessage = " + ex.Message);
        }
      }
    }

    public void addClass(string className, bool inclSupporting)
    {
      addClass(className, inclSupporting, true);
    }

    /// <summary>
    /// TypeHelper.adjustGenericClassName rewrites the name before it is resolved. The missing name
    /// is recorded before the throw, so missingClasses holds it even if the caller catches the
    /// exception.
    /// </summary>
    public void addClass(string className, bool inclSupporting, bool inclNested)
    {
      className = TypeHelper.adjustGenericClassName(className);
      Type t = DotNetSide.getType(className);
      if (t == null)
      {
        if (!missingClasses.Contains(className))
        {
          missingClasses.Add(className);
        }
        throw new MissingTypeException(className);
      }
      addClass(t, inclSupporting, inclNested);
    }

    private void addClass(Type theClass, bool inclSupporting)
    {
      addClass(theClass, inclSupporting, true);
    }

    /// <summary>
    /// The supporting set can contain theClass itself, so the later addToLinearTree call may find
    /// it already placed and ignore the repeat. Nested types are added recursively with the same
    /// flags.
    /// </summary>
    private void addClass(Type theClass, bool inclSupporting, bool inclNested)
    {
      if (classesCovered.ContainsKey(theClass))
      {
        return;
      }

      if (inclSupporting)
      {
        Hashtable theSupportingClasses = getSupportingClasses(theClass);
        // Hashtable enumeration order is not defined, so supporting types reach addToLinearTree in
        // no fixed order.
        foreach (DictionaryEntry de in theSupportingClasses)
        {
          addToLinearTree((Type)de.Key);
        }
      }
      addToLinearTree(theClass);

      classesCovered[theClass] = true;

      // include the nested types if requested
      if (inclNested)
      {
        Type[] nestedTypes = theClass.GetNestedTypes();
        foreach (Type nt in nestedTypes)
        {
          addClass(nt, inclSupporting, inclNested);
        }
      }
    }

    private Hashtable getSupportingClasses(Type theClass)
    {
      Hashtable classesToCover = new Hashtable();
      getSupportingClasses(theClass, classesToCover);
      return classesToCover;
    }

    /// <summary>
    /// This is a depth-first walk that adds every type reachable from theClass to accum. Pointer,
    /// by-ref and array types give way to their element type, so int[]&amp; leads to int[] and then
    /// to int. Types already in accum or classesCovered end the branch.
    /// </summary>
    private void getSupportingClasses(Type theClass, Hashtable accum)
    {
      if (theClass == null)
      {
        return;
      }

      if (TypeHelper.isGenericTypeDefinition(theClass))
      {
        theClass = TypeHelper.getUnboundGenericTypeDefinition(theClass);
        // git rid of any class parameters being included as a class!
        if (theClass.FullName == null) return;
      }

      if (theClass.IsPointer || theClass.IsByRef || theClass.IsArray)
      {
        getSupportingClasses(theClass.GetElementType(), accum);
        return;
      }

      if (accum.ContainsKey(theClass) || classesCovered.ContainsKey(theClass))
      {
        return;
      }

      // The type is marked before its members are walked, so a type that refers back to itself,
      // for example through a property of its own type, stops the recursion here.
      accum[theClass] = true;

      // base
      getSupportingClasses(theClass.BaseType, accum);

      BindingFlags bf = BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public;

      // interfaces
      Type[] theInterfaces = theClass.GetInterfaces();
      foreach (Type t in theInterfaces)
      {
        getSupportingClasses(t, accum);
      }
      // fields
      FieldInfo[] theFields = theClass.GetFields(bf);
      foreach (FieldInfo f in theFields)
      {
        getSupportingClasses(f.FieldType, accum);
      }
      // properties
      PropertyInfo[] theProperties = theClass.GetProperties(bf);
      foreach (PropertyInfo p in theProperties)
      {
        getSupportingClasses(p.PropertyType, accum);
      }
      // events
      EventInfo[] theEvents = theClass.GetEvents(bf);
      foreach (EventInfo e in theEvents)
      {
        getSupportingClasses(e.EventHandlerType, accum);
      }
      // methods
      MethodInfo[] theMethods = theClass.GetMethods(bf);
      foreach (MethodInfo m in theMethods)
      {
        getSupportingClasses(m.ReturnType, accum);
        ParameterInfo[] theParams = m.GetParameters();
        foreach (ParameterInfo mp in theParams)
        {
          getSupportingClasses(mp.ParameterType, accum);
        }
      }
      // constructors
      ConstructorInfo[] theConstructors = theClass.GetConstructors(bf);
      foreach (ConstructorInfo c in theConstructors)
      {
        ParameterInfo[] theParams = c.GetParameters();
        foreach (ParameterInfo cp in theParams)
        {
          getSupportingClasses(cp.ParameterType, accum);
        }
      }
    }

    /// <summary>
    /// Scans from the end and inserts theClass once. A class goes right after the last interface or
    /// after the last entry it derives from; an interface goes only after an interface it extends.
    /// If nothing matches, it goes to the front, so interfaces always stay ahead of classes. For
    /// example, with [IDisposable, Object], Stream goes after Object. ICloneable passes
    /// IsAssignableFrom against Object but fails the interface clause, so it lands at index 0.
    /// </summary>
    private void addToLinearTree(Type theClass)
    {
      if (classesInTree.ContainsKey(theClass))
      {
        return;
      }
      classesInTree[theClass] = true;

      if (linearTree.Count == 0)
      {
        linearTree.Add(theClass);
        return;
      }
      for (int i = linearTree.Count - 1; i >= 0; i--)
      {
        Type treeClass = (Type)linearTree[i];
        if (treeClass.IsInterface && !theClass.IsInterface)
        {
          linearTree.Insert(i + 1, theClass);
          return;
        }
        if ((treeClass.IsAssignableFrom(theClass) && (treeClass.IsInterface || !theClass.IsInterface)) || genericIsAssignableFrom(treeClass, theClass))
        {
          linearTree.Insert(i + 1, theClass);
          return;
        }
      }
      linearTree.Insert(0, theClass);
      return;
    }

    // helper method to handle the lack of a true this.IsAssignableTo feature of Reflection
    private static bool genericIsAssignableFrom(Type topClass, Type subClass)
    {
      // Walks subClass and its base types looking for a constructed generic whose definition is
      // topClass. When topClass is an interface, it also checks each level's generic interfaces.
      // For example, List<int> matches List<> at the first level and matches IList<> through its
      // interfaces.
      if (!topClass.IsGenericTypeDefinition) return false;
      Type st = subClass;
      while (st != null)
      {
        if (st.IsGenericType || topClass.IsInterface)
        {
          if (st.IsGenericType && topClass == st.GetGenericTypeDefinition())
          {
            return true;
          }
          else
          {
            if (topClass.IsInterface)
            {
              // check interfaces, too
              foreach (Type t in st.GetInterfaces())
              {
                if (t.IsGenericType)
                {
                  if (topClass == t.GetGenericTypeDefinition())
                  {
                    return true;
                  }
                }
              }
            }
          }
        }
        st = st.BaseType;
      }
      return false;
    }

    /// <summary>
    /// Adds the core types by name without supporting types, then returns the names in list order.
    /// Open generic definitions are written through TypeHelper.getRawTypeString instead of
    /// FullName. Each call changes the tree, but the core types are added only once.
    /// </summary>
    public string[] printSupportingClasses()
    {
      foreach (string str in DotNetClassTree.coreClasses.Keys)
      {
        addClass(str, false);
      }

      int numClasses = linearTree.Count;
      string[] classArray = new string[numClasses];
      for (int i = 0; i < numClasses; i++)
      {
        Type theClass = (Type)linearTree[i];
        if (TypeHelper.isGenericTypeDefinition(theClass))
        {
          classArray[i] = TypeHelper.getRawTypeString(theClass);
        }
        else
        {
          classArray[i] = theClass.FullName;
        }
      }

      return classArray;
    }
  }

  // .NET class tree load exception

  [Serializable]
  public class DotNetClassTreeTypeLoadException : SystemException
  {
    public DotNetClassTreeTypeLoadException() { }
    public DotNetClassTreeTypeLoadException(string message) : base(message) { }
    /// <summary>
    /// Serialization constructor that lets this [Serializable] exception be rebuilt when it crosses
    /// an AppDomain boundary.
    /// </summary>
    protected DotNetClassTreeTypeLoadException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
  }

}
