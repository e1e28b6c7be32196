// Replacement for the JumpList library, which no registry serves: reads the DestList stream of a *.automaticDestinations-ms file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using JumpList.Automatic;
using OpenMcdf;

namespace JumpList
{
    public static class JumpList
    {
        public static AutomaticDestination LoadAutoJumplist(string path)
        {
            byte[] data;
            using (RootStorage root = RootStorage.OpenRead(path))
            using (CfbStream stream = root.OpenStream("DestList"))
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                data = memory.ToArray();
            }

            var automaticDestination = new AutomaticDestination();
            int version = BitConverter.ToInt32(data, 0);
            int count = BitConverter.ToInt32(data, 4);
            int offset = 32;
            for (int i = 0; i < count; i++)
            {
                int lengthOffset = offset + (version == 1 ? 112 : 128);
                int length = BitConverter.ToInt16(data, lengthOffset);
                // Each entry gets only Path and LastModified here, while the JumpList library's
                // DestListEntry also carries further fields such as host name and entry number,
                // which this stub never reads.
                automaticDestination.DestListEntries.Add(new DestListEntry
                {
                    LastModified = DateTimeOffset.FromFileTime(BitConverter.ToInt64(data, offset + 100)),
                    Path = Encoding.Unicode.GetString(data, lengthOffset + 2, length * 2)
                });
                offset = lengthOffset + 2 + length * 2 + (version > 1 ? 4 : 0);
            }
            return automaticDestination;
        }
    }
}

namespace JumpList.Automatic
{
    public class AutomaticDestination
    {
        public List<DestListEntry> DestListEntries { get; } = new List<DestListEntry>();
    }

    public class DestListEntry
    {
        public string Path { get; set; }
        public DateTimeOffset LastModified { get; set; }
    }
}
