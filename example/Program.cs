// The host's part: starts the Android stand-in's device with the app's launcher activity and a
// data folder (the first argument, else ./minibridge-data), then runs the device at this terminal.
using Android.Host;
using MiniBridge.AndroidApp;
using System;
using System.IO;

var dataFolder = Path.GetFullPath(args.Length > 0 ? args[0] : "minibridge-data");
Device.Start<MainActivity>(dataFolder);
Device.Run(Console.In, Console.Out);
