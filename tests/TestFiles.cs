/*
 * Builds serz binary files byte by byte for tests, saves them under unique temp names and reads
 * them back through SerzData, so tests can control exactly what the reader sees. SerzWriter keeps
 * one string table across all its calls, so each string is spelled out once and later uses write
 * only its index. TextureFile builds a texture group from a chain of SerzWriter calls, and Dxt1
 * and Pixels supply the image bytes. Answer and StartHost drive the WinForms host from a test, and
 * HostFixture prepares the host's folders and plugins once for every test in the "Host"
 * collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using RSBinTool;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Writes serz files as SerzData.OpenFile reads them: full elements after 0xFF, strings defined
    /// inline on first use and referred to by table index afterwards.
    /// </summary>
    public class SerzWriter
    {
        private MemoryStream ms = new MemoryStream();
        private BinaryWriter bw;
        /// <summary>
        /// Strings in order of first use; a string's position here is the index later references
        /// write.
        /// </summary>
        private List<string> table = new List<string>();

        /// <summary>
        /// The header is the magic, which a test may change, followed by a fixed uint.
        /// </summary>
        public SerzWriter(uint magic = 0x5A5A5A53)
        {
            bw = new BinaryWriter(ms);
            bw.Write(magic);
            bw.Write(0x00010000u);
        }

        /// <summary>
        /// For example, the first Str("Data") writes 0xFFFF, the int 4 and four ASCII bytes; a
        /// later Str("Data") writes only its index as a ushort. A string is added only when absent,
        /// so IndexOf finds its single entry.
        /// </summary>
        private void Str(string s)
        {
            if (table.Contains(s))
            {
                bw.Write((ushort)table.IndexOf(s));
                return;
            }
            table.Add(s);
            bw.Write((ushort)0xFFFF);
            bw.Write(s.Length);
            bw.Write(Encoding.ASCII.GetBytes(s));
        }

        public SerzWriter Open(string name, int id = 0) { bw.Write((byte)0xFF); bw.Write((byte)0x50); Str(name); bw.Write(id); bw.Write(0); return this; }
        /// <summary>
        /// The name is written as its table index only, so it must already have been written by
        /// Open or Value.
        /// </summary>
        public SerzWriter Close(string name) { bw.Write((byte)0xFF); bw.Write((byte)0x70); bw.Write((short)table.IndexOf(name)); return this; }
        public SerzWriter Blob(byte[] data) { bw.Write((byte)0xFF); bw.Write((byte)0x42); bw.Write(data.Length); bw.Write(data); return this; }
        /// <summary>
        /// Appends bytes with no marker, for input that the other methods cannot produce.
        /// </summary>
        public SerzWriter Raw(params byte[] bytes) { bw.Write(bytes); return this; }

        public SerzWriter Value(string name, string type, object value)
        {
            bw.Write((byte)0xFF);
            bw.Write((byte)0x56);
            Str(name);
            Str(type);
            // The type string picks the encoding. cDeltaString goes through the string table,
            // sUInt32 and sUInt16 are written as 4 and 2 bytes, and a bool as one byte. Any other
            // value must be a byte[] and is written raw.
            if (type == "cDeltaString") Str((string)value);
            else if (type == "sUInt32") bw.Write(Convert.ToUInt32(value));
            else if (type == "sUInt16") bw.Write(Convert.ToUInt16(value));
            else if (value is bool) bw.Write((bool)value);
            else bw.Write((byte[])value);
            return this;
        }

        public string Save(string ext = ".bin")
        {
            string path = TestFiles.Temp(ext);
            File.WriteAllBytes(path, ms.ToArray());
            return path;
        }
    }

    public static class TestFiles
    {
        public static string Temp(string ext)
        {
            // The "N" format gives 32 hex digits with no dashes, so each call names a new file.
            // Nothing here deletes it.
            return Path.Combine(Path.GetTempPath(), "rsbt_" + Guid.NewGuid().ToString("N") + ext);
        }

        public static SerzTools.SerzStream.SerzData Read(string path)
        {
            SerzTools.SerzStream.SerzData sd = new SerzTools.SerzStream.SerzData();
            sd.OpenFile(path);
            return sd;
        }

        /// <summary>
        /// A texture group file; each texture is (name, format, level sizes, bytes of a level).
        /// </summary>
        public static string TextureFile(params Tuple<string, string, int[], Func<int, byte[]>>[] textures)
        {
            SerzWriter w = new SerzWriter().Open("cHcTextureGroup", 1).Open("Texture");
            foreach (var t in textures)
            {
                // Width and Height of the texture come from the first level size, and every level
                // is square.
                w.Open("cHcTexture").Value("Name", "cDeltaString", t.Item1).Value("Width", "sUInt32", t.Item3[0])
                    .Value("Height", "sUInt32", t.Item3[0]).Open("Data").Open("cHcTextureData").Open("Mip");
                foreach (int size in t.Item3)
                {
                    w.Open("cHcImageDx").Value("Format", "cDeltaString", t.Item2).Value("IsSwizzled", "bool", false)
                        .Value("Width", "sUInt16", size).Value("Height", "sUInt16", size).Blob(t.Item4(size)).Close("cHcImageDx");
                }
                w.Close("Mip").Close("cHcTextureData").Close("Data").Close("cHcTexture");
            }
            return w.Close("Texture").Close("cHcTextureGroup").Save(".TgPcDx");
        }

        public static Tuple<string, string, int[], Func<int, byte[]>> Tex(string name, string format, int[] sizes, Func<int, byte[]> level)
        {
            return Tuple.Create(name, format, sizes, level);
        }

        /// <summary> Every 4x4 block a DXT1 block of one 565 colour. </summary>
        public static byte[] Dxt1(int size, ushort color)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            // The block count is at least 1, so size 16 gives 16 blocks (128 bytes), while sizes 1
            // to 7 give 1 block (8 bytes).
            for (int i = 0; i < Math.Max(1, size / 4) * Math.Max(1, size / 4); i++)
            {
                bw.Write(color);
                // With the second endpoint and all 2-bit indices zero, every texel takes the first
                // endpoint colour.
                bw.Write((ushort)0);
                bw.Write(0u);
            }
            return ms.ToArray();
        }

        /// <summary> size * size pixels of the given B, G, R, A bytes. </summary>
        public static byte[] Pixels(int size, params byte[] bgra)
        {
            // bgra needs at least four bytes. Size 2 gives 16 bytes, four repeats of B, G, R, A.
            byte[] data = new byte[size * size * 4];
            for (int i = 0; i < data.Length; i++)
                data[i] = bgra[i % 4];
            return data;
        }

        /// <summary>
        /// Answers the next modal dialogs in turn, as a user would; an answer may fill in its
        /// dialog before it gives the result.
        /// </summary>
        public static void Answer(params Func<Form, DialogResult>[] answers)
        {
            Queue<Func<Form, DialogResult>> queue = new Queue<Func<Form, DialogResult>>(answers);
            Form answered = null;
            // A WinForms Timer ticks on the UI thread while a modal dialog pumps messages, so it
            // can see and close that dialog.
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += delegate
            {
                Form dialog = null;
                // The last modal form other than the one answered last is taken, so a dialog still
                // closing from the previous answer is not answered twice.
                foreach (Form f in Application.OpenForms)
                    if (f.Modal && f != answered)
                        dialog = f;
                if (dialog == null)
                    return;
                answered = dialog;
                // The timer is stopped before the final answer is used, so later dialogs are left
                // alone.
                if (queue.Count == 1)
                    timer.Stop();
                // Setting DialogResult on a modal form closes it and makes ShowDialog return that
                // result.
                dialog.DialogResult = queue.Dequeue()(dialog);
            };
            timer.Start();
        }

        /// <summary>
        /// Starts the host as Program.Main does and returns its main window.
        /// </summary>
        public static MainFormNew StartHost()
        {
            Global.InitializeSettings();
            MainFormNew main = new MainFormNew();
            // Show rather than ShowDialog returns at once, so the test keeps control.
            main.Show();
            return main;
        }
    }

    /// <summary>
    /// The host reads Languages and Plugins beside its exe, Application.StartupPath, which is the
    /// test host's folder here: they are put there for the tests and taken away after them.
    /// </summary>
    public class HostFixture : IDisposable
    {
        /// <summary>
        /// Only folders this fixture made itself, so Dispose never removes folders that were
        /// already there.
        /// </summary>
        private List<string> created = new List<string>();

        public HostFixture()
        {
            foreach (string folder in new string[] { "Languages", "Plugins" })
            {
                string path = Path.Combine(Application.StartupPath, folder);
                if (!Directory.Exists(path))
                    created.Add(Directory.CreateDirectory(path).FullName);
            }
            // Both copies overwrite, and the copied files stay in folders that existed before.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Languages", "English.xml"),
                Path.Combine(Application.StartupPath, "Languages", "English.xml"), true);
            File.Copy(typeof(SerzTools.PluginMain).Assembly.Location, Path.Combine(Application.StartupPath, "Plugins", "DDSTool.dll"), true);
            // The settings are set before Global.InitializeSettings and plugin loading run.
            RSBinTool.Properties.Settings.Default.Language = "English";
            RSBinTool.Properties.Settings.Default.DoNotLoadPlugins = "";
            Global.InitializeSettings();
            Global.PluginManager.LoadPluginsFromFolder(Path.Combine(Application.StartupPath, "Plugins"));
        }

        public void Dispose()
        {
            foreach (string path in created)
                Directory.Delete(path, true);
        }
    }

    /// <summary>
    /// xUnit creates one HostFixture for all classes in the "Host" collection and disposes it after
    /// the last of them.
    /// </summary>
    [CollectionDefinition("Host")]
    public class HostCollection : ICollectionFixture<HostFixture> { }
}
