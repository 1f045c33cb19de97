using System;
using System.Globalization;
using System.IO;

namespace ProductSettings
{
    /// <summary>
    /// The export settings, read once from MobileViewerSettings.txt beside this assembly (Name=Value
    /// lines); a missing file or line keeps the default.
    /// </summary>
    public class CommonSettings
    {
        private static CommonSettings settings;

        public string Unit { get; set; } = "Meters";
        public int Detailing { get; set; }
        public bool SectionBox { get; set; } = true;
        public bool Normals { get; set; }
        public bool Y_Z_Flip { get; set; } = true;
        public int Accuracy { get; set; } = 5;

        public static CommonSettings getSettings
        {
            get
            {
                if (settings == null)
                {
                    settings = Read(Path.Combine(Path.GetDirectoryName(typeof(CommonSettings).Assembly.Location), "MobileViewerSettings.txt"));
                }
                return settings;
            }
        }

        private static CommonSettings Read(string path)
        {
            CommonSettings read = new CommonSettings();
            if (!File.Exists(path))
            {
                return read;
            }
            foreach (string line in File.ReadAllLines(path))
            {
                string[] pair = line.Split(new[] { '=' }, 2);
                if (line.TrimStart().StartsWith("#") || pair.Length < 2)
                {
                    continue;
                }
                string value = pair[1].Trim();
                bool yes = string.Equals(value, "yes", StringComparison.OrdinalIgnoreCase);
                switch (pair[0].Trim())
                {
                    case "Unit": read.Unit = value; break;
                    case "Detailing": read.Detailing = int.Parse(value, CultureInfo.InvariantCulture); break;
                    case "SectionBox": read.SectionBox = yes; break;
                    case "Normals": read.Normals = yes; break;
                    case "Y_Z_Flip": read.Y_Z_Flip = yes; break;
                    case "Accuracy": read.Accuracy = int.Parse(value, CultureInfo.InvariantCulture); break;
                }
            }
            return read;
        }
    }
}
