// Stand-in for the game's content server (CDN): the latest app version (/ver), the remote
// settings (/settings.json) and the event-stage asset bundles (/AssetBundles/<name>). The files are
// in the data folder; a bundle is the folder data/bundles/<name>/ served as a zip archive whose
// entry names are the asset paths the game loads, "Assets/Resources/<name>/<file>".
using System.IO;
using System.IO.Compression;

namespace Server
{
    public class ContentServer
    {
        string _dataPath;

        public ContentServer(string dataPath)
        {
            _dataPath = dataPath;
        }

        public Reply handle(string path)
        {
            if (path == "/ver")
            {
                return new Reply(200, File.ReadAllText(Path.Combine(_dataPath, "ver.txt")), "text/plain");
            }
            if (path == "/settings.json")
            {
                return Reply.ok(File.ReadAllText(Path.Combine(_dataPath, "settings.json")));
            }
            if (path.StartsWith("/AssetBundles/"))
            {
                return bundle(path.Substring("/AssetBundles/".Length));
            }
            return Reply.notFound();
        }

        Reply bundle(string name)
        {
            string folder = Path.Combine(_dataPath, "bundles", name);
            if (name.Length == 0 || name.Contains("/") || name.Contains("..") || !Directory.Exists(folder))
            {
                return Reply.notFound();
            }

            MemoryStream stream = new MemoryStream();
            using (ZipArchive zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                string[] files = Directory.GetFiles(folder);
                System.Array.Sort(files, System.StringComparer.Ordinal);
                foreach (string file in files)
                {
                    zip.CreateEntryFromFile(file, "Assets/Resources/" + name + "/" + Path.GetFileName(file));
                }
            }
            return new Reply(stream.ToArray(), "application/zip");
        }
    }
}
