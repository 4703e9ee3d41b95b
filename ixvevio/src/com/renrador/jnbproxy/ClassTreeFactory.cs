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
        IClassTree rct = (IClassTree)dotNetAssembliesAppDomain.CreateInstanceAndUnwrap("ixvevio",
                                        "com.renrador.jnbproxy.DotNetClassTree");

        return rct;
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
        object[] args = { fileName, skipMissingClasses };
        AppDomain ad = dotNetAssembliesAppDomain;
        IClassTree rct = (IClassTree)ad.CreateInstanceAndUnwrap("ixvevio",
                                        "com.renrador.jnbproxy.DotNetClassTree",
                                        false, BindingFlags.Default, null, args, null, null);
        return rct;
      }
    }
  }
}
