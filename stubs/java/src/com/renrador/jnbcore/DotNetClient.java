// Part of the Java-side stand-in (not the product's own Java runtime): the client through which generated Java proxies
// call the .NET side (CalroRio) with the wire protocol. System properties dotNetSide.host, dotNetSide.port and
// dotNetSide.serverType (tcp|http) say where it is; defaults localhost, 8086, tcp.
package com.renrador.jnbcore;

import java.io.*;
import java.lang.reflect.*;
import java.net.HttpURLConnection;
import java.net.Socket;
import java.net.URL;
import java.nio.charset.StandardCharsets;
import java.util.*;

public final class DotNetClient extends Wire {
    private static final DotNetClient wire = new DotNetClient();
    private static Socket socket;
    private static BufferedReader in;
    private static Writer out;

    private DotNetClient() {}

    /** Sends op (call, get, set) on target, a proxy or a .NET class name (a call on a class is sent as static), with the
     *  parameters' .NET types sigs, and returns the answer as ret. */
    public static Object invoke(String op, Object target, String member, String sigs, Class<?> ret, Object[] args) {
        boolean st = target instanceof String;
        List<String> t = new ArrayList<>(List.of(st && op.equals("call") ? "static" : op, st ? (String) target : String.valueOf(refOf(target).id), member, sigs));
        for (Object a : args) wire.encode(a, t);
        String[] r = request(t);
        return ret == void.class ? null : wire.decode(r, new int[]{1}, ret);
    }

    /** Makes a .NET object of class cls with the constructor of sigs. */
    public static DotNetObject.Ref create(String cls, String sigs, Object[] args) {
        List<String> t = new ArrayList<>(List.of("new", cls, "", sigs));
        for (Object a : args) wire.encode(a, t);
        return new DotNetObject.Ref(request(t)[1].substring(1));
    }

    private static synchronized String[] request(List<String> tokens) {
        String line = join(tokens) + "\n", answer;
        String host = System.getProperty("dotNetSide.host", "localhost");
        int port = Integer.getInteger("dotNetSide.port", 8086);
        try {
            if ("http".equals(System.getProperty("dotNetSide.serverType"))) {
                HttpURLConnection c = (HttpURLConnection) new URL("http://" + host + ":" + port + "/").openConnection();
                c.setRequestMethod("POST");
                c.setDoOutput(true);
                c.getOutputStream().write(line.getBytes(StandardCharsets.UTF_8));
                answer = new BufferedReader(new InputStreamReader(c.getInputStream(), StandardCharsets.UTF_8)).readLine();
            } else {
                if (socket == null) {
                    socket = new Socket(host, port);
                    in = new BufferedReader(new InputStreamReader(socket.getInputStream(), StandardCharsets.UTF_8));
                    out = new OutputStreamWriter(socket.getOutputStream(), StandardCharsets.UTF_8);
                }
                out.write(line);
                out.flush();
                answer = in.readLine();
            }
            if (answer == null) throw new EOFException("the .NET side closed the connection");
        } catch (IOException e) {
            socket = null;
            throw new UncheckedIOException(e);
        }
        String[] r = split(answer);
        if (r[0].equals("ex")) throw new DotNetException(r[1], r.length > 2 ? r[2] : "", r.length > 3 ? r[3] : "");
        return r;
    }

    private static DotNetObject.Ref refOf(Object o) {
        if (o instanceof DotNetObject) return ((DotNetObject) o).ref;
        if (Proxy.isProxyClass(o.getClass()) && Proxy.getInvocationHandler(o) instanceof DotNetObject)
            return ((DotNetObject) Proxy.getInvocationHandler(o)).ref;
        throw new IllegalArgumentException("not a proxy of a .NET object: " + o.getClass().getName());
    }

    /** A proxy is sent as its .NET object; a Java enum proxy (/t50) as the .NET enum's field of that name. */
    @Override
    protected String ref(Object o) {
        if (o instanceof Enum)
            return request(List.of("get", o.getClass().getName().replace('$', '+'), ((Enum<?>) o).name(), ""))[1];
        return "o" + refOf(o).id + ":";
    }

    /** The proxy of an "o" answer: of the Java class named as the .NET class if it fits type, else of type (an interface
     *  gets a dynamic proxy whose default methods forward); a Java enum constant for a .NET enum value. */
    @Override
    protected Object deref(int id, String cls, Class<?> type) {
        DotNetObject o = new DotNetObject(new DotNetObject.Ref(id + ":" + cls));
        Class<?> c = type == null ? Object.class : type;
        try {
            String n = cls.replace('+', '$').replace('`', '_');
            Class<?> k = load(n.indexOf('[') < 0 ? n : n.substring(0, n.indexOf('[')));
            if (c.isAssignableFrom(k) && !Modifier.isAbstract(k.getModifiers())) c = k;
        } catch (ClassNotFoundException e) {
        }
        try {
            if (c.isEnum()) return Enum.valueOf(c.asSubclass(Enum.class), o.toString());
            if (c.isInterface()) return Proxy.newProxyInstance(c.getClassLoader(), new Class<?>[]{c}, new Forwarder(o));
            if (DotNetObject.class.isAssignableFrom(c) && !Modifier.isAbstract(c.getModifiers()))
                return c.getConstructor(DotNetObject.Ref.class).newInstance(o.ref);
        } catch (ReflectiveOperationException e) {
            throw new IllegalStateException(e);
        }
        return o;
    }

    private static final class Forwarder extends DotNetObject implements InvocationHandler {
        Forwarder(DotNetObject o) {
            super(o.ref);
        }

        public Object invoke(Object p, Method m, Object[] a) throws Throwable {
            return m.isDefault() ? InvocationHandler.invokeDefault(p, m, a) : m.invoke(this, a);
        }
    }
}
