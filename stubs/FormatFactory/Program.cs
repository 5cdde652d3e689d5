// Stand-in for the Format Factory program, called as VideoConvert calls it:
//   FormatFactory.exe "mode" "profile" "source" "target"
// It converts with the ffmpeg on the PATH (Debian's ffmpeg) and exits when the target is written.
// Run with no arguments, it records its folder as Format Factory's installer does
// (current user, Software\FreeTime, value FormatFactory).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace FormatFactory
{
    static class Program
    {
        static readonly Dictionary<string, string> Profiles = new Dictionary<string, string>
        {
            { "All to FLV|320x240", "-s 320x240 -c:v flv1 -q:v 5 -c:a libmp3lame -ar 44100" },
            { "All to FLV|176x144", "-s 176x144 -c:v flv1 -q:v 8 -c:a libmp3lame -ar 22050" },
            { "All to MP4|High quality and size", "-c:v libx264 -crf 20 -c:a aac -b:a 192k" },
            { "All to MP4|Medium quality and size", "-c:v libx264 -crf 26 -c:a aac -b:a 128k" },
            { "All to MP4|Low quality and size", "-c:v libx264 -crf 32 -c:a aac -b:a 64k" },
        };

        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\FreeTime"))
                {
                    key.SetValue("FormatFactory", AppDomain.CurrentDomain.BaseDirectory);
                }
                Console.WriteLine("FormatFactory registered: {0}", AppDomain.CurrentDomain.BaseDirectory);
                return 0;
            }
            string options;
            if (args.Length != 4 || !Profiles.TryGetValue(args[0] + "|" + args[1], out options))
            {
                Console.Error.WriteLine("usage: FormatFactory.exe \"All to FLV|All to MP4\" \"profile\" \"source\" \"target\"");
                return 2;
            }
            using (Process p = Process.Start(new ProcessStartInfo("ffmpeg",
                string.Format("-nostdin -y -v error -i \"{0}\" {1} \"{2}\"", args[2], options, args[3])) { UseShellExecute = false }))
            {
                p.WaitForExit();
                return p.ExitCode;
            }
        }
    }
}
