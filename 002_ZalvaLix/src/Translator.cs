/*
 * Downloads a JSON translation table, caches it as dict.json and loads it into a static dictionary
 * keyed by source text. Translate looks up a string's entry for the language chosen in settings
 * and falls back to the string itself. Strings with no entry are added to the dictionary, and
 * Serialize exports the whole table. Populate must run first, since Dict is null until then.
 */
using System.Collections.Generic;
using System.Net;
using System.Text;
using Zaltatia;
using IxsatraSDK;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace ZalvaLix
{
    public static class Translator
    {
        /// <summary>
        /// Shared by Translate, which reads it and adds to it, and Serialize, which exports it.
        /// </summary>
        public static Dictionary<string, Translation> Dict;
        public static void Populate()
        {
            // A failed download is ignored, so a dict.json cached by an earlier run is still
            // loaded.
            try
            {
                using (WebClient client = new WebClient())
                {
                    string json = client.DownloadString("https://drive.google.com/uc?export=download&id=YOUR_FILE_ID");
                    new Zaltatia.IO.Files.PlateformFileManager(true).WriteAllByte("dict.json", Encoding.UTF8.GetBytes(json));
                }
            }
            catch { }
            // A missing, unreadable or unparsable file falls through to the empty dictionary
            // below.
            try
            {
                Zaltatia.IO.Files.PlateformFileManager file = new Zaltatia.IO.Files.PlateformFileManager(true);
                if (file.Exist("dict.json"))
                {
                    Dict = JsonConvert.DeserializeObject<Dictionary<string, Translation>>(Encoding.UTF8.GetString(file.ReadAllBytes("dict.json")));
                    return;
                }
            }
            catch { }
            Dict = new Dictionary<string, Translation>();
        }
        public static void Serialize()
        {
            string json = JsonConvert.SerializeObject(Dict);
            // Writes to dictout.json, so the cached dict.json is left unchanged.
            new Zaltatia.IO.Files.PlateformFileManager(true).WriteAllByte("dictout.json", Encoding.UTF8.GetBytes(json));
            new Zaltatia.IO.Files.PlateformFileManager(true).Share("dictout.json");
        }
        /// <summary>
        /// Any language other than English or Français reads the spanish field. For example, with
        /// Français selected, an entry whose french field is empty returns the input string
        /// unchanged.
        /// </summary>
        public static string Translate(this string str)
        {
            if (Dict.ContainsKey(str))
            {
                if (Dict[str] != null)
                {
                    if (MotorInterface.Singleton.SettingsObject.Language == "English")
                    {
                        if (!string.IsNullOrEmpty(Dict[str].english))
                            return Dict[str].english;
                    }
                    else if (MotorInterface.Singleton.SettingsObject.Language == "Français")
                    {
                        if (!string.IsNullOrEmpty(Dict[str].french))
                            return Dict[str].french;
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(Dict[str].spanish))
                            return Dict[str].spanish;
                    }
                }
            }
            else
            {
                // The english field copies the original text.
                Dict.Add(str, new Translation() { original = str, english = str, french = GoogleTranslate(str,"fr"), spanish = GoogleTranslate(str,"es") });
            }
            return str;
        }
        public static string GoogleTranslate(string word, string to)
        {
            return "";
        }
        public class Translation
        {
            public string original { get; set; }
            public string english { get; set; }
            public string french { get; set; }
            public string spanish { get; set; }
        }
        public class GoogleObj
        {
            /// <summary>
            /// Holds data.translations[], each with translatedText and detectedSourceLanguage.
            /// </summary>
            public dataobj data;
            public class dataobj
            {
                public translationsobj[] translations { get; set; }
                public class translationsobj
                {
                    public string translatedText { get; set; }
                    public string detectedSourceLanguage { get; set; }
                }
            }
        }
    }
}
