/*
 * Tests for the messenger, the undo manager, the settings manager and the model id generator. The
 * settings tests round-trip through the application's stored settings. ClearStoredSettings blanks
 * both stored strings before and after. WritableSettingsManager reaches the protected serializer
 * so one section can be written. NewLoadedSettingsManager builds a fresh manager through a
 * resolver and calls Load, so Get returns what was stored. The id generator tests use a fresh GUID
 * as the queue name so they don't see ids from other tests.
 */
using System;
using System.Collections.Generic;
using Bobasoft;
using Bobasoft.Serialization;
using PD.Core.Messaging;
using PD.Core.PDSettings;
using PD.Core.PDSettings.Accounts;
using PD.Core.UndoManager;
using ProcessDocumentor.Metro.Helpers;
using ProcessDocumentor.Metro.Services;
using Xunit;
using StoredSettings = ProcessDocumentor.Metro.Properties.Settings;

// The tests share the static IoC container, Global and the settings, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace StepsToReproduce.Tests
{
    public class FoundationTests
    {
        /// <summary>
        /// Account used to check that the accounts list survives a binary round trip;
        /// AccountProvider has no backing field, so only Id and Login carry data.
        /// </summary>
        [Serializable]
        public class TestAccount : IAccount
        {
            public Guid Id { get; set; }
            public AccountProvider AccountProvider { get { return AccountProvider.Ftp; } }
            public string Login { get; set; }
        }

        [Fact]
        public void Messenger_DeliversOnlyMatchingKeyAndPayloadType()
        {
            var messenger = new Messenger();
            var got = new List<string>();
            // Three handlers share key "a" but differ by payload type, so the string publish
            // should reach only the string handler and the bare publish only the parameterless
            // one; the "b" handler checks that keys are matched.
            messenger.Subscribe<string>(this, "a", s => got.Add("a:string:" + s));
            messenger.Subscribe<int>(this, "a", i => got.Add("a:int"));
            messenger.Subscribe<string>(this, "b", s => got.Add("b:string"));
            messenger.Subscribe(this, "a", () => got.Add("a:none"));

            messenger.Publish("a", "x");
            messenger.Publish("a");

            // The two publishes run in turn, so the string handler's entry comes before the
            // parameterless one.
            Assert.Equal(new[] { "a:string:x", "a:none" }, got);
        }

        [Fact]
        public void Messenger_Unsubscribe_StopsDelivery()
        {
            var messenger = new Messenger();
            var subscriber = new object();
            var count = 0;
            messenger.Subscribe<string>(subscriber, "a", s => count++);
            messenger.Subscribe(subscriber, "a", () => count++);

            // Unsubscribing by the subscriber object has to remove both the typed and the
            // parameterless subscription; count stays 0 only if neither fires.
            messenger.Unsubscribe(subscriber);
            messenger.Publish("a", "x");
            messenger.Publish("a");

            Assert.Equal(0, count);
        }

        [Fact]
        public void UndoManager_UndoesAndRedoesInOrder()
        {
            var undo = new DefaultUndoManager();
            var log = new List<string>();
            undo.Push(new GenericUndoAction(() => log.Add("undo1"), () => log.Add("redo1")));
            undo.Push(new GenericUndoAction(() => log.Add("undo2"), () => log.Add("redo2")));

            // Trace: Undo runs undo2 (last pushed) then undo1, and Redo replays redo1, the most
            // recently undone; action 1 is back on the undo side while action 2 stays redoable, so
            // both flags are true.
            undo.Undo();
            undo.Undo();
            undo.Redo();

            Assert.Equal(new[] { "undo2", "undo1", "redo1" }, log);
            Assert.True(undo.CanUndo);
            Assert.True(undo.CanRedo);
        }

        [Fact]
        public void UndoManager_PushDuringReplay_AddsNoEntry()
        {
            var undo = new DefaultUndoManager();
            GenericUndoAction action = null;
            // The action pushes itself from both callbacks, as an edit replayed during undo or
            // redo would; the closure reads the variable after it is assigned, so it pushes this
            // same instance.
            action = new GenericUndoAction(() => undo.Push(action), () => undo.Push(action));
            undo.Push(action);

            // CanUndo being false shows the push made inside the undo callback did not land on the
            // undo stack; the action moved to the redo side.
            undo.Undo();
            Assert.False(undo.CanUndo);
            Assert.True(undo.CanRedo);

            // Redo moves the action back without its inner push adding a second entry, leaving
            // nothing to redo.
            undo.Redo();
            Assert.True(undo.CanUndo);
            Assert.False(undo.CanRedo);
        }

        [Fact]
        public void UndoManager_Reset_EmptiesBothStacks()
        {
            var undo = new DefaultUndoManager();
            undo.Push(new GenericUndoAction(() => { }, () => { }));
            undo.Push(new GenericUndoAction(() => { }, () => { }));
            // One Undo leaves an entry on each stack, so Reset is checked against both.
            undo.Undo();

            undo.Reset();

            Assert.False(undo.CanUndo);
            Assert.False(undo.CanRedo);
        }

        // Save() also serializes Hotkeys and Capturing, whose members are WPF types that plain .NET
        // can't load, so it can't run here: the sections are written through the same calls Save makes.
        [Fact]
        public void SettingsManager_GeneralAndAccounts_SurviveSaveAndFreshLoad()
        {
            var id = Guid.NewGuid();
            var start = new DateTime(2020, 1, 2, 3, 4, 5);
            try
            {
                // Blank stored strings make Load give defaults, so nothing from an earlier run
                // leaks in.
                ClearStoredSettings();
                var settings = new WritableSettingsManager();
                settings.Load();
                var general = settings.Get<AppSettings.General>();
                general.NumberOfImagesToKeep = 7;
                general.PlaySound = false;
                general.FirstStartupTime = start;
                settings.Get<AppSettings.Accounts>().ConnectedAccounts.Add(new TestAccount { Id = id, Login = "bob" });
                StoredSettings.Default.AppSettings_General = settings.Write<AppSettings.General>();
                StoredSettings.Default.AppSettings_Accounts = settings.Write<AppSettings.Accounts>();
                StoredSettings.Default.Save();
                // Reload rereads the persisted values, so the fresh manager reads what was saved
                // rather than only the in-memory properties.
                StoredSettings.Default.Reload();

                // A manager built through the resolver shares no state with the one that wrote the
                // values.
                var loaded = NewLoadedSettingsManager();

                var loadedGeneral = loaded.Get<AppSettings.General>();
                Assert.Equal(7, loadedGeneral.NumberOfImagesToKeep);
                Assert.False(loadedGeneral.PlaySound);
                Assert.Equal(start, loadedGeneral.FirstStartupTime);
                // IsType checks that the concrete account type comes back, not just an IAccount.
                var account = Assert.IsType<TestAccount>(Assert.Single(loaded.Get<AppSettings.Accounts>().ConnectedAccounts));
                Assert.Equal(id, account.Id);
                Assert.Equal("bob", account.Login);
            }
            finally
            {
                // Cleared again so later tests start from blank strings.
                ClearStoredSettings();
            }
        }

        [Fact]
        public void SettingsManager_EmptyStoredString_GivesDefaults()
        {
            ClearStoredSettings();

            // With empty stored strings each section comes back as a new instance: the General
            // constructor's default count, no first startup time and no accounts.
            var settings = NewLoadedSettingsManager();

            var general = settings.Get<AppSettings.General>();
            Assert.Equal(new AppSettings.General().NumberOfImagesToKeep, general.NumberOfImagesToKeep);
            Assert.Null(general.FirstStartupTime);
            Assert.Empty(settings.Get<AppSettings.Accounts>().ConnectedAccounts);
        }

        [Fact]
        public void SettingsManager_UnreadableStoredString_LeavesOnlyItsOwnType()
        {
            try
            {
                ClearStoredSettings();
                // Only General gets a string it can't read; Accounts stays blank.
                StoredSettings.Default.AppSettings_General = "not settings";

                var settings = NewLoadedSettingsManager();

                // Get throws for the unreadable type while Accounts still loads with defaults, so
                // one bad section doesn't spoil the others.
                Assert.Throws<InvalidOperationException>(() => settings.Get<AppSettings.General>());
                Assert.Empty(settings.Get<AppSettings.Accounts>().ConnectedAccounts);
            }
            finally
            {
                ClearStoredSettings();
            }
        }

        [Fact]
        public void ModelIdGenerator_ReturnedIdIsHandedOutAgain()
        {
            var queue = Guid.NewGuid().ToString();
            var first = ModelIdGenerator.GetInt(queue);
            // Taking a second id means the next GetInt would otherwise hand out a new number;
            // getting first back shows a returned id is reused before new ones.
            ModelIdGenerator.GetInt(queue);

            ModelIdGenerator.ReturnInt(queue, first);

            Assert.Equal(first, ModelIdGenerator.GetInt(queue));
        }

        [Fact]
        public void ModelIdGenerator_ReturningUnissuedId_Throws()
        {
            var queue = Guid.NewGuid().ToString();
            ModelIdGenerator.GetInt(queue);

            // Returning a number this queue was not expected to have handed out must throw rather
            // than add it to the pool.
            Assert.Throws<InvalidOperationException>(() => ModelIdGenerator.ReturnInt(queue, 42));
        }

        /// <summary>
        /// Reaches the protected TryWriteSettings so one section can be serialized without calling
        /// Save.
        /// </summary>
        private class WritableSettingsManager : SettingsManager
        {
            /// <summary>
            /// Uses the same converter type that NewLoadedSettingsManager registers, so the strings
            /// it writes can be read back there.
            /// </summary>
            public WritableSettingsManager() : base(new CryptoBinaryConverter())
            { }

            public string Write<T>() where T : class, ISettings, new()
            {
                string serialized;
                // Fails the test if serialization is refused instead of storing a null string.
                Assert.True(TryWriteSettings<T>(out serialized));
                return serialized;
            }
        }

        // Registered as App.g.cs registers them, in a resolver of the test's own.
        private static ISettingsManager NewLoadedSettingsManager()
        {
            var resolver = new DependencyResolver();
            resolver.Register<IConverter, CryptoBinaryConverter>(Lifetime.Transient, "cryptobinary");
            resolver.Register<ISettingsManager, SettingsManager>();
            var settings = resolver.Resolve<ISettingsManager>();
            // Load reads the stored strings at this point, so tests must set StoredSettings before
            // calling this.
            settings.Load();
            return settings;
        }

        private static void ClearStoredSettings()
        {
            // Empty strings are the state in which Load gives defaults, as the empty-string test
            // checks.
            StoredSettings.Default.AppSettings_General = "";
            StoredSettings.Default.AppSettings_Accounts = "";
            StoredSettings.Default.Save();
        }
    }
}
