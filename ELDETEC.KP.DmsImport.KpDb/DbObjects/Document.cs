/*
 * Holds one row of the document table plus values derived from it for the import. The peer fills
 * the core fields from a query, and the computed properties give the normalised mail name, the
 * link, the full path and the error text. Type selects the behaviour: 0 and 4 count as files, 3 as
 * mail, and 2 makes Link fall back to FileName.
 */
using System;
using System.Collections.Generic;

namespace ELDETEC.KP.DmsImport.KpDb.DbObjects
{
    public class Document
    {
        /// <summary>
        /// ErrorTypeText maps codes 0 to 2 to these texts, and any other code to the unknown-error
        /// text.
        /// </summary>
        private const String ERROR_TYPE_0 = "OK";
        private const String ERROR_TYPE_1 = "Brak pliku w podanej lokalizacji.";
        private const String ERROR_TYPE_2 = "Błąd otwarcia pliku do odczytu.";
        private const String ERROR_TYPE_UNKNOW = "Nieznany błąd.";

        private int _errorType;
        private string _link;

        /// <summary>
        /// Ids and Type start at -1 and text fields start empty. MatterName, CompanyName, CompanyId
        /// and VersionId keep their type defaults (null or 0) until something sets them.
        /// </summary>
        public Document()
            : base()
        {
            Id = -1;
            MatterId = -1;
            InsertDate = null;
            Comments = "";
            Localization = "";
            Kind = "";
            FileName = "";
            User = "";
            InternalNumber = "";
            VersionDescription = "";
            DeleteOperationUser = "";                      
            Link = "";
            Type = -1;            
            LibraryId = -1;
            DocumentNumber = "";
            VindicationComments = "";
            VindicationDate1 = 0;
            VindicationDate2 = 0;
            VindicationValue = 0.0;
            Deleted = false;
            ErrorType = 0;
        }

        public int Id { get; set; }
        public int MatterId { get; set; }
        public string MatterName { get; set; }
        public int CompanyId { get; set; }
        public string CompanyName { get; set; }
        public DateTime? InsertDate { get; set; }
        public string Comments { get; set; }
        public string Localization { get; set; }
        public string Kind { get; set; }
        public string FileName { get; set; }
        public string User { get; set; }
        public string InternalNumber { get; set; }
        public string VersionDescription { get; set; }
        public int VersionId { get; set; }
        public string DeleteOperationUser { get; set; }       
        public int Type { get; set; }        
        public int LibraryId { get; set; }
        public String DocumentNumber { get; set; }
        public String VindicationComments { get; set; }
        public long VindicationDate1 { get; set; }
        public long VindicationDate2 { get; set; }
        public double VindicationValue { get; set; }
        public bool Deleted { get; set; }        

        /// <summary>
        /// Each of these characters is replaced by an underscore in MailFileName. The list is
        /// identical to DbProvider's forbiddenChars.
        /// </summary>
        private List<string> forbiddenChars = new List<string>
                { "\\", "/", "?", "*", "\"", "'", ":", "|", "[", "]", ";", "=", ",", "<", ">" };
        /// <summary>
        /// Recomputed from FileName on every read, so FileName must not be null; the constructor
        /// sets it to an empty string. For example, "Re: offer?" has ":" and "?" replaced, giving
        /// "Re_ offer_.msg".
        /// </summary>
        public string MailFileName {
            get {
                String result = FileName;
                foreach (String znak in forbiddenChars)
                {
                    result = result.Replace(znak, "_");
                }
                return result + ".msg";
            }
        }

        /// <summary>
        /// When no link is stored and Type is 2, the file name is returned as the link. Otherwise
        /// the stored value is returned unchanged, which may be empty.
        /// </summary>
        public String Link
        {
            get
            {
                if (String.IsNullOrEmpty(_link) && Type == 2)
                {
                    return FileName;
                }

                return _link;
            }
            set
            {
                _link = value;
            }
        }

        public int ErrorType
        {
            get
            {
                return _errorType;
            }

            set
            {
                _errorType = value;
            }
        }

        public String ErrorTypeText
        {
            get
            {
                switch (_errorType)
                {
                    case 0:
                        return ERROR_TYPE_0;
                    case 1:
                        return ERROR_TYPE_1;
                    case 2:
                        return ERROR_TYPE_2;
                    default:
                        return ERROR_TYPE_UNKNOW;
                }
            }
        }

        /// <summary>
        /// Przechowuje informacje o ścieżce dokumentu
        /// </summary>
        public String FullPath
        {
            get
            {
                // Type 0 and 4 use Path.Combine, which adds a separator when needed: "C:\docs" and
                // "a.pdf" give "C:\docs\a.pdf". Other types are concatenated directly, so
                // Localization must already end with any separator it needs.
                if (IsFileType)
                {
                    return System.IO.Path.Combine(Localization, FileName);
                }
                else
                {
                    return Localization + FileName;
                }
            }
        }

        /// <summary>
        /// Informuje czy dokument jest zwykłym plikiem lub katalogiem
        /// </summary>
        public bool IsFileType
        {
            get
            {
                if (Type == 0 || Type == 4)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Informuje czy dokument jest mailem
        /// </summary>
        public bool IsMailType
        {
            get
            {
                if (Type == 3)
                {
                    return true;
                }

                return false;
            }
        }
    }        
}
