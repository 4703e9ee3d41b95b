/*
 * Creates the class tree a caller works with, chosen by where class information originates. For
 * JAVA_SIDE_STATIC it builds a ClassTree in the current domain. Otherwise it has the supplied
 * AppDomain create a DotNetClassTree from the ixvevio assembly and returns it unwrapped; because
 * that type derives from MarshalByRefObject, the caller gets a proxy into that domain.
 */
using System;
using System.Reflection;

namespace com.renrador.jnbproxy
{

  public abstract class ClassTreeFactory
  {
    private ClassTreeFactory() { }

    public static IClassTree createClassTree(CIOrigination o, AppDomain dotNetAssembliesAppDomain)
    {
      if (o == CIOrigination.JAVA_SIDE_STATIC)
      {
        return new ClassTree();
      }
      else
      {
        return (IClassTree)dotNetAssembliesAppDomain.CreateInstanceAndUnwrap("ixvevio",
                                        "com.renrador.jnbproxy.DotNetClassTree");
      }
    }

    public static IClassTree createClassTree(CIOrigination o, string fileName, bool skipMissingClasses, AppDomain dotNetAssembliesAppDomain)
    {
      if (o == CIOrigination.JAVA_SIDE_STATIC)
      {
        return new ClassTree(fileName, skipMissingClasses);
      }
      else
      {
        // The activator matches these arguments, in order, to the DotNetClassTree(string, bool)
        // constructor.
        object[] args = { fileName, skipMissingClasses };
        return (IClassTree)dotNetAssembliesAppDomain.CreateInstanceAndUnwrap("ixvevio",
                                        "com.renrador.jnbproxy.DotNetClassTree",
                                        false, BindingFlags.Default, null, args, null, null);
      }
    }
  }
}
