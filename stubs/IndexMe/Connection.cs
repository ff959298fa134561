// Stands in for the indexing service client SDK's connection (IMWSConnector.Connection).
// No server is called: the service is a store folder on this machine, named by the environment
// variable INDEXME_STORE. Sign-in is not rebuilt: any non-empty user name and password are taken.
// The store holds one directory per folder, one directory per batch inside its folder and the
// batch's documents as files; the settings of a folder or batch are "key=value" lines in a file
// <directory>.txt beside it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace IMWSConnector
{
    public class Connection
    {
        private readonly string user;
        private readonly string password;

        internal string Store { get; private set; }

        // appname and url name the application and the service; neither is used by the local store.
        public Connection(string appname, string url, string user, string password)
        {
            this.user = user;
            this.password = password;
        }

        public bool Connect()
        {
            string store = Environment.GetEnvironmentVariable("INDEXME_STORE");
            Store = Directory.Exists(store) && !string.IsNullOrEmpty(user) && !string.IsNullOrEmpty(password) ? store : null;
            return Store != null;
        }

        public bool IsConnected()
        {
            return Directory.Exists(Store);
        }

        // The directory of the batch with this id, or null when there is none.
        internal string BatchPath(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }
            return Directory.GetDirectories(Store).Select(folder => Path.Combine(folder, id)).FirstOrDefault(Directory.Exists);
        }

        internal static Dictionary<string, string> ReadSettings(string dir)
        {
            string file = dir + ".txt";
            if (!File.Exists(file))
            {
                return new Dictionary<string, string>();
            }
            return File.ReadAllLines(file).Select(line => line.Split(new[] { '=' }, 2)).ToDictionary(pair => pair[0], pair => pair[1]);
        }

        internal static void WriteSetting(string dir, string key, string value)
        {
            Dictionary<string, string> settings = ReadSettings(dir);
            settings[key] = value;
            File.WriteAllLines(dir + ".txt", settings.Select(pair => pair.Key + "=" + pair.Value));
        }
    }
}
