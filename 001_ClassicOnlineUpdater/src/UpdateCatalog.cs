using System;
using System.Collections.Generic;
using System.Collections;
using Jayrock.Json;

namespace ClassicOnlineUpdater
{
    /// <summary>
    /// An in-memory form of the update catalog
    /// </summary>
    class UpdateCatalog : IEnumerable<UpdateCatalogEntry>
    {
        /// <summary>
        /// Gets the number of update entries in the catalog.
        /// </summary>
        public int EntryCount { get { return _updateEntryList.Count; } }

        /// <summary>
        /// The list holds entries in version order for enumeration and serialization, and the
        /// dictionary gives lookup by ID. Both are filled only in the constructor.
        /// </summary>
        private List<UpdateCatalogEntry> _updateEntryList = new List<UpdateCatalogEntry>();
        private Dictionary<string, UpdateCatalogEntry> _updateEntryLut = new Dictionary<string, UpdateCatalogEntry>();

        /// <summary>
        /// Gets the <see cref="UpdateCatalogEntry"/> given the update ID.
        /// </summary>
        /// <param name="updateId">The update ID</param>
        /// <returns>The corresponding <see cref="UpdateCatalogEntry"/>, or null if the update ID does not exist.</returns>
        public UpdateCatalogEntry this[string updateId]
        {
            get
            {
                // A null ID returns null instead of letting the dictionary throw
                // ArgumentNullException.
                if (updateId != null && _updateEntryLut.ContainsKey(updateId))
                    return _updateEntryLut[updateId];
                else
                    return null;
            }
        }

        public UpdateCatalog(JsonArray jsonArray)
        {
            // Each array element is cast to JsonObject, so any other element type throws
            // InvalidCastException and no catalog is built.
            foreach (JsonObject patchInfoObj in jsonArray)
            {
                UpdateCatalogEntry entry = new UpdateCatalogEntry(patchInfoObj);
                // A duplicate update ID overwrites the earlier lookup entry, so the indexer
                // returns the last one read, while the list keeps every entry and EntryCount
                // counts duplicates.
                _updateEntryLut[entry.UpdateId] = entry;
                _updateEntryList.Add(entry);
            }
            
            // Sort the list
            _updateEntryList.Sort((entry1, entry2) => 
            {
                return (entry1.VersionMajor != entry2.VersionMajor) ? entry1.VersionMajor - entry2.VersionMajor : 
                    ((entry1.VersionMinor != entry2.VersionMinor) ? entry1.VersionMinor - entry2.VersionMinor : 
                        ((entry1.VersionBuild != entry2.VersionBuild) ? entry1.VersionBuild - entry2.VersionBuild : 
                        entry1.VersionSR - entry2.VersionSR));
            });
        }

        /// <summary>
        /// Converts the instance to a JSON array representation
        /// </summary>
        /// <returns>The JSON array representation of the instance</returns>
        public JsonArray ToJsonArray()
        {
            JsonArray patchInfoArray = new JsonArray();
            // Entries are written in sorted version order, not in their order in the source array.
            foreach (UpdateCatalogEntry entry in _updateEntryList)
                patchInfoArray.Add(entry.ToJsonObj());
            return patchInfoArray;
        }

        public IEnumerator<UpdateCatalogEntry> GetEnumerator() { return _updateEntryList.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return _updateEntryList.GetEnumerator(); }
    }

    /// <summary>
    /// Represents an update catalog entry
    /// </summary>
    public class UpdateCatalogEntry
    {
        /// <summary>
        /// Gets the Product Code.
        /// </summary>
        public string ProductCode { get { return _productCode; } }
        /// <summary>
        /// Gets the Product Name.
        /// </summary>
        public string ProductName { get { return _productName; } }
        /// <summary>
        /// Gets the Update ID.
        /// </summary>
        public string UpdateId { get { return _updateId; } }
        /// <summary>
        /// Gets the Major Version number.
        /// </summary>
        public int VersionMajor { get { return _versionMajor; } }
        /// <summary>
        /// Gets the Minor Version number.
        /// </summary>
        public int VersionMinor { get { return _versionMinor; } }
        /// <summary>
        /// Gets the Build Version number.
        /// </summary>
        public int VersionBuild { get { return _versionBuild; } }
        /// <summary>
        /// Gets the Special Release version number.
        /// </summary>
        public int VersionSR { get { return _versionSR; } }
        /// <summary>
        /// Gets the Title.
        /// </summary>
        public string Title { get { return _title; } }
        /// <summary>
        /// Gets the Description.
        /// </summary>
        public string Description { get { return _description; } }
        /// <summary>
        /// Gets the relative filepath for the release note.
        /// </summary>
        public string ReleaseNoteFilepath { get { return _releaseNoteFilepath; } }
        /// <summary>
        /// Gets the release date.
        /// </summary>
        public DateTime ReleaseDate { get { return _releaseDate; } }
        /// <summary>
        /// Gets the MD5 checksum.
        /// </summary>
        public string Md5Checksum { get { return _md5Checksum; } }
        /// <summary>
        /// Gets the name of the category where this update belongs to.
        /// </summary>
        public string CategoryName { get { return _categoryName; } }
        /// <summary>
        /// Gets the size of the update in bytes.
        /// </summary>
        public long DownloadSize { get { return _downloadSize; } }

        private string _productCode;
        private string _productName;
        private string _updateId;
        private int _versionMajor;
        private int _versionMinor;
        private int _versionBuild;
        private int _versionSR;
        private string _title;
        private string _description;
        private string _releaseNoteFilepath;
        private DateTime _releaseDate;
        private string _md5Checksum;
        private string _categoryName;
        private long _downloadSize;

        /// <summary>
        /// Initializes a new instance of the UpdateCatalogEntry class 
        /// </summary>
        /// <param name="jsonObj">Jayrock.Json.JsonObject</param>
        public UpdateCatalogEntry(JsonObject jsonObj)
        {
            _productCode = Util.GetJsonElement<string>(jsonObj, "product_code");
            _productName = Util.GetJsonElement<string>(jsonObj, "product_name");
            _updateId = Util.GetJsonElement<string>(jsonObj, "update_id");
            // Version numbers are read as JsonNumber and narrowed to int. The download size is
            // read as Int64 so that sizes over 2 GB fit.
            _versionMajor = Util.GetJsonElement<JsonNumber>(jsonObj, "ver_major").ToInt32();
            _versionMinor = Util.GetJsonElement<JsonNumber>(jsonObj, "ver_minor").ToInt32();
            _versionBuild = Util.GetJsonElement<JsonNumber>(jsonObj, "ver_sr").ToInt32();
            _versionSR = Util.GetJsonElement<JsonNumber>(jsonObj, "ver_build").ToInt32();
            _title = Util.GetJsonElement<string>(jsonObj, "title");
            _description = Util.GetJsonElement<string>(jsonObj, "description");
            _md5Checksum = Util.GetJsonElement<string>(jsonObj, "checksum");
            _categoryName = Util.GetJsonElement<string>(jsonObj, "category_name");
            _downloadSize = Util.GetJsonElement<JsonNumber>(jsonObj, "patch_size").ToInt64();
            // Only this field may be absent. Every other field is read with GetJsonElement.
            _releaseNoteFilepath = Util.GetNullableJsonElement<string>(jsonObj, "release_note_filepath", false);

            // The date must be a "year-month-day" string such as "2014-03-07". Surrounding
            // whitespace is trimmed, and fewer than three parts or non-numeric parts make the
            // constructor throw.
            string[] ymd = Util.GetJsonElement<string>(jsonObj, "release_date").Trim().Split('-');
            // An impossible date such as "2014-02-30" throws ArgumentOutOfRangeException, so one
            // bad entry makes the whole catalog fail to load.
            _releaseDate = new DateTime(Convert.ToInt32(ymd[0]), Convert.ToInt32(ymd[1]), Convert.ToInt32(ymd[2]));
        }

        /// <summary>
        /// Converts the instance to a JSON object representation
        /// </summary>
        /// <returns>The JSON object representation of the instance</returns>
        public JsonObject ToJsonObj()
        {
            JsonObject obj = new JsonObject();
            obj["product_code"] = _productCode;
            obj["product_name"] = _productName;
            obj["update_id"] = _updateId;
            obj["ver_major"] = _versionMajor;
            obj["ver_minor"] = _versionMinor;
            obj["ver_sr"] = _versionBuild;
            obj["ver_build"] = _versionSR;
            obj["title"] = _title;
            obj["description"] = _description;
            obj["checksum"] = _md5Checksum;
            obj["category_name"] = _categoryName;
            obj["patch_size"] = _downloadSize;
            // A null file path is still written under this key, so the output keeps the same key
            // set as the input.
            obj["release_note_filepath"] = _releaseNoteFilepath;
            // Year, month and day are padded to 4, 2 and 2 digits, so 7 March 2014 becomes
            // "2014-03-07", the form the constructor reads.
            obj["release_date"] = String.Format("{0:d4}-{1:d2}-{2:d2}", _releaseDate.Year, _releaseDate.Month, _releaseDate.Day);

            return obj;
        }
    }
}
