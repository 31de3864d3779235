/*
 * Reads the command-line options into HostOptions, then boots, runs and quits GameHost in that
 * order.
 */
using System;
using System.Globalization;

// The start: dotnet run --project host -- --seconds 30 [--scene NAME] [--data DIR] [--api URL] [--input FILE|-] [--editor] [--list [--pos2]]
public static class Program
{
	public static int Main(string[] args)
	{
		var options = new HostOptions();
		for (int i = 0; i < args.Length; i++)
		{
			switch (args[i])
			{
			// The invariant culture parses "30.5" the same way in every locale; an option given
			// last without its value makes args[++i] throw.
			case "--seconds": options.Seconds = float.Parse(args[++i], CultureInfo.InvariantCulture); break;
			case "--scene": options.Scene = args[++i]; break;
			case "--data": options.DataDir = args[++i]; break;
			case "--api": options.Api = args[++i]; break;
			case "--input": options.Input = args[++i]; break;
			case "--editor": options.Editor = true; break;
			case "--list": options.List = true; break;
			case "--pos2": options.Pos2 = true; break;
			// An unknown option ends the program with exit code 2 before anything boots.
			default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
			}
		}
		GameHost.Boot(options);
		GameHost.Run(options.Seconds, options.Input == null ? null : InputScript.Read(options.Input));
		GameHost.Quit();
		return 0;
	}
}
