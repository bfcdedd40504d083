// Part of the MigraDoc replacement (stubs/MigraDoc): the PDFsharp 6 Core build has no font source of
// its own, so this resolver finds the TrueType/OpenType fonts installed on the machine (the Windows
// fonts folders, /usr/share/fonts and the like on Linux, the macOS font folders) by reading each
// file's family name and bold/italic flags. A family that is not installed is replaced by a similar
// one (for example DejaVu Sans or Liberation Sans for Verdana or Arial on Linux).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using PdfSharp.Fonts;

namespace MigraDoc.Rendering
{
    internal class SystemFontResolver : IFontResolver
    {
        private static readonly object InstallLock = new object();

        private static readonly string[] SansFamilies = { "Liberation Sans", "Arial", "DejaVu Sans", "Verdana", "Segoe UI", "Noto Sans", "FreeSans" };
        private static readonly string[] SerifFamilies = { "Liberation Serif", "Times New Roman", "DejaVu Serif", "Noto Serif", "FreeSerif" };
        private static readonly string[] MonoFamilies = { "Liberation Mono", "Courier New", "DejaVu Sans Mono", "Noto Sans Mono", "FreeMono" };

        /// <summary>Family name (any case) -> face index (bit 0 bold, bit 1 italic) -> file path.</summary>
        private readonly Dictionary<string, string[]> families = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, byte[]> fontData = new Dictionary<string, byte[]>();

        private SystemFontResolver()
        {
            foreach(string directory in FontDirectories().Where(Directory.Exists))
            {
                IEnumerable<string> files;
                try
                {
                    files = Directory.EnumerateFiles(directory, "*.*", SearchOption.AllDirectories)
                        .Where(x => x.EndsWith(".ttf", StringComparison.OrdinalIgnoreCase) || x.EndsWith(".otf", StringComparison.OrdinalIgnoreCase))
                        .OrderBy(x => x, StringComparer.Ordinal)
                        .ToList();
                }
                catch(Exception ex) when(ex is IOException || ex is UnauthorizedAccessException)
                {
                    continue;
                }

                foreach(string file in files)
                {
                    if(TryReadFace(file, out string family, out bool bold, out bool italic))
                    {
                        if(!families.TryGetValue(family, out string[] faces))
                        {
                            faces = new string[4];
                            families.Add(family, faces);
                        }

                        int index = (bold ? 1 : 0) | (italic ? 2 : 0);
                        faces[index] = faces[index] ?? file;
                    }
                }
            }
        }

        /// <summary>Makes this resolver PDFsharp's font source, unless the program has set one.</summary>
        internal static void Install()
        {
            lock(InstallLock)
            {
                if(GlobalFontSettings.FontResolver == null)
                {
                    GlobalFontSettings.FontResolver = new SystemFontResolver();
                }
            }
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
        {
            string[] faces = FindFamily(familyName);
            if(faces == null)
            {
                throw new InvalidOperationException(
                    "No TrueType font was found on this machine for the PDF (on Linux install a font package such as fonts-dejavu-core).");
            }

            int wanted = (bold ? 1 : 0) | (italic ? 2 : 0);
            // Fall back to a face without italic (simulated), then without bold (PDFsharp cannot
            // simulate bold), then to any face of the family.
            int[] order = { wanted, wanted & 1, wanted & 2, 0, 1, 2, 3 };
            foreach(int index in order)
            {
                if(faces[index] != null)
                {
                    bool simulateItalic = italic && (index & 2) == 0;
                    return new FontResolverInfo(faces[index], false, simulateItalic);
                }
            }

            throw new InvalidOperationException($"The font family '{familyName}' has no usable face.");
        }

        public byte[] GetFont(string faceName)
        {
            lock(fontData)
            {
                if(!fontData.TryGetValue(faceName, out byte[] data))
                {
                    data = File.ReadAllBytes(faceName);
                    fontData.Add(faceName, data);
                }

                return data;
            }
        }

        private string[] FindFamily(string familyName)
        {
            if(familyName != null && families.TryGetValue(familyName, out string[] faces))
            {
                return faces;
            }

            string name = (familyName ?? string.Empty).ToLowerInvariant();
            IEnumerable<string> substitutes =
                name.Contains("mono") || name.Contains("courier") || name.Contains("consol") ? MonoFamilies.Concat(SansFamilies)
                : name.Contains("serif") && !name.Contains("sans") || name.Contains("times") || name.Contains("georgia") ? SerifFamilies.Concat(SansFamilies)
                : SansFamilies.Concat(SerifFamilies);

            foreach(string substitute in substitutes)
            {
                if(families.TryGetValue(substitute, out faces))
                {
                    return faces;
                }
            }

            // Any installed family with a regular face, in name order so that the choice is stable.
            return families.OrderBy(x => x.Key, StringComparer.OrdinalIgnoreCase).Select(x => x.Value).FirstOrDefault(x => x[0] != null)
                ?? families.Values.FirstOrDefault();
        }

        private static IEnumerable<string> FontDirectories()
        {
            string windowsFonts = Environment.GetFolderPath(Environment.SpecialFolder.Fonts);
            if(!string.IsNullOrEmpty(windowsFonts))
            {
                yield return windowsFonts;
            }

            string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            if(OperatingSystem.IsWindows())
            {
                if(!string.IsNullOrEmpty(localAppData))
                {
                    yield return Path.Combine(localAppData, "Microsoft", "Windows", "Fonts");
                }

                yield break;
            }

            yield return "/usr/share/fonts";
            yield return "/usr/local/share/fonts";
            yield return "/Library/Fonts";
            yield return "/System/Library/Fonts";
            if(!string.IsNullOrEmpty(home))
            {
                yield return Path.Combine(home, ".fonts");
                yield return Path.Combine(home, ".local", "share", "fonts");
                yield return Path.Combine(home, "Library", "Fonts");
            }
        }

        /// <summary>
        /// Reads the family name (name table, name ID 1) and the bold and italic bits of macStyle
        /// (head table) of a single-font TrueType/OpenType file.
        /// </summary>
        private static bool TryReadFace(string file, out string family, out bool bold, out bool italic)
        {
            family = null;
            bold = false;
            italic = false;
            try
            {
                using(FileStream stream = File.OpenRead(file))
                using(BinaryReader reader = new BinaryReader(stream))
                {
                    uint version = ReadUInt32(reader);
                    // 0x00010000 and 'true': TrueType outlines; 'OTTO': CFF outlines.
                    if(version != 0x00010000 && version != 0x74727565 && version != 0x4F54544F)
                    {
                        return false;
                    }

                    int tableCount = ReadUInt16(reader);
                    stream.Seek(12, SeekOrigin.Begin);
                    long nameOffset = -1;
                    long headOffset = -1;
                    for(int i = 0; i < tableCount; i++)
                    {
                        string tag = Encoding.ASCII.GetString(reader.ReadBytes(4));
                        ReadUInt32(reader);
                        uint offset = ReadUInt32(reader);
                        ReadUInt32(reader);
                        if(tag == "name")
                        {
                            nameOffset = offset;
                        }
                        else if(tag == "head")
                        {
                            headOffset = offset;
                        }
                    }

                    if(nameOffset < 0 || headOffset < 0)
                    {
                        return false;
                    }

                    stream.Seek(headOffset + 44, SeekOrigin.Begin);
                    int macStyle = ReadUInt16(reader);
                    bold = (macStyle & 1) != 0;
                    italic = (macStyle & 2) != 0;

                    family = ReadFamilyName(stream, reader, nameOffset);
                    return !string.IsNullOrWhiteSpace(family);
                }
            }
            catch(Exception ex) when(ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException)
            {
                return false;
            }
        }

        private static string ReadFamilyName(Stream stream, BinaryReader reader, long nameOffset)
        {
            stream.Seek(nameOffset + 2, SeekOrigin.Begin);
            int count = ReadUInt16(reader);
            int stringOffset = ReadUInt16(reader);
            string best = null;
            int bestRank = int.MaxValue;
            for(int i = 0; i < count; i++)
            {
                stream.Seek(nameOffset + 6 + i * 12, SeekOrigin.Begin);
                int platform = ReadUInt16(reader);
                int encoding = ReadUInt16(reader);
                int language = ReadUInt16(reader);
                int nameId = ReadUInt16(reader);
                int length = ReadUInt16(reader);
                int offset = ReadUInt16(reader);
                if(nameId != 1)
                {
                    continue;
                }

                // Windows Unicode US English first, then any Windows Unicode, then Macintosh Roman.
                int rank = platform == 3 && (encoding == 1 || encoding == 0) ? (language == 0x409 ? 0 : 1)
                    : platform == 1 && encoding == 0 ? 2
                    : -1;
                if(rank < 0 || rank >= bestRank)
                {
                    continue;
                }

                stream.Seek(nameOffset + stringOffset + offset, SeekOrigin.Begin);
                byte[] bytes = reader.ReadBytes(length);
                best = platform == 3 ? Encoding.BigEndianUnicode.GetString(bytes) : Encoding.Latin1.GetString(bytes);
                bestRank = rank;
            }

            return best?.Trim();
        }

        private static int ReadUInt16(BinaryReader reader)
        {
            byte[] bytes = reader.ReadBytes(2);
            if(bytes.Length < 2)
            {
                throw new IOException("Unexpected end of font file.");
            }

            return (bytes[0] << 8) | bytes[1];
        }

        private static uint ReadUInt32(BinaryReader reader)
        {
            return ((uint)ReadUInt16(reader) << 16) | (uint)ReadUInt16(reader);
        }
    }
}
