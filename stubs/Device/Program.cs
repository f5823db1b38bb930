// Stand-in for the phone (the app's host, not rebuilt): starts the app on the Android stand-in the
// way Android does, then reads one command a line from standard input and prints the screen
// after each. Start: dotnet run --project stubs/Device -- --api URL [--chat URL] [--data DIR]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Plugin.Connectivity;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using StandIn;

var options = new Dictionary<string, string>();
for (int i = 0; i + 1 < args.Length; i += 2)
	options[args[i].TrimStart('-')] = args[i + 1];

// The app reads its servers' addresses from the environment, and keeps its files in the Personal
// folder, which is the data folder's "files" here.
if (options.TryGetValue("api", out var api)) Environment.SetEnvironmentVariable("FOOTPRINTS_API_URL", api);
if (options.TryGetValue("chat", out var chat)) Environment.SetEnvironmentVariable("FOOTPRINTS_CHAT_URL", chat);
Host.DataDir = Path.GetFullPath(options.TryGetValue("data", out var data) ? data : "device-data");
var personal = Path.Combine(Host.DataDir, "files");
Directory.CreateDirectory(personal);
Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", personal);

Host.Start(typeof(Footprints.Android.Resource), Path.Combine(AppContext.BaseDirectory, "Resources"));
Show();

string line;
while ((line = Console.ReadLine()) != null)
{
	line = line.Trim();
	if (line.Length == 0 || line.StartsWith("#"))
		continue;
	Console.WriteLine("> " + line);
	var words = Regex.Matches(line, "\"[^\"]*\"|\\S+").Select(m => m.Value).ToList();
	string Word(int i) => i < words.Count ? words[i].Trim('"') : throw new CommandException("missing argument");
	string Rest(int i) => Regex.Replace(line, "^(\\s*(\"[^\"]*\"|\\S+)){" + i + "}\\s*", "");
	try
	{
		switch (words[0].ToLowerInvariant())
		{
			case "tap": Host.Tap(Word(1)); break;
			case "type": Host.Type(Word(1), Rest(2)); break;
			case "key": Host.Key(words.Count > 2 ? Word(1) : null, Word(words.Count - 1)); break;
			case "pick": Host.Pick(Word(1), Rest(2)); break;
			case "longpick": Host.Pick(Word(1), Rest(2), true); break;
			case "menu": Host.Menu(Rest(1)); break;
			case "answer": Host.Answer(Rest(1)); break;
			case "back": Host.Back(); break;
			case "file": Host.HandFile(Rest(1)); break;
			case "wait": System.Threading.Thread.Sleep(words.Count > 1 ? int.Parse(Word(1)) : 0); break;
			case "network": CrossConnectivity.Device.IsConnected = Word(1) == "on"; break;
			case "gps":
				CrossGeolocator.Device.Position = Word(1) == "off" ? null : new Position { Latitude = double.Parse(Word(1)), Longitude = double.Parse(Word(2)) };
				break;
			case "permission": Host.PermissionsGranted = Word(1) == "grant"; break;
			case "quit": Environment.Exit(0); break;
			default: throw new CommandException("unknown command " + words[0]);
		}
	}
	catch (CommandException e)
	{
		Console.WriteLine("! " + e.Message);
	}
	Show();
}
// The app's own threads (the offline service) would keep the process alive.
Environment.Exit(0);

static void Show()
{
	Host.Settle(300, 30000);
	Console.WriteLine(Screen.Dump());
	Console.WriteLine("====");
	Console.Out.Flush();
}
