// Stand-ins for the hidden string table and the call proxies of this copy of the shell. The decompiled code
// reads its strings from an obfuscated table (StringResources) and makes many calls through generated proxy
// classes (SingletonHolderNNN, InstanceHolderNNN, ... and named ones such as DataSetLoader); neither the
// classes nor their data are in the source tree. Each stand-in takes the arguments its callers give and
// throws NotSupportedException: nothing here decodes a string or performs the hidden call, and code that
// reaches one stops there.
using System;

namespace Launcher
{
    internal static class HiddenCode
    {
        internal static NotSupportedException NotInSource(string name)
        {
            return new NotSupportedException(name + " is not part of the source");
        }
    }

    /// <summary>The obfuscated string table.</summary>
    internal static class StringResources
    {
        public static string Get(int index) { throw HiddenCode.NotInSource("StringResources"); }
        public static string GetString(int index) { throw HiddenCode.NotInSource("StringResources"); }
    }

    internal static class AssemblyProvider
    {
        public static dynamic Get(params object[] args) { throw HiddenCode.NotInSource("AssemblyProvider"); }
    }

    internal static class AuditWriter
    {
        public static dynamic Call(params object[] args) { throw HiddenCode.NotInSource("AuditWriter"); }
    }

    internal static class CaseConverter
    {
        public static dynamic Invoke(params object[] args) { throw HiddenCode.NotInSource("CaseConverter"); }
    }

    internal static class CatalogGetter
    {
        public static dynamic Get(params object[] args) { throw HiddenCode.NotInSource("CatalogGetter"); }
    }

    internal static class CellEditState
    {
        public static dynamic Invoke(params object[] args) { throw HiddenCode.NotInSource("CellEditState"); }
    }

    internal static class CellWriter
    {
        public static dynamic Invoke(params object[] args) { throw HiddenCode.NotInSource("CellWriter"); }
    }

    internal static class CommandSource
    {
        public static dynamic Invoke(params object[] args) { throw HiddenCode.NotInSource("CommandSource"); }
    }

    internal static class ConfigHolder
    {
        public static dynamic GetFileName(params object[] args) { throw HiddenCode.NotInSource("ConfigHolder"); }
    }

    internal static class ConnectionBuilderFactory
    {
        public static dynamic Create(params object[] args) { throw HiddenCode.NotInSource("ConnectionBuilderFactory"); }
    }

    internal static class ConnectionCloser
    {
        public static dynamic Close(params object[] args) { throw HiddenCode.NotInSource("ConnectionCloser"); }
    }

    internal static class ConnectionFactory
    {
        public static dynamic Create(params object[] args) { throw HiddenCode.NotInSource("ConnectionFactory"); }
    }

    internal static class ConnectionStateReader
    {
        public static dynamic Get(params object[] args) { throw HiddenCode.NotInSource("ConnectionStateReader"); }
    }

    internal static class ConnectionStringReader
    {
        public static dynamic Get(params object[] args) { throw HiddenCode.NotInSource("ConnectionStringReader"); }
    }

    internal static class ConnectionStringServer
    {
        public static dynamic Get(params object[] args) { throw HiddenCode.NotInSource("ConnectionStringServer"); }
    }

    internal static class DataSetLoader
    {
        public static dynamic GetDataSet(params object[] args) { throw HiddenCode.NotInSource("DataSetLoader"); }
        public static dynamic Invoke(params object[] args) { throw HiddenCode.NotInSource("DataSetLoader"); }
        public static dynamic Load(params object[] args) { throw HiddenCode.NotInSource("DataSetLoader"); }
    }

    internal static class DataSourceSetter
    {
        public static dynamic Set(params object[] args) { throw HiddenCode.NotInSource("DataSourceSetter"); }
    }

    internal static class DayOfWeekReader
    {
        public static dynamic Invoke(params object[] args) { throw HiddenCode.NotInSource("DayOfWeekReader"); }
        public static dynamic Invoke(ref DateTime value) { throw HiddenCode.NotInSource("DayOfWeekReader"); }
    }

    internal static class DefaultHolder013
    {
        public static dynamic Invoke(params object[] args) { throw HiddenCode.NotInSource("DefaultHolder013"); }
    }

    internal static class DefaultHolder051
    {
        public static dynamic Invoke(params object[] args) { throw HiddenCode.NotInSource("DefaultHolder051"); }
        public static dynamic ShowMessage(params object[] args) { throw HiddenCode.NotInSource("DefaultHolder051"); }
    }

    internal static class DefaultHolder081
    {
        public static dynamic Create(params object[] args) { throw HiddenCode.NotInSource("DefaultHolder081"); }
    }

    internal static class DefaultHolder146
    {
        public static dynamic Invoke(params object[] args) { throw HiddenCode.NotInSource("DefaultHolder146"); }
    }

    internal static class DefaultWindowName
    {
        public static dynamic Get(params object[] args) { throw HiddenCode.NotInSource("DefaultWindowName"); }
    }

    internal static class EmptyChecks
    {
        public static dynamic FileExists(params object[] args) { throw HiddenCode.NotInSource("EmptyChecks"); }
    }

    internal static class FileDialogOpener
    {
        public static dynamic Show(params object[] args) { throw HiddenCode.NotInSource("FileDialogOpener"); }
    }

    internal static class FileTextWriter
    {
        public static dynamic Write(params object[] args) { throw HiddenCode.NotInSource("FileTextWriter"); }
    }

    internal static class FillObserver
    {
        public static dynamic OnFill(params object[] args) { throw HiddenCode.NotInSource("FillObserver"); }
        public static dynamic OnFill(object handler, ref int x, ref int y) { throw HiddenCode.NotInSource("FillObserver"); }
    }

    internal static class HexConverter
    {
        public static dynamic Invoke(params object[] args) { throw HiddenCode.NotInSource("HexConverter"); }
    }

    internal static class InfoMessenger
    {
        public static dynamic Invoke(params object[] args) { throw HiddenCode.NotInSource("InfoMessenger"); }
        public static dynamic Show(params object[] args) { throw HiddenCode.NotInSource("InfoMessenger"); }
    }

    internal static class InstanceHolder011
    {
        public static dynamic Call(params object[] args) { throw HiddenCode.NotInSource("InstanceHolder011"); }
    }

    internal static class InstanceHolder018
    {
        public static dynamic Invoke(params object[] args) { throw HiddenCode.NotInSource("InstanceHolder018"); }
    }

    internal static class InstanceHolder0282
    {
        public static dynamic Call(params object[] args) { throw HiddenCode.NotInSource("InstanceHolder0282"); }
    }

    internal static class InstanceHolder043
    {
        public static dynamic Get(params object[] args) { throw HiddenCode.NotInSource("InstanceHolder043"); }
    }

    internal static class InstanceHolder0612
    {
        public static dynamic Call(params object[] args) { throw HiddenCode.NotInSource("InstanceHolder0612"); }
    }

    internal static class InstanceHolder092
    {
        public static dynamic ReadToEnd(params object[] args) { throw HiddenCode.NotInSource("InstanceHolder092"); }
    }

    internal static class InstanceHolder0942
    {
        public static dynamic Assign(params object[] args) { throw HiddenCode.NotInSource("InstanceHolder0942"); }
        public static dynamic Call(params object[] args) { throw HiddenCode.NotInSource("InstanceHolder0942"); }
    }

    internal static class InstanceHolder1012
    {
        public static dynamic ToText(params object[] args) { throw HiddenCode.NotInSource("InstanceHolder1012"); }
    }

    internal static class InstanceHolder1022
    {
        public static dynamic Invoke(params object[] args) { throw HiddenCode.NotInSource("InstanceHolder1022"); }
    }

    internal static class InstanceHolder109
    {
        public static dynamic Invoke(params object[] args) { throw HiddenCode.NotInSource("InstanceHolder109"); }
    }

    internal static class InstanceHolder112
    {
        public static dynamic GetRows(params object[] args) { throw HiddenCode.NotInSource("InstanceHolder112"); }
    }

    internal static class InstanceHolder115
    {
        public static dynamic IsMatch(params object[] args) { throw HiddenCode.NotInSource("InstanceHolder115"); }
    }

    internal static class InstanceHolder122
    {
        public static dynamic Invoke(params object[] args) { throw HiddenCode.NotInSource("InstanceHolder122"); }
    }

    internal static class InstanceHolder1452
    {
        public static dynamic Invoke(params object[] args) { throw HiddenCode.NotInSource("InstanceHolder1452"); }
    }

    internal static class InstanceHolder148
    {
        public static dynamic Set(params object[] args) { throw HiddenCode.NotInSource("InstanceHolder148"); }
    }

    internal static class ItemAccessor
    {
        public static dynamic GetItem(params object[] args) { throw HiddenCode.NotInSource("ItemAccessor"); }
    }

    internal static class LanguageApplier
    {
        public static dynamic Invoke(params object[] args) { throw HiddenCode.NotInSource("LanguageApplier"); }
    }

    internal static class LocaleApplier
    {
        public static dynamic Invoke(params object[] args) { throw HiddenCode.NotInSource("LocaleApplier"); }
    }

    internal static class LogHolder
    {
        public static dynamic Format(params object[] args) { throw HiddenCode.NotInSource("LogHolder"); }
    }

    internal static class NullableValueChecker
    {
        public static dynamic GetValue(params object[] args) { throw HiddenCode.NotInSource("NullableValueChecker"); }
        public static dynamic GetValue(ref object value) { throw HiddenCode.NotInSource("NullableValueChecker"); }
    }

    internal static class ObjectGetter
    {
        public static dynamic Invoke(params object[] args) { throw HiddenCode.NotInSource("ObjectGetter"); }
    }

    internal static class PasswordPolicy
    {
        public static dynamic Invoke(params object[] args) { throw HiddenCode.NotInSource("PasswordPolicy"); }
    }

    internal static class PrimaryWindowName
    {
        public static dynamic Get(params object[] args) { throw HiddenCode.NotInSource("PrimaryWindowName"); }
    }

    internal static class ResourceStreamOpener
    {
        public static dynamic Open(params object[] args) { throw HiddenCode.NotInSource("ResourceStreamOpener"); }
    }

    internal static class RowCounter
    {
        public static dynamic Invoke(params object[] args) { throw HiddenCode.NotInSource("RowCounter"); }
    }

    internal static class RowValueSetter
    {
        public static dynamic SetItem(params object[] args) { throw HiddenCode.NotInSource("RowValueSetter"); }
    }

    internal static class SettingWriter
    {
        public static dynamic Invoke(params object[] args) { throw HiddenCode.NotInSource("SettingWriter"); }
    }

    internal static class SharedInstanceHolder07
    {
        public static dynamic Invoke(params object[] args) { throw HiddenCode.NotInSource("SharedInstanceHolder07"); }
    }

    internal static class SharedInstanceHolder11
    {
        public static dynamic Create(params object[] args) { throw HiddenCode.NotInSource("SharedInstanceHolder11"); }
    }

    internal static class SharedInstanceHolder22
    {
        public static dynamic GetLength(params object[] args) { throw HiddenCode.NotInSource("SharedInstanceHolder22"); }
    }

    internal static class SharedInstanceHolder42
    {
        public static dynamic Invoke(params object[] args) { throw HiddenCode.NotInSource("SharedInstanceHolder42"); }
    }

    internal static class SharedInstanceHolder48
    {
        public static dynamic Invoke(params object[] args) { throw HiddenCode.NotInSource("SharedInstanceHolder48"); }
    }

    internal static class SharedInstanceHolder50
    {
        public static dynamic Invoke(params object[] args) { throw HiddenCode.NotInSource("SharedInstanceHolder50"); }
    }

    internal static class SharedInstanceHolder52
    {
        public static dynamic Set(params object[] args) { throw HiddenCode.NotInSource("SharedInstanceHolder52"); }
    }

    internal static class SharedInstanceHolder58
    {
        public static dynamic HasValue(params object[] args) { throw HiddenCode.NotInSource("SharedInstanceHolder58"); }
        public static dynamic HasValue(ref object value) { throw HiddenCode.NotInSource("SharedInstanceHolder58"); }
    }

    internal static class SharedInstanceHolder62
    {
        public static dynamic Invoke(params object[] args) { throw HiddenCode.NotInSource("SharedInstanceHolder62"); }
    }

    internal static class SharedInstanceHolder66
    {
        public static dynamic Call(params object[] args) { throw HiddenCode.NotInSource("SharedInstanceHolder66"); }
    }

    internal static class SharedInstanceHolder69
    {
        public static dynamic Call(params object[] args) { throw HiddenCode.NotInSource("SharedInstanceHolder69"); }
        public static dynamic Invoke(params object[] args) { throw HiddenCode.NotInSource("SharedInstanceHolder69"); }
    }

    internal static class SingletonHolder001
    {
        public static dynamic Create(params object[] args) { throw HiddenCode.NotInSource("SingletonHolder001"); }
    }

    internal static class SingletonHolder0102
    {
        public static dynamic Invoke(params object[] args) { throw HiddenCode.NotInSource("SingletonHolder0102"); }
        public static dynamic Invoke(ref DateTime value) { throw HiddenCode.NotInSource("SingletonHolder0102"); }
    }

    internal static class SingletonHolder0162
    {
        public static dynamic Invoke(params object[] args) { throw HiddenCode.NotInSource("SingletonHolder0162"); }
    }

    internal static class SingletonHolder0202
    {
        public static dynamic Invoke(params object[] args) { throw HiddenCode.NotInSource("SingletonHolder0202"); }
    }

    internal static class SingletonHolder024
    {
        public static dynamic Invoke(params object[] args) { throw HiddenCode.NotInSource("SingletonHolder024"); }
    }

    internal static class SingletonHolder044
    {
        public static dynamic Invoke(params object[] args) { throw HiddenCode.NotInSource("SingletonHolder044"); }
    }

    internal static class SingletonHolder0442
    {
        public static dynamic ReadAllText(params object[] args) { throw HiddenCode.NotInSource("SingletonHolder0442"); }
    }

    internal static class SingletonHolder048
    {
        public static dynamic Invoke(params object[] args) { throw HiddenCode.NotInSource("SingletonHolder048"); }
    }

    internal static class SingletonHolder057
    {
        public static dynamic Call(params object[] args) { throw HiddenCode.NotInSource("SingletonHolder057"); }
    }

    internal static class SingletonHolder0592
    {
        public static dynamic Invoke(params object[] args) { throw HiddenCode.NotInSource("SingletonHolder0592"); }
    }

    internal static class SingletonHolder074
    {
        public static dynamic Create(params object[] args) { throw HiddenCode.NotInSource("SingletonHolder074"); }
    }

    internal static class SingletonHolder0742
    {
        public static dynamic Create(params object[] args) { throw HiddenCode.NotInSource("SingletonHolder0742"); }
    }

    internal static class SingletonHolder0792
    {
        public static dynamic Invoke(params object[] args) { throw HiddenCode.NotInSource("SingletonHolder0792"); }
    }

    internal static class SingletonHolder086
    {
        public static dynamic Create(params object[] args) { throw HiddenCode.NotInSource("SingletonHolder086"); }
    }

    internal static class SingletonHolder0902
    {
        public static dynamic Open(params object[] args) { throw HiddenCode.NotInSource("SingletonHolder0902"); }
    }

    internal static class SingletonHolder091
    {
        public static dynamic Invoke(params object[] args) { throw HiddenCode.NotInSource("SingletonHolder091"); }
    }

    internal static class SingletonHolder095
    {
        public static dynamic Execute(params object[] args) { throw HiddenCode.NotInSource("SingletonHolder095"); }
    }

    internal static class SingletonHolder098
    {
        public static dynamic Invoke(params object[] args) { throw HiddenCode.NotInSource("SingletonHolder098"); }
    }

    internal static class SingletonHolder0982
    {
        public static dynamic Invoke(params object[] args) { throw HiddenCode.NotInSource("SingletonHolder0982"); }
    }

    internal static class SingletonHolder1062
    {
        public static dynamic Invoke(params object[] args) { throw HiddenCode.NotInSource("SingletonHolder1062"); }
    }

    internal static class SingletonHolder1072
    {
        public static dynamic Invoke(params object[] args) { throw HiddenCode.NotInSource("SingletonHolder1072"); }
    }

    internal static class SingletonHolder1132
    {
        public static dynamic GetFolderPath(params object[] args) { throw HiddenCode.NotInSource("SingletonHolder1132"); }
    }

    internal static class SingletonHolder119
    {
        public static dynamic Call(params object[] args) { throw HiddenCode.NotInSource("SingletonHolder119"); }
    }

    internal static class SingletonHolder1202
    {
        public static dynamic Invoke(params object[] args) { throw HiddenCode.NotInSource("SingletonHolder1202"); }
    }

    internal static class SingletonHolder121
    {
        public static dynamic Invoke(params object[] args) { throw HiddenCode.NotInSource("SingletonHolder121"); }
    }

    internal static class SingletonHolder1212
    {
        public static dynamic Invoke(params object[] args) { throw HiddenCode.NotInSource("SingletonHolder1212"); }
    }

    internal static class SingletonHolder128
    {
        public static dynamic Invoke(params object[] args) { throw HiddenCode.NotInSource("SingletonHolder128"); }
    }

    internal static class SingletonHolder130
    {
        public static dynamic AreEqual(params object[] args) { throw HiddenCode.NotInSource("SingletonHolder130"); }
    }

    internal static class SingletonHolder139
    {
        public static dynamic Invoke(params object[] args) { throw HiddenCode.NotInSource("SingletonHolder139"); }
    }

    internal static class StringConverter
    {
        public static dynamic Call(params object[] args) { throw HiddenCode.NotInSource("StringConverter"); }
        public static dynamic Invoke(params object[] args) { throw HiddenCode.NotInSource("StringConverter"); }
    }

    internal static class StringEmptyChecker
    {
        public static dynamic IsNullOrEmpty(params object[] args) { throw HiddenCode.NotInSource("StringEmptyChecker"); }
    }

    internal static class TextPadder
    {
        public static dynamic Substring(params object[] args) { throw HiddenCode.NotInSource("TextPadder"); }
    }

    internal static class ThemeApplier
    {
        public static dynamic Invoke(params object[] args) { throw HiddenCode.NotInSource("ThemeApplier"); }
    }

    internal static class UserIdSetter
    {
        public static dynamic Set(params object[] args) { throw HiddenCode.NotInSource("UserIdSetter"); }
    }

    internal static class ValueReader
    {
        public static dynamic Invoke(params object[] args) { throw HiddenCode.NotInSource("ValueReader"); }
        public static dynamic Read(params object[] args) { throw HiddenCode.NotInSource("ValueReader"); }
    }

    internal static class VersionReader
    {
        public static dynamic Invoke(params object[] args) { throw HiddenCode.NotInSource("VersionReader"); }
    }

    /// <summary>The message texts by number; the resource that holds them is not in the source.</summary>
    internal static class ResourceLib
    {
        public static string LoadString(string id) { throw HiddenCode.NotInSource("ResourceLib"); }
    }

    /// <summary>The password policy and saved settings the login flow reads; the files they come from are not named in the source.</summary>
    internal static class Global
    {
        public static dynamic ReadIni() { throw HiddenCode.NotInSource("Global"); }
        public static void GetFunctionName() { throw HiddenCode.NotInSource("Global"); }
        public static string Path() { throw HiddenCode.NotInSource("Global"); }
        public static void DataClassLib(string folder, string file, string unit) { throw HiddenCode.NotInSource("Global"); }
    }
}
