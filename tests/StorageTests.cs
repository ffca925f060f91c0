/*
 * Checks that KeyValueStorage data survives a restart and that its lookups behave on missing or
 * mistyped keys. The constructor gives each test a fresh host with its own data folder and no
 * in-memory values. NextRun drops the values again, so the next read has to load the file. The
 * tests cover flushing with the OnBeforeFlushed hook, writes on focus loss and quit, a JSON round
 * trip of the saved profile's shape, session counting on resume, and lookups of missing or wrongly
 * typed keys.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using MelriLor.Core;
using MelriLor.Core.Storage;
using MiniJsonEL;
using UnityEngine;
using Xunit;

public class StorageTests
{
    public StorageTests()
    {
        Host.Reset();
        Host.DataPath = Path.Combine(Path.GetTempPath(), "storage-tests-" + Guid.NewGuid().ToString("N"));
        NextRun();
    }

    /// <summary>Drops the in-memory profile, as a new start of the program does; the next use reads the file.</summary>
    static void NextRun() =>
        typeof(KeyValueStorage).GetField("s_values", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

    [Fact]
    public void FlushedValuesAreReadBackOnTheNextRunAndUnflushedOnesAreNot()
    {
        // The value lies outside the int range, so reading it back checks that all 64 bits are
        // kept.
        KeyValueStorage.SetValue("PCUB_user_id", 123456789012L);
        KeyValueStorage.SetValue("PCUB_user_auth_type", "guid");
        KeyValueStorage.SetList("DCI_AppMsgs", new Value[] { "guid-1,1700000000000" });
        // The handler stores the analytics dictionary just before the flush, so that same flush
        // writes it.
        Action beforeFlush = () => KeyValueStorage.SetDictionary("Analytics", new Dictionary<string, Value> { { "ActiveMinute", 3 }, { "InitialTimeStamp", new DateTime(2020, 5, 1, 10, 0, 0) } });
        KeyValueStorage.OnBeforeFlushed += beforeFlush;
        KeyValueStorage.Flush();
        // The event is static, so the handler is removed before other tests flush.
        KeyValueStorage.OnBeforeFlushed -= beforeFlush;
        // Set after the only flush, so it never reaches the file and is gone on the next run.
        KeyValueStorage.SetValue("NotFlushed", true);

        NextRun();
        Assert.True(KeyValueStorage.TryGetValue("PCUB_user_id", out long id));
        Assert.Equal(123456789012L, id);
        Assert.Equal("guid", (string)KeyValueStorage.GetValue("PCUB_user_auth_type", string.Empty));
        Assert.True(KeyValueStorage.TryGetKeyValue("DCI_AppMsgs", out ListValue messages));
        Assert.Equal("guid-1,1700000000000", messages[0].ToString());
        Assert.True(KeyValueStorage.TryGetKeyValue("Analytics", out DictionaryValue analytics));
        Assert.Equal(3, (int)analytics["ActiveMinute"]);
        Assert.Equal(new DateTime(2020, 5, 1, 10, 0, 0), (DateTime)analytics["InitialTimeStamp"]);
        Assert.False(KeyValueStorage.Contains("NotFlushed"));
    }

    [Fact]
    public void PausingOrQuittingTheAppWritesTheProfile()
    {
        KeyValueStorage.SetValue("SavedState", "paused");
        // Losing focus alone writes the profile, and quitting does too below.
        Host.SetFocus(false);
        NextRun();
        Assert.Equal("paused", (string)KeyValueStorage.GetValue("SavedState", string.Empty));

        KeyValueStorage.SetValue("SavedState", "quit");
        Host.Quit();
        NextRun();
        Assert.Equal("quit", (string)KeyValueStorage.GetValue("SavedState", string.Empty));
    }

    [Fact]
    public void SavedProfileSurvivesJsonAndStorage()
    {
        // The shape ClickerGameController.SaveData builds, stored under "SavedState" as it does.
        DateTime now = DateTime.Now;
        var rooms = new Dictionary<string, object>();
        var bought = new GameObject("bought").AddComponent<CasinoObjectController>();
        bought.ObjectId = "Casino1";
        bought.IsPurchased = true;
        // The bought casino writes itself into rooms, which is read back below under "Casino1".
        bought.ToDictionary(rooms);
        // The values cover a large double, a DateTime, enum lists, a float, and a string with
        // quotes, a newline and an accented letter.
        var profile = new Dictionary<string, object>
        {
            { "CurrentCashTotal", 1.2345678901234567E+35 }, { "CurrentGoldTotal", 250.5 }, { "LifeTimeResets", 3 },
            { "HasSeenStats", true }, { "Bought4xWheel", false }, { "TimeStamp", now },
            { "TutorialData", new Dictionary<string, object> {
                { "Tutorials", new Dictionary<string, object> { { "FirstRoom", new Dictionary<string, object> { { "Complete", true } } } } },
                { "Unlockables", new List<DayOfWeek> { DayOfWeek.Monday, DayOfWeek.Friday } } } },
            { "CasinoData", new Dictionary<string, object> { { "Casinos", rooms }, { "Bonus", new List<object> { 0.25f, 2 } } } },
            { "ProfileGUID", "a \"quoted\"\n\u00e9 name" },
        };
        KeyValueStorage.SetValue("SavedState", Json.Serialize(profile));
        // Forces the write to the file before the in-memory values are dropped.
        KeyValueStorage.TempForceSave();
        NextRun();

        // Read back as ClickerGameController.LoadProfileFromJSON and the managers' FromDictionary do.
        var saved = Json.Deserialize((string)KeyValueStorage.GetValue("SavedState", string.Empty)) as Dictionary<string, object>;
        Assert.Equal(1.2345678901234567E+35, JSONTools.ReadDouble(saved["CurrentCashTotal"]));
        Assert.Equal(250.5, JSONTools.ReadDouble(saved["CurrentGoldTotal"]));
        // Integers come back from the JSON as long.
        Assert.IsType<long>(saved["LifeTimeResets"]);
        Assert.Equal(3, JSONTools.ReadInt(saved["LifeTimeResets"]));
        Assert.True(Convert.ToBoolean(saved["HasSeenStats"]));
        Assert.False(Convert.ToBoolean(saved["Bought4xWheel"]));
        Assert.Equal(now, Convert.ToDateTime(Convert.ToString(saved["TimeStamp"])));
        Assert.Equal("a \"quoted\"\n\u00e9 name", Convert.ToString(saved["ProfileGUID"]));
        var tutorials = (Dictionary<string, object>)saved["TutorialData"];
        var unlockables = (List<object>)tutorials["Unlockables"];
        // Enum.TryParse accepts either the enum's name or its number, so either stored form reads
        // back as Friday.
        Assert.True(Enum.TryParse(unlockables[1].ToString(), out DayOfWeek day) && day == DayOfWeek.Friday);
        var firstRoom = (Dictionary<string, object>)((Dictionary<string, object>)tutorials["Tutorials"])["FirstRoom"];
        Assert.True(Convert.ToBoolean(firstRoom["Complete"]));
        var casinoData = (Dictionary<string, object>)saved["CasinoData"];
        var loaded = new GameObject("loaded").AddComponent<CasinoObjectController>();
        loaded.FromDictionary((Dictionary<string, object>)((Dictionary<string, object>)casinoData["Casinos"])["Casino1"]);
        Assert.True(loaded.IsPurchased);
        // The float 0.25 returns as a double and the int 2 as a long.
        Assert.Equal(new object[] { 0.25, 2L }, (List<object>)casinoData["Bonus"]);
    }

    [Fact]
    public void EachResumeIsReportedAndCountsASession()
    {
        _ = Parameters.AppVersion;                      // the first read of a device property starts the counting
        int sessions = Parameters.SessionCount;

        var seen = new List<bool>();
        // The handler records true on pause and false on resume.
        MelriLor.Application.ApplicationPaused += seen.Add;
        Host.SetFocus(false);
        Host.SetFocus(true);
        MelriLor.Application.ApplicationPaused -= seen.Add;

        Assert.Equal(new[] { true, false }, seen);
        // Each resume adds one to the session count.
        Assert.Equal(sessions + 1, Parameters.SessionCount);
    }

    [Fact]
    public void MissingKeysAndWrongTypesAnswerFalseOrTheDefault()
    {
        Assert.False(KeyValueStorage.Contains("missing"));
        // A missing key returns the given default, here 5.
        Assert.Equal(5, (int)KeyValueStorage.GetValue("missing", 5));
        Assert.False(KeyValueStorage.TryGetValue("missing", out bool _));
        Assert.False(KeyValueStorage.TryGetKeyValue("missing", out ListValue _));

        KeyValueStorage.SetValue("name", "not a number");
        KeyValueStorage.SetList("list", new Value[] { 1, 2 });
        // A string under the key fails a long lookup, and a list fails both bool and dictionary
        // lookups; each answers false rather than throwing.
        Assert.False(KeyValueStorage.TryGetValue("name", out long _));
        Assert.False(KeyValueStorage.TryGetKeyValue("name", out ListValue _));
        Assert.False(KeyValueStorage.TryGetValue("list", out bool _));
        Assert.False(KeyValueStorage.TryGetKeyValue("list", out DictionaryValue _));
    }
}
