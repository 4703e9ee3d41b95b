// Part of the Java-side stand-in (not the product's own Java runtime): the base of the generated Java proxies
// of .NET classes (System.Object's proxy extends it). It holds the .NET object's id in the .NET side's table.
package com.renrador.jnbcore;

public class DotNetObject {
    /** A .NET object held by the .NET side: id and class, from an "o" answer. */
    public static final class Ref {
        final int id;
        final String cls;

        Ref(String idAndClass) {
            int i = idAndClass.indexOf(':');
            id = Integer.parseInt(i < 0 ? idAndClass : idAndClass.substring(0, i));
            cls = i < 0 ? "" : idAndClass.substring(i + 1);
        }
    }

    final Ref ref;

    public DotNetObject(Ref r) {
        ref = r;
    }

    /** Proxies of classes passed by value (REF_OR_VALUE not 0: VALUE, VALUE_MAPPED, FRAGILE) are equal when .NET's Equals
     *  says so; proxies of classes passed by reference when they hold the same .NET object. */
    @Override
    public boolean equals(Object o) {
        if (!(o instanceof DotNetObject)) return false;
        if (byValue()) return (Boolean) DotNetClient.invoke("call", this, "Equals", "System.Object", boolean.class, new Object[]{o});
        return ((DotNetObject) o).ref.id == ref.id;
    }

    @Override
    public int hashCode() {
        return byValue() ? (Integer) DotNetClient.invoke("call", this, "GetHashCode", "", int.class, new Object[0]) : ref.id;
    }

    /** The .NET object's ToString(). */
    @Override
    public String toString() {
        return (String) DotNetClient.invoke("call", this, "ToString", "", String.class, new Object[0]);
    }

    private boolean byValue() {
        try {
            return getClass().getField("REF_OR_VALUE").getInt(null) != 0;
        } catch (ReflectiveOperationException e) {
            return false;
        }
    }
}
