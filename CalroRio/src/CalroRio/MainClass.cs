using System;
using com.renrador.jnbcore;

namespace CalroRio
{
	internal class MainClass
	{
       [STAThread]
		static void Main(string[] args) 
		{
           Console.WriteLine(Messages.getMessage(Messages.MAINCLASS_1));
           Console.WriteLine(Messages.getMessage(Messages.MAINCLASS_2));
		   // start up the DotNet side
		   com.renrador.jnbcore.DotNetSide.startDotNetSide();
           // The DotNet side runs only until Enter is pressed; with closed or redirected input,
           // ReadLine returns at once and shutdown follows.
           Console.WriteLine(Messages.getMessage(Messages.MAINCLASS_3));
           // wait for a keystroke	
           Console.ReadLine();
           Console.WriteLine(Messages.getMessage(Messages.MAINCLASS_4));
		   // shut down DotNet side
		   com.renrador.jnbcore.DotNetSide.stopDotNetSide();
	    }
    }
}
