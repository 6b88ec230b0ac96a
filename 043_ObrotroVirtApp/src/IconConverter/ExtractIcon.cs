/*
 * Rebuilds .ico files from the icon resources of a PE image held in memory. It checks the DOS and
 * PE headers, finds the resource directory through the optional header, maps RVAs to file offsets
 * with the section table, and walks the three-level resource tree. Along the way it keeps icon
 * images by id and group directories in order, then writes each group as an .ico header, its
 * entries and its image bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Obrotro.IconConverter
{
    /// <summary>
    /// Reads the icon groups of a Windows executable or library and returns each one as the bytes
    /// of an .ico file, in resource order. A file that is not a PE image, or has no icons, gives an
    /// empty list.
    /// </summary>
    public static class ExtractIcon
    {
        /// <summary>
        /// Standard Windows resource type ids for a single icon image and for an icon group
        /// directory.
        /// </summary>
        private const uint IconType = 3;
        private const uint GroupIconType = 14;

        public static List<byte[]> FromFile(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                return FromStream(stream);
            }
        }

        public static List<byte[]> FromStream(Stream stream)
        {
            byte[] pe;
            using (var buffer = new MemoryStream())
            {
                // The whole stream is copied into one array so every header and resource offset
                // can index it directly.
                stream.CopyTo(buffer);
                pe = buffer.ToArray();
            }

            var icons = new List<byte[]>();
            // Anything shorter than the DOS header or without its MZ signature is not a PE image.
            if (pe.Length < 0x40 || BitConverter.ToUInt16(pe, 0) != 0x5A4D)
            {
                return icons;
            }
            int header = BitConverter.ToInt32(pe, 0x3C);
            // The field at 0x3C gives the offset of the PE signature; the 20-byte file header
            // follows it, so the optional header starts 24 bytes past the signature.
            if (header < 0 || header + 24 > pe.Length || BitConverter.ToUInt32(pe, header) != 0x4550)
            {
                return icons;
            }
            int sectionCount = BitConverter.ToUInt16(pe, header + 6);
            int optional = header + 24;
            int sections = optional + BitConverter.ToUInt16(pe, header + 20);
            // Data directories start 112 bytes into a PE32+ optional header (magic 0x20B) and 96
            // bytes into a PE32 one; the resource directory is the third 8-byte entry, hence +16.
            int dataDirectories = optional + (BitConverter.ToUInt16(pe, optional) == 0x20B ? 112 : 96);
            uint resourceRva = BitConverter.ToUInt32(pe, dataDirectories + 16);

            // Searches the 40-byte section headers, taking the larger of the virtual and raw
            // sizes; RVA 0x2010 in a section at 0x2000 whose raw data starts at 0x600 gives 0x610,
            // and -1 means no section holds it.
            Func<uint, int> toOffset = rva =>
            {
                for (int i = 0; i < sectionCount; i++)
                {
                    int section = sections + i * 40;
                    uint address = BitConverter.ToUInt32(pe, section + 12);
                    uint size = Math.Max(BitConverter.ToUInt32(pe, section + 8), BitConverter.ToUInt32(pe, section + 16));
                    if (rva >= address && rva < address + size)
                    {
                        return (int)(rva - address + BitConverter.ToUInt32(pe, section + 20));
                    }
                }
                return -1;
            };

            int root = resourceRva == 0 ? -1 : toOffset(resourceRva);
            if (root < 0)
            {
                return icons;
            }

            // Resource tree: type, then name or id, then language; the first language is taken.
            var images = new Dictionary<uint, byte[]>();
            var groups = new List<byte[]>();
            foreach (var type in Entries(pe, root))
            {
                if (type.Key != IconType && type.Key != GroupIconType)
                {
                    continue;
                }
                // The high bit of an entry marks a subdirectory; masking it off leaves the offset
                // from the resource root.
                foreach (var name in Entries(pe, root + (int)(type.Value & 0x7FFFFFFF)))
                {
                    foreach (var language in Entries(pe, root + (int)(name.Value & 0x7FFFFFFF)))
                    {
                        // At the language level the value is the offset of a data entry, which
                        // holds the data's RVA and then its size.
                        int entry = root + (int)language.Value;
                        int data = toOffset(BitConverter.ToUInt32(pe, entry));
                        var bytes = new byte[BitConverter.ToUInt32(pe, entry + 4)];
                        Array.Copy(pe, data, bytes, 0, bytes.Length);
                        if (type.Key == IconType)
                        {
                            images[name.Key] = bytes;
                        }
                        else
                        {
                            groups.Add(bytes);
                        }
                        break;
                    }
                }
            }

            // Groups are assembled only after the walk, so every image is already collected; each
            // id a group names must be among them, or the lookup throws.
            foreach (var group in groups)
            {
                // The group directory holds 14-byte entries that end in an icon id; the .ico file
                // holds 16-byte entries that end in the image's file offset.
                int count = BitConverter.ToUInt16(group, 4);
                using (var ico = new MemoryStream())
                using (var writer = new BinaryWriter(ico))
                {
                    writer.Write(group, 0, 6);
                    // Image data begins after the 6-byte header and all 16-byte entries; with two
                    // entries the first image is at 38, and if it is 1000 bytes the second is at
                    // 1038.
                    int offset = 6 + count * 16;
                    for (int i = 0; i < count; i++)
                    {
                        writer.Write(group, 6 + i * 14, 12);
                        writer.Write(offset);
                        offset += images[BitConverter.ToUInt16(group, 6 + i * 14 + 12)].Length;
                    }
                    for (int i = 0; i < count; i++)
                    {
                        writer.Write(images[BitConverter.ToUInt16(group, 6 + i * 14 + 12)]);
                    }
                    icons.Add(ico.ToArray());
                }
            }
            return icons;
        }

        private static IEnumerable<KeyValuePair<uint, uint>> Entries(byte[] pe, int directory)
        {
            // A directory's 16-byte header ends with the counts of named and id entries, and its
            // 8-byte entries follow it.
            int count = BitConverter.ToUInt16(pe, directory + 12) + BitConverter.ToUInt16(pe, directory + 14);
            for (int i = 0; i < count; i++)
            {
                int entry = directory + 16 + i * 8;
                yield return new KeyValuePair<uint, uint>(BitConverter.ToUInt32(pe, entry), BitConverter.ToUInt32(pe, entry + 4));
            }
        }
    }
}
