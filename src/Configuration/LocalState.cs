/*
 * Maps each environment to a fixed web host, API host and client id, and stores the chosen
 * environment as its enum name in a plain text file. The current environment is read and parsed
 * from that file on every access. The settings are then looked up in the table by that type, so a
 * value written by SetEnvironment shows up at the very next read in the same process.
 */
using System.Collections.Generic;
using System.IO;

namespace MinoVan.AddIns.Outlook.Configuration
{
    /// <summary>
    /// The environment the add-in connects to. The choice is kept in a file under the user's local
    /// application data, so the next start sees it; without the file it is Production.
    /// </summary>
    public static class LocalState
    {
        public enum EnvironmentType
        {
            Production, Acceptance, Test, Development, Local
        }

        public class EnvironmentSettings
        {
            public string WebHostName { get; set; }
            public string ApiHostName { get; set; }
            public string ClientId { get; set; }
        }

        /// <summary>
        /// Has an entry for each of the five enum members, so any defined type read from the file
        /// finds its settings here.
        /// </summary>
        private static readonly Dictionary<EnvironmentType, EnvironmentSettings> environments = new Dictionary<EnvironmentType, EnvironmentSettings>
        {
            { EnvironmentType.Production, new EnvironmentSettings { WebHostName = "https://app.vendor.example", ApiHostName = "https://portal.vendor.example", ClientId = "3f6c2a1e-8d4b-4c57-9a0e-1b2c3d4e5f60" } },
            { EnvironmentType.Acceptance, new EnvironmentSettings { WebHostName = "https://app.acc.vendor.example", ApiHostName = "https://portal.acc.vendor.example", ClientId = "3f6c2a1e-8d4b-4c57-9a0e-1b2c3d4e5f61" } },
            { EnvironmentType.Test, new EnvironmentSettings { WebHostName = "https://app.test.vendor.example", ApiHostName = "https://portal.test.vendor.example", ClientId = "3f6c2a1e-8d4b-4c57-9a0e-1b2c3d4e5f62" } },
            { EnvironmentType.Development, new EnvironmentSettings { WebHostName = "https://app.dev.vendor.example", ApiHostName = "https://portal.dev.vendor.example", ClientId = "3f6c2a1e-8d4b-4c57-9a0e-1b2c3d4e5f63" } },
            { EnvironmentType.Local, new EnvironmentSettings { WebHostName = "http://localhost:5080", ApiHostName = "http://localhost:5080", ClientId = "3f6c2a1e-8d4b-4c57-9a0e-1b2c3d4e5f64" } },
        };

        /// <summary>
        /// Resolved once, at type initialisation, to a file named environment, with no extension,
        /// in a MinoVan folder under local application data.
        /// </summary>
        private static readonly string stateFile = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "MinoVan", "environment");

        public static EnvironmentType CurrentEnvironmentType
        {
            get
            {
                EnvironmentType type;
                // Trim removes surrounding whitespace, such as a trailing newline. The TryParse
                // overload used is case-sensitive but also accepts numbers. So "Test" or "2" give
                // Test, while "test" falls back to Production.
                return File.Exists(stateFile) && System.Enum.TryParse(File.ReadAllText(stateFile).Trim(), out type) ? type : EnvironmentType.Production;
            }
        }

        public static EnvironmentSettings CurrentEnvironment
        {
            get { return environments[CurrentEnvironmentType]; }
        }

        public static void SetEnvironment(EnvironmentType type)
        {
            ThisAddIn.Log.Info("LocalState.SetEnvironment:Environment:" + type);

            // WriteAllText does not create folders, so the MinoVan folder is made first.
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(stateFile));
            File.WriteAllText(stateFile, type.ToString());
        }
    }
}
