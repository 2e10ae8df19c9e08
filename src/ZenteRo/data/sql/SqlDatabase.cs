/*
 * Keeps one static SQLite connection that every method shares; openDatabase must run first, and
 * IsInitialized reports whether it has. A setting is found by Gnr and type, inserted the first
 * time and updated in place afterwards. Push messages are keyed by MsgId, so storing the same
 * message again replaces its row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using SQLite.Net.Interop;

namespace zentero.data.sql
{
    /// <summary>A setting of the app, per region (Gnr).</summary>
    public class userSetting
    {
        public enum SettingType { AppFCMToken }

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int Gnr { get; set; }
        public SettingType Type { get; set; }
        public string Value { get; set; }
    }

    /// <summary>A push message received, kept to drop repeats.</summary>
    public class pushmsg
    {
        [PrimaryKey]
        public Guid MsgId { get; set; }
        public int Gnr { get; set; }
        public DateTime LastReceived { get; set; }
    }

    /// <summary>The app's local database.</summary>
    public static class SqlDatabase
    {
        static SQLite.Net.SQLiteConnection connection;

        public static bool IsInitialized() => connection != null;

        /// <summary>Opens the database at path; create makes its tables.</summary>
        public static void openDatabase(ISQLitePlatform platform, string path, bool create)
        {
            connection = new SQLite.Net.SQLiteConnection(platform, path);
            // With create false, the tables must already exist in the file at path, because the
            // other methods query them directly.
            if (create)
            {
                connection.CreateTable<userSetting>();
                connection.CreateTable<pushmsg>();
            }
        }

        /// <summary>Stores the setting, replacing its earlier value.</summary>
        public static void setSetting(int gnr, userSetting.SettingType type, string value)
        {
            // The update path reuses the row it found, so this method on its own keeps at most one
            // row per Gnr and type. For example, two calls for Gnr 3 leave one row that holds the
            // second value.
            var setting = connection.Table<userSetting>().FirstOrDefault(s => s.Gnr == gnr && s.Type == type);
            if (setting == null)
            {
                connection.Insert(new userSetting { Gnr = gnr, Type = type, Value = value });
            }
            else
            {
                setting.Value = value;
                connection.Update(setting);
            }
        }

        /// <summary>
        /// Reads the whole table into memory.
        /// </summary>
        public static List<pushmsg> GetPushMsgList() => connection.Table<pushmsg>().ToList();

        public static void setPushMsgIds(pushmsg msg) => connection.InsertOrReplace(msg);
    }
}
