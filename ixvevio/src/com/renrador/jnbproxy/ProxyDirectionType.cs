/*
 * Option enumerations: proxy direction, and whether to unseal always, never or on prompt.
 */
namespace com.renrador.jnbproxy
{
  public enum ProxyDirectionType { JavaToDotNet, DotNetToJava };

  public enum Unsealing { AlwaysUnseal, NeverUnseal, Prompt };
}
