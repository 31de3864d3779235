using System;
using System.Globalization;

// The start: dotnet run --project host -- --seconds 30 [--scene NAME] [--data DIR] [--api URL]
public static class Program
{
	public static int Main(string[] args)
	{
		var options = new HostOptions();
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			string v = args[i + 1];
			switch (args[i])
			{
			case "--seconds": options.Seconds = float.Parse(v, CultureInfo.InvariantCulture); break;
			case "--scene": options.Scene = v; break;
			case "--data": options.DataDir = v; break;
			case "--api": options.Api = v; break;
			default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
			}
		}
		GameHost.Boot(options);
		GameHost.Run(options.Seconds);
		GameHost.Quit();
		return 0;
	}
}
