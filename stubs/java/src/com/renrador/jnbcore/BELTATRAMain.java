// Part of the Java-side stand-in (not the product's own Java side): the Java-side server, serving the wire protocol
// over tcp or http by reflection on Java objects.
package com.renrador.jnbcore;

import com.sun.net.httpserver.HttpServer;
import java.io.*;
import java.lang.reflect.*;
import java.net.*;
import java.util.*;
import java.util.concurrent.Executors;
import java.util.stream.Collectors;
import static java.nio.charset.StandardCharsets.UTF_8;

public class BELTATRAMain {
    static final Wire wire = new Wire();

    public static void main(String[] args) throws Exception {
        Properties p = new Properties();
        for (int i = 0; i < args.length - 1; i++) {
            if (args[i].equals("/props")) {
                try (Reader r = new FileReader(args[++i])) { p.load(r); }
            } else if (args[i].equals("/p")) {
                String[] kv = args[++i].split("=", 2);
                p.setProperty(kv[0].trim(), kv.length > 1 ? kv[1].trim() : "");
            }
        }
        if (Boolean.parseBoolean(p.getProperty("javaSide.endsWithInput"))) endWithInput();
        String type = p.getProperty("javaSide.serverType", "tcp").trim();
        int port = Integer.parseInt(p.getProperty("javaSide.port", "8085").trim());
        InetAddress lo = InetAddress.getLoopbackAddress();
        if (type.equalsIgnoreCase("http")) {
            HttpServer s = HttpServer.create(new InetSocketAddress(lo, port), 0);
            s.createContext("/", x -> {
                String line = new String(x.getRequestBody().readAllBytes(), UTF_8).replaceFirst("\r?\n$", "");
                byte[] b = handle(line).getBytes(UTF_8);
                x.getResponseHeaders().set("Content-Type", "text/plain; charset=utf-8");
                x.sendResponseHeaders(200, b.length);
                try (OutputStream o = x.getResponseBody()) { o.write(b); }
                if (stops(line)) System.exit(0);
            });
            s.setExecutor(Executors.newCachedThreadPool());
            s.start();
            started("http", s.getAddress().getPort());
        } else {
            ServerSocket ss = new ServerSocket(port, 50, lo);
            started("tcp", ss.getLocalPort());
            while (true) {
                Socket c = ss.accept();
                new Thread(() -> serve(c)).start();
            }
        }
    }

    /** Ends this Java side when its standard input closes: a .NET side's IpC child ends with the process that started it. */
    static void endWithInput() {
        Thread t = new Thread(() -> {
            try {
                while (System.in.read() >= 0) { }
            } catch (IOException e) {
                // closed as well
            }
            System.exit(0);
        });
        t.setDaemon(true);
        t.start();
    }

    static void started(String type, int port) {
        System.out.println("Java side: " + type + " server on port " + port);
        System.out.flush();
    }

    static boolean stops(String line) {
        return Wire.split(line)[0].equals("shutdown");
    }

    static void serve(Socket c) {
        try (c; BufferedReader in = new BufferedReader(new InputStreamReader(c.getInputStream(), UTF_8));
             Writer out = new BufferedWriter(new OutputStreamWriter(c.getOutputStream(), UTF_8))) {
            for (String line; (line = in.readLine()) != null; ) {
                out.write(handle(line) + "\n");
                out.flush();
                if (stops(line)) System.exit(0);
            }
        } catch (IOException e) {
            // the client went away
        }
    }

    static String at(String[] t, int i) {
        return i < t.length ? t[i] : "";
    }

    /** Answers one request line with one response line (no newline). */
    static String handle(String line) {
        String[] t = Wire.split(line);
        String op = t[0], target = at(t, 1), member = at(t, 2);
        try {
            Class<?>[] pt = Wire.toClasses(at(t, 3));
            Object r = null;
            switch (op) {
                case "ping": case "shutdown": break;
                case "new": r = Wire.load(target).getConstructor(pt).newInstance(args(t, pt)); break;
                case "static": r = ((Method) find(Wire.load(target), member, pt)).invoke(null, args(t, pt)); break;
                case "call": {
                    Object o = wire.get(Integer.parseInt(target));
                    r = ((Method) find(o.getClass(), member, pt)).invoke(o, args(t, pt));
                    break;
                }
                case "get": case "set": {
                    Object o = target.matches("\\d+") ? wire.get(Integer.parseInt(target)) : null;
                    Field f = (Field) find(o != null ? o.getClass() : Wire.load(target), member, null);
                    if (op.equals("get")) r = f.get(o);
                    else f.set(o, wire.decode(t, new int[]{4}, f.getType()));
                    break;
                }
                default: throw new IllegalArgumentException("unknown op: " + op);
            }
            List<String> out = new ArrayList<>(List.of("ok"));
            wire.encode(r, out);
            return Wire.join(out);
        } catch (Throwable e) {
            if (e instanceof InvocationTargetException) e = e.getCause();
            StringWriter sw = new StringWriter();
            e.printStackTrace(new PrintWriter(sw));
            return Wire.join(List.of("ex", e.getClass().getName(), Objects.toString(e.getMessage(), ""), sw.toString()));
        }
    }

    static Object[] args(String[] t, Class<?>[] pt) {
        Object[] a = new Object[pt.length];
        int[] pos = {4};
        for (int i = 0; i < a.length; i++) a[i] = wire.decode(t, pos, pt[i]);
        return a;
    }

    /** The public method (pt) or field (pt null) named name, declared on a public exported class or interface
     *  of start's hierarchy, so that it can be used on non-public implementation classes. */
    static Member find(Class<?> start, String name, Class<?>[] pt) throws ReflectiveOperationException {
        Deque<Class<?>> q = new ArrayDeque<>(List.of(start));
        for (Class<?> c; (c = q.poll()) != null; ) {
            if (Modifier.isPublic(c.getModifiers()) && c.getModule().isExported(c.getPackageName())) {
                try {
                    Member m = pt == null ? c.getDeclaredField(name) : c.getDeclaredMethod(name, pt);
                    if (Modifier.isPublic(m.getModifiers())) return m;
                } catch (NoSuchMethodException | NoSuchFieldException e) {
                    // look further up
                }
            }
            if (c.getSuperclass() != null) q.add(c.getSuperclass());
            q.addAll(List.of(c.getInterfaces()));
        }
        String what = start.getName() + "." + name;
        if (pt == null) throw new NoSuchFieldException(what);
        throw new NoSuchMethodException(what + Arrays.stream(pt).map(Class::getTypeName).collect(Collectors.joining(",", "(", ")")));
    }
}
