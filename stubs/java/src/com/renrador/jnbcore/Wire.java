// Part of the Java-side stand-in (not the product's own Java side): the wire protocol's codec and object table.
package com.renrador.jnbcore;

import java.lang.reflect.Array;
import java.util.*;

public class Wire {
    private static final String CODES = "zijdfhbc";
    private static final List<Class<?>> PRIMS = List.of(boolean.class, int.class, long.class, double.class,
            float.class, short.class, byte.class, char.class);
    private static final List<Class<?>> BOXES = List.of(Boolean.class, Integer.class, Long.class, Double.class,
            Float.class, Short.class, Byte.class, Character.class);

    private final Map<Object, Integer> ids = new IdentityHashMap<>();
    private final List<Object> objects = new ArrayList<>();

    /** Escapes backslash, tab, newline and CR inside a token. */
    public static String escape(String s) {
        StringBuilder b = new StringBuilder();
        for (char c : s.toCharArray())
            b.append(c == '\\' ? "\\\\" : c == '\t' ? "\\t" : c == '\n' ? "\\n" : c == '\r' ? "\\r" : String.valueOf(c));
        return b.toString();
    }

    /** Undoes escape. */
    public static String unescape(String s) {
        StringBuilder b = new StringBuilder();
        for (int i = 0; i < s.length(); i++) {
            char c = s.charAt(i);
            if (c == '\\' && i + 1 < s.length()) {
                c = s.charAt(++i);
                c = c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c;
            }
            b.append(c);
        }
        return b.toString();
    }

    /** Splits a line (without its newline) into unescaped tokens. */
    public static String[] split(String line) {
        String[] t = line.split("\t", -1);
        for (int i = 0; i < t.length; i++) t[i] = unescape(t[i]);
        return t;
    }

    /** Escapes the tokens and joins them with tabs (no newline). */
    public static String join(List<String> tokens) {
        StringJoiner j = new StringJoiner("\t");
        for (String t : tokens) j.add(escape(t));
        return j.toString();
    }

    /** The named class (not initialized) from the thread's context class loader. */
    public static Class<?> load(String name) throws ClassNotFoundException {
        ClassLoader l = Thread.currentThread().getContextClassLoader();
        return Class.forName(name, false, l != null ? l : Wire.class.getClassLoader());
    }

    /** The class of a JVM descriptor with dots: Z I J D F S B C, [I, Ljava.lang.String;, [Ljava.lang.String;. */
    public static Class<?> toClass(String d) throws ClassNotFoundException {
        int k = d.length() == 1 ? "ZIJDFSBCV".indexOf(d.charAt(0)) : -1;
        if (k == 8) return void.class;
        if (k >= 0) return PRIMS.get(k);
        return load(d.startsWith("L") && d.endsWith(";") ? d.substring(1, d.length() - 1) : d);
    }

    /** The classes of a SIGS token (descriptors joined by ','; empty for none). */
    public static Class<?>[] toClasses(String sigs) throws ClassNotFoundException {
        String[] s = sigs.isEmpty() ? new String[0] : sigs.split(",");
        Class<?>[] c = new Class<?>[s.length];
        for (int i = 0; i < s.length; i++) c[i] = toClass(s[i]);
        return c;
    }

    /** The table id of o (from 1; the same object keeps its id), adding o to the table. */
    public synchronized int id(Object o) {
        return ids.computeIfAbsent(o, x -> { objects.add(x); return objects.size(); });
    }

    /** The object with table id id. */
    public synchronized Object get(int id) {
        if (id < 1 || id > objects.size()) throw new IllegalArgumentException("no object with id " + id);
        return objects.get(id - 1);
    }

    /** Appends v's value token(s), chosen by v's runtime type, to out (raw; join escapes). */
    public void encode(Object v, List<String> out) {
        if (v == null) out.add("n");
        else if (v instanceof String) out.add("s" + v);
        else if (v.getClass().isArray()) {
            int n = Array.getLength(v);
            out.add("a" + n);
            for (int i = 0; i < n; i++) encode(Array.get(v, i), out);
        } else {
            int k = BOXES.indexOf(v.getClass());
            out.add(k < 0 ? ref(v) : CODES.charAt(k) + (k == 0 ? ((Boolean) v ? "1" : "0") : v.toString()));
        }
    }

    /** Decodes the value at t[pos[0]] (advancing pos[0] past it) to declared type type (null or Object: its own type). */
    public Object decode(String[] t, int[] pos, Class<?> type) {
        String s = t[pos[0]++], v = s.substring(1);
        char c = s.charAt(0);
        int k = CODES.indexOf(c);
        if (k == 0) return v.equals("1");
        if (k == 7) return v.charAt(0);
        if (k > 0) {
            Number n = k == 3 || k == 4 ? (Number) Double.valueOf(v) : Long.valueOf(v);
            int w = Math.max(PRIMS.indexOf(type), BOXES.indexOf(type));
            switch (w > 0 && w < 7 ? w : k) {
                case 1: return n.intValue();
                case 2: return n.longValue();
                case 3: return n.doubleValue();
                case 4: return n.floatValue();
                case 5: return n.shortValue();
                default: return n.byteValue();
            }
        }
        if (c == 'n') return null;
        if (c == 's') return v;
        if (c == 'o') {
            int i = v.indexOf(':');
            return deref(Integer.parseInt(i < 0 ? v : v.substring(0, i)), i < 0 ? "" : v.substring(i + 1), type);
        }
        if (c == 'a') {
            Class<?> ct = type != null && type.isArray() ? type.getComponentType() : Object.class;
            Object a = Array.newInstance(ct, Integer.parseInt(v));
            for (int i = 0; i < Array.getLength(a); i++) Array.set(a, i, decode(t, pos, ct));
            return a;
        }
        throw new IllegalArgumentException("bad value token: " + s);
    }

    /** The token for an object that is not a value: o<id>:<class> from this table (override for the other side's proxies). */
    protected String ref(Object o) {
        return "o" + id(o) + ":" + o.getClass().getName();
    }

    /** The object for an o<id>:<class> token: this table's object (override to make proxies of the other side's objects). */
    protected Object deref(int id, String cls, Class<?> type) {
        return get(id);
    }
}
