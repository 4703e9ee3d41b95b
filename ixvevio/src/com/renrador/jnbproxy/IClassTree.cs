/*
 * Contract for class trees: add types by name, then list the collected names.
 */
namespace com.renrador.jnbproxy
{
  public interface IClassTree
  {
    void addClass(string className, bool inclSupporting);

    void addClass(string className, bool inclSupporting, bool inclNested);

    string[] printSupportingClasses();
  }

}
