// Part of the Java-side stand-in (not the product's own Java side): the Java twin of ixvevio's DotNetClassTree,
// the set of classes to generate proxies for, with their supporting classes, super types before subtypes.
package com.renrador.jnbproxy;

import java.io.File;
import java.io.IOException;
import java.lang.reflect.*;
import java.net.URL;
import java.net.URLClassLoader;
import java.util.*;
import java.util.jar.JarEntry;
import java.util.jar.JarFile;

public class ClassTree {
    private static final String[] coreClasses = {"java.lang.Object", "java.lang.Class"};

    private final List<Class<?>> linearTree = new ArrayList<>();
    private final Set<Class<?>> classesCovered = new HashSet<>();
    private final Set<Class<?>> classesInTree = new HashSet<>();
    private ClassLoader loader = Thread.currentThread().getContextClassLoader();

    public ClassTree() {
    }

    /** Every public top-level class of the jar, without supporting classes (nested ones with their outer class). */
    public ClassTree(String jarFileName, boolean skipMissingClasses) throws IOException, ClassNotFoundException {
        try (JarFile jar = new JarFile(jarFileName)) {
            loader = new URLClassLoader(new URL[]{new File(jarFileName).toURI().toURL()}, loader);
            for (JarEntry e : Collections.list(jar.entries())) {
                String n = e.getName();
                if (!n.endsWith(".class") || n.contains("-")) continue;
                try {
                    Class<?> c = Class.forName(n.substring(0, n.length() - 6).replace('/', '.'), false, loader);
                    if (Modifier.isPublic(c.getModifiers()) && c.getEnclosingClass() == null) addClass(c, false, true);
                } catch (ClassNotFoundException | LinkageError x) {
                    if (!skipMissingClasses) throw x;
                }
            }
        }
    }

    public void addClass(String className, boolean inclSupporting) throws ClassNotFoundException {
        addClass(className, inclSupporting, true);
    }

    public void addClass(String className, boolean inclSupporting, boolean inclNested) throws ClassNotFoundException {
        addClass(Class.forName(className, false, loader), inclSupporting, inclNested);
    }

    private void addClass(Class<?> theClass, boolean inclSupporting, boolean inclNested) {
        if (classesCovered.contains(theClass)) return;
        if (inclSupporting) {
            Set<Class<?>> supporting = new LinkedHashSet<>();
            getSupportingClasses(theClass, supporting);
            supporting.forEach(this::addToLinearTree);
        }
        addToLinearTree(theClass);
        classesCovered.add(theClass);
        if (inclNested) {
            for (Class<?> nc : theClass.getDeclaredClasses())
                if (Modifier.isPublic(nc.getModifiers())) addClass(nc, inclSupporting, true);
        }
    }

    private void getSupportingClasses(Class<?> theClass, Set<Class<?>> accum) {
        if (theClass == null) return;
        if (theClass.isArray()) {
            getSupportingClasses(theClass.getComponentType(), accum);
            return;
        }
        if (theClass.isPrimitive() || classesCovered.contains(theClass) || !accum.add(theClass)) return;
        getSupportingClasses(theClass.getSuperclass(), accum);
        for (Class<?> i : theClass.getInterfaces()) getSupportingClasses(i, accum);
        for (Field f : theClass.getFields()) getSupportingClasses(f.getType(), accum);
        for (Method m : theClass.getMethods()) {
            getSupportingClasses(m.getReturnType(), accum);
            for (Class<?> p : m.getParameterTypes()) getSupportingClasses(p, accum);
        }
        for (Constructor<?> c : theClass.getConstructors())
            for (Class<?> p : c.getParameterTypes()) getSupportingClasses(p, accum);
    }

    /** Puts theClass after the last class that is an interface (theClass being none) or a super type of it. */
    private void addToLinearTree(Class<?> theClass) {
        if (!classesInTree.add(theClass)) return;
        int i = linearTree.size() - 1;
        while (i >= 0 && !(linearTree.get(i).isInterface() && !theClass.isInterface())
                && !linearTree.get(i).isAssignableFrom(theClass)) i--;
        linearTree.add(i + 1, theClass);
    }

    public String[] printSupportingClasses() throws ClassNotFoundException {
        for (String name : coreClasses) addClass(name, false);
        return linearTree.stream().map(Class::getName).toArray(String[]::new);
    }
}
