// Stand-in for the game's patch and banner server: publishes a folder in the layout the launcher
// reads (the launcher list, the game list, zipped .dat files, banners) and serves it over HTTP at
// the url of rob_launcher_data.lst. Names and paths come from RobLauncherStringBundle.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;

namespace RenroZo.Stubs
{
    public static class RobPatchServer
    {
        /// <summary>
        /// Usage: PatchServer.exe FOLDER. Settings are read from the rob_launcher_data.lst beside it.
        /// </summary>
        public static void Main(string[] args)
        {
            RobLauncherStringBundle.Instance.LoadDefaultData();
            Publish(args[0], 1);
            Serve(args[0]);
            Console.WriteLine("Serving {0} at {1}", args[0], RobLauncherStringBundle.WebAdress);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Reads the web paths, so in a process that runs the launcher too, call it after
        /// LoadDefaultData. The version goes into the list's first line and the game's data file.
        /// </summary>
        public static void Publish(string folder, int version)
        {
            string launcherFolder = Path.Combine(folder, WebRelative(RobLauncherStringBundle.WebAdressLauncherUpdatePath));
            string gameFolder = Path.Combine(folder, WebRelative(RobLauncherStringBundle.WebAdressGameUpdatePath));
            string bannerFolder = Path.Combine(folder, WebRelative(RobLauncherStringBundle.BannerAdress));
            string launcherPath = typeof(RobLauncherMgmt).Assembly.Location;
            byte[] standIn = File.ReadAllBytes(typeof(RobStandIn).Assembly.Location);

            List<string> lines = new List<string>();
            AddFile(launcherFolder, RobLauncherStringBundle.LauncherProcessName, File.ReadAllBytes(launcherPath), lines);
            AddFile(launcherFolder, RobLauncherStringBundle.PatcherProcessName, standIn, lines);
            AddFile(launcherFolder, RobLauncherStringBundle.LauncherMsgName, File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(launcherPath), RobLauncherStringBundle.LauncherMsgName)), lines);
            foreach (string imageName in ResourceImageNames())
            {
                AddFile(launcherFolder, imageName, Picture(1, 1, Color.White, string.Empty), lines);
            }
            WriteList(launcherFolder, RobLauncherStringBundle.LauncherUpdateLstName, version, lines);

            lines.Clear();
            AddFile(gameFolder, RobLauncherStringBundle.GameProcessName, standIn, lines);
            AddFile(gameFolder, Path.Combine("data", "notice.txt"), System.Text.Encoding.UTF8.GetBytes("game data " + version), lines);
            WriteList(gameFolder, RobLauncherStringBundle.GameUpdateLstName, version, lines);

            Directory.CreateDirectory(bannerFolder);
            File.WriteAllBytes(Path.Combine(bannerFolder, "banner.png"), Picture(560, 315, Color.DarkOrange, "banner.png"));
            File.WriteAllBytes(Path.Combine(bannerFolder, "banner.en.png"), Picture(560, 315, Color.SteelBlue, "banner.en.png"));
        }

        /// <summary>
        /// Answers each GET with the file under folder, or 404, until the listener is stopped.
        /// </summary>
        public static HttpListener Serve(string folder)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(RobLauncherStringBundle.WebAdress);
            listener.Start();

            Thread thread = new Thread(delegate ()
            {
                while (listener.IsListening)
                {
                    try
                    {
                        HttpListenerContext context = listener.GetContext();
                        string path = Path.Combine(folder, Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/'));
                        if (File.Exists(path))
                        {
                            byte[] body = File.ReadAllBytes(path);
                            context.Response.ContentLength64 = body.Length;
                            context.Response.OutputStream.Write(body, 0, body.Length);
                        }
                        else
                        {
                            context.Response.StatusCode = 404;
                        }
                        context.Response.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            });
            thread.IsBackground = true;
            thread.Start();
            return listener;
        }

        #region Private
        /// <summary>
        /// Zips content into name.dat, holding it under its own file name, and adds the list line.
        /// </summary>
        private static void AddFile(string listFolder, string name, byte[] content, List<string> lines)
        {
            string datPath = Path.Combine(listFolder, name + ".dat");
            Directory.CreateDirectory(Path.GetDirectoryName(datPath));
            File.Delete(datPath);
            using (ZipArchive zip = ZipFile.Open(datPath, ZipArchiveMode.Create))
            using (Stream stream = zip.CreateEntry(Path.GetFileName(name)).Open())
            {
                stream.Write(content, 0, content.Length);
            }

            using (SHA256 sha = SHA256.Create())
            {
                lines.Add(string.Format("{0}.dat\t{1}", name, BitConverter.ToString(sha.ComputeHash(content)).Replace("-", string.Empty)));
            }
        }

        private static void WriteList(string listFolder, string listName, int version, List<string> lines)
        {
            lines.Insert(0, version.ToString());
            File.WriteAllLines(Path.Combine(listFolder, listName), lines);
        }

        private static string WebRelative(string webPath)
        {
            return webPath.Substring(RobLauncherStringBundle.WebAdress.Length);
        }

        /// <summary>
        /// The Resources/ images that RobLauncherResourceMgmt registers, read from a fresh table.
        /// </summary>
        private static List<string> ResourceImageNames()
        {
            BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
            object table = Activator.CreateInstance(typeof(RobLauncherResourceMgmt), true);
            typeof(RobLauncherResourceMgmt).GetMethod("BuildResourceFileName", flags).Invoke(table, null);

            List<string> names = new List<string>();
            var resources = (Dictionary<ResourceType, RobResource>)typeof(RobLauncherResourceMgmt).GetField("_dictResource", flags).GetValue(table);
            foreach (RobResource resource in resources.Values)
            {
                FieldInfo pathField = resource.GetType().GetField("_resourcePath", flags);
                if (null != pathField)
                {
                    names.Add(((string)pathField.GetValue(resource)).Substring(RobLauncherStringBundle.localDirectory.Length + 1));
                }
            }
            return names;
        }

        private static byte[] Picture(int width, int height, Color color, string text)
        {
            using (Bitmap bitmap = new Bitmap(width, height))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            using (MemoryStream stream = new MemoryStream())
            {
                graphics.Clear(color);
                graphics.DrawString(text, SystemFonts.DefaultFont, Brushes.White, 10, 10);
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }
        #endregion
    }
}
