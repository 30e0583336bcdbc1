/*
 * Loads a language XML file into Language objects, each one a map from child element name to text,
 * all held by a single shared LanguagePack. LanguagePack.deserialize keeps every
 * /languages/language node that has an id, keyed by that id. Lookups fall back in two steps: a
 * missing entry returns its own key, and a missing language returns "en" or, failing that, an
 * empty Language.
 */
using System;
using System.Xml;
using System.Collections;
using FenviVo.Generic;

namespace FenviVo.Common
{
	public class Language
	{
		private string _id = "";
		private string _label = "";
		private Hashtable _entries = new Hashtable();

		public Language(){}

		public string getNodeName()
		{
			return "language";
		}

		public bool deserialize(XmlNode node)
		{
            // A node without an id is rejected, and LanguagePack leaves it out.
            if(node.Attributes["id"] == null)
            {
                return false;
            }

			_id = (node.Attributes["id"] != null) ? node.Attributes["id"].InnerText : "";
            _label = (node.Attributes["label"] != null) ? node.Attributes["label"].InnerText : "";

            // A missing or empty label becomes the id, so ToString always shows something.
            if (Util.IsStringEmpty(_label))
            {
                _label = _id;
            }

            Logger.WriteLog("lang: " + _id, LoggingEvents.Information_BaseLogic);

			// Clearing first makes a second deserialize replace the entries instead of merging
			// them.
			_entries.Clear();

            for (int i = 0; i < node.ChildNodes.Count; i++)
            {
                XmlNode child = node.ChildNodes[i];
                // Hashtable.Add throws on a repeated element name, and the exception reaches
                // LanguagePack.deserialize, which logs it and returns false.
                _entries.Add(child.Name, child.InnerText);
            }

			return true;
		}

		public string getId() { return _id; }
		public string getLabel() { return _label; }
		public Hashtable getEntries() { return _entries; }

		public string getEntry(string key)
		{
			if(Util.IsStringEmpty(key)) return "";

			// The Hashtable indexer gives null for an absent key, which drives the fallback below.
			string str = (string)_entries[key];

            if (null == str)
			{
                Logger.WriteLog(key + " -> " + str, LoggingEvents.Error);
				// The fallback is the key itself, so untranslated text shows its key.
				str = this.getDefault(key);
			}
		
			return str;
		}

		private string getDefault(string key)
		{
			return key;
		}

		#region OVERRIDES
		public override string ToString()
		{
			return getLabel();
		}
		#endregion
	}

	public class LanguagePack
	{
        public static LanguagePack getInstance()
        {
            // The instance is created on the first call and shared after that.
            if (_this == null)
            {
                _this = new LanguagePack();
            }

            return _this;
        }

		private Hashtable _entries = new Hashtable();
		private LanguagePack() {}

		public string getNodeName()
		{
			return "languages";
		}

		public bool deserialize(string file)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                XmlTextReader reader = new XmlTextReader(file);
                // Without a resolver, external DTDs and entities are not fetched.
                reader.XmlResolver = null;
                try { doc.Load(reader); }
                finally { reader.Close(); }

                XmlNodeList nodel = doc.SelectNodes("/languages/language");
                foreach (XmlNode eNode in nodel)
                {
                    Language lang = new Language();
                    if (lang.deserialize(eNode))
                    {
                        // A repeated id makes Add throw; the catch returns false, and the
                        // languages already added stay.
                        _entries.Add(lang.getId(), lang);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteLog(e.Message, LoggingEvents.InternalError);
                Logger.WriteLog(e.StackTrace, LoggingEvents.InternalError);
                return false;
            }
			
			return true;
		}

		public int size() { return _entries.Count; }

		public ArrayList getLanguages()
		{
			return new ArrayList(_entries.Values);
		}

        public Language getEntry(string key)
		{
			// An empty Language has no entries, so its getEntry returns every key unchanged.
			if (Util.IsStringEmpty(key)) return new Language();

            if (!_entries.ContainsKey(key))
			{
                Logger.WriteLog("requested " + key + ", contains: " + _entries.ContainsKey(key), LoggingEvents.Error);
				if(_entries.ContainsKey("en"))
                {
                    return (Language) _entries["en"];
                }

				return new Language();
			}
            
            return (Language)_entries[key];
        }

        private static LanguagePack _this = null;
    }

	/// <summary>
	/// Orders languages by their labels.
	/// </summary>
	public class LanguageComparer : IComparer
	{
		public int Compare(object x, object y)
		{
			return string.Compare(((Language)x).getLabel(), ((Language)y).getLabel(), StringComparison.CurrentCulture);
		}
	}
}
