/*
 * Collects the distinct resolutions the current display device reports by calling Win32
 * EnumDisplaySettingsW for mode indexes 0, 1, 2… until it returns false. Each call fills a DevMode
 * struct laid out like DEVMODEW; only its pixel width and height are kept, deduplicated and
 * sorted.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace MelleTro
{
    internal static class DisplayModes
    {
        /// <summary>Rozlišení, která nabízí monitor, každé jednou a seřazená.</summary>
        public static List<(int Width, int Height)> Resolutions()
        {
            var resolutions = new List<(int Width, int Height)>();
            // The API reads Size to learn the struct length, so it is set before the first call.
            var mode = new DevMode { Size = (short)Marshal.SizeOf<DevMode>() };
            for (int i = 0; EnumDisplaySettings(null, i, ref mode); i++)
            {
                // Modes of one size repeat for each color depth and refresh rate, so only pairs
                // not yet seen are added.
                if (!resolutions.Contains((mode.PelsWidth, mode.PelsHeight)))
                    resolutions.Add((mode.PelsWidth, mode.PelsHeight));
            }
            // Tuples sort by width, then height: (1024, 768) comes first, then (1280, 720) before
            // (1280, 1024).
            resolutions.Sort();
            return resolutions;
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "EnumDisplaySettingsW")]
        private static extern bool EnumDisplaySettings(string deviceName, int modeNum, ref DevMode devMode);

        /// <summary>Struktura DEVMODEW; čtou se z ní jen rozměry.</summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct DevMode
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string DeviceName;
            public short SpecVersion, DriverVersion, Size, DriverExtra;
            public int Fields, PositionX, PositionY, DisplayOrientation, DisplayFixedOutput;
            public short Color, Duplex, YResolution, TTOption, Collate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string FormName;
            public short LogPixels;
            public int BitsPerPel, PelsWidth, PelsHeight, DisplayFlags, DisplayFrequency;
            public int IcmMethod, IcmIntent, MediaType, DitherType, Reserved1, Reserved2, PanningWidth, PanningHeight;
        }
    }
}
