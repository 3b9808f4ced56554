using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.Win32;
using NLog;
using ELDETEC.KP.DmsImport.ExceptionProvider;
using ELDETEC.KP.DmsImport.KpDb.DbObjects;

namespace ELDETEC.KP.DmsImport.KpFs
{
	/// <summary>
	/// Klasa zawiera metody operujące na plikach i katalogach systemu KP. Obsługuje używane przez system pliki konfiguracyjne
	/// </summary>
	public class Fs
	{
		//Instancja klasy służąca do logowania informacji
		static Logger logger = LogManager.GetCurrentClassLogger();
		//Ścieżka do katalogu z programem Kancelaria Prawna.
		private static string _kpInstallDir;
		//Ścieżka do katalogu z plikami konfiguracyjnymi KP.
		private static string _kpTempDir;

		/// <summary>
		/// Właściwość zawierająca ścieżkę do katalogu z programem Kancelaria Prawna. W przypadku nie ustawienia wartości, jest ona pobierana z rejestru.
		/// </summary>
		public static string KPInstallDir
		{
			// The registry is read only while the cached field is empty. The native uninstall key
			// is tried first, then its Wow6432Node copy. A missing key or an empty InstallLocation
			// throws.
			get
			{
				//Sprawdzenie czy nie ustalono ścieżki
				if (string.IsNullOrEmpty(_kpInstallDir))
				{
					//Pobranie klucza rejestru
					logger.Trace("Pobieranie klucza z rejestru 32 bit.");
					// The key is opened read-only.
					var rk = Registry.LocalMachine
						.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{8929CEC5-C294-4B87-8A83-553EF056D554}",
									false);

					//Sprawdzenie czy nie jeszcze uzyskano klucza w przypadku 32 bitowej wersji Windows
					if (rk == null)
					{
						//Próba pobrania z rejestru dla 64 bitowego Windows
						logger.Trace("Brak klucza w rejestrze 32 bit. Pobieranie klucza z rejestru 64 bit.");
						try
						{
							rk = Registry.LocalMachine
								.OpenSubKey("SOFTWARE\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{8929CEC5-C294-4B87-8A83-553EF056D554}",
								            false);
						}
						catch (Exception exc)
						{
							throw ServiceException.ProcessException(exc);
						}
					}

					//Sprawdzenie czy uzyskano klucz
					if (rk == null)
					{
						logger.Fatal("Brak wpisu instalatora w rejestrze.");
						throw new Exception("Błąd instalacji KP");
					}
					//Pobranie ścieżki do katalogu z programem KP
					var installLocation = rk.GetValue("InstallLocation");
					// A missing InstallLocation value becomes null and is rejected by the check
					// below.
					_kpInstallDir = installLocation == null ? null : installLocation.ToString();

					if (string.IsNullOrEmpty(_kpInstallDir))
					{
						throw ServiceException.ProcessException(new Exception("Brak wpisu w rejestrze ze ścieżką do systemu DMS."));
					}
				}
				logger.Trace("Wpis ścieżki w rejestrze: " + _kpInstallDir);
				return _kpInstallDir;
			}    
		}

		/// <summary>
		/// Właściwość zawierająca ścieżkę do katalogu z plikami konfiguracyjnymi KP.
		/// </summary>
		public static string KPTempDir
		{
			// Reading this can throw from KPInstallDir. The first successful call fixes the path
			// for the life of the process.
			get
			{
				//Sprawdzenie czy ustalono ścieżkę
				if (string.IsNullOrEmpty(_kpTempDir))
				{
					//Tworzenie ścieżki do katalogu temp
					var tempDir = Path.Combine(KPInstallDir, "Temp");

					//Sprawdzenie katalogu temp
					if (!Directory.Exists(tempDir))
					{
						// The directory is created only on the first call. Later calls return the
						// cached path without checking it again.
						Directory.CreateDirectory(tempDir);
					}

					//Ustawienie ścieżki temp
					_kpTempDir = tempDir;
				}
				return _kpTempDir;
			}
		}

		/// <summary>
		/// Metoda wykonuje kopie pliku.
		/// </summary>
		/// <param name="fullPath">Pełna ścieżka do pliku źrodłowego.</param>
		public void BackupFile(string fullPath)
		{
			// The copy goes next to the original with the timestamp inserted before the extension,
			// e.g. baza.fdb becomes baza_<date>_<time>.fdb. A missing source throws.
			logger.Trace("Rozpoczęcie tworzenia kopii zapasowej");
			//Sprawdzenie czy istnieje plik bazy danych
			logger.Trace ("Sprawdzanie czy istnieje plik bazy danych");
			if (File.Exists(fullPath))
			{
				//Utworzenie nazwy pliku kopii bazy danych
				string dbFileName = fullPath;
				string backupDbFileName = Path.Combine(Path.GetDirectoryName(dbFileName),
				                                       Path.GetFileNameWithoutExtension(dbFileName) + GetFileTimeStamp() +
				                                       Path.GetExtension(dbFileName));

				//Utworzenie kopii pliku bazy danych
				logger.Trace ("Tworzenie kopii");
                // File.Copy does not overwrite, so an existing backup with the same timestamp
                // makes this throw.
                File.Copy(dbFileName, backupDbFileName);

				//Sprawdzenie czy utworzono kopie
				logger.Trace("Sprawdzenie czy istnieje utworzona kopia");
				if (!File.Exists(backupDbFileName))
				{
					throw ServiceException.ProcessException(new Exception("Błąd tworzenia kopii zapasowej. Brak pliku utworzonej kopii."));
				}
				logger.Trace("Zakończenie tworzenia kopii zapasowej");
			}
			else
			{
				throw ServiceException.ProcessException(new Exception(string.Format("Błąd tworzenia kopii zapasowej. Brak pliku: {0}", fullPath)));
			}
		}

		/// <summary>
		/// Funkcja sprawdza czy kazdy dokumnet z listy docs znajduje się na sieciowym katalogu i jest dostępny. Jeśli plik nie jest dostępny wtedy
		/// nie jest włączany do procesu importu i tworzony jest log.
		/// </summary>
		/// <param name="docs">Lista dokumnetów, które mają być importowane.</param>
		/// <returns>Lista dokumentów, w których przy niewłaściwym pliku ustawione jest pole ErrorType (niedostepność).</returns>
		public List<Document> CheckFiles(List<Document> docs)
		{
			// Only ErrorType is changed. The same list instance is returned, and the caller may
			// ignore it.
			logger.Trace("Rozpoczęto sprawdzanie dostepu do plików.");
			foreach (var doc in docs)
			{
				logger.Trace("Sprawdzanie dostępu do pliku: {0}.", doc.FullPath);
				CheckFile(doc);
				if (doc.ErrorType == 0)
				{
					logger.Trace("Otrzymano dostępu do pliku: {0}.", doc.FullPath);
				}
				else
				{
					logger.Warn("Problem z dostępem do pliku: {0}. Przyczyna: {1}", doc.FullPath, doc.ErrorTypeText);
				}
			}
			logger.Trace("Zakończono sprawdzanie dostępu do plików.");
			return docs;
		}

		/// <summary>
		/// Metoda sprawdza czy istnieje i jest dostępny plik dokumentu. Wynik zapisywany jest w polu ErrorType dokumentu.
		/// </summary>
		/// <param name="doc">Dokument do sprawdzenia.</param>
		/// <returns>Dokument z ustawionym polem ErrorType: 0 gdy plik jest dostępny, 1 gdy plik nie istnieje, 2 gdy nie można go otworzyć.</returns>
        public Document CheckFile(Document doc)
		{
			// ErrorType is always overwritten, so an earlier error is reset to 0 when the file is
			// now readable.
			var filePath = Path.Combine(doc.Localization, doc.FileName);
		    var errorType = 0;

			//Sprawdzenie czy istnieje
			if (!File.Exists(filePath))
			{
				//Wystąpił problem z isteniem pliku
                errorType = 1;
			}
			else
			{
				//Sprawdzenie czy można otworzyć plik
				if (!fileAccess(filePath))
				{
					//Wystąpił problem z dostępem do systemu plików
                    errorType = 2;
				}
			}
            doc.ErrorType = errorType;
		    return doc;
		}
 
		/// <summary>
		/// Funkcja zapisuje log z wynikami importu.
		/// </summary>
		/// <param name="fileName">Nazwa pliku, który będzie przechowywać log.</param>
		/// <param name="log">Plik log</param>
		public static void SaveLogFile(string fileName, string log)
		{
			try
			{
				// The log is written in code page 1250 and replaces any existing file. Any failure
				// is reported with only the file name.
				File.WriteAllText(fileName, log, Encoding.GetEncoding(1250));
			}
			catch (Exception)
			{
				throw ServiceException.ProcessException(new Exception(String.Format("Błąd zapisu pliku logu: {0}.", fileName)));
			}
		}

		/// <summary>
		/// Funkcja zwraca obecną datę i czas (bez znaków "-", "/" i ":"), poprzedzone znakiem "_", które mogą być używane np. do nazw plików.
		/// </summary>
		/// <returns>Data i czas poprzedzone znakiem "_" i rozdzielone znakiem "_"</returns>
		public static string GetFileTimeStamp()
		{
			// Date and time follow the current culture. Only "-", "/" and ":" are removed, so
			// other separators such as "." or spaces remain. A time of 14:05:09 becomes 140509.
			return "_" + DateTime.Now.ToShortDateString().Replace("-", "").Replace("/", "") + "_" + DateTime.Now.ToLongTimeString().Replace(":", "");
		}

		/// <summary>
		/// Funkcja sprawdza czy można uzyskać dostęp do pliku  o ścieżce w KP.
		/// </summary>
		/// <param name="filePath">Ścieżka do pliku w KP.</param>
		/// <returns>True jeżeli możnauzyskac dostęp do pliku. False czy funkcja nie moze uzyskac dostepu.</returns>
		private bool fileAccess(string filePath)
		{
			try
			{
				// Opens the file for reading and closes it at once. Any exception, including a
				// file held open for writing elsewhere, counts as no access.
				using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read)) { }
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
