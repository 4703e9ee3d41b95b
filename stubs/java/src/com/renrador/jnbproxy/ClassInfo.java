// Part of the Java-side stand-in (not the product's own Java side): what the N2J generator reads of a Java class,
// by reflection, as plain strings for ixvevio's ClassInfo proxy.
package com.renrador.jnbproxy;

import java.lang.reflect.*;
import java.util.*;
import java.util.stream.*;

public class ClassInfo {
    private final Class<?> c;
    private final Set<String> set;
    private Class<?> base;

    /** classes: the set being generated; inherited members of a super class in the set are left to its proxy. */
    public ClassInfo(String className, String[] classes) throws ClassNotFoundException {
        c = Class.forName(className, false, Thread.currentThread().getContextClassLoader());
        set = new HashSet<>(Arrays.asList(classes));
        for (base = c.getSuperclass(); base != null && !set.contains(base.getName()); base = base.getSuperclass()) ;
    }

    /** name, super class, flags (i interface, a abstract, f final, e enum), then ','-joined: all interfaces,
     *  public nested classes, super class chain, enum constants. */
    public String[] getClassData() {
        int m = c.getModifiers();
        String flags = (c.isInterface() ? "i" : "") + (Modifier.isAbstract(m) ? "a" : "") + (Modifier.isFinal(m) ? "f" : "")
                + (c.isEnum() ? "e" : "");
        Set<Class<?>> ifs = new LinkedHashSet<>();
        List<String> chain = new ArrayList<>();
        for (Class<?> s = c; s != null; s = s.getSuperclass()) {
            if (s != c) chain.add(s.getName());
            interfaces(s, ifs);
        }
        return new String[]{c.getName(), c.getSuperclass() == null ? "" : c.getSuperclass().getName(), flags,
                names(ifs.stream()), names(Arrays.stream(c.getClasses()).filter(n -> n.getDeclaringClass() == c)),
                String.join(",", chain),
                Arrays.stream(c.getFields()).filter(Field::isEnumConstant).map(Field::getName).collect(Collectors.joining(","))};
    }

    private static void interfaces(Class<?> s, Set<Class<?>> into) {
        for (Class<?> i : s.getInterfaces()) if (into.add(i)) interfaces(i, into);
    }

    private static String names(Stream<Class<?>> s) {
        return s.map(Class::getName).collect(Collectors.joining(","));
    }

    /** One entry a member: kind (c, m, f)|modifiers|declaring class|name|type|parameter types ','-joined|varargs (1/0).
     *  Types as Class.getTypeName (int, java.lang.String[], a.B$C). Methods: public, no bridges, one per signature
     *  (the most specific return type); of an interface only its own and those of interfaces outside the set. */
    public String[] getMembers() {
        List<String> r = new ArrayList<>();
        for (Constructor<?> k : c.getConstructors())
            r.add(entry("c", k, "", "", k.getParameterTypes(), k.isVarArgs()));
        Map<String, Method> ms = new LinkedHashMap<>();
        for (Method m : c.getMethods()) {
            if (m.isBridge() || m.isSynthetic() || !own(m) || c.isInterface() && Modifier.isStatic(m.getModifiers())) continue;
            String key = m.getName() + Arrays.toString(m.getParameterTypes());
            Method o = ms.get(key);
            if (o == null || o.getReturnType().isAssignableFrom(m.getReturnType())) ms.put(key, m);
        }
        for (Method m : ms.values())
            r.add(entry("m", m, m.getName(), m.getReturnType().getTypeName(), m.getParameterTypes(), m.isVarArgs()));
        if (!c.isInterface())
            for (Field f : c.getFields())
                if (own(f)) r.add(entry("f", f, f.getName(), f.getType().getTypeName(), new Class<?>[0], false));
        return r.toArray(new String[0]);
    }

    private boolean own(Member m) {
        Class<?> d = m.getDeclaringClass();
        if (c.isInterface()) return d == c || !set.contains(d.getName());
        return base == null || !d.isAssignableFrom(base);
    }

    private static String entry(String kind, Member m, String name, String type, Class<?>[] ps, boolean varArgs) {
        return String.join("|", kind, Modifier.toString(m.getModifiers()), m.getDeclaringClass().getName(), name, type,
                Arrays.stream(ps).map(Class::getTypeName).collect(Collectors.joining(",")), varArgs ? "1" : "0");
    }
}
