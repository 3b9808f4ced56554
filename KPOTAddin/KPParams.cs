namespace KPOTAddin
{
    using Microsoft.Win32;

    /// <summary>
    /// Parametry programu Kancelaria Prawna zapisane w rejestrze.
    /// </summary>
    internal static class KPParams
    {
        // Klucz rejestru z parametrami programu Kancelaria Prawna
        private const string paramsKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\ELDETEC\Kancelaria Prawna\Parametry";

        /// <summary>
        /// Zwraca parametr programu Kancelaria Prawna o podanej nazwie lub "", gdy go nie ma.
        /// </summary>
        public static string GetRegParam(string name)
        {
            object value = Registry.GetValue(paramsKey, name, null);
            // A missing value or key gives null from Registry.GetValue, so callers get "" and
            // never null.
            return (value != null) ? value.ToString() : "";
        }
    }
}
