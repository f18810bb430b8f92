/*
 * Exercises the caltevia.Common.Core library with xUnit: TriState values and their comparisons,
 * the process-wide log provider, natural sort comparers, version detection from text, objects and
 * the registry, relative paths, a priority queue, registry accessors and typed settings, string
 * and collection extensions, XML serialization, one-shot delayed actions, property-change
 * notification and COM wrapper release. Several tests write real keys under HKEY_CURRENT_USER or
 * HKEY_CLASSES_ROOT and delete them in finally blocks, and LogProvider keeps one shared current
 * logger. Because of that shared state, the assembly attribute below makes xUnit run tests one at
 * a time rather than in parallel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows.Forms;
using caltevia.Common.Core;
using caltevia.Common.Core.Helper;
using caltevia.Common.Core.Logging;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// TriState&lt;T&gt; holds one of three states: a value, null, or Unknown. These tests fix its
    /// conversions, equality across type arguments, and the rule that comparisons needing an order
    /// are false unless both sides can be ordered.
    /// </summary>
    public class TriStateTests
    {
        [Fact]
        public void ValueNullAndUnknownStates()
        {
            TriState<int> five = 5;
            // The cast sends the null through the conversion from string, giving a TriState whose
            // IsNull is true.
            TriState<string> none = (string)null;
            Assert.Equal(TriStateState.Value, five.State);
            Assert.Equal(5, (int)five);
            Assert.True(none.IsNull);
            // Reading Value of Unknown throws rather than returning default(T); HasValue is the
            // check to make first.
            Assert.Throws<InvalidOperationException>(() => TriState<int>.Unknown.Value);
            Assert.True(five.HasValue);
            Assert.False(TriState<int>.Unknown.HasValue);
            // Unknown equals Unknown even across different type arguments, but never equals a
            // boxed value.
            Assert.True(TriState<int>.Unknown == TriState<long>.Unknown);
            Assert.False(TriState<int>.Unknown == (object)5);
            // A TriState in the null state compares equal to a plain null.
            Assert.True(none == null);
        }

        [Fact]
        public void ComparesBoxedValuesOfOtherTypes()
        {
            TriState<int> five = 5;
            // The operator compares numerically across numeric types, so 5 == 5L holds, while
            // Equals on the next line also requires the same type and returns false.
            Assert.True(five == 5L);
            Assert.False(five.Equals(5L));
            Assert.True(five == (TriState<long>)5L);
            // Ordering also works across numeric types: int 3 against double 4.5 gives true.
            Assert.True((TriState<int>)3 < 4.5);
            Assert.True(five >= 5.0f);
            // A string is never equal to, or ordered against, a numeric TriState, even when its
            // text matches the number.
            Assert.False(five == "5");
            Assert.False(five < "6");
            // With the null state, both < and >= return false, so neither ordering holds.
            Assert.False(TriState<int>.Null < 3 || TriState<int>.Null >= 3);
        }

        [Fact]
        public void OrdersReferenceValuesOfTheSameTypeOnly()
        {
            TriState<string> b = "b";
            Assert.True(b > "a");
            // Reference-type values are ordered only against values of the same type; against a
            // plain object the result is false, not an exception.
            Assert.False(b > new object());
        }
    }

    public class LoggingTests
    {
        /// <summary>
        /// Stub logger that reports only Error and Fatal as enabled and discards every call. This
        /// lets the test tell it apart from the default logger, which has Error and Fatal off.
        /// </summary>
        private sealed class ErrorLogger : ILogWrapper
        {
            public bool IsTraceEnabled => false;
            public bool IsDebugEnabled => false;
            public bool IsInfoEnabled => false;
            public bool IsWarnEnabled => false;
            public bool IsErrorEnabled => true;
            public bool IsFatalEnabled => true;
            public void Debug(string message, params object[] arguments) { }
            public void Debug(Exception exception, string message = "", params object[] arguments) { }
            public void Error(string message, params object[] arguments) { }
            public void Error(Exception exception, string message = "", params object[] arguments) { }
            public void Fatal(string message, params object[] arguments) { }
            public void Fatal(Exception exception, string message = "", params object[] arguments) { }
            public void Info(string message, params object[] arguments) { }
            public void Info(Exception exception, string message = "", params object[] arguments) { }
            public void Trace(string message, params object[] arguments) { }
            public void Trace(Exception exception, string message = "", params object[] arguments) { }
            public void Warn(string message, params object[] arguments) { }
            public void Warn(Exception exception, string message = "", params object[] arguments) { }
            public ILogger GetClassLogger() => null;
            public ILogger GetCustomLogger(string name) => null;
        }

        [Fact]
        public void NullLoggerUntilAnotherIsSet()
        {
            // This holds only while no earlier test has left another wrapper installed, since
            // LogProvider.Current is shared by the whole process.
            Assert.False(LogProvider.Current.IsErrorEnabled);
            var logger = new ErrorLogger();
            try
            {
                LogProvider.SetCurrentLogWrapper(logger);
                Assert.Same(logger, LogProvider.Current);
            }
            finally
            {
                // Passing null resets the provider to a default logger, as the checks after the
                // finally block show. Doing it in finally keeps a failed assertion from leaking
                // the stub into other tests.
                LogProvider.SetCurrentLogWrapper(null);
            }

            Assert.NotNull(LogProvider.Current);
            Assert.False(LogProvider.Current.IsFatalEnabled);
        }
    }

    public class NaturalSortTests
    {
        /// <summary>
        /// Sends the abstract CompareInternal to the base class's NativeCompareNatural, so the
        /// base's non-generic path can be tested with lists that hold mixed item types.
        /// </summary>
        private sealed class ByNaturalText : NaturalComparerBase<string>
        {
            protected override int CompareInternal(string x, string y) => NativeCompareNatural(x, y);
        }

        [Fact]
        public void DigitRunsSortAsNumbersIgnoringCase()
        {
            // Digit runs compare as numbers and letters compare ignoring case: file1a < file1b <
            // File2 < file10, whereas plain ordinal order would put file10 before file1a.
            var names = new List<string> { "file10", "File2", "file1b", "file1a", "a" };
            names.Sort(new NaturalStringComparer());
            Assert.Equal(new[] { "a", "file1a", "file1b", "File2", "file10" }, names);
            // Leading zeros and case are both ignored, so "x007" and "X7" compare equal.
            Assert.Equal(0, new NaturalStringComparer().Compare("x007", "X7"));
        }

        [Fact]
        public void NonGenericComparersPutNullsFirst()
        {
            // ArrayList.Sort uses the non-generic IComparer, where a null sorts first and "v9"
            // comes before "v12" because 9 < 12.
            var items = new ArrayListOf(null, "v12", "v9");
            items.Sort(new NaturalComparer<string>());
            Assert.Equal(new object[] { null, "v9", "v12" }, items.ToArray());

            // An item that is not a string, here the int 5, sorts ahead of the strings, just as
            // null does.
            items = new ArrayListOf("v12", 5, "v9");
            items.Sort(new ByNaturalText());
            Assert.Equal(new object[] { 5, "v9", "v12" }, items.ToArray());
        }

        [Fact]
        public void FileInfosSortByName()
        {
            // The directories differ, but only FileInfo.Name is compared, so img3.png comes before
            // img20.png.
            var files = new[] { new FileInfo("/x/img20.png"), new FileInfo("/y/img3.png") };
            Array.Sort(files, new NaturalFileInfoNameComparer());
            Assert.Equal("img3.png", files[0].Name);
        }

        /// <summary>
        /// Lets an ArrayList be written inline from a params array, because the base constructor
        /// takes a collection.
        /// </summary>
        private sealed class ArrayListOf : System.Collections.ArrayList
        {
            public ArrayListOf(params object[] items) : base(items) { }
        }
    }

    public class OfficeVersionTests
    {
        /// <summary>
        /// App and Item give the object shape GetOfficeVersionFromObject reads: an Application
        /// property whose Version holds the version text.
        /// </summary>
        public class App { public string Version { get; set; } }

        public class Item { public App Application { get; set; } }

        /// <summary>
        /// The getter throws, and the test expects the helper to report that as an
        /// ArgumentException.
        /// </summary>
        public class BrokenItem { public object Application => throw new InvalidOperationException(); }

        [Fact]
        public void FromTextNumberAndObjects()
        {
            // Only the major number before the first dot matters: "16.0.4266.1001" gives
            // Office2016 and "15.0.1" gives Office2013.
            Assert.Equal(OfficeVersion.Office2016, OfficeVersionHelper.GetOfficeVersionFromVersionString("16.0.4266.1001"));
            Assert.Equal(OfficeVersion.Office2013, OfficeVersionHelper.GetOfficeVersionFromVersionString("15.0.1"));
            // By major number, 8 maps to Older, 13 to Unknown and 19 to Newer.
            Assert.Equal(OfficeVersion.Older, OfficeVersionHelper.GetOfficeVersionFromMajorVersionNumber(8));
            Assert.Equal(OfficeVersion.Unknown, OfficeVersionHelper.GetOfficeVersionFromMajorVersionNumber(13));
            Assert.Equal(OfficeVersion.Newer, OfficeVersionHelper.GetOfficeVersionFromMajorVersionNumber(19));
            var item = new Item { Application = new App { Version = "16.0.1" } };
            Assert.Equal(OfficeVersion.Office2016, OfficeVersionHelper.GetOfficeVersionFromObject(item));
            // An object with no Application member gives Unknown instead of throwing.
            Assert.Equal(OfficeVersion.Unknown, OfficeVersionHelper.GetOfficeVersionFromApplication(new object()));
            Assert.Throws<ArgumentException>(() => OfficeVersionHelper.GetOfficeVersionFromObject(new BrokenItem()));
        }

        [Fact]
        public void InstalledVersionFromRegistryAndFileVersion()
        {
            const string key = @"SOFTWARE\Microsoft\Office\16.0\POWERPNT.EXE\InstallRoot";
            // Before the key is written, nothing is found and the result is Unknown.
            Assert.Equal(OfficeVersion.Unknown, InstalledOfficeVersionHelper.GetInstalledOfficeVersion(OfficeApplication.PowerPoint));
            using (var root = Registry.CurrentUser.CreateSubKey(key))
            {
                // The unnamed default value points at an existing file, the test assembly itself.
                // With it in place, the helper reports Office2016.
                root.SetValue(string.Empty, typeof(OfficeVersionTests).Assembly.Location);
            }

            try
            {
                Assert.Equal(OfficeVersion.Office2016, InstalledOfficeVersionHelper.GetInstalledOfficeVersion(OfficeApplication.PowerPoint));
            }
            finally
            {
                // The key is deleted so that the Unknown check at the start holds on the next run.
                Registry.CurrentUser.DeleteSubKeyTree(key);
            }

            // A value outside the OfficeApplication enum throws ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => InstalledOfficeVersionHelper.GetInstalledOfficeVersion((OfficeApplication)9));
        }
    }

    public class OfficeLanguageTests
    {
        [Fact]
        public void UICultureFromOfficeRegistry()
        {
            // The thread is never started. It only serves as the target of
            // TrySetCurrentUICultureFromOfficeRegistry, whose CurrentUICulture is set and read.
            var thread = new Thread(() => { });
            // With the CLSID key missing, the exception's RegistryPath names that key, and the Try
            // variant below returns false instead of throwing.
            var ex = Assert.Throws<OfficeLanguageHelper.RegistryKeyNotFoundException>(() => OfficeLanguageHelper.GetUICultureFromRegistry(OfficeApplication.Excel));
            Assert.Equal(@"CLSID\{00024500-0000-0000-C000-000000000046}", ex.RegistryPath);
            Assert.False(thread.TrySetCurrentUICultureFromOfficeRegistry(OfficeApplication.Excel));

            using (var progId = Registry.ClassesRoot.CreateSubKey(@"CLSID\{00024500-0000-0000-C000-000000000046}\PROGID"))
            {
                // The version is taken from the ProgID suffix, so the next key looked up is the
                // Office\16 path without ".0", as the following assertion shows.
                progId.SetValue(string.Empty, "Excel.Application.16");
            }

            try
            {
                ex = Assert.Throws<OfficeLanguageHelper.RegistryKeyNotFoundException>(() => OfficeLanguageHelper.GetUICultureFromRegistry(OfficeApplication.Excel));
                Assert.Equal(@"Software\Microsoft\Office\16\Common\LanguageResources", ex.RegistryPath);
                using (var lang = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Office\16\Common\LanguageResources"))
                {
                    // A UILanguage string is enough for the Try variant to succeed and set the
                    // thread's UI culture.
                    lang.SetValue("UILanguage", "de-DE");
                    Assert.True(thread.TrySetCurrentUICultureFromOfficeRegistry(OfficeApplication.Excel));
                    Assert.Equal("de-DE", thread.CurrentUICulture.Name);
                    // A numeric UIFallback, once present, wins over UILanguage: 1036 gives "fr-FR"
                    // although UILanguage is still "de-DE".
                    lang.SetValue("UIFallback", 1036);
                    Assert.Equal("fr-FR", OfficeLanguageHelper.GetUICultureFromRegistry(OfficeApplication.Excel).Name);
                }
            }
            finally
            {
                // Both hives are cleaned so that the not-found checks at the start hold on the
                // next run.
                Registry.ClassesRoot.DeleteSubKeyTree(@"CLSID\{00024500-0000-0000-C000-000000000046}");
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\Office\16");
            }
        }
    }

    public class PathTests
    {
        [Fact]
        public void RelativePaths()
        {
            // The paths are built from the current separator, so the expected strings match on any
            // OS.
            var sep = Path.DirectorySeparatorChar;
            var from = string.Join(sep.ToString(), "", "a", "b", "f.txt");
            var to = string.Join(sep.ToString(), "", "a", "c", "x.txt");
            // The path is relative to the folder of from: /a/b/f.txt to /a/c/x.txt shares /a and
            // then climbs once, giving ../c/x.txt.
            Assert.Equal(".." + sep + "c" + sep + "x.txt", RelativePathHelper.GetRelativePath(from, to));
            // Common parts are matched by whole segments, not by characters: "b" is not a prefix
            // of "bc", so the result is ../bc/x.txt.
            Assert.Equal(".." + sep + "bc" + sep + "x.txt", RelativePathHelper.GetRelativePath(from, to.Replace(sep + "c" + sep, sep + "bc" + sep)));
            // A target that is already relative is returned unchanged.
            Assert.Equal("c" + sep + "x.txt", RelativePathHelper.GetRelativePath(from, "c" + sep + "x.txt"));
            Assert.True(RelativePathHelper.IsRelativePath("docs"));
            // UNC paths and whitespace-only strings are both rejected as relative.
            Assert.False(RelativePathHelper.IsRelativePath(@"\\server\share"));
            Assert.False(RelativePathHelper.IsRelativePath(" "));
        }

        [Fact]
        public void AssemblyPathAndTempDirectory()
        {
            // AssemblyPath is expected to be the folder that holds the test assembly.
            Assert.Equal(Path.GetDirectoryName(typeof(PathTests).Assembly.Location), PathHelper.AssemblyPath);
            // Each call creates a new, distinct directory under the temp path.
            var first = PathHelper.CreateTempDirectory();
            var second = PathHelper.CreateTempDirectory();
            try
            {
                Assert.True(Directory.Exists(first));
                Assert.NotEqual(first, second);
                Assert.StartsWith(Path.GetTempPath(), first);
            }
            finally
            {
                // A non-recursive Delete is enough because nothing was created inside either
                // directory.
                Directory.Delete(first);
                Directory.Delete(second);
            }
        }
    }

    public class PriorityQueueTests
    {
        [Fact]
        public void DequeuesSmallestFirst()
        {
            // Items come out in ascending order regardless of insertion order, so Peek shows the
            // smallest without removing it.
            var queue = new PriorityQueue<int>();
            foreach (var i in new[] { 5, 3, 8, 1, 9, 2 })
            {
                queue.Enqueue(i);
            }

            Assert.Equal(1, queue.Peek());
            Assert.Equal(6, queue.Count());
            var order = Enumerable.Range(0, 6).Select(_ => queue.Dequeue()).ToArray();
            Assert.Equal(new[] { 1, 2, 3, 5, 8, 9 }, order);
            // Dequeue on an empty queue throws ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => queue.Dequeue());
        }
    }

    public class RegistryTests
    {
        /// <summary>
        /// Inside this class, the name Path means this constant, not System.IO.Path.
        /// </summary>
        private const string Path = @"Software\caltevia\Tests";

        [Fact]
        public void AccessorRoundTripsAndFallsBack()
        {
            var accessor = new RegistryAccessor(RegistryHive.CurrentUser, Path + @"\Accessor");
            // A missing value returns the caller's default, and ExistsValue reports false until
            // the value is written.
            Assert.Equal("none", accessor.GetStringValue("s", "none"));
            Assert.False(accessor.ExistsValue("s"));
            accessor.SetValue("s", "text");
            accessor.SetValue("i", 7);
            // 1L << 40 = 1099511627776, which does not fit in an int.
            accessor.SetValue("l", 1L << 40);
            accessor.SetValue("b", true);
            accessor.SetValue("d", 0.25);
            Assert.Equal("text", accessor.GetStringValue("s", null));
            Assert.Equal(7, accessor.GetIntValue("i", 0));
            Assert.Equal(1L << 40, accessor.GetIntValue("l", 0L));
            // The int overload returns its default -1 for that value, while the long overload
            // above returns it unchanged.
            Assert.Equal(-1, accessor.GetIntValue("l", -1));
            Assert.True(accessor.GetBoolValue("b", false));
            Assert.Equal(0.25, accessor.GetDoubleValue("d", 0));
            // Reading the string "text" as a double falls back to the default 3.5 instead of
            // throwing.
            Assert.Equal(3.5, accessor.GetDoubleValue("s", 3.5));
            Assert.True(accessor.ExistsValue("s"));
            // Removing the parent key deletes the Accessor subkey with it, leaving nothing for the
            // next run.
            new caltevia.Common.Core.RegistryKey(RegistryHive.CurrentUser, Path).RemoveNativeKey();
        }

        [Fact]
        public void SettingsRoundTripAndDefaults()
        {
            var key = new caltevia.Common.Core.RegistryKey(RegistryHive.CurrentUser, Path + @"\Settings");
            // All five settings share one key. Each typed wrapper reads and writes one named value
            // and falls back to DefaultValue while that value is missing.
            var count = new RegistrySetting.Int32(key, "Count") { DefaultValue = 3 };
            var big = new RegistrySetting.Int64(key, "Big");
            var flag = new RegistrySetting.Bool(key, "Flag") { DefaultValue = true };
            var name = new RegistrySetting.String(key, "Name") { DefaultValue = "default" };
            var ratio = new RegistrySetting.Double(key, "Ratio") { DefaultValue = 1.5 };
            // Before anything is written, Value returns DefaultValue and Exists is false.
            Assert.Equal(3, count.Value);
            Assert.True(flag.Value);
            Assert.Equal("default", name.Value);
            Assert.False(count.Exists);
            Assert.Same(key, count.Key);

            count.Value = 42;
            big.Value = long.MaxValue;
            flag.Value = false;
            name.Value = "caltevia";
            ratio.Value = 0.125;
            Assert.Equal(42, count.Value);
            Assert.Equal(long.MaxValue, big.Value);
            Assert.False(flag.Value);
            Assert.Equal("caltevia", name.Value);
            Assert.Equal(0.125, ratio.Value);
            Assert.True(count.Exists);

            // A second Delete on a value that is already gone does not throw, and Value then
            // reverts to the default 3.
            count.Delete();
            count.Delete();
            Assert.False(count.Exists);
            Assert.Equal(3, count.Value);
            using (var native = key.GetNativeKey())
            {
                // A double setting is stored as the string "0.125" rather than as a binary value.
                Assert.Equal("0.125", native.GetValue("Ratio"));
            }

            // Once the key is removed, GetNativeKey returns null and settings read defaults again.
            // Removing it a second time throws ArgumentException.
            key.RemoveNativeKey();
            Assert.Null(key.GetNativeKey());
            Assert.Equal("default", name.Value);
            Assert.Throws<ArgumentException>(() => key.RemoveNativeKey());
        }
    }

    public class StringAndCollectionExtensionTests
    {
        [Fact]
        public void ReplaceWithComparison()
        {
            // With OrdinalIgnoreCase both "X" and "x" match, so "aXbxc" becomes "a-b-c".
            Assert.Equal("a-b-c", "aXbxc".Replace("x", "-", StringComparison.OrdinalIgnoreCase));
            // A null replacement deletes the matches; with Ordinal only the lowercase x matches,
            // giving "aXbc".
            Assert.Equal("aXbc", "aXbxc".Replace("x", null, StringComparison.Ordinal));
            Assert.Equal("abc", "abc".Replace("z", "-", StringComparison.Ordinal));
            // An empty search string throws ArgumentException, as string.Replace does.
            Assert.Throws<ArgumentException>(() => "abc".Replace("", "-", StringComparison.Ordinal));
        }

        [Fact]
        public void NestedAddSetsAndErrorCodes()
        {
            var outer = new Dictionary<string, Dictionary<int, string>>();
            // The three-argument Add creates the inner dictionary for "a" on first use and reuses
            // it afterwards. A repeated inner key throws like Dictionary.Add.
            outer.Add("a", 1, "one");
            outer.Add("a", 2, "two");
            Assert.Equal(2, outer["a"].Count);
            Assert.Throws<ArgumentException>(() => outer.Add("a", 1, "again"));

            // InSetsOf cuts 1..5 into [1,2], [3,4], [5]; the last set holds the leftover item, and
            // an empty source gives no sets.
            var sets = Enumerable.Range(1, 5).InSetsOf(2).Select(l => l.Count).ToArray();
            Assert.Equal(new[] { 2, 2, 1 }, sets);
            Assert.Empty(new int[0].InSetsOf(3));

            // The unchecked cast stores the bits as a negative int. ErrorCodeUInt gives back the
            // same bits as an unsigned value.
            Assert.Equal(0x80004005u, new COMException("failed", unchecked((int)0x80004005)).ErrorCodeUInt());
        }
    }

    public class XmlSerializationTests
    {
        public class Data { public string Name { get; set; } public int Size { get; set; } }

        [Fact]
        public void RoundTripsThroughStringStreamAndFile()
        {
            var data = new Data { Name = "n", Size = 3 };
            Assert.Equal(3, XmlSerializationHelper.ReadFromString<Data>(XmlSerializationHelper.WriteToString(data)).Size);
            using (var stream = new MemoryStream())
            {
                // No Seek happens between the write and the read, so the assertion depends on how
                // the helpers handle the stream position.
                XmlSerializationHelper.WriteToStream(stream, data);
                Assert.Equal("n", XmlSerializationHelper.ReadFromStream<Data>(stream).Name);
            }

            // GetTempFileName creates an empty file, which WriteToFile then overwrites.
            var file = System.IO.Path.GetTempFileName();
            try
            {
                XmlSerializationHelper.WriteToFile(file, data);
                Assert.Equal(3, XmlSerializationHelper.ReadFromFile<Data>(file).Size);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void WrapsFailuresInSerializationException()
        {
            var file = System.IO.Path.GetTempFileName();
            try
            {
                // The root element is left unclosed and Size holds non-numeric text, so reading
                // must fail.
                File.WriteAllText(file, "<Data><Size>x</Size>");
                var bad = Assert.Throws<SerializationException>(() => XmlSerializationHelper.ReadFromFile<Data>(file));
                // The wrapper's InnerException is itself a SerializationException for bad content,
                // and an IOException when the file is missing.
                Assert.IsType<SerializationException>(bad.InnerException);
            }
            finally
            {
                File.Delete(file);
            }

            // The finally block above has already deleted the file, so this read hits a missing
            // path.
            var missing = Assert.Throws<SerializationException>(() => XmlSerializationHelper.ReadFromFile<Data>(file));
            Assert.IsAssignableFrom<IOException>(missing.InnerException);
            // A document whose root element differs from the target type also throws
            // SerializationException.
            Assert.Throws<SerializationException>(() => XmlSerializationHelper.ReadFromString<Data>("<Other/>"));
        }
    }

    public class DelayedActionTests
    {
        [Fact]
        public void ThreadingTimerRunsOnceUnlessStopped()
        {
            // The countdown lets the test wait up to five seconds for the callback instead of
            // guessing a fixed sleep.
            var ran = new CountdownEvent(1);
            var count = 0;
            // The callback runs on a timer thread, hence Interlocked for the counter.
            var action = new ThreadingTimerDelayedOneTimeAction(TimeSpan.FromMilliseconds(30), () => { Interlocked.Increment(ref count); ran.Signal(); });
            action.Start();
            Assert.True(action.IsEnabled);
            Assert.True(ran.Wait(5000));
            // The extra pause gives a second firing time to appear, so the count check shows the
            // action fires once.
            Thread.Sleep(100);
            Assert.Equal(1, count);
            Assert.False(action.IsEnabled);

            // Stop is called before the 30 ms delay ends, so the callback never runs and the count
            // stays 1.
            action.Start();
            action.Stop();
            Thread.Sleep(100);
            Assert.Equal(1, count);
        }

        [Fact]
        public void WindowsFormsTimerRunsOnceOnTheMessageLoop()
        {
            var count = 0;
            // count++ needs no locking because a Windows Forms timer ticks on this thread, during
            // DoEvents.
            var action = new WindowsFormsDelayedOneTimeAction(TimeSpan.FromMilliseconds(20), () => count++);
            action.Start();
            // Messages are pumped for up to three seconds. Once the action has run, the deadline
            // is pulled in to 300 ms from then, still leaving time for a second tick to show up.
            var until = DateTime.Now.AddSeconds(3);
            while (DateTime.Now < until)
            {
                if (count > 0 && until > DateTime.Now.AddMilliseconds(300))
                {
                    until = DateTime.Now.AddMilliseconds(300);
                }

                Application.DoEvents();
                Thread.Sleep(5);
            }

            Assert.Equal(1, count);
            Assert.False(action.IsEnabled);
        }
    }

    public class ObservableObjectTests
    {
        /// <summary>
        /// ThrowOnInvalidPropertyName is overridden to true so that a bad name throws. Title raises
        /// nothing itself; Change raises the event by hand.
        /// </summary>
        private sealed class Model : ObservableObject
        {
            public string Title { get; set; }

            protected override bool ThrowOnInvalidPropertyName => true;

            public void Change(string name) => OnPropertyChanged(name);
        }

        [Fact]
        public void RaisesChangesAndChecksNames()
        {
            var model = new Model();
            var names = new List<string>();
            model.PropertyChanged += (s, e) => names.Add(e.PropertyName);
            model.Change("Title");
            Assert.Equal(new[] { "Title" }, names);
            // VerifyPropertyName accepts a property the instance has and throws ArgumentException
            // for one it lacks.
            model.VerifyPropertyName("Title");
            Assert.Throws<ArgumentException>(() => model.VerifyPropertyName("Missing"));
        }
    }

    public class OfficeAppInstanceWrapperTests
    {
        /// <summary>
        /// Plain object with a Quit method that counts its calls, so the test can see whether the
        /// wrapper called it.
        /// </summary>
        public class App { public int Quits; public void Quit() => Quits++; }

        [Fact]
        public void QuitsOnlyAnAppItMayQuit()
        {
            var app = new App();
            var wrapper = new OfficeAppInstanceWrapper<App>(app) { TryQuitOnDispose = true };
            Assert.Same(app, wrapper.Instance);
            // Mono refuses to release an object that is not a COM object, after the quit.
            Assert.Throws<ArgumentException>(() => wrapper.Dispose());
            // Quit ran once before the release step threw.
            Assert.Equal(1, app.Quits);

            var running = new App();
            // With false as the second argument, Dispose does not call Quit, yet the release step
            // still throws.
            Assert.Throws<ArgumentException>(() => new OfficeAppInstanceWrapper<App>(running, false) { TryQuitOnDispose = true }.Dispose());
            Assert.Equal(0, running.Quits);
        }
    }

    public class COMHelperTests
    {
        [Fact]
        public void ReleasesOnlyComObjects()
        {
            // Disposing after adding null and a plain object completes without throwing; neither
            // is a COM object.
            using (var helper = new COMHelper())
            {
                helper.Add(null);
                helper.Add(new object());
            }

            // A zero pointer is accepted and ignored.
            COMHelper.ReleaseComObject(IntPtr.Zero);
        }
    }
}
