using System;
using System.IO;
using System.Linq;
using Android.Host;
using MiniBridge.AndroidApp;
using Xunit;

namespace MiniBridge.Tests
{
    /// <summary>
    /// The device stand-in is one per process, so every test that drives the app is in this
    /// collection, which runs alone.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class DeviceCollection
    {
        public const string Name = "Device";
    }

    /// <summary>
    /// Starts the app as the example does: the device stand-in with MainActivity and a data folder.
    /// </summary>
    internal static class AppKit
    {
        public static string NewDataFolder() => Directory.CreateTempSubdirectory("minibridge-test-").FullName;

        public static string Start(string dataFolder = null)
        {
            dataFolder ??= NewDataFolder();
            Device.Start<MainActivity>(dataFolder);
            Device.ClearPrinted();
            return dataFolder;
        }

        public static string FilesFolder(string dataFolder) => Path.Combine(dataFolder, "files");

        public static string See(string text, double seconds = 10)
        {
            Assert.True(Device.WaitFor(text, seconds), $"'{text}' is not on the screen:\n{Device.Screen()}\n{string.Join("\n", Device.Printed)}");
            return Device.Screen();
        }

        /// <summary>The number of the first clickable line that shows the text, after the first
        /// line that shows <paramref name="after"/> when given.</summary>
        public static int NumberOf(string text, string after = null)
        {
            var lines = Device.Screen().Split('\n').SkipWhile(x => after != null && !x.Contains(after));
            var line = lines.First(x => x.StartsWith("[") && x.Contains(text));
            return int.Parse(line.Substring(1, line.IndexOf(']') - 1));
        }
    }
}
