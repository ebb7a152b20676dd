/*
 * Keeps SerializedBar records per key in one binary file under the application's data path, its
 * name built from key.GetHashCode(), so keys with equal hash codes share a file. MergeRecords
 * combines a cached file with new records and rewrites it, ReadCacheInfo reports the time span a
 * file covers without loading the records, and DeleteCache removes the file. Each method creates
 * the cache folder when it is missing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using OBVENO.Common.Logging;
using OBVENO.Types;

public sealed class TickCache
{
    /* ======================================= Methods ======================================= */

    public TickCache()
    {
        this.dataFolder = SettingsStorage.GetDataPath(ResourceStrings.LookupString(-1879446690));
    }

    public List<SerializedBar> MergeRecords(string key, List<SerializedBar> records)
    {
        int hashCode = default(int);
        List<SerializedBar> list = new List<SerializedBar>();
        try
        {
            string text2 = this.dataFolder + ResourceStrings.LookupString(-1879446841);
            string directoryName;
            directoryName = text2;
            bool flag = !Directory.Exists(directoryName);
            if (flag)
            {
                Directory.CreateDirectory(directoryName);
            }

            string basePath = directoryName;
            hashCode = key.GetHashCode();
            // The file name is the hash code in invariant digits, minus sign included when
            // negative, plus a fixed suffix.
            string text3 = basePath + hashCode.ToString(CultureInfo.InvariantCulture) + ResourceStrings.LookupString(-1879446857);
            if (File.Exists(text3))
            {
                FileInfo fileInfo = new FileInfo(text3);
                long num = fileInfo.Length - 36L;
                FileStream input = new FileStream(text3, FileMode.Open, FileAccess.Read,
                    FileShare.Read | FileShare.Write | FileShare.Delete);
                BinaryReader binaryReader = new BinaryReader(input);
                // Records are read while at least 36 bytes remain, so a shorter tail is ignored.
                while (input.Position <= num)
                {
                    list.Add(new SerializedBar(binaryReader));
                }

                binaryReader.Close();
                input.Close();
            }

            // Cached bars win: new records are kept only if strictly older than the oldest cached
            // bar or newer than the newest, so with a cache spanning 10:00 to 12:00, incoming bars
            // at 09:00, 11:00 and 13:00 add only 09:00 and 13:00.
            if (list.Count == 0)
            {
                list.AddRange(records);
            }
            else
            {
                DateTime dateTime = list.Min(record => { return record.Time; });

                DateTime maximumTime = list.Max(record => { return record.Time; });
                list.AddRange(records.Where(record => { return record.Time < dateTime; }));
                list.AddRange(records.Where(record => { return record.Time > maximumTime; }));
            }

            list =
                list.OrderBy(bar => { return bar.Time; })
                    .ToList<SerializedBar>();
            // The newest bar is returned but not written, so the next merge can accept a newer
            // record with that time.
            SerializedBar lastTool = list.LastOrDefault<SerializedBar>();
            List<byte> list2 = new List<byte>();
            foreach (SerializedBar current in
                list.Where(current => current != lastTool))
            {
                list2.AddRange(current.ToBytes());
            }

            File.WriteAllBytes(text3, list2.ToArray());
        }
        catch (Exception value)
        {
            // The list is still returned, holding whatever was read or merged before the error.
            LoggerHelper.LogDebug(this, value.Message);
        }

        return list;
    }

    public SessionRange ReadCacheInfo(string key)
    {
        int hashCode = default(int);
        SessionRange id = new SessionRange();
        string text = this.dataFolder + ResourceStrings.LookupString(-1879446841);
        string directoryName;
        directoryName = text;
        bool flag = !Directory.Exists(directoryName);
        if (flag)
        {
            Directory.CreateDirectory(directoryName);
        }

        string basePath = directoryName;
        hashCode = key.GetHashCode();
        string text2 = basePath + hashCode.ToString(CultureInfo.InvariantCulture) + ResourceStrings.LookupString(-1879446857);
        try
        {
            if (File.Exists(text2))
            {
                FileInfo fileInfo = new FileInfo(text2);
                // Files shorter than 36 bytes leave the range as new SessionRange() set it.
                if (fileInfo.Length >= 36L)
                {
                    long offset = fileInfo.Length - 36L;
                    FileStream input = new FileStream(text2, FileMode.Open, FileAccess.Read,
                        FileShare.Read | FileShare.Write | FileShare.Delete);
                    BinaryReader binaryReader = new BinaryReader(input);
                    // StartTime is the first Int32 of the file and EndTime the Int32 starting 36
                    // bytes before the end; IsEnabled is set only after both reads succeed.
                    id.StartTime = TimeHelper.ConvertTime(binaryReader.ReadInt32());
                    input.Position = offset;
                    id.EndTime = TimeHelper.ConvertTime(binaryReader.ReadInt32());
                    id.IsEnabled = true;
                    binaryReader.Close();
                    input.Close();
                }
            }
        }
        catch { }

        // Read errors are swallowed, but folder errors above the try reach the caller.
        return id;
    }

    public void DeleteCache(string key)
    {
        int hashCode = default(int);
        try
        {
            string text = this.dataFolder + ResourceStrings.LookupString(-1879446841);
            string directoryName;
            directoryName = text;
            bool flag = !Directory.Exists(directoryName);
            if (flag)
            {
                Directory.CreateDirectory(directoryName);
            }

            string basePath = directoryName;
            hashCode = key.GetHashCode();
            string text2 = basePath + hashCode.ToString(CultureInfo.InvariantCulture) + ResourceStrings.LookupString(-1879446857);
            // A missing file is not an error; any other failure is only logged.
            bool flag2 = File.Exists(text2);
            if (flag2)
            {
                File.Delete(text2);
            }
        }
        catch (Exception value)
        {
            LoggerHelper.LogDebug(this, value.Message);
        }
    }

    /* ======================================= Fields ======================================= */

    readonly string dataFolder = string.Empty;
}
