/*
 * Keeps two warning dates and a license code in a JSON property set saved as "LocalSettings.dat"
 * in the folder of the running executable. The constructor loads that file when it exists and
 * otherwise starts from an empty object. Setters change only memory until Write is called. Dates
 * are stored as zero-padded year-month-day strings without the time of day and are read back by
 * fixed character positions. The getters turn any failure into DateTime.MinValue or an empty
 * string.
 */
using System;
using System.Diagnostics;
using System.IO;
using BRIRITOR.Common.LicenseUtils;

namespace BRIRITOR.Network.LicenseConnector
{
    internal class UserSettings
    {
        /// <summary>
        /// An empty JSON object lets getters and setters work when no file exists.
        /// </summary>
        private PropertySetV1 _settings = new PropertySetV1("{}");
        private string _settingFilepath;

        public DateTime RentalExpiryWarnTimestamp
        {
            get 
            {
                try
                {
                    return this.GetValueDateTime("RentalExpiryWarnTimestamp");
                }
                catch
                {
                    // A missing or unreadable value gives the earliest possible date instead of an
                    // exception.
                    return DateTime.MinValue;
                }
            }
            set 
            { 
                this.SetValue("RentalExpiryWarnTimestamp", value); 
            }
        }

        public DateTime SageCoverExpiryWarnTimestamp
        {
            get
            {
                try
                {
                    return this.GetValueDateTime("SageCoverExpiryWarnTimestamp");
                }
                catch
                {
                    return DateTime.MinValue;
                }
            }
            set
            {
                this.SetValue("SageCoverExpiryWarnTimestamp", value);
            }
        }

        public string SageCoverExpiryWarnLicenseCode
        {
            get
            {
                try
                {
                    return this.GetValueString("SageCoverExpiryWarnLicenseCode");
                }
                catch
                {
                    return String.Empty;
                }
            }
            set
            {
                this.SetValue("SageCoverExpiryWarnLicenseCode", value);
            }
        }

        public UserSettings()
        {
            // The settings go with the executable's folder, so every user of that install shares
            // one file.
            var currentExecutablePath = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);

            this._settingFilepath = Path.Combine(currentExecutablePath, "LocalSettings.dat");

            if (File.Exists(this._settingFilepath))
            {
                this._settings = new PropertySetV1(File.ReadAllText(this._settingFilepath));
            }
        }

        public void Write()
        {
            try
            {
                if (!Directory.Exists(Path.GetDirectoryName(this._settingFilepath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(this._settingFilepath));
                }

                // The whole file is overwritten. Any failure, such as a read-only folder, loses
                // the changes without notice.
                File.WriteAllText(this._settingFilepath, this._settings.ExportJsonString());
            }
            catch
            { 
                // ignore
            }
        }

        private string GetValueString(string key)
        {
            return this._settings[key];
        }

        private DateTime GetValueDateTime(string key)
        {
            var valueString = this.GetValueString(key);

            // The year is read from characters 0-3, the month from 5-6 and the day from 8-9. The
            // characters at 4 and 7 are not checked. A string that is too short throws, and the
            // property getters catch that.
            return new DateTime(
                Convert.ToInt32(valueString.Substring(0, 4)),
                Convert.ToInt32(valueString.Substring(5, 2)),
                Convert.ToInt32(valueString.Substring(8, 2)));
        }

        private void SetValue(string key, string value)
        {
            // When GetSubSet returns null the key counts as absent and is added. Otherwise the
            // indexer overwrites the existing entry.
            if (this._settings.GetSubSet(key) == null)
            {
                this._settings.AddValue(key, value);
            }
            else
            {
                this._settings[key] = value;
            }
        }

        private void SetValue(string key, DateTime value)
        {
            // Zero padding keeps the string a fixed width so the positions in GetValueDateTime
            // line up. For example, month 3 and day 9 become "03" and "09".
            var valueString = String.Format("{0:d4}-{1:d2}-{2:d2}", value.Year, value.Month, value.Day);

            this.SetValue(key, valueString);
        }
    }
}
