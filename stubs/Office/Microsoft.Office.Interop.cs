// Zastępstwo typów interop Office (Microsoft.Office.Interop.Outlook, .Word i .Excel), których nie ma tutaj:
// tylko interfejsy, wyliczenia i składowe używane przez KPOTAddin. Nic ich tu nie implementuje poza zastępczą
// aplikacją Outlook gospodarza (stubs/OfficeHost): bez Office i KPCom przyciski dodatku nie działają.
namespace Microsoft.Office.Interop.Outlook
{
    using System;

    public interface _Application
    {
        _Inspectors Inspectors { get; }
        _Explorers Explorers { get; }
    }

    public interface _Inspectors
    {
    }

    public interface _Explorers
    {
        int Count { get; }
    }

    public interface _Inspector
    {
        object CurrentItem { get; }
    }

    public interface Inspector : _Inspector
    {
    }

    public interface _Explorer
    {
        Selection Selection { get; }
    }

    public interface Explorer : _Explorer
    {
    }

    public interface Selection
    {
        int Count { get; }
        object Item(object index);
    }

    public interface MailItem
    {
        string EntryID { get; }
        string SenderName { get; }
        string Subject { get; }
        DateTime ReceivedTime { get; }
        Recipients Recipients { get; }
        UserProperties UserProperties { get; }
        void Save();
        void SaveAs(string path, OlSaveAsType type);
    }

    public interface Recipients
    {
        int Count { get; }
        Recipient Item(object index);
    }

    public interface Recipient
    {
        AddressEntry AddressEntry { get; }
    }

    public interface AddressEntry
    {
        string Name { get; }
    }

    public interface UserProperties
    {
        UserProperty Find(string name, bool custom);
        UserProperty Add(string name, OlUserPropertyType type, object addToFolderFields, object displayFormat);
    }

    public interface UserProperty
    {
        object Value { get; set; }
        void Delete();
    }

    /// <summary>
    /// Only olMSG is declared, while the Outlook OlSaveAsType lists many more save formats;
    /// OlUserPropertyType below likewise keeps just olYesNo.
    /// </summary>
    public enum OlSaveAsType { olMSG }

    public enum OlUserPropertyType { olYesNo }
}

namespace Microsoft.Office.Interop.Word
{
    public interface _Application
    {
        Document ActiveDocument { get; }
    }

    public interface Document
    {
        string Path { get; }
        string Name { get; }
        string FullName { get; }
        bool Saved { get; }
        int SaveFormat { get; }
        void Save();
        void SaveAs(ref object fileName, ref object fileFormat, ref object lockComments, ref object password,
            ref object addToRecentFiles, ref object writePassword, ref object readOnlyRecommended, ref object embedTrueTypeFonts,
            ref object saveNativePictureFormat, ref object saveFormsData, ref object saveAsAOCELetter);
        void Close(ref object saveChanges, ref object originalFormat, ref object routeDocument);
    }

    /// <summary>
    /// These Word enumerations, and the Excel ones below, each keep a single member here, so their
    /// numeric values need not match those in Office.
    /// </summary>
    public enum WdSaveOptions { wdDoNotSaveChanges }

    public enum WdOriginalFormat { wdOriginalDocumentFormat }
}

namespace Microsoft.Office.Interop.Excel
{
    public interface _Application
    {
        Workbook ActiveWorkbook { get; }
    }

    public interface Workbook
    {
        string Path { get; }
        string Name { get; }
        string FullName { get; }
        bool Saved { get; }
        int FileFormat { get; }
        void Save();
        void SaveAs(object fileName, object fileFormat, object password, object writeResPassword, object readOnlyRecommended,
            object createBackup, XlSaveAsAccessMode accessMode, object conflictResolution, object addToMru, object textCodepage,
            object textVisualLayout);
        void Close(object saveChanges, object fileName, object routeWorkbook);
    }

    public enum XlSaveAsAccessMode { xlNoChange }

    public enum XlSaveConflictResolution { xlLocalSessionChanges }
}
