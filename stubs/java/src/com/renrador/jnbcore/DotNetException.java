// Part of the Java-side stand-in (not the product's own Java runtime): a .NET exception, from the .NET side's "ex" answer.
package com.renrador.jnbcore;

public class DotNetException extends RuntimeException {
    public final String dotNetClass, dotNetMessage, dotNetStackTrace;

    public DotNetException(String dotNetClass, String dotNetMessage, String dotNetStackTrace) {
        super(dotNetClass + ": " + dotNetMessage);
        this.dotNetClass = dotNetClass;
        this.dotNetMessage = dotNetMessage;
        this.dotNetStackTrace = dotNetStackTrace;
    }
}
