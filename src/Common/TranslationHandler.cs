/*
 * Resolves user-facing installer strings in the current language. SelectedLanguageCode is detected
 * lazily from the Windows user locale, or set explicitly, and held in a static field shared by
 * every lookup. GetString searches the embedded resource for that language and falls back to the
 * default resources; GetStringAndFormat adds placeholder substitution on top. A string found
 * nowhere surfaces as TranslationHandlerException carrying ERROR_TRANSLATION_NOT_FOUND.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text;

namespace Common
{

    /// <summary>
    /// Carries one of the ErrorCodes values; only ErrorCode is set, and the message stays the
    /// Exception default.
    /// </summary>
    class TranslationHandlerException : Exception
    {
        public int ErrorCode { get; private set; }
        public TranslationHandlerException(int errorCode)
        {
            ErrorCode = errorCode;
        }
    }

    class TranslationHandler
    {
        /// <summary>
        /// Buffer size in characters for GetUserDefaultLocaleName, matching the Windows limit on
        /// locale-name length.
        /// </summary>
        private const int _localNameMaxLength = 85;
        private const string _defaultLanguageCode = "en-US";
        private const string _defaultLanguageKey = "English";

        /// <summary>
        /// Keys are language names written in that language, values are culture codes; only these
        /// values can become SelectedLanguageCode.
        /// </summary>
        static Dictionary<string, string> _languages = new Dictionary<string, string>
        {
            {"Čeština",      "cs-CZ"},
            {"Dansk",        "da-DK"},
            {"Deutsch",      "de-DE"},
            {"English",      "en-US"},
            {"Español",      "es-ES"},
            {"Français",     "fr-FR"},
            {"Italiano",     "it-IT"},
            {"日本語",        "ja-JP"},
            {"한국어",        "ko-KR"},
            {"Nederlands",   "nl-NL"},
            {"Polski",       "pl-PL"},
            {"Português",    "pt-PT"},
            {"Pусский",      "ru-RU"},
            {"Svenska",      "sv-SE"},
            {"Türkçe",       "tr-TR"},
            {"简体中文",    "zh-CN"},
            {"繁體中文",    "zh-TW"}
        };
        /// <summary>
        /// Builds a fresh list on each read, so callers may change it without touching the table.
        /// </summary>
        public static List<string> SupportedLanguages
        {
            get
            {
                List<string> supportedLanguages = new List<string>();
                foreach (string l in _languages.Keys)
                {
                    supportedLanguages.Add(l);
                }
                return supportedLanguages;
            }
        }

        /// <summary>
        /// Null until the first read of SelectedLanguageCode or an accepted set; once non-empty the
        /// locale is never queried again.
        /// </summary>
        private static string _selectedLanguageCode;

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        static extern int GetUserDefaultLocaleName([Out] StringBuilder lpLocaleName, [In][MarshalAs(UnmanagedType.U4)] int cchLocaleName);
        public static string SelectedLanguageCode
        {
            get
            {
                if (!string.IsNullOrEmpty(_selectedLanguageCode))
                {
                    return _selectedLanguageCode;
                }

                string localeName = "";
                StringBuilder sb = new StringBuilder(_localNameMaxLength);

                // The API returns the number of characters written, or 0 on failure, in which case
                // localeName stays empty and the default is used.
                if (GetUserDefaultLocaleName(sb, sb.Capacity) > 0)
                {
                    localeName = sb.ToString();
                }

                // Matching is exact: a user locale of "en-GB" or "de-AT" is not in the table and
                // resolves to "en-US".
                if (!string.IsNullOrEmpty(localeName) && LanguageCodeSupported(localeName))
                {
                    _selectedLanguageCode = localeName;
                }
                else
                {
                    _selectedLanguageCode = _defaultLanguageCode;
                }

                return _selectedLanguageCode;
            }
            set
            {
                // Unsupported codes are ignored silently, keeping the current selection; the check
                // is case-sensitive, so "de-de" is rejected while "de-DE" is accepted.
                if (_selectedLanguageCode != value && LanguageCodeSupported(value))
                {
                    _selectedLanguageCode = value;
                }
            }
        }

        /// <summary>
        /// For any language but en-US, opens the manifest resource named after the code, e.g.
        /// "Installer.Resources.LangResource_de-DE", and scans its entries for the key. If that
        /// resource is absent or lacks the key, control falls through to the default resource
        /// manager, which is also the only source for en-US.
        /// </summary>
        internal static string GetString(string queryString)
         {
            if (string.IsNullOrEmpty(queryString))
            {
                throw new ArgumentNullException(nameof(queryString), "Query string is missing");
            }

            string languageCode = SelectedLanguageCode;

            // Use the manual loading for all but English (i.e. the default language)
            if (languageCode != _defaultLanguageCode)
            {
                try
                {
                    // Load the resource by name, based on the resource namespace path
                    // plus the language file name;

                    string resourceString = string.Format("Installer.Resources.LangResource_{0}", languageCode);

                    // read the set of translations from the resource passed in
                    Stream objStrm = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceString);
                    // A missing resource stream is not an error; the lookup just continues with
                    // the default resources.
                    if (objStrm != null)
                    {
                        // Disposing the reader closes the stream too
                        using (ResourceReader reader = new ResourceReader(objStrm))
                        {
                            IDictionaryEnumerator enumerator = reader.GetEnumerator();
                            while (enumerator.MoveNext())
                            {
                                // String equality makes the key match case-sensitive; the first
                                // match ends the scan and disposes the reader.
                                if (enumerator.Key.Equals(queryString))
                                {
                                    return enumerator.Value.ToString();
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Errors while reading the resource are logged and rethrown, so they do not
                    // fall back to the default resources.
                    Console.WriteLine("Failed to get translation. {0}", e.Message);
                    throw e;
                }
            }

            // If we are in English, or we failed to find the string in the specified resource, fall back to the default resources
            string returnString = Installer.Properties.Resources.ResourceManager.GetString(queryString);
            // A null result (key absent) and an empty translation are both treated as missing.
            if (string.IsNullOrEmpty(returnString))
            {
                Console.WriteLine("The queryString {0} has no translation!", queryString);
                throw new TranslationHandlerException(ErrorCodes.ERROR_TRANSLATION_NOT_FOUND);
            }
            else
            {
                return returnString;
            }
         }

        /// <summary>
        /// Example: a resource "Cannot create {1} ({0})" with parameters "0x1d" and "C:\D\" yields
        /// "Cannot create C:\D\ (0x1d)". With no parameters the text is returned untouched, so
        /// braces in it need no escaping.
        /// </summary>
        internal static string GetStringAndFormat(string queryString, params string[] parameters)
         {
            string returnString = "";
            try
            {
                string resourceString = GetString(queryString);

                // The "resourceString" will contain "{x}" within it (where x is an int from 0 to N) where it has to be
                // replaced with the x'th element from the "parameters" parameter list. (Similar to a string format.)
                returnString = (parameters.Length > 0) ? string.Format(resourceString, parameters) : resourceString;
            }
            catch (TranslationHandlerException e)
            {
                throw e;
            }
            catch (FormatException)
            {
                // Raised when a placeholder index has no matching parameter, e.g. "{2}" with two
                // parameters, or the braces are malformed; the key is logged before rethrowing.
                Console.WriteLine("Too many or too few parameters provided for the value of {0} \"{1}\"", nameof(queryString), queryString);
                throw;
            }

            return returnString;
        }
        /// <summary>
        /// Linear, case-sensitive search over the culture codes in the table.
        /// </summary>
        static bool LanguageCodeSupported(string languageCode)
        {
            foreach (string language in _languages.Values)
            {
                if (languageCode == language)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Matches the display name ignoring case; an unknown or null name yields en-US rather than
        /// an error.
        /// </summary>
        internal static string GetLanguageCode(string language)
        {
            foreach (string lang in _languages.Keys)
            {
                if (lang.Equals(language, StringComparison.OrdinalIgnoreCase))
                {
                    return _languages[lang];
                }
            }

            return _defaultLanguageCode;
        }

        /// <summary>
        /// Reverse lookup of the selected code to its display name, defaulting to "English";
        /// reading SelectedLanguageCode may trigger locale detection on first use.
        /// </summary>
        internal static string GetLanguage()
        {
            string language = _defaultLanguageKey;

            foreach (string l in _languages.Keys)
            {
                if (_languages[l] == SelectedLanguageCode)
                {
                    language = l;
                }
            }
            return language;
        }
    }
}
