using System.Text.RegularExpressions;
using System.IO;
using System.Collections.Generic;

using UnityEngine;
using UnityCommon.Singleton;

namespace UnityCommon
{
    /// <summary>
    /// Reads an external .txt file of naughty words and provides a call to see whether a given string contains a blacklisted word.
    /// External file contains a list of regex patterns that are used to match input strings.
    /// </summary>
	public class WordFilter : SingletonBehaviour<WordFilter>
	{
		List<Regex> patterns;
        public TextAsset wordsFile = null;

        public WordFilter()
        {

        }

		void Start()
		{
            // One regex per line of the words file, matched case-insensitively anywhere in the
            // input; an invalid pattern line throws and stops loading.
            patterns = new List<Regex>();

            StringReader reader = new StringReader(wordsFile.text);
            string word;
            while ( ( word = reader.ReadLine() ) != null )
            {
                if (word.Trim().Length > 0)
                    patterns.Add(new Regex(word, RegexOptions.IgnoreCase | RegexOptions.Singleline));
            }
        }

		// return true if words contain blacklisted word
		public bool IsBadString(string words)
		{
			// Before Start has run, patterns is null and every string passes.
			if( patterns != null && words != null )
                foreach (Regex pattern in patterns)
					if( pattern != null && pattern.IsMatch( words ) )
						return true;

			return false;
		}
	}
}
