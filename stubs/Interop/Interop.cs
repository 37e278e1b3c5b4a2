// Stand-in for the interop assemblies Microsoft.Office.Interop.Outlook, office (Microsoft.Office.Core)
// and Extensibility: declarations only, of just the types and members that the add-in calls, with the
// names and shapes that the real assemblies give them.
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlMailRecipientType { olTo = 1, olCC = 2, olBCC = 3 }

    public enum OlAddressEntryUserType { olExchangeUserAddressEntry = 0, olExchangeDistributionListAddressEntry = 1, olExchangeRemoteUserAddressEntry = 5, olSmtpAddressEntry = 30 }

    public enum OlDisplayType { olUser = 0, olDistList = 1, olPrivateDistList = 5 }

    public enum OlObjectClass { olAddressEntry = 8 }

    public delegate void InspectorsEvents_NewInspectorEventHandler(Inspector Inspector);

    public delegate void InspectorEvents_10_CloseEventHandler();

    public interface Application
    {
        string Version { get; }
        NameSpace Session { get; }
        Inspectors Inspectors { get; }
        Explorer ActiveExplorer();
        NameSpace GetNamespace(string Type);
    }

    public interface NameSpace
    {
        Recipient CurrentUser { get; }
        Accounts Accounts { get; }
        void Logon(object Profile, object Password, object ShowDialog, object NewSession);
        AddressEntry GetAddressEntryFromID(string ID);
    }

    public interface Explorer
    {
        Microsoft.Office.Core.CommandBars CommandBars { get; }
        string Caption { get; }
        Selection Selection { get; }
    }

    public interface Selection : IEnumerable
    {
    }

    public interface Inspectors
    {
        event InspectorsEvents_NewInspectorEventHandler NewInspector;
    }

    public interface InspectorEvents_10_Event
    {
        event InspectorEvents_10_CloseEventHandler Close;
    }

    public interface Inspector : InspectorEvents_10_Event
    {
        Microsoft.Office.Core.CommandBars CommandBars { get; }
        object CurrentItem { get; }
    }

    public interface MailItem
    {
        Application Application { get; }
        Attachments Attachments { get; }
        string Body { get; }
        string CC { get; }
        Inspector GetInspector { get; }
        DateTime ReceivedTime { get; }
        Recipients Recipients { get; }
        string SenderEmailAddress { get; }
        Account SendUsingAccount { get; set; }
        bool Sent { get; }
        DateTime SentOn { get; }
        string Subject { get; }
        string To { get; }
        MailItem Reply();
        void Save();
        void Send();
    }

    [ComImport, Guid("0006303C-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface Attachments : IEnumerable
    {
        int Count { get; }
        new IEnumerator GetEnumerator();
    }

    [ComImport, Guid("00063007-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface Attachment
    {
        string FileName { get; }
        void SaveAsFile(string Path);
    }

    public interface Recipients : IEnumerable
    {
        int Count { get; }
        Recipient this[object Index] { get; }
    }

    public interface Recipient
    {
        string Address { get; }
        AddressEntry AddressEntry { get; }
        string EntryID { get; }
        PropertyAccessor PropertyAccessor { get; }
        bool Resolved { get; }
        int Type { get; }
        bool Resolve();
    }

    public interface PropertyAccessor
    {
        object GetProperty(string SchemaName);
    }

    public interface AddressEntry
    {
        string Address { get; }
        OlAddressEntryUserType AddressEntryUserType { get; }
        OlObjectClass Class { get; }
        OlDisplayType DisplayType { get; }
        string ID { get; }
        object MAPIOBJECT { get; }
        string Name { get; }
        string Type { get; }
        ExchangeUser GetExchangeUser();
        ExchangeDistributionList GetExchangeDistributionList();
    }

    public interface ExchangeUser
    {
        string PrimarySmtpAddress { get; }
    }

    public interface ExchangeDistributionList
    {
        string PrimarySmtpAddress { get; }
    }

    public interface Accounts : IEnumerable
    {
    }

    public interface Account
    {
        string SmtpAddress { get; }
    }
}

namespace Microsoft.Office.Core
{
    public enum MsoBarPosition { msoBarTop = 1 }

    public enum MsoControlType { msoControlButton = 1, msoControlPopup = 10 }

    public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

    public interface CommandBars
    {
        CommandBar this[object Index] { get; }
        CommandBar Add(object Name, object Position, object MenuBar, object Temporary);
        CommandBarControl FindControl(object Type, object Id, object Tag, object Visible);
    }

    public interface CommandBar
    {
        CommandBarControls Controls { get; }
        bool Visible { get; set; }
        void Delete();
    }

    public interface CommandBarControls : IEnumerable
    {
        CommandBarControl this[object Index] { get; }
        CommandBarControl Add(object Type, object Id, object Parameter, object Before, object Temporary);
    }

    public interface CommandBarControl
    {
        string Caption { get; set; }
        void Delete(object Temporary);
        void Execute();
    }

    public interface CommandBarButton : CommandBarControl
    {
        event _CommandBarButtonEvents_ClickEventHandler Click;
    }

    public interface CommandBarPopup : CommandBarControl
    {
        CommandBarControls Controls { get; }
    }
}

namespace Extensibility
{
    public enum ext_ConnectMode { ext_cm_Startup = 1 }

    public enum ext_DisconnectMode { ext_dm_HostShutdown = 0 }

    public interface IDTExtensibility2
    {
        void OnConnection(object Application, ext_ConnectMode ConnectMode, object AddInInst, ref Array custom);
        void OnDisconnection(ext_DisconnectMode RemoveMode, ref Array custom);
        void OnAddInsUpdate(ref Array custom);
        void OnStartupComplete(ref Array custom);
        void OnBeginShutdown(ref Array custom);
    }
}
