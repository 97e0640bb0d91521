/*
 * Finds tools whose name words or keywords start with every word of a search string.
 * searchForTools lowercases the pattern, splits it into tokens and passes them to filterToolsBy
 * with the localized name and keyword properties. It falls back to the invariant ones only when
 * that pass finds nothing. filterToolsBy first keeps tools whose name words cover all tokens. If
 * any token is long enough, it then adds the remaining tools whose keywords cover them.
 * checkSearchWordsOnArray does the prefix test for both stages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;


namespace Agent.Search
{
    // класс для поиска инструментов
	internal static class SearchEngine
	{
		/// <summary>
		/// Both the pattern and tool names are split on these characters, and empty pieces are
		/// dropped, so runs of spaces give no empty tokens.
		/// </summary>
		static readonly char[] delimiters = { ' ', '\r', '\n', '\b', '\t' };

		internal static List<ToolInfo> searchForTools(string pattern)
		{
            // Example: "  Clean DR " becomes ["clean", "dr"]. A blank pattern gives no tokens, and
            // then every tool matches by name, since zero of zero words counts as a full match.
            string[] tokens = pattern.ToLower().Split(delimiters, StringSplitOptions.RemoveEmptyEntries);

            // поиск по названию и ключам(тэгам)
            var foundTools = filterToolsBy(tokens, typeof(ToolInfo).GetProperty("toolName"), typeof(ToolInfo).GetProperty("keywords"), typeof(ToolInfo).GetProperty("nontranslatedKeywords"));

            if (foundTools.Count == 0)
            {
                // если для переведённым на другой язык инструментов не нашлось ничего,
                //  то ищем по названию(имя инструмента для ПК на английском) и тэгам(ключам)
                foundTools = filterToolsBy(tokens, typeof(ToolInfo).GetProperty("invariantToolName"), typeof(ToolInfo).GetProperty("invariantKeywords"), typeof(ToolInfo).GetProperty("nontranslatedKeywords"));
            }
            return foundTools;
        }

        // поиск тулсов по имени и ключу
		private static List<ToolInfo> filterToolsBy(string[] searchWords, PropertyInfo nameProp, PropertyInfo keywordsProp, PropertyInfo nontranslatedKeywordsProp)
        {
            List<ToolInfo> foundToolsWithSearchedName = new List<ToolInfo>();

            // поиск по имени идёт по первым буквам.
            // для не найденных по имени инструментов производится поиск по ключам
            foreach (var ti in ToolsCenter.Tools)
			{
                // Name words are lowercased like the tokens, so "Clean Drive" gives ["clean",
                // "drive"] and matches the tokens above.
                string[] nameWords = (nameProp.GetValue(ti) as string).ToLower().Split(delimiters, StringSplitOptions.RemoveEmptyEntries);

                if (checkSearchWordsOnArray(searchWords, nameWords))
				{
					foundToolsWithSearchedName.Add(ti);
				}
            }

			// Except removes the name matches from the full list, so no tool is added twice and
			// keyword matches come after all name matches in the result.
			var toolsWithNotFoundName = ToolsCenter.Tools.Except(foundToolsWithSearchedName);

            int minLen = App.CommonPrefs.startSearchKeywordLen;
            // Keyword search runs only if at least one token reaches the preference's minimum
            // length; shorter tokens alone can only produce name matches.
            if (searchWords.Any(x => x.Length >= minLen))
            {
                foreach (var ti in toolsWithNotFoundName)
                {
                    var keywordsWords = keywordsProp.GetValue(ti) as string[];

                    if (nontranslatedKeywordsProp != null)
					{
                        var nontranslatedKeywordsWords = nontranslatedKeywordsProp.GetValue(ti) as string[];

                        if (nontranslatedKeywordsWords != null)
						{
                            // Untranslated keywords are appended to the localized or invariant
                            // ones, so both passes search them, and a tool that has only one of
                            // the two arrays is still searched.
                            keywordsWords = (keywordsWords ?? Enumerable.Empty<string>()).Concat(nontranslatedKeywordsWords).ToArray();
                        }
					}

                    // Keywords are not lowercased here, so a keyword can match a lowercased token
                    // only if it is stored in lowercase.
                    if (keywordsWords != null
                        && keywordsWords.Length != 0
                        && checkSearchWordsOnArray(searchWords, keywordsWords))
                    {
                        foundToolsWithSearchedName.Add(ti);
                    }
                }
            }

            return foundToolsWithSearchedName;
        }

        // проверка совпадения слов поиска по словам первых буквы которых совпадают
        private static bool checkSearchWordsOnArray(string[] searchWords, string[] parts)
        {
            int numSearchWordsEntered = 0;

            foreach (var searchWord in searchWords)
			{
                // Prefix test: "dr" matches "drive" but not "hard", and a search word counts once
                // however many parts it matches.
                if (parts.Any(x => x.StartsWith(searchWord)))
				{
                    numSearchWordsEntered++;
				}
			}

            // Every search word must match, not just some of them.
            return numSearchWordsEntered == (searchWords.Length);
        }
	}
}
