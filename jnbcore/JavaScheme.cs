namespace com.renrador.jnbcore {
	/// <summary>
	/// How the .NET side reaches the Java side: binary over TCP, HTTP, or shared memory.
	/// </summary>
	public enum JavaScheme {
		Beep, CallBack, Socket,
		Tcp = Beep, SOCKETS = Beep, IpC = Socket
	}
}
