/*
 * Holds the list of available updates, parsed from a JSON array of objects. The constructor turns
 * each object into an Entry, indexes it by update id and sorts the list ascending by major, minor,
 * build and SR version and then by hotfix number. Enumeration, EntryCount and ToJson all follow
 * that sorted list, while the indexer uses the id lookup. Entry reads its fields from fixed JSON
 * keys and writes them back under the same keys in ToJson.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Jayrock.Json;

namespace BRIRITOR.Common.OnlineUpdate.UpdateCore
{
    [Serializable]
    public class UpdateCatalog : IEnumerable<UpdateCatalog.Entry>               // JSON Array
    {
        public UpdateCatalog(string jsonString)
            : this(JsonUtil.Import<JsonArray>(jsonString))
        {
        }
        public UpdateCatalog(JsonArray jsonArray)
        {
            // Each element must be a JSON object, because the foreach casts it. A repeated
            // update_id keeps only the later entry in the lookup but keeps both in the list, so
            // EntryCount and enumeration see both.
            foreach (JsonObject updateEntryObj in jsonArray)
            {
                Entry updateEntry = new Entry(updateEntryObj);
                _updateEntryLut[updateEntry.UpdateId] = updateEntry;
                _updateEntryList.Add(updateEntry);
            }
            _updateEntryList.Sort(delegate(Entry entry1, Entry entry2)
            {
                if (entry1.VersionMajor == entry2.VersionMajor)
                {
                    if (entry1.VersionMinor == entry2.VersionMinor)
                    {
                        if (entry1.VersionBuild == entry2.VersionBuild)
                        {
                            if (entry1.VersionSR == entry2.VersionSR)
                                return entry1.HotfixNumber - entry2.HotfixNumber;
                            return entry1.VersionSR - entry2.VersionSR;
                        }
                        return entry1.VersionBuild - entry2.VersionBuild;
                    }
                    return entry1.VersionMinor - entry2.VersionMinor;
                }
                return entry1.VersionMajor - entry2.VersionMajor;
            });
        }

        public int EntryCount
        {
            get { return _updateEntryList.Count; }
        }
        /// <summary>
        /// Returns null for a null or unknown id instead of throwing.
        /// </summary>
        public Entry this[string updateId]
        {
            get
            {
                if (updateId != null && _updateEntryLut.ContainsKey(updateId))
                    return _updateEntryLut[updateId];
                return null;
            }
        }

        private Dictionary<string, Entry> _updateEntryLut = new Dictionary<string, Entry>();
        private List<Entry> _updateEntryList = new List<Entry>();

        /// <summary>
        /// Serialises the entries in sorted order, not in the order they arrived.
        /// </summary>
        public JsonArray ToJson()
        {
            JsonArray jsonArray = new JsonArray();
            foreach (Entry updateEntry in _updateEntryList)
                jsonArray.Add(updateEntry.ToJson());
            return jsonArray;
        }

        /// <summary>
        /// Implement generic IEnumerator
        /// </summary>
        public IEnumerator<Entry> GetEnumerator()
        {
            return _updateEntryList.GetEnumerator();
        }

        /// <summary>
        /// Implement non-generic IEnumerator
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return _updateEntryList.GetEnumerator();
        }

        /// <summary>
        /// Read-only after construction: all of its properties are getters over fields set from the
        /// JSON object.
        /// </summary>
        [Serializable]
        public class Entry
        {
            /// <summary>
            /// Version and size fields are JSON numbers converted to int or long. hotfix_number
            /// defaults to 0 when the key is absent, and release_note_filepath is read with the
            /// nullable helper.
            /// </summary>
            public Entry(JsonObject jsonObj)
            {
                _productCode = JsonUtil.GetJsonElement<string>(jsonObj, "product_code");
                _productName = JsonUtil.GetJsonElement<string>(jsonObj, "product_name");
                _updateId = JsonUtil.GetJsonElement<string>(jsonObj, "update_id");
                _versionMajor = JsonUtil.GetJsonElement<JsonNumber>(jsonObj, "ver_major").ToInt32();
                _versionMinor = JsonUtil.GetJsonElement<JsonNumber>(jsonObj, "ver_minor").ToInt32();
                // ver_sr is read into _versionBuild and ver_build into _versionSR. ToJson writes
                // each value back under the key it came from, so a round trip keeps the JSON
                // unchanged, and the sort uses these fields as read.
                _versionBuild = JsonUtil.GetJsonElement<JsonNumber>(jsonObj, "ver_sr").ToInt32();
                _versionSR = JsonUtil.GetJsonElement<JsonNumber>(jsonObj, "ver_build").ToInt32();
                if (jsonObj.Contains("hotfix_number"))
                    _hotfixNumber = JsonUtil.GetJsonElement<JsonNumber>(jsonObj, "hotfix_number").ToInt32();
                else
                    _hotfixNumber = 0;
                _title = JsonUtil.GetJsonElement<string>(jsonObj, "title");
                _description = JsonUtil.GetJsonElement<string>(jsonObj, "description");
                _checksum = JsonUtil.GetJsonElement<string>(jsonObj, "checksum");
                _categoryName = JsonUtil.GetJsonElement<string>(jsonObj, "category_name");
                _downloadSize = JsonUtil.GetJsonElement<JsonNumber>(jsonObj, "patch_size").ToInt64();
                _releaseNoteFilepath = JsonUtil.GetNullableJsonElement<string>(jsonObj, "release_note_filepath", false);
                // release_date is trimmed and split on '-' into year, month and day. Text with
                // fewer than three parts fails at the index, and a month or day out of range makes
                // the DateTime constructor throw.
                string[] releaseDateArray = JsonUtil.GetJsonElement<string>(jsonObj, "release_date").Trim().Split('-');
                _releaseDate = new DateTime(Convert.ToInt32(releaseDateArray[0]), Convert.ToInt32(releaseDateArray[1]), Convert.ToInt32(releaseDateArray[2]));
            }
            public JsonObject ToJson()
            {
                JsonObject jsonObj = new JsonObject();
                jsonObj["product_code"] = _productCode;
                jsonObj["product_name"] = _productName;
                jsonObj["update_id"] = _updateId;
                jsonObj["ver_major"] = _versionMajor;
                jsonObj["ver_minor"] = _versionMinor;
                jsonObj["ver_sr"] = _versionBuild;
                jsonObj["ver_build"] = _versionSR;
                jsonObj["hotfix_number"] = _hotfixNumber;
                jsonObj["title"] = _title;
                jsonObj["description"] = _description;
                jsonObj["checksum"] = _checksum;
                jsonObj["category_name"] = _categoryName;
                jsonObj["patch_size"] = _downloadSize;
                jsonObj["release_note_filepath"] = _releaseNoteFilepath;
                // Writes the date back with a four-digit year and a two-digit month and day, the
                // form the constructor splits on '-'.
                jsonObj["release_date"] = string.Format("{0:d4}-{1:d2}-{2:d2}", _releaseDate.Year, _releaseDate.Month, _releaseDate.Day);
                return jsonObj;
            }

            public string ProductCode
            {
                get { return _productCode; }
            }
            public string ProductName
            {
                get { return _productName; }
            }
            public string UpdateId
            {
                get { return _updateId; }
            }
            public int VersionMajor
            {
                get { return _versionMajor; }
            }
            public int VersionMinor
            {
                get { return _versionMinor; }
            }
            public int VersionBuild
            {
                get { return _versionBuild; }
            }
            public int VersionSR
            {
                get { return _versionSR; }
            }
            public int HotfixNumber
            {
                get { return _hotfixNumber; }
            }
            public string Title
            {
                get { return _title; }
            }
            public string Description
            {
                get { return _description; }
            }
            public string ReleaseNoteFilepath
            {
                get { return _releaseNoteFilepath; }
            }
            public DateTime ReleaseDate
            {
                get { return _releaseDate; }
            }
            public string Checksum
            {
                get { return _checksum; }
            }
            public string CategoryName
            {
                get { return _categoryName; }
            }
            public long DownloadSize
            {
                get { return _downloadSize; }
            }

            private string _productCode;
            private string _productName;
            private string _updateId;
            private int _versionMajor;
            private int _versionMinor;
            private int _versionBuild;
            private int _versionSR;
            private int _hotfixNumber;
            private string _title;
            private string _description;
            private string _releaseNoteFilepath;
            private DateTime _releaseDate;
            private string _checksum;
            private string _categoryName;
            private long _downloadSize;
        }
    }
}
